/*
 * Lets an NPC pick up a corpse by starting to drag it, while two subclasses decide which corpses
 * qualify. In both subclasses, TryCalculateContext takes the nearest corpse that is allowed burial
 * and for which IsOrHasPlannedReservers(AIAgent) is false, and puts it on the edge as the target.
 * TryGetValidTargets later reads that target back from the plan step that holds this activity.
 * Execution succeeds when dragging starts.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public abstract class ACPickupNPCCorpse : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACPickupNPCCorpse(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        // Declares the NPCCorpse resource as an uncountable state effect of this activity.
        AddUncountableResourceStateEffect(ResourceName.NPCCorpse, true);

        weight = 4;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACPickupNPCCorpse");
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;
        // The current plan step is checked first, then the rest of the plan in order, and the
        // first step holding this activity is used.
        if(AIAgent.CAPlanStep.activity == this)
        {
            planStep = AIAgent.CAPlanStep;
        } else
        {
            foreach (ActivityPlanStep nextPlanStep in AIAgent.CAPlan)
            {
                if (nextPlanStep.activity == this)
                {
                    planStep = nextPlanStep;
                    break;
                }
            }
        }

        if(planStep != null)
        {
            IAITargetable target = planStep.executionTarget;
            // The Equals(null) test also catches a target that is a destroyed Unity object, which
            // a plain null check does not.
            if (target != null && !target.Equals(null))
            {
                List<IAITargetable> validTargets = new List<IAITargetable>();
                validTargets.Add(target);
                return validTargets;
            }
        }
        // Returns null when no plan step holds this activity or its target is gone, rather than an
        // empty list.
        return null;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // A target that is not draggable leaves executedSuccessfuly unchanged.
        IAIDraggable draggable = activityExecutionTarget as IAIDraggable;
        if (draggable != null)
        {
            if (AIAgent.StartDraggingObject(draggable))
            {
                executedSuccessfuly = true;
            }
            else
            {
                executedSuccessfuly = false;
            }
        }
        // The coroutine ends right after the drag attempt, with no timed wait.
        yield break;
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
public class ACPickupFamilyNPCCorpse : ACPickupNPCCorpse
{
    public ACPickupFamilyNPCCorpse(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Corpse corpse = targetable as Corpse;
        // Only corpses whose agent type is NPC enter activityTargets for this variant.
        return corpse != null && corpse.agentType == AgentType.NPC;
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if(activityTargets.Count == 0)
        {
            return null;
        }

        // Candidates are sorted by distance from the agent, so the first one that passes the
        // checks is also the nearest.
        List<IAITargetable> targets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid(), 0f);
        foreach(IAITargetable target in targets)
        {
            // The cast relies on ValidateTargetable having admitted only Corpse objects.
            Corpse corpse = target as Corpse;
            if(!corpse.IsOrHasPlannedReservers(AIAgent) && corpse.IsAllowedToBeBuried())
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, corpse);
            }
        }

        return null;
    }

}
public class ACPickupNonFamilyNPCCorpse : ACPickupNPCCorpse
{
    public ACPickupNonFamilyNPCCorpse(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
    }
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Rejects every target, so activityTargets stays empty. This variant draws its candidates
        // from CorpseManager's unowned NPC corpses instead.
        return false;
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization priorityOrg = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        

        // The manager's collection is copied into a new list before sorting.
        List<IAITargetable> targets = SortTargetsByDistance(new List<IAITargetable>(CorpseManager.instance.unownedNPCCorpses), AIAgent.GetPosInGrid(), 0f);
        foreach(IAITargetable target in targets)
        {
            Corpse corpse = target as Corpse;
            if (!corpse.IsOrHasPlannedReservers(AIAgent) && corpse.IsAllowedToBeBuried())
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, corpse);
            }
        }

        return null;
    }
}
