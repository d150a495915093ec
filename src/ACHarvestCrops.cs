/*
 * Harvests crops from plant structures: tended ones on farming spots and trellises, or wild ones
 * on small homegrowing pots and wild plants. The first constructor accepts a list of crops and
 * tags the activity with a harvest state effect. The second accepts a single crop and takes its
 * produced resources from that crop's harvest recipe. Planning and target search both scan the
 * chunked targets for PlantBehavior plants that can be harvested and whose crop is in the list.
 * Execution waits for the recipe time, harvests, hands the output to the agent and removes wild
 * plants afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using StructureBehavior;

public class ACHarvestCrops : AIActivity
{
    /// <summary>
    /// Crops this activity may take; a plant whose crop is not listed is ignored even when it is
    /// ripe.
    /// </summary>
    private List<CropName> harvestableCrops;
    private bool isWild;

    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override bool UseChunkedActivities { get { return true; } }

    public ACHarvestCrops(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, string nameSuffix, List<CropName> harvestableCrops, bool isWild, bool requireProfession, NPCProfessionName professionName = NPCProfessionName.Undefined) : base(aiAgent, sfxData, bonusEquipments, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        // The state effect depends on isWild, so wild and tended harvesting satisfy different
        // planner states.
        if (isWild)
        {
            AddStateEffect("NPC_harvestWildCrops", true, true);
        }
        else
        {
            AddStateEffect("NPC_harvestCrops", true, true);
        }
        this.harvestableCrops = harvestableCrops;
        this.isWild = isWild;
        weight = 2;
        requiredProfession = professionName;
        requiresProfession = requireProfession;
        baseExecutionTime = 1800;
    }

    /// <summary>
    /// This constructor uses the crop's name as the name suffix and gets its production from the
    /// crop's harvest recipe; it adds no state effect and sets weight 3 instead of 2.
    /// </summary>
    public ACHarvestCrops(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, CropName harvestableCrops, bool isWild, bool requireProfession, NPCProfessionName professionName = NPCProfessionName.Undefined) : base(aiAgent, sfxData, bonusEquipments, harvestableCrops.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.harvestableCrops = new List<CropName>() { harvestableCrops };
        var recipe = BuildManager.instance.GetCropAsset(harvestableCrops).harvestRecipe;
        ProcessRecipe(recipe);
        this.isWild = isWild;
        weight = 3;
        requiredProfession = professionName;
        requiresProfession = requireProfession;
        baseExecutionTime = 1800;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Wild harvesting accepts only SmallHomegrowingPot and WildPlant structures, and tended
        // harvesting accepts only FarmingSpot and Trellis, so a single instance never mixes the
        // two groups.
        if (isWild)
        {
            if (structure != null && (structure.GetStructureAsset().structureName == StructureName.SmallHomegrowingPot || structure.GetStructureAsset().structureName == StructureName.WildPlant))
            {
                return true;
            }
        }
        else
        {
            if (structure != null && (structure.GetStructureAsset().structureName == StructureName.FarmingSpot || structure.GetStructureAsset().structureName == StructureName.Trellis))
            {
                return true;
            }
        }
        return false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityChunkTargets.Count == 0)
        {
            return null;
        }
        bool hasAvailable = false;
        foreach (var chunk in activityChunkTargets)
        {
            for (int i = 0; i < chunk.Value.Count; i++)
            {
                // Every chunk target is cast to Structure and its behavior to PlantBehavior, so
                // targets must have passed ValidateTargetable.
                PlantBehavior structureBehavior = (chunk.Value[i] as Structure).GetStructureBehavior() as PlantBehavior;
                // Finding one ripe listed crop is enough; break only ends the current chunk's
                // loop, but hasAvailable stays true.
                if (structureBehavior.GetCropAsset()  != null && structureBehavior.CanBeHarvested() && harvestableCrops.Contains(structureBehavior.GetCropAsset().cropName))
                {
                    hasAvailable = true;
                    break;
                }
            }
        }
        if (!hasAvailable)
        {
            return null;
        }

        // The edge carries no production list, so the planner sees only the state effects of this
        // activity.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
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
        List<IAITargetable> validTargets = new List<IAITargetable>();
        foreach (var chunk in activityChunkTargets)
        {
            for (int i = 0; i < chunk.Value.Count; i++)
            {
                // The cast assumptions are the same as in TryCalculateContext, but here every ripe
                // listed plant is collected rather than just the first.
                PlantBehavior structureBehavior = (chunk.Value[i] as Structure).GetStructureBehavior() as PlantBehavior;

                if (structureBehavior.CanBeHarvested() && harvestableCrops.Contains(structureBehavior.GetCropAsset().cropName))
                {
                    validTargets.Add(chunk.Value[i]);
                }
            }
        }
        if (validTargets.Count == 0)
        {
            return null;
        }
        return AIActivity.SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        PlantBehavior structureBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as PlantBehavior;
        // Ripeness is checked again on arrival, because the plant may have been harvested or
        // changed since it was chosen.
        if (!structureBehavior.CanBeHarvested())
        {
            executedSuccessfuly = false;
            yield break;
        }
        // Uses the crop's harvest recipe time when one exists, otherwise baseExecutionTime (1800),
        // and passes either value through CalculateTargetTime.
        float effectiveExecutionTime = CalculateTargetTime(structureBehavior.GetCropAsset().harvestRecipe != null ? structureBehavior.GetCropAsset().harvestRecipe.recipeTimeTotalInSeconds : baseExecutionTime);
        yield return ExecuteForTime(effectiveExecutionTime);
        if (!IsExecutionInterrupted())
        {
            // Harvest can return null, in which case nothing is passed to the agent.
            var production = structureBehavior.Harvest();
            if (production != null)
            {
                AIAgent.ProcessProduction(production, activityExecutionTarget);
            }
            // A wild plant's parent structure is removed from the map at its grid position once it
            // has been harvested.
            if(structureBehavior.GetParent().GetStructureAsset().structureName == StructureName.WildPlant)
            {
                StructureAsset.RemoveFromList(new List<Vector3Int>() { structureBehavior.GetParent().GetPosInGrid() });
            }
        }
        // Not interrupted gives success; interrupted on a plant that cannot be planted also gives
        // success; interrupted on a plantable plant gives failure.
        if (!executionInterrupted || !structureBehavior.CanBePlanted())
        {
            executedSuccessfuly = true;
        }
        else
        {
            executedSuccessfuly = false;
        }
    }
}
