/*
 * Plans and runs making a resource at a grinding stone by an agent with the blacksmithing
 * profession. Unlike the anvil, the planner edge carries the recipe's consumption and production,
 * and a finished run hands the production to the agent through ProcessProduction. The stone is
 * toggled on for the timed work and off afterward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCraftWithGrindingStone : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private ResourceName craftedResource;

    /// <summary>
    /// Only entry 0 of recipe.production is read here, so the recipe must have one.
    /// </summary>
    public ACCraftWithGrindingStone(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString())
    {
        craftedResource = recipe.production[0].first.resourceName;
        ProcessRecipe(recipe);

        weight = 2;
        requiredProfession = NPCProfessionName.Blacksmithing;
        requiresProfession = true;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(craftedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.GrindingStone)
        {
            return true;
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {        
        // Any grinding stone makes the edge possible. No stone is bound to the edge;
        // TryGetValidTargets offers every stone, nearest first.
        if (activityTargets.Count == 0)
        {
            return null;
        }
        return new GOAPPlanner.GOAPEdge(
                                    this,
                                    AIAgent,
                                    transaction.consumption,
                                    transaction.production,
                                    stateEffects,
                                    statePreconditions,
                                    node,
                                    weight: weight);
    }
    /// <summary>
    /// There is no cost per target; consumption travels only on the planner edge.
    /// </summary>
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
        return SortTargetsByDistance(activityTargets, AIAgent.posInGrid);
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;        

        StructureBehavior.GrindingStoneBehavior structureBehavior = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.GrindingStoneBehavior;
        // Toggle(false) follows the timed run on every path, including an interruption, so the
        // stone is not left running.
        structureBehavior.Toggle(true);

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, storeTimeInTarget: false, executingSFXOverride: null, showBar: true);
        // An interrupted run leaves executedSuccessfuly unchanged. Otherwise the flag reflects
        // whether the agent accepted the production.
        if (!IsExecutionInterrupted())
        {
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
        }
        structureBehavior.Toggle(false);        
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
