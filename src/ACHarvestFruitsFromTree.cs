/*
 * Harvests a single fruit resource from tree spots. Planning adds up the fruit that matching trees
 * could yield, stopping early once node demand is reached, and offers an edge that produces that
 * total. Target search lists trees that grow this fruit and have some on the ground or on the
 * tree, nearest first. When the NPC_harvestedFruits state is involved, trees in zones whose
 * production tracker lists this fruit among its priorities are skipped in both passes. Execution
 * waits for the tree's fruit recipe time, harvests fully and passes the result to the agent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using StructureBehavior;
using ZoneBehaviors;

public class ACHarvestFruitsFromTree : AIActivity
{
    /// <summary>
    /// The only resource this activity produces; it also appears in the name suffix, the gerund and
    /// every tree check.
    /// </summary>
    private ResourceName fruit;

    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override bool UseChunkedActivities { get { return true; } }

    public ACHarvestFruitsFromTree(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName fruitName) : base(aiAgent, sfxData, bonusEquipments, fruitName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        fruit = fruitName;
        // Registers the fruit both as a produce state effect and in resourcesProduced.
        AddProduceStateEffect(fruit); 
        resourcesProduced.Add(fruit);
        weight = 2;
        requiresProfession = false;
        baseExecutionTime = 1800;
        AddStateEffect("NPC_harvestedFruits", true, true);
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Harvesting) + " " + LocalizationManager.GetDisplayName(fruit);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool treeFound = false;
        Structure structure = targetable as Structure;
        
        if(structure!=null && structure.GetStructureAsset().structureName == StructureName.TreeSpot)
        {
            treeFound = true;
        }
        return treeFound;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if(activityChunkTargets.Count == 0)
        {
            return null;
        }
        int wantedProduction = 0;
        // With no resource flow for the fruit, wantedProduction stays 0, so the check below is met
        // by the first tree with fruit.
        if (node.HasResourceInResourceFlow(fruit))
            wantedProduction = node.GetResourceFlow()[fruit].GetMaximumDemand();

        // Planning reads this state from the node being expanded, while TryGetValidTargets reads
        // it from the agent's current goal.
        bool hasHarvestFruitsState = node.GetStateDefinition().ContainsKey("NPC_harvestedFruits");
        int totalFruitsCount = 0;
        foreach (var chunk in activityChunkTargets)
        {
            for (int i = 0; i < chunk.Value.Count; i++)
            {
                Structure structure = chunk.Value[i] as Structure;
                if (hasHarvestFruitsState)
                {
                    // A structure with no owning zone yields null through ?. and is therefore
                    // never skipped.
                    IResourceProductionZone productionZone = structure.GetOwningZone()?.GetZoneBehaviour() as IResourceProductionZone;
                    if (productionZone != null && productionZone.GetProductionTracker().GetResourcePriorities().ContainsKey(fruit))
                    {
                        continue;
                    }
                }
                TreeBehavior structureBehavior = structure.GetStructureBehavior() as TreeBehavior;
                if (structureBehavior.ProducesFruits(fruit))
                {
                    if (structureBehavior.HasFruitsOnGround() || structureBehavior.HasFruitsOnTree())
                    {
                        ResourceCostTuple fruitResource = structureBehavior.GetResourcesFromHarvestingFruits();
                        if (fruitResource != null)
                        {
                            totalFruitsCount += fruitResource.second;
                        }
                        // For example, demand 10 and trees yielding 4, 4 and 4 give totals 4, 8,
                        // then 12, where the loop over this chunk stops; the edge then offers 12.
                        if (totalFruitsCount >= wantedProduction)
                        {
                            break;
                        }
                    }
                }
            }
        }

        if (totalFruitsCount > 0)
        {
            // The edge's production is the counted total, which can be more than the demand, as in
            // the example above.
            List<ResourceCostTuple> production = new List<ResourceCostTuple>() {  new ResourceCostTuple(fruit, totalFruitsCount) };
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, production, stateEffects, statePreconditions, node, weight);
        }
        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityChunkTargets.Count == 0)
        {
            return null;
        }
        // Same zone-skipping rule as in planning, but keyed on the agent's current goal.
        bool hasHarvestFruitsState = AIAgent.currentGoal.HasGoalState("NPC_harvestedFruits");
        List<IAITargetable> validTargets = new List<IAITargetable>();
        foreach (var chunk in activityChunkTargets)
        {
            for (int i = 0; i < chunk.Value.Count; i++)
            {
                Structure structure = chunk.Value[i] as Structure;
                if (hasHarvestFruitsState)
                {
                    IResourceProductionZone productionZone = structure.GetOwningZone()?.GetZoneBehaviour() as IResourceProductionZone;
                    if (productionZone != null && productionZone.GetProductionTracker().GetResourcePriorities().ContainsKey(fruit))
                    {
                        continue;
                    }
                }
                TreeBehavior structureBehavior = structure.GetStructureBehavior() as TreeBehavior;
                if (structureBehavior.ProducesFruits(fruit))
                {
                    if (structureBehavior.HasFruitsOnGround() || structureBehavior.HasFruitsOnTree())
                    {
                        validTargets.Add(chunk.Value[i]);
                    }
                }
            }
        }
        if (validTargets.Count == 0)
        {
            return null;
        }
        // Trees are returned nearest first to the agent's grid position; an empty result becomes
        // null.
        return AIActivity.SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        TreeBehavior structureBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as TreeBehavior;
      
        // The tree's fruit harvest recipe sets the time when it exists, otherwise
        // baseExecutionTime (1800).
        float effectiveExecutionTime = CalculateTargetTime(structureBehavior.GetTreeAsset().fruitHarvestRecipe != null ? structureBehavior.GetTreeAsset().fruitHarvestRecipe.recipeTimeTotalInSeconds : baseExecutionTime) ;
        yield return ExecuteForTime(effectiveExecutionTime, false);
        if (!IsExecutionInterrupted())
        {
            // HarvestFruitsFully returns a single tuple, which is wrapped in a list for
            // ProcessProduction.
            ResourceCostTuple production = structureBehavior.HarvestFruitsFully();
            if (production != null)
            {
                List<ResourceCostTuple> resource = new List<ResourceCostTuple>() { production };
                AIAgent.ProcessProduction(resource, activityExecutionTarget);
            }
        }
        // An interrupted run leaves executedSuccessfuly unchanged.
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
