/*
 * Provides a shared cooperative activity for picking up another NPC, plus two subclasses: one for
 * fainted NPCs and one abstract class for criminals. The shared execution waits for the partner,
 * turns to face them unless this agent is fainted, works for the computed time alongside them, and
 * on success calls the OnPickup hook. For a fainted NPC, the fainted agent is the initiator and
 * asks the other members of its organization in turn. Any conscious member who is not in jail can
 * cooperate. In both subclasses the partner search reuses the cooperativePartner stored on the
 * plan step for this activity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACPickupNPC : AICooperativeActivity
{
    protected ACPickupNPC(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment, "")
    {
        weight = 4;
        baseExecutionTime = 10f;
        // A profession is not required, so any agent can take part.
        requiresProfession = false;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected by this check.
        return false;
    }

    /// <summary>
    /// This is a hook that does nothing by default. It runs only after an uninterrupted execution,
    /// before executedSuccessfuly is set.
    /// </summary>
    protected virtual void OnPickup()
    {
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // targetTime is set before the wait for the partner.
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (AIAgent.reservedPartner == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;
        // A fainted agent does not turn toward its partner.
        if (!AIAgent.isFainted)
            representedActiveNPC.RotateToPositionIdle(representedActiveNPC.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });

        yield return ExecuteForTimeWithPartner();
        if (!executionInterrupted)
        {
            OnPickup();
            executedSuccessfuly = true;
        }
        // The time counter is reset after the timed run whether or not it was interrupted. The
        // early failure paths return without resetting it.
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

public class ACPickupFaintedNPC : ACPickupNPC
{
    public ACPickupFaintedNPC(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_faintedPickedUp");
    }

    public override string GetActivityGerund()
    {
        // A current step with no cooperative partner belongs to the agent doing the pickup, which
        // shows the pickup gerund. The fainted initiator, whose step names a partner, and an agent
        // with no step both show ACRemainFainted.
        if (AIAgent.CAPlanStep != null && AIAgent.CAPlanStep.cooperativePartner == null)
            return LocalizationManager.GetActivityGerund(nameof(ACPickupFaintedNPC));
        return LocalizationManager.GetActivityGerund("ACRemainFainted");
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC representedNPC = AIAgent.AIAgentType as ActiveNPC;
        
        // Only a fainted agent that is not in jail can start the pickup.
        if (!AIAgent.isFainted || representedNPC.IsInJail())
            return null;

        foreach (ActiveNPC member in representedNPC.GetActiveOrganization().GetActiveMembers())
        {
            // Members are asked in the order the organization lists them, and the first other
            // member who accepts becomes the partner. The priority value is discarded.
            if (member != representedNPC && member.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: member.AIAgent);
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC representedNPC = AIAgent.AIAgentType as ActiveNPC;
        // The cooperator must be conscious and not in jail.
        if (AIAgent.isFainted || representedNPC.IsInJail())
            return null;

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0f;

        ActivityPlanStep planStep = null;
        // The current step is checked first, then the plan in order, to find the step for this
        // activity.
        if (AIAgent.CAPlanStep.activity == this)
            planStep = AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep activityPlanStep in AIAgent.CAPlan)
            {
                if (activityPlanStep.activity == this)
                {
                    planStep = activityPlanStep;
                    break;
                }
            }
        }
        if (planStep != null)
        {
            AIAgent chosenAgent = planStep.cooperativePartner;
            // If the stored partner refuses, finalAgent stays null, but finalPriority keeps the
            // value that TestCooperativePriority wrote.
            if (chosenAgent != null && chosenAgent.TestCooperativePriority(AIAgent.currentGoal, this, out finalPriority, AIAgent))
                finalAgent = chosenAgent;
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // With no reserved partner there are no targets.
        if (AIAgent.reservedPartner == null)
            return null;

        // The fainted initiator, whose step names a partner, stays on its own tile. The cooperator
        // gets the locations around the partner, sorted nearest first.
        if (AIAgent.CAPlanStep.cooperativePartner != null)
        {
            Vector3Int pos = AIAgent.GetPosInGrid();
            List<IAITargetable> targets = new List<IAITargetable>();
            targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            return targets;
        }

        Vector3Int partnerPos = AIAgent.reservedPartner.GetPosInGrid();
        return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(partnerPos), AIAgent.GetPosInGrid(), 0f);
    }
}


public abstract class ACPickupCriminal : ACPickupNPC
{
    public ACPickupCriminal(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment)
    {

    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0f;

        ActivityPlanStep planStep = null;
        // A step is chosen by its activity, so the partner planned for this activity is used.
        if (AIAgent.CAPlanStep.activity == this)
            planStep = AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep activityPlanStep in AIAgent.CAPlan)
            {
                if (activityPlanStep.activity == this)
                {
                    planStep = activityPlanStep;
                    break;
                }
            }
        }
        if (planStep != null)
        {
            AIAgent chosenAgent = planStep.cooperativePartner;
            // finalAgent is set only when the planned partner accepts. finalPriority still
            // receives the value that TestCooperativePriority wrote.
            if (chosenAgent != null && chosenAgent.TestCooperativePriority(AIAgent.currentGoal, this, out finalPriority, AIAgent))
                finalAgent = chosenAgent;
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        if (AIAgent.reservedPartner == null)
            return null;
        
        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;

        // An NPC that can be leashed and is not in jail gets the locations around its partner,
        // nearest first. Any other NPC stays on its own tile.
        if (GRelocateCriminalToExecution.CanLeashCriminal(representedActiveNPC) && !representedActiveNPC.IsInJail())
        {
            Vector3Int partnerPos = AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(partnerPos), AIAgent.GetPosInGrid(), 0f);
        }
        else
        {
            Vector3Int pos = AIAgent.GetPosInGrid();
            List<IAITargetable> targets = new List<IAITargetable>();
            targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            return targets;
        }
    }
}
