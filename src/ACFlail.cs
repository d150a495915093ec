/*
 * An AI activity in which an NPC with the Farming profession flails a crop at a flailing spot. The
 * recipe cost is checked against the spot's inventory, and the recipe production goes to the
 * agent. Planning picks the nearest unreserved spot whose inventory has the required cost free.
 * Outside a GFinishFlailing goal, it can fall back to the nearest unreserved spot that holds
 * nothing at all. Execution first caches the spot's FlailingSpotBehavior, then runs a timed bar
 * with four checkpoints (0.2, 0.4, 0.6, 0.8), and each checkpoint calls Work on that behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using StructureBehavior;
using UnityEngine;

public class ACFlail : AIActivity
{
    /// <summary>
    /// Holds the resource of the recipe's first cost entry. It is used only to name the grain in
    /// the activity gerund.
    /// </summary>
    private ResourceName grainResourceName;
    private ActiveNPC npc;
    /// <summary>
    /// This field is assigned at the start of ExecuteActivitySteps, and Work reads it. The
    /// checkpoints therefore depend on execution having started first.
    /// </summary>
    private FlailingSpotBehavior spotBehavior;

    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

    public ACFlail(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName cropResourceName, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, cropResourceName.ToString(), Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_flail", true, true);
        this.grainResourceName = recipe.cost[0].first.resourceName;
        ProcessRecipe(recipe);
        this.weight = 4;
        this.requiredProfession = NPCProfessionName.Farming;
        this.requiresProfession = true;
        this.checkpoints = new List<Tuple<float, CheckpointAction>>() {
            new Tuple<float, CheckpointAction>(0.2f, Work),
            new Tuple<float, CheckpointAction>(0.4f, Work),
            new Tuple<float, CheckpointAction>(0.6f, Work),
            new Tuple<float, CheckpointAction>(0.8f, Work),
        };
    }

    public override string GetActivityGerund() {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Flailing) + " " + LocalizationManager.GetDisplayName(this.grainResourceName);
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        bool isValid = false;
        Structure s = targetable as Structure;
        if (s != null && s.GetStructureAsset().structureName == StructureName.FlailingSpot) {
            isValid = true;
        }
        return isValid;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        if (this.activityTargets.Count == 0) {
            return null;
        }

        List<IAITargetable> sortedTargets = SortTargetsByDistance(this.activityTargets, this.AIAgent.GetPosInGrid());
        // The same required-cost list is used both to test each spot's free inventory and as the
        // cost placed on the edge.
        List<ResourceCostTuple> requiredCost = DeepCopyConsumption();
        IAITargetable preferedTarget = null;
        // When the goal is to finish flailing, only a spot that already holds the full free cost
        // qualifies. An empty spot is not accepted here.
        if (node.GetGoal() is GFinishFlailing) {
            foreach (var st in sortedTargets) {
                if (!st.IsOrHasPlannedReservers(this.AIAgent) &&
                    st.GetInventory().HasFreeAmountOfResources(requiredCost)) {
                    preferedTarget = st;
                    break;
                }
            }
        }
        else {
            foreach (var st in sortedTargets) {
                if (!st.IsOrHasPlannedReservers(this.AIAgent) &&
                    st.GetInventory().HasFreeAmountOfResources(requiredCost)) {
                    preferedTarget = st;
                    break;
                }
            }

            // This is the fallback when no spot has the cost free: take the nearest unreserved
            // spot whose inventory has no content at all. For example, if spots at 2 and 5 tiles
            // both lack enough grain, the 2-tile spot is chosen only if it is empty, and otherwise
            // the 5-tile spot is chosen if that one is empty.
            if (preferedTarget == null) {
                foreach (var st in sortedTargets) {
                    if (!st.IsOrHasPlannedReservers(this.AIAgent) &&
                        st.GetInventory().GetExistingResourceContent().Count == 0) {
                        preferedTarget = st;
                        break;
                    }
                }
            }
        }
        
        if (preferedTarget == null) {
            return null;
        }

        // Unlike the meal activity, this edge carries both the required cost and the recipe
        // production.
        return new GOAPPlanner.GOAPEdge(this, preferedTarget, requiredCost, this.transaction.production, this.stateEffects, this.statePreconditions, node, this.weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return this.transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        return GetValidTargetByPlannedTarget();
    }

    protected override IEnumerator ExecuteActivitySteps() {
        this.npc = this.AIAgent.AIAgentType as ActiveNPC;
        this.spotBehavior = (this.activityExecutionTarget as Structure).GetStructureBehavior() as FlailingSpotBehavior;
        float targetTime = this.CalculateTargetTime(this.baseExecutionTime);
        yield return base.ExecuteForTime(targetTime, storeTimeInTarget: true, null, showBar: true);
        // Success is set from the result of ProcessProduction.
        if (!this.executionInterrupted) {
            // An interrupted run grants no production and leaves executedSuccessfuly at whatever
            // value it already had.
            this.executedSuccessfuly = this.AIAgent.ProcessProduction(this.transaction.production, this.activityExecutionTarget);
        }
    }

    /// <summary>
    /// This is the checkpoint handler. It forwards each checkpoint to the spot behaviour cached
    /// during execution.
    /// </summary>
    public void Work() {
        this.spotBehavior.Work();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return true;
    }
}
