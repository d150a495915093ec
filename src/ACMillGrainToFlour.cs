/*
 * A Milling-profession NPC turns grain into flour at a windmill, using the MakeFlour recipe.
 * Planning picks a windmill whose inventory can cover the recipe cost. Execution switches the mill
 * on, occupies it and waits the target time. If not interrupted, it hands the production to the
 * agent. The mill is then switched off and released.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACMillGrainToFlour : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACMillGrainToFlour(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The recipe fills the transaction whose consumption GetExecutionCost returns and whose
        // production is granted at the end.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["MakeFlour"]);
        weight = 2;
        requiredProfession = NPCProfessionName.Milling;
        requiresProfession = true;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool res = false;
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.Windmill) {
            res = true;
        }

        return res;
    }

    /// <summary>
    /// Works on a deep copy of the consumption, so the helper can adjust the costs through ref
    /// without touching the shared transaction. The adjusted costs then go into the edge.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0) {
            return null;
        }

        List<ResourceCostTuple> availableCost = DeepCopyConsumption();
        IAITargetable target = TryGetBestTargetByInventoryWithoutReservers(activityTargets, ref availableCost, node);
        if (target != null) {
            return new GOAPPlanner.GOAPEdge(this, target, availableCost, transaction.production, stateEffects, statePreconditions, node, weight);
        }
        return null;

    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0) {
            return null;
        }

        // Targets are not filtered here, only ordered nearest-first from the agent's grid
        // position.
        return SortTargetsByDistance(activityTargets, this.AIAgent.posInGrid);
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        // The cast requires the executing agent to be an NPC.
        ActiveNPC activeNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.MillBehavior millBehavior = structure.GetStructureBehavior() as StructureBehavior.MillBehavior;

        millBehavior.Toggle(true);
        AIAgent.OccupyTargetable(activityExecutionTarget, true);

        float targetTime = CalculateTargetTime(baseExecutionTime);
        // Mill flour
        yield return ExecuteForTime(targetTime, true, null, true);

        if (!executionInterrupted) {
            timePassed = 0.0f;
            // Success depends on whether the production could actually be processed, not only on
            // finishing the wait.
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
        }

        // The mill is switched off and left on both the interrupted and finished paths.
        millBehavior.Toggle(false);
        AIAgent.LeaveTargetable();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
