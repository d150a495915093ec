/*
 * Cooperative activity in which an NPC marked for arrest, acting as initiator, is paired with a
 * demesne guard or jailor. It waits for that partner, runs a joint timed step, and is then
 * arrested. Planning tries the initiator's prioritized guard leasher first, then the nearest other
 * jailor or guard that accepts the cooperation. The cooperator side accepts only demesne military.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class ACArrest : AICooperativeActivity
{
    public ACArrest(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment)
    {
        weight = 4;
        // This base value goes through CalculateTargetTime when execution starts.
        baseExecutionTime = 15 * 60;
        requiresProfession = false;
        AddStateEffect("NPC_arrestCriminal", value: true, isDecoy: true);
    }

    public override string GetActivityGerund()
    {
        // While the current step has no partner the criminal is shown as approaching; otherwise
        // the relocation text is shown.
        if (this.AIAgent.CAPlanStep != null && this.AIAgent.CAPlanStep.cooperativePartner == null)
        {
            return LocalizationManager.GetDisplayName(GenericActivityGerund.ApproachingCriminal);
        }
        else
        {
            return LocalizationManager.GetActivityGerund("ACGetRelocatedCriminalToBench");
        }
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC initiatorNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        //join npc
        if (!CriminalityManager.instance.GetNPCsMarkedForArresting().Contains(initiatorNPC) || initiatorNPC.GetActiveOrganization().IsClergyOrganization() || initiatorNPC.GetActiveOrganization().IsRulingOrganization())
        {
            return null;
        }

        ActiveNPC helper = initiatorNPC.GetPrioritizedGuardLeasher();
        float priority;
        // The leasher must be demesne military and accept through TestCooperativePriority; the
        // returned priority is not used.
        if (helper != null && helper.worldNPC.IsMilitaryOfDemesne() && helper.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, helper.AIAgent);
        }

        //attach to jailor
        List<ActiveNPC> jailorsAndGuards = CriminalityManager.instance.GetDemesneJailorsAndGuards();
        Vector3Int initPos = this.AIAgent.GetPosInGrid();
        // Sorting by squared grid distance to the criminal makes the nearest willing jailor or
        // guard win. The criminal itself is skipped if it appears in the list.
        jailorsAndGuards.Sort((ActiveNPC jailorA, ActiveNPC jailorB) =>
       (jailorA.GetPosInGrid() - initPos).sqrMagnitude - (jailorB.GetPosInGrid() - initPos).sqrMagnitude);

        foreach (ActiveNPC jailorOrGuard in jailorsAndGuards)
        {
            if (jailorOrGuard == initiatorNPC)
                continue;

            float priority2;
            if (jailorOrGuard.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority2, this.AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, jailorOrGuard.AIAgent);
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC helperNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        if (!helperNPC.worldNPC.IsMilitaryOfDemesne())
            return null;

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null);
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // Without a reserved partner there is nowhere to go.
        if (this.AIAgent.reservedPartner == null)
        {
            return null;
        }

        ActiveNPC criminal = (ActiveNPC)this.AIAgent.AIAgentType;
        // A leashable criminal who is not in jail moves to locations around the partner's cell,
        // nearest to the criminal first; otherwise it stays on its own cell.
        if (GRelocateCriminalToExecution.CanLeashCriminal(criminal) && !criminal.IsInJail())
        {
            Vector3Int initPos = this.AIAgent.reservedPartner.GetPosInGrid();
            List<IAITargetable> validLocationTargetables = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(initPos);
            return SortTargetsByDistance(validLocationTargetables, this.AIAgent.GetPosInGrid());
        }
        else
        {
            Vector3Int agentPos = this.AIAgent.GetPosInGrid();
            List<IAITargetable> tgs = new List<IAITargetable>();
            tgs.Add(WorldManager.instance.mapData[agentPos.x, agentPos.y].locationTargetable);
            return tgs;
        }
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0;
        ActivityPlanStep coopStep = null;
        // Takes the current step's partner if set, else the first plan step that names one. The
        // partner is confirmed again with TestCooperativePriority, and the outputs stay null and 0
        // when nothing qualifies.
        if (this.AIAgent.CAPlanStep.cooperativePartner != null)
        {
            coopStep = this.AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep step in this.AIAgent.CAPlan)
            {
                if (step.cooperativePartner != null)
                {
                    coopStep = step;
                    break;
                }
            }
        }

        if (coopStep != null)
        {
            AIAgent foundAgent = coopStep.cooperativePartner;
            if (foundAgent != null && foundAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out finalPriority, this.AIAgent))
            {
                finalAgent = foundAgent;
            }
        }
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();

        // Fails if the partner never arrived, the reservation was lost or the wait was
        // interrupted.
        if (!partnerArrived || this.AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (this.AIAgent.reservedPartner == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC initiatorNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        if (!this.AIAgent.isFainted)
        {
            // Turns the criminal to face the partner unless fainted.
            initiatorNPC.RotateToPositionIdle(initiatorNPC.GetPosInGrid(), new List<Vector3Int> { this.AIAgent.reservedPartner.GetPosInGrid() });
        }

        yield return ExecuteForTimeWithPartner(true);
        if (!executionInterrupted)
        {
            // The arrest happens only if the NPC is still marked and is not demesne military. The
            // activity counts as successful either way once the joint step was not interrupted.
            if (CriminalityManager.instance.GetNPCsMarkedForArresting().Contains(initiatorNPC) && !initiatorNPC.worldNPC.IsMilitaryOfDemesne())
            {
                CriminalityManager.instance.ArrestNPC(initiatorNPC);
            }
            executedSuccessfuly = true;
        }

        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
