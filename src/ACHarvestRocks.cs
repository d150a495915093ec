/*
 * Removes structures of one given type and yields that structure's salvage recipe output. The
 * constructor runs the salvage recipe through ProcessRecipe, and the resulting transaction
 * supplies the planner edge whenever any chunk targets exist. Every chunk target is a valid
 * target, sorted nearest first. Execution waits, removes the object through its own asset and
 * gives the agent the transaction multiplied by a random factor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using StructureBehavior;
using ZoneBehaviors;

public class ACHarvestRocks : AIActivity
{
    private StructureName structureName;

    public override bool UseChunkedActivities { get { return true; } }

    private Vector2Int minMaxProductionCount;

    public ACHarvestRocks(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, StructureName structureName) : base(aiAgent, sfxData, bonusEquipments, structureName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.structureName = structureName;
        // The salvage recipe is read from the structure asset library entry for this structure
        // type.
        ProcessRecipe(BuildManager.instance.structureAssetLibrary[structureName].salvageRecipe);
        weight = 2;
        requiresProfession = false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Harvesting) + " " + LocalizationManager.GetDisplayName(structureName);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool rockFound = false;
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == structureName)
        {
            rockFound = true;
        }
        return rockFound;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityChunkTargets.Count == 0)
        {
            return null;
        }
        // The only condition is that chunk targets exist; the edge offers the single, unmultiplied
        // transaction production.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, transaction.production, stateEffects, statePreconditions, node, weight);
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
            // No per-target filter is applied, because ValidateTargetable already restricts
            // targets to the given structure type.
            validTargets.AddRange(chunk.Value);
        }
        return AIActivity.SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        float effectiveExecutionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(effectiveExecutionTime, false);
        if (!executionInterrupted)
        {
            // The target must implement IBuildableObject; it is removed through its own asset
            // before production is granted.
            IBuildableObject buildable = activityExecutionTarget as IBuildableObject;
            buildable.GetBuildableObjectAsset().RemoveObject(buildable);
            // Unity's integer Random.Range excludes its upper bound, so with randomResultFactor 3
            // the multiplier is 1, 2 or 3.
            var production = ActivityTransaction.GetMultipliedTransaction(transaction, Random.Range(1, randomResultFactor + 1)).production;
            AIAgent.ProcessProduction(production, activityExecutionTarget);
            executedSuccessfuly = true;
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
