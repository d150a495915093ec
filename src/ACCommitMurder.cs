/*
 * Shared cooperative murder logic, where subclasses decide how the initiator plans. The side with
 * a cooperative partner does the killing. The other side builds its edge at its occupied
 * targetable. Targets come from the initiator's execution target or from the partner's position.
 * Execution waits for the partner, turns toward them and runs timed with them. On success the
 * killing side calls OnMurderSuccessful, then damages the partner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AI activity type. Kills the cooperative partner at the partner's location
/// </summary>
public abstract class ACCommitMurder : AICooperativeActivity
{
    /// <summary>
    /// Damage type passed to ReceiveDamage; the assassination subclass overrides it.
    /// </summary>
    protected virtual AIAgentDamageType damageType => AIAgentDamageType.Murder;

    public ACCommitMurder(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
    : base(aiAgent, sfxData, bonusEquipments, "")
    {
        // Base time that CalculateTargetTime scales at execution.
        baseExecutionTime = 900;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override string GetActivityGerund()
    {
        // The side whose plan step has no cooperative partner is the one receiving damage; it
        // shows the ACRestToHeal gerund instead.
        if(AIAgent.CAPlanStep != null && AIAgent.CAPlanStep.cooperativePartner == null)
        {
            return LocalizationManager.GetActivityGerund("ACRestToHeal");
        }

        return LocalizationManager.GetDisplayName(GenericActivityGerund.CommitingMurder);
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // The cooperator's edge targets its currently occupied targetable, with no resources and
        // no partner.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, this.stateEffects, this.statePreconditions, node, weight, AIAgent.occupiedTargetable, null);
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        FindPartnerAsInitiatorByPlanReservation(out finalAgent, out finalPriority);
    }

    /// <summary>
    /// Takes the execution target from its own plan step first. Failing that, it uses the reserving
    /// partner's current step if that step runs the same activity. Otherwise it uses the first
    /// matching step in the partner's plan.
    /// </summary>
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        IAITargetable partnerTargetable;
        partnerTargetable = AIAgent.CAPlanStep.executionTarget;

        if (partnerTargetable == null)
        {
            if(AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
            {
                partnerTargetable = AIAgent.reservedByPartner.CAPlanStep.executionTarget;
            } else
            {
                foreach(ActivityPlanStep planStep in AIAgent.reservedByPartner.CAPlan)
                {
                    if(planStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
                    {
                        partnerTargetable = planStep.executionTarget;
                        break;
                    }
                }
            }
        }

        // With a target, the side with a partner gets the location targetables at each of that
        // target's access points, nearest first; the other side gets the target itself.
        if (partnerTargetable != null)
        {
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                List<IAITargetable> locationTargetables = new List<IAITargetable>();
                foreach (AccessPoint accessPoint in partnerTargetable.GetAccessPoints(AIAgent.GetPosInGrid(), AIAgent))
                {
                    locationTargetables.Add(WorldManager.instance.mapData[accessPoint.x, accessPoint.y].locationTargetable);
                }
                if (locationTargetables.Count == 0)
                {
                    return null;
                }
                return SortTargetsByDistance(locationTargetables, AIAgent.GetPosInGrid());
            } else
            {
                return new List<IAITargetable>() { partnerTargetable };
            }
        } else
        {
            //no target was set by the initiator, so a location targetable must be searched or the current one is returned
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                // Without a target, the side with a partner searches location targetables around
                // the reserving partner's cell; the other side stays on its current cell.
                Vector3Int pos = AIAgent.reservedByPartner.GetPosInGrid();
                List<IAITargetable> locationTargetables = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(pos);
                if (locationTargetables.Count == 0)
                {
                    return null;
                }
                return SortTargetsByDistance(locationTargetables, AIAgent.GetPosInGrid());
            }
            else
            {
                Vector3Int pos = AIAgent.GetPosInGrid();
                return new List<IAITargetable>() { WorldManager.instance.mapData[pos.x, pos.y].locationTargetable };
            }
        }
    }

    protected abstract void OnMurderSuccessful();

    protected override IEnumerator ExecuteActivitySteps()
    {
        if(AIAgent.CAPlanStep.cooperativePartner != null)
        {
            //reserver and executer needs to leave their targetable pos so that targetable is empty and appears on the cooperation data list
            AIAgent.LeaveTargetable();        
        }

        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();

        // Ends as a failure if the partner did not arrive, the reservation is gone, or execution
        // was interrupted.
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Rotation happens only when not occupying a targetable. The agent faces the partner's
        // targetable rotate positions, or else the partner's cell.
        if (AIAgent.occupiedTargetable == null)
        {
            if (AIAgent.reservedPartner.occupiedTargetable != null)
            {
                AIAgent.AIAgentType.RotateToPositionIdle(AIAgent.GetPosInGrid(), AIAgent.reservedPartner.occupiedTargetable.GetRotateToPosInGrid());
            }
            else
            {
                AIAgent.AIAgentType.RotateToPositionIdle(AIAgent.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
            }
        }

        // The flag tells whether this agent is the side with a partner.
        yield return ExecuteForTimeWithPartner(AIAgent.CAPlanStep.cooperativePartner != null);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                // The subclass hook runs before the damage is applied.
                OnMurderSuccessful();
                AIAgent.CAPlanStep.cooperativePartner.ReceiveDamage(666, damageType);
            }
        }

        // Elapsed time is reset after the timed phase, whether or not it was interrupted; the
        // early exit above skips this.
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

    public override bool CareForNoAccessPointFound(IAITargetable target)
    {
        return false;
    }
}
