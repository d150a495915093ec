using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using static GOAPPlanner;

//Activity that reserves a partner
//Meant to be used by initiator of cooperative activities
public class ACReservePartner : AICooperativeActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// No sound data or equipment; this step only holds the initiator until a partner arrives.
    /// </summary>
    public ACReservePartner(AIAgent agent) : base(agent, null, null, "")
    {
        this.weight = 1;
        requiresProfession = false;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override void OnPenalize(ActivityPlanStep activityPlanStep)
    {
    }

    /// <summary>
    /// Searches upward for the next cooperative edge and copies its partner so this reservation
    /// targets the same agent.
    /// </summary>
    public override GOAPEdge CalculateContextAsInitiator(GOAPNode node)
    {
        //get the next cooperative action, only passing as initiator if the next cooperative action is the direct follow up
        GOAPEdge nextEdge = node.parentEdge;
        while (!(nextEdge.activity is AICooperativeActivity))
        {
            nextEdge = nextEdge.parentNode.parentEdge;
            // The root node has an edge with no activity, marking the end of the plan.
            if (nextEdge.activity == null)
            {
                //reached agent node, no more actions
                return null;
            }
        }
        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, nextEdge.cooperativePartner, null);
    }

    public override GOAPEdge CalculateContextAsCooperator(GOAPNode node)
    {
        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
    }

    /// <summary>
    /// Partner search is delegated to the first cooperative step still in the plan; with none, no
    /// partner and priority zero are returned.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0f;

        ActivityPlanStep nextCooperativeActivityStep = null;
        foreach (ActivityPlanStep activityStep in AIAgent.CAPlan)
        {
            if (activityStep.activity is AICooperativeActivity)
            {
                nextCooperativeActivityStep = activityStep;
                break;
            }
        }

        if (nextCooperativeActivityStep != null)
        {
            if (nextCooperativeActivityStep.activity is AICooperativeActivity nextCooperativeActivity)
            {
                nextCooperativeActivity.FindPartnerAsInitiator(out finalAgent, out finalPriority);
            }
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int currentPos = AIAgent.GetPosInGrid();
        // Meeting spots are shuffled nearby empty cells, with the agent's own cell put first so it
        // is tried before the others.
        List<IAITargetable> emptyLocationTargetables = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(currentPos);

        //randomize
        Utils.RandomizeList(emptyLocationTargetables);

        //set first element to be the origin
        emptyLocationTargetables.Insert(0, WorldManager.instance.mapData[currentPos.x, currentPos.y].locationTargetable);

        return emptyLocationTargetables;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return WaitForPartner();

        // Fails if the wait timed out, the reservation was dropped meanwhile, or the step was
        // interrupted.
        if (partnerArrived == false || AIAgent.reservedPartner == null || executionInterrupted == true)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The partner that arrives second finds the other waiting at once: it stays on this step
        // for one more frame, so that the one waiting sees it arrive before it moves on.
        yield return 0;
        executedSuccessfuly = true;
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
