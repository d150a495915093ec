/*
 * Plants decorative pots, and only DaffodilPot and LilliePot structures are targets. Planning
 * succeeds when any pot can be planted and IsOrHasPlannedReservers(AIAgent) is false for it.
 * Target listing applies the same filter and returns the pots nearest first. Execution waits a
 * fixed time and then calls Plant on the pot's behavior.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPlantDecorativePlant : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public ACPlantDecorativePlant(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_plantDecorativePlant", true, true);
        weight = 2;
    }
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if(structure != null)
        {
            if(structure.GetStructureAsset().structureName == StructureName.DaffodilPot || structure.GetStructureAsset().structureName == StructureName.LilliePot)
            {
                return true;
            }
            
        }
        return false;
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if(activityTargets.Count == 0)
        {
            return null;
        }

        // Overwrites activityTargets with the sorted list, so the stored order changes as a side
        // effect. Since the edge carries no target, the sort only sets the order of the checks
        // below.
        activityTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid(), 0);

        for(int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            // The cast assumes every pot has a DecorativePlantBehavior, and plantBehavior is used
            // without a null check.
            StructureBehavior.DecorativePlantBehavior plantBehavior = structure.GetStructureBehavior() as StructureBehavior.DecorativePlantBehavior;
            if (plantBehavior.CanBePlanted() && !structure.IsOrHasPlannedReservers(AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validPositions = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            StructureBehavior.DecorativePlantBehavior plantBehavior = structure.GetStructureBehavior() as StructureBehavior.DecorativePlantBehavior;
            // Applies the same two conditions as TryCalculateContext, in the opposite order.
            if (!structure.IsOrHasPlannedReservers(AIAgent) && plantBehavior.CanBePlanted())
            {
                validPositions.Add(activityTargets[i]);
            }
        }

        if(validPositions.Count == 0)
        {
            return null;
        }

        // Returns the surviving pots sorted nearest first.
        return AIActivity.SortTargetsByDistance(validPositions, AIAgent.posInGrid, 0f);
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        StructureBehavior.DecorativePlantBehavior planterBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.DecorativePlantBehavior;
        
        // The fixed duration of 1000 bypasses baseExecutionTime and CalculateTargetTime, unlike
        // crop planting.
        float timeToExe = 1000;
        yield return ExecuteForTime(timeToExe, true, showBar: true);

        // Plant runs only if the wait was not interrupted. CanBePlanted is not checked again
        // before the wait.
        if (!executionInterrupted)
        {
            planterBehavior.Plant();
            executedSuccessfuly = true;
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        //we reserve the entire planterbox because the npc will still need to move inside the planter box to do this activity.
        return true;
    }
}
