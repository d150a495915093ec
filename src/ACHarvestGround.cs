/*
 * Digs a resource out of digsite tiles. Each target's GroundTargetable is read from WorldManager's
 * mapData at the target's grid position, and the scans cover allChunkedTargets. With no demand,
 * planning offers a state-only edge as soon as any ground can eventually yield the resource. With
 * demand, it sums the amounts of ground that can be harvested now and offers an edge producing
 * that total. Target search puts ground that is ready first and ground that is only eventually
 * harvestable second, each group sorted by distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using StructureBehavior;

public class ACHarvestGround : AIActivity
{
    private ResourceName resourceName;

    public override bool UseChunkedActivities { get { return true; } }

    public ACHarvestGround(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName resourceName, float executionTime) : base(aiAgent, sfxData, bonusEquipments, resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.resourceName = resourceName;
        AddProduceStateEffect(resourceName);
        resourcesProduced.Add(resourceName);
        weight = 3;
        requiresProfession = false;
        // The caller sets the dig time; it is not taken from a recipe.
        baseExecutionTime = executionTime;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Digging) +" " + LocalizationManager.GetDisplayName(resourceName);
    }
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        return structure != null && structure.GetStructureAsset().structureName == StructureName.Digsite;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if(allChunkedTargets.Count == 0)
        {
            return null;
        }
        int wantedProduction = 0;
        int totalClay = 0;

        if (node.GetResourceFlow().ContainsKey(resourceName))
            wantedProduction = node.GetResourceFlow()[resourceName].GetMaximumDemand();

        var mapData = WorldManager.instance.mapData;
        // With zero demand, only the existence of eventually harvestable ground matters, and the
        // first such tile returns an edge without production.
        if (wantedProduction == 0)
        {
            foreach (var chunk in allChunkedTargets)
            {
                foreach (var target in chunk.Value)
                {
                    Vector3Int position = target.GetPosInGrid();
                    GroundTargetable ground = mapData[position.x, position.y].groundTargetable;
                    if (ground.CanHarvestEventually(resourceName))
                    {
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
                    }
                }
            }
            return null;
        }
        else
        {
            foreach (var chunk in allChunkedTargets)
            {
                foreach (var target in chunk.Value)
                {
                    Vector3Int position = target.GetPosInGrid();
                    GroundTargetable ground = mapData[position.x, position.y].groundTargetable;
                    if (ground.CanHarvest(resourceName))
                    {
                        // The amount added comes from GetClayAmount, whatever resourceName is.
                        totalClay += ground.GetClayAmount();
                    }
                    // Once demand is met, this break stops adding only within the current chunk.
                    if (totalClay >= wantedProduction)
                    {
                        break;
                    }
                }
            }
        }
        if (totalClay == 0)
        {
            return null;
        }

        // The transaction has no cost; only its production list goes into the edge.
        ActivityTransaction production = new ActivityTransaction(null, new List<ResourceCostTuple>() { new ResourceCostTuple(resourceName, totalClay) });
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, production.production, stateEffects, statePreconditions, node, weight);
    }


    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (allChunkedTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> validTargets = new List<IAITargetable>();
        // Tiles that can be harvested eventually but not now go here so they can be ordered after
        // the ready ones.
        List<IAITargetable> clayAlmostEmptyTarget = new List<IAITargetable>();
        var mapData = WorldManager.instance.mapData;
        foreach (var chunk in allChunkedTargets)
        {
            foreach (var target in chunk.Value)
            {
                Vector3Int position = target.GetPosInGrid();
                GroundTargetable ground = mapData[position.x, position.y].groundTargetable;
                if (ground.CanHarvestEventually(resourceName))
                {
                    if (ground.CanHarvest(resourceName))
                    {
                        validTargets.Add(target);
                    }
                    else
                    {
                        clayAlmostEmptyTarget.Add(target);
                    }
                }
            }
        }
        if (validTargets.Count == 0 && clayAlmostEmptyTarget.Count == 0)
        {
            return null;
        }
        // For example, ready tiles at distances 5 and 2 and a not-yet-ready tile at distance 1
        // give the order 2, 5, 1.
        List<IAITargetable> sortedList = AIActivity.SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
        sortedList.AddRange(AIActivity.SortTargetsByDistance(clayAlmostEmptyTarget, AIAgent.GetPosInGrid()));
        return sortedList;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var mapData = WorldManager.instance.mapData;
        Vector3Int position = activityExecutionTarget.GetPosInGrid();
        GroundTargetable loc = mapData[position.x, position.y].groundTargetable;
        // If the ground can no longer yield the resource, execution ends without setting
        // executedSuccessfuly.
        if (!loc.CanHarvestEventually(resourceName))
        {
            yield break;
        }
        float effectiveExecutionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(effectiveExecutionTime, true);
        if (!IsExecutionInterrupted())
        {
            List<ResourceCostTuple> production = null;
            // Checked again after the wait, because the ground may have been used up while
            // digging.
            if (!loc.CanHarvestEventually(resourceName))
            {
                executedSuccessfuly = false;
                yield break;
            }
            // HarvestGround's result goes straight to the agent and the run counts as successful.
            production = loc.HarvestGround();
            AIAgent.ProcessProduction(production, activityExecutionTarget);
            executedSuccessfuly = true;
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
