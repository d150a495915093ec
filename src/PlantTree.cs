/*
 * Shared base for tree planting. It limits targets to tree spots, runs the timed planting and
 * supplies grid helpers that subclasses use to rank spots into rows. treeToPlant either names one
 * species or is Undefined. When it is Undefined, a random non-fruit species is picked at planting
 * time and spots in tree-planting zones are excluded. The row helpers inspect the neighbouring
 * tiles along the x axis in WorldManager's map data, comparing structures, blueprints, zones and
 * planned planting reservations.
 */
using System.Collections;
using System.Collections.Generic;
using StructureBehavior;
using UnityEngine;
using ZoneBehaviors;
using static GOAPPlanner;

public abstract class PlantTree : AIActivity
{
    protected TreeName treeToPlant;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    /// <summary>
    /// Targets are grouped by chunk, and subclasses read them through activityChunkTargets.
    /// </summary>
    public override bool UseChunkedActivities => true;

    public PlantTree(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, TreeName treeToPlant) : base(aiAgent, sfxData, bonusEquipments, treeToPlant.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.treeToPlant = treeToPlant;
        AddStateEffect("NPC_plantTree" + treeToPlant.ToString(), true, true);
        weight = 2;
        requiresProfession = false;
        // Fixed base duration, later scaled by CalculateTargetTime.
        baseExecutionTime = 1000f;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    public override string GetActivityGerund()
    {
        if (treeToPlant == TreeName.Undefined)
        {
            return LocalizationManager.GetActivityGerund("ACPlantTree");
        }

        return LocalizationManager.GetDisplayName(GenericActivityGerund.Planting) + " " + LocalizationManager.GetDisplayName(treeToPlant);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure s && s.GetStructureAsset().structureName == StructureName.TreeSpot)
        {
            // A spot is rejected only when no species is set and its zone behaviour is an
            // ITreePlantingZone; spots with no zone are accepted.
            if (!(treeToPlant == TreeName.Undefined && s.GetOwningZone()?.GetZoneBehaviour() is ITreePlantingZone))
            {
                return true;
            }
        }

        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// True when the tile is a same-zone tree spot already holding treeToPlant, or one reserved by
    /// an ACPlantTree planting the same species; only ACPlantTree reservations count. Positions off
    /// the map return false.
    /// </summary>
    protected bool HasSameTree(Vector3Int pos, Zone zone)
    {
        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            Structure s = WorldManager.instance.mapData[pos.x, pos.y].structure;
            Zone z = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (s != null && s.GetStructureAsset().structureName == StructureName.TreeSpot)
            {
                if (s.GetStructureBehavior() is TreeBehavior tb && z == zone)
                {
                    TreeAsset asset = tb.GetTreeAsset();
                    if (asset != null && asset.treeName == treeToPlant)
                    {
                        return true;
                    }

                    foreach (ReserverWithActivity reserver in s.GetCurrentAndPlannedReserversWithActivity())
                    {
                        if (reserver.activity is ACPlantTree planting && planting.treeToPlant == treeToPlant)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    protected bool IsContinueLineTarget(Vector3Int pos)
    {
        // pos is read without a bounds check, so it must be a map tile, such as a target's own
        // position.
        Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
        // Checking left or right for same tree species at start of a line
        return HasSameTree(pos + new Vector3Int(1, 0, 0), zone) || HasSameTree(pos + new Vector3Int(-1, 0, 0), zone);
    }

    /// <summary>
    /// Counts both built tree spots and tree-spot blueprints, so planned spots already extend a
    /// row.
    /// </summary>
    protected bool IsSoilAndSameZone(Vector3Int pos, Zone zone)
    {
        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            Structure s = WorldManager.instance.mapData[pos.x, pos.y].structure;
            Blueprint b = WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint;
            Zone z = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (z == zone)
            {
                if ((s != null && s.GetStructureAsset().structureName == StructureName.TreeSpot) ||
                    (b != null && ((StructureAsset)b.GetBuildableObjectAsset()).structureName == StructureName.TreeSpot))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Planted means a tree spot whose TreeBehavior says it can no longer be planted; zones are not
    /// compared here.
    /// </summary>
    protected bool IsPlantedSoil(Vector3Int pos)
    {
        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            Structure s = WorldManager.instance.mapData[pos.x, pos.y].structure;
            if (s != null && s.GetStructureAsset().structureName == StructureName.TreeSpot)
            {
                if (s.GetStructureBehavior() is TreeBehavior tb && !tb.CanBePlanted())
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected bool IsStartNeWLineTarget(Vector3Int pos)
    {
        Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
        // Checking left or right for non-planted soil OR previously planted one
        return (!IsSoilAndSameZone(pos + new Vector3Int(1, 0, 0), zone) && !IsPlantedSoil(pos + new Vector3Int(-1, 0, 0))) ||
            (!IsSoilAndSameZone(pos + new Vector3Int(-1, 0, 0), zone) && !IsPlantedSoil(pos + new Vector3Int(1, 0, 0)));
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure s = activityExecutionTarget as Structure;
        TreeBehavior tb = s.GetStructureBehavior() as TreeBehavior;
        // The spot may have been planted since it was chosen, so the run fails without spending
        // time.
        if (!tb.CanBePlanted())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Apply time
        float targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime);

        if (!IsExecutionInterrupted())
        {
            TreeName selection = treeToPlant;
            // Loops until it has a defined species and, when picking at random, one that is not a
            // fruit tree.
            while (selection == TreeName.Undefined || (treeToPlant == TreeName.Undefined && BuildManager.instance.GetTreeAsset(selection).IsFruitTree()))
            {
                // TreeName values are formed as 1 << index, and Range excludes its upper bound.
                // With five enum values, rndIndex runs from 1 to 4 and selection is 2, 4, 8 or 16.
                int rndIndex = UnityEngine.Random.Range(1, System.Enum.GetValues(typeof(TreeName)).Length);
                selection = (TreeName)(1 << rndIndex);
            }
            tb.SetTreeTypeAndGrowthLvl(selection, false, 0);
            // Farmland zones keep a per-species count of planted trees.
            if (s.GetOwningZone()?.GetZoneBehaviour() is FarmlandBehavior fb)
            {
                fb.IncrementTotalTreesPlanted(selection);
            }

        }

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }
    }

}
