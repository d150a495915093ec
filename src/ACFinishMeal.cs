/*
 * An AI activity in which an NPC that carries cooked food finishes it at a cooking table, and the
 * carried amount is credited to the agent as production. Planning picks the nearest cooking table
 * for which IsOrHasPlannedReservers is false for this agent. Execution switches the table on and
 * runs a timed bar whose length grows with the carried amount. If the bar completes, the carried
 * resource goes through ProcessProduction, and the carried count is cleared only when that
 * succeeds. The table is switched back off once the run ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACFinishMeal : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

    public ACFinishMeal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, int weight) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_finishCraftMeal", true, true);
        // The MakeMeal recipe goes through ProcessRecipe, but execution builds its reward from the
        // NPC's carried resource and amount, not from this recipe's output.
        this.ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["MakeMeal"]);
        this.weight = weight;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        Structure s = targetable as Structure;
        return s != null && s.GetStructureAsset().structureName == StructureName.CookingTable;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        // Tables are scanned nearest first, and the first one that is not reserved by or planned
        // for another agent wins. If no table qualifies, the planner gets no edge.
        List<IAITargetable> sortedTargets = SortTargetsByDistance(this.activityTargets, this.AIAgent.GetPosInGrid());
        IAITargetable preferedTarget = null;
        foreach (var st in sortedTargets) {
            if (!st.IsOrHasPlannedReservers(this.AIAgent)) {
                preferedTarget = st;
                break;
            }
        }

        if (preferedTarget == null) {
            return null;
        }

        // The edge has null cost and null production, so the planner sees no resource flow for
        // this step.
        return new GOAPPlanner.GOAPEdge(this, preferedTarget, null, null, this.stateEffects, this.statePreconditions, node, this.weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        return this.activityTargets.Count == 0 ? null : SortTargetsByDistance(this.activityTargets, this.AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps() {
        StructureBehavior.InteractiveStructureBehavior cookingTableBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.InteractiveStructureBehavior;
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        // A carried amount of zero counts as an error, and the activity fails before the table is
        // ever switched on.
        if (npc.carriedCookedResourceAmount == 0) {
            Logger.LogAllError("Bad cooked resource amount");
            this.executedSuccessfuly = false;
            yield break;
        }

        cookingTableBehavior.ToggleActiveState(true);
        // The base execution time is multiplied by the carried amount before CalculateTargetTime
        // adjusts it. For example, a base of 10 with 3 carried units passes in 30.
        float targetTime = this.CalculateTargetTime(this.baseExecutionTime * npc.carriedCookedResourceAmount);
        yield return base.ExecuteForTime(targetTime, storeTimeInTarget: false, null, showBar: true);

        if (!this.IsExecutionInterrupted()) {
            var reward = new List<ResourceCostTuple> { new ResourceCostTuple(npc.carriedCookedResource, npc.carriedCookedResourceAmount) };
            this.executedSuccessfuly = this.AIAgent.ProcessProduction(reward, this.activityExecutionTarget);
            // A failed ProcessProduction leaves the carried count unchanged, so the NPC still
            // holds the food.
            if (this.executedSuccessfuly) {
                npc.carriedCookedResourceAmount = 0;
            }
        }
        else {
            this.executedSuccessfuly = false;
        }
        
        // This line runs after both a completed and an interrupted run, so the table is switched
        // off in either case.
        cookingTableBehavior.ToggleActiveState(false);
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }
}
