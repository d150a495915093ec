/*
 * Plans and runs smithing at an anvil by an agent with the blacksmithing profession, turning the
 * recipe's first cost resource into its first production resource. The planner edge carries no
 * resources and no target. Execution only drives the anvil's working state for the computed time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCraftWithAnvil : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private ResourceName usedResource;
    private ResourceName producedSmithedResource;

    /// <summary>
    /// Reads entry 0 of both recipe.cost and recipe.production, so the recipe needs at least one of
    /// each.
    /// </summary>
    public ACCraftWithAnvil(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString())
    {
        usedResource = recipe.cost[0].first.resourceName;
        producedSmithedResource = recipe.production[0].first.resourceName;
        ProcessRecipe(recipe);

        weight = 2;
        requiredProfession = NPCProfessionName.Blacksmithing;
        requiresProfession = true;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Smithing) + " " + LocalizationManager.GetDisplayName(producedSmithedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.Anvil)
        {
            return true;
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Any registered anvil is enough. The edge has null consumption and production, so
        // planning moves no resources.
        if (activityTargets.Count == 0)
        {
            return null;
        }
        return new GOAPPlanner.GOAPEdge(
                                    this,
                                    AIAgent,
                                    null,
                                    null,
                                    stateEffects,
                                    statePreconditions,
                                    node,
                                    weight: weight);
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
        // Every anvil is a valid target, nearest first.
        return SortTargetsByDistance(activityTargets, AIAgent.posInGrid);
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;        

        StructureBehavior.AnvilBehavior structureBehavior = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.AnvilBehavior;
        // The anvil is told which resource is being worked. StopWorking follows the timed run even
        // when the run was interrupted.
        structureBehavior.StartWorking(usedResource);

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, storeTimeInTarget: false, executingSFXOverride: null, showBar: true);
        structureBehavior.StopWorking();
        // Success is set only for an uninterrupted run; otherwise executedSuccessfuly is left
        // unchanged here.
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }  
    }
    /// <summary>
    /// True: the anvil's access points are reserved while this activity runs.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
