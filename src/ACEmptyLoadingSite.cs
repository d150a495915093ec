/*
 * Collects resources flagged as invalid at a loading site. Planning is skipped while the agent
 * holds any unblocked resource. Otherwise the first loading site in activityTargets that reports
 * invalid content becomes the edge target, with that content as both consumption and production.
 * Execution uses the planned consume target, waits the transaction time and processes the agent's
 * reserved resources, while GetExecutionCost replays the plan step's consumption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACEmptyLoadingSite : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    public ACEmptyLoadingSite(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_emptyLoadingSite", true, true);
        weight = 1;
        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingThings);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        var targetStructure = targetable as Structure;

        return targetStructure != null && targetStructure.GetStructureBehavior() is StructureBehavior.LoadingSiteBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var agentInventory = AIAgent.GetInventory();
        // Any unblocked unit in the agent's inventory prevents planning, so this activity only
        // starts when nothing is unblocked there.
        foreach(var resourceContent in agentInventory.GetExistingResourceContent())
        {
            if(resourceContent.Value.GetUnblockedAmount() > 0)
            {
                return null;
            }
        }

        // Sites are checked in list order and the first one with invalid content wins; no distance
        // is compared.
        foreach (var target in activityTargets)
        {
            var targetStructure = target as Structure;

            if (targetStructure != null)
            {
                var structureBehavior = targetStructure.GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior;
                if (structureBehavior != null)
                {
                    if (structureBehavior.HasInvalidContent())
                    {
                        var invalidResources = structureBehavior.GetInvalidContent();

                        List<ResourceCostTuple> invalidResourceSet = new List<ResourceCostTuple>();

                        foreach (var resource in invalidResources)
                        {
                            invalidResourceSet.Add(new ResourceCostTuple(resource.Key, resource.Value));
                        }

                        // The invalid set is passed as both consumption and production, whereas
                        // ACEat passes null for production.
                        return new GOAPPlanner.GOAPEdge(this, target, invalidResourceSet, invalidResourceSet, stateEffects, statePreconditions, node, weight);
                    }
                }
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Targets come only from the consume target recorded on the plan step. Equals(null) also
        // catches a destroyed Unity object.
        if (this.AIAgent.CAPlanStep.consumeTarget != null && !this.AIAgent.CAPlanStep.consumeTarget.Equals(null) && this.AIAgent.CAPlanStep.consumeTarget as IAITargetable != null)
        {
            List<IAITargetable> targets = new List<IAITargetable>();
            targets.Add(this.AIAgent.CAPlanStep.consumeTarget as IAITargetable);
            return targets;
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        float executionTimeExtra = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTimeExtra);

        // Only an uninterrupted run processes the reserved resources, and the transaction result
        // decides success.
        if(!IsExecutionInterrupted())
        {
            var resourcesToStore = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToStore);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    /// <summary>
    /// Rebuilds the cost from the consumption recorded on the current plan step.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> executionCost = new List<ResourceCostTuple>();

        foreach(var consumption in AIAgent.CAPlanStep.consumption)
        {
            executionCost.Add(new ResourceCostTuple(consumption.Key, consumption.Value));
        }

        return executionCost;
    }
}
