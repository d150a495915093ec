/*
 * Plants one crop type into planters of a configured structure name. Planning needs the current
 * season to be among the crop's plantable seasons and at least one target that can be planted.
 * Targets are split by soil quality, within tolerance of the best plantable soil or below it. Each
 * half is then split by row layout: planters that continue a horizontal run of the same crop,
 * planters that start a new run at a row edge, and all others. The six groups are concatenated,
 * each sorted by distance. Execution waits for a timed step and then sets the crop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class ACPlantCrop : AIActivity
{
    private CropName cropToPlant;
    private CropAsset cropAsset;
    StructureName structureName;
    /// <summary>
    /// True for non-wild crops. When false, the best-quality scan is skipped and the threshold
    /// becomes 0 minus the tolerance.
    /// </summary>
    bool useSoilQuality;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    /// <summary>
    /// The crop name serves as the name suffix and builds the effect key, so a crop named X yields
    /// "NPC_plant" + "X". The activity also requires the given profession.
    /// </summary>
    public ACPlantCrop(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, CropName cropName, StructureName structureName, NPCProfessionName professionName) : base(aiAgent, sfxData, bonusEquipments, cropName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        cropToPlant = cropName;
        this.structureName = structureName;
        AddStateEffect("NPC_plant" + cropName.ToString(), true, true);
        // Cached so that the season check in TryCalculateContext can use it.
        cropAsset = BuildManager.instance.GetCropAsset(cropName);
        
        weight = 2;
        requiredProfession = professionName;
        requiresProfession = true;
        // Used as the minimum time passed to CalculateTargetTime during execution.
        baseExecutionTime = 500;
        useSoilQuality = !(BuildManager.instance.GetCropAsset(cropName).isWild);
    }
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure planterBox = targetable as Structure;

        // Only structures whose asset name equals the configured structureName are targets, so a
        // planter of another type is ignored.
        if (planterBox != null && planterBox.GetStructureAsset().structureName == structureName)
        {
            return true;
        }

        return false;
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        //we reserve the entire planterbox because the npc will still need to move inside the planter box to do this activity.
        return true;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Planting) + " " +LocalizationManager.GetDisplayName(cropToPlant);
    }
    /// <summary>
    /// True when pos is inside the map and holds a planter of this type with a PlantBehavior in the
    /// given zone. That planter must either already carry this crop or have a current or planned
    /// reserver running ACPlantCrop for the same crop.
    /// </summary>
    private bool HasSameSoil(Vector3Int pos, Zone zone)
    {
        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            Structure structure = WorldManager.instance.mapData[pos.x, pos.y].structure;
            Zone posZone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (structure != null && structure.GetStructureAsset().structureName == structureName)
            {
                StructureBehavior.PlantBehavior planterBehavior = structure.GetStructureBehavior() as StructureBehavior.PlantBehavior;
                if(planterBehavior != null)
                {
                    if(posZone == zone)
                    {
                        CropAsset structureCropAsset = planterBehavior.GetCropAsset();
                        //already planted
                        if (structureCropAsset != null && structureCropAsset.cropName == cropToPlant)
                        {
                            return true;
                        }
                        else
                        {
                            // Counting planned plantings lets a row be continued before its
                            // neighbour has actually been planted.
                            List<ReserverWithActivity> reservers = structure.GetCurrentAndPlannedReserversWithActivity();
                            foreach(ReserverWithActivity reserver in reservers)
                            {
                                ACPlantCrop planCrop = reserver.activity as ACPlantCrop;
                                if(planCrop != null)
                                {
                                    if(planCrop.cropToPlant == cropToPlant)
                                    {
                                        return true;
                                    }
                                }
                            }
                            //targeted by plan
                        }
                    }
                }
            }
           
        }
        return false;
    }
    /// <summary>
    /// Only the left and right neighbours (x minus 1 and x plus 1) are checked, using the zone of
    /// pos itself. For example, a planter at (5,2) whose neighbour (4,2) holds this crop in the
    /// same zone counts as continuing a line.
    /// </summary>
    private bool IsContinueLineTarget(Vector3Int pos)
    {
        Zone posZone = WorldManager.instance.mapData[pos.x, pos.y].zone;
        return HasSameSoil(pos + new Vector3Int(1,0,0), posZone) || HasSameSoil(pos + new Vector3Int(-1, 0, 0), posZone);
    }
    /// <summary>
    /// Besides built planters, a blueprint of the same structure counts, so planters that are
    /// planned but unbuilt still extend a row.
    /// </summary>
    private bool IsSoilAndSameZone(Vector3Int pos, Zone zone)
    {
        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            Structure structure = WorldManager.instance.mapData[pos.x, pos.y].structure;
            Blueprint blueprint = WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint;
            if(WorldManager.instance.mapData[pos.x, pos.y].zone == zone)
            {
                if ((structure != null && structure.GetStructureAsset().structureName == structureName) || blueprint != null && ((StructureAsset)blueprint.GetBuildableObjectAsset()).structureName == structureName)
                {
                    return true;
                }
            }
            
        }
        return false;
    }
    /// <summary>
    /// True for any planter of this type that can no longer be planted, whatever crop it holds.
    /// </summary>
    private bool IsPlantedSoil(Vector3Int pos)
    {
        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            Structure structure = WorldManager.instance.mapData[pos.x, pos.y].structure;
            if (structure != null && structure.GetStructureAsset().structureName == structureName)
            {
                StructureBehavior.PlantBehavior planterBehavior = structure.GetStructureBehavior() as StructureBehavior.PlantBehavior;
                if(planterBehavior != null)
                {
                    if (!planterBehavior.CanBePlanted())
                    {
                        return true;
                    }
                }
            }

        }
        return false;
    }
    /// <summary>
    /// True when one side has no same-zone planter or blueprint, so pos sits at a row edge, and the
    /// opposite side is not planted. For example, at (5,2), if (6,2) is empty ground and (4,2) can
    /// still be planted, pos is the right end of an unplanted run.
    /// </summary>
    private bool IsStartNewLineTarget(Vector3Int pos)
    {
        Zone posZone = WorldManager.instance.mapData[pos.x, pos.y].zone;
        return (!IsSoilAndSameZone(pos + new Vector3Int(1, 0, 0), posZone) && !IsPlantedSoil(pos + new Vector3Int(-1, 0, 0))) ||
            (!IsSoilAndSameZone(pos + new Vector3Int(-1, 0, 0), posZone) && !IsPlantedSoil(pos + new Vector3Int(1, 0, 0)));
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Seasons are combined as bit flags. A zero AND means the current season is not one of the
        // crop's plantable seasons.
        if ((GameManager.instance.GetCurrentSeasonName() & cropAsset.GetPlantableSeasons()) == 0)
        {
            return null;
        }

        if (activityTargets.Count == 0)
        {
            return null;
        }

        bool hasValidPlant = false;

        // The loop stops at the first plantable planter. The casts rely on every target being a
        // Structure with a PlantBehavior.
        for(int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.PlantBehavior planterBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.PlantBehavior;
            if (planterBehavior.CanBePlanted())
            {
                hasValidPlant = true;
                break;
            }
        }

        if (!hasValidPlant)
        {
            return null;
        }

        // The edge carries no target; the planter is chosen later in TryGetValidTargets.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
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

        List<IAITargetable> validPositionsPriorityA = new List<IAITargetable>(); //plant continue lines first
        List<IAITargetable> validPositionsPriorityB = new List<IAITargetable>(); //start new lines
        List<IAITargetable> validPositionsPriorityC = new List<IAITargetable>(); //others

        List<IAITargetable> validPositionsPriorityD = new List<IAITargetable>(); // continue lines but invalid soil quality
        List<IAITargetable> validPositionsPriorityE = new List<IAITargetable>(); // new lines but invalid soil quality
        List<IAITargetable> validPositionsPriorityF = new List<IAITargetable>(); // others but invalid soil quality

        // Holds the best soil quality among plantable targets only, so planters that are already
        // planted do not raise the bar.
        float highestSoilQuality = 0;

        if (useSoilQuality)
        {
            for (int i = 0; i < activityTargets.Count; i++)
            {
                StructureBehavior.PlantBehavior planterBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.PlantBehavior;
                if (planterBehavior.CanBePlanted())
                {
                    Vector3Int pos = activityTargets[i].GetPosInGrid();
                    float soilQuality = WeatherManager.instance.GetSoilQualityAtPos(pos);
                    if (soilQuality > highestSoilQuality)
                    {
                        highestSoilQuality = soilQuality;
                    }
                }
            }
        }
        

        // Tolerance is cropSoilPenalty times the acceptable percentage. For example, with a best
        // quality of 0.8, a penalty of 0.5 and 0.2 acceptable, the tolerance is 0.1 and the
        // threshold 0.7. A planter at 0.75 then goes to groups A to C, and one at 0.6 to groups D
        // to F.
        float qualityDifferenceAcceptable = WeatherManager.instance.soilQualityData.cropSoilPenalty * WeatherManager.instance.soilQualityData.soilQualityDifferencePercentageAcceptableForPlanting;
        highestSoilQuality -= qualityDifferenceAcceptable;

        for(int i = 0; i < activityTargets.Count; i++)
        {
            Vector3Int pos = activityTargets[i].GetPosInGrid();
            StructureBehavior.PlantBehavior planterBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.PlantBehavior;
            if (planterBehavior.CanBePlanted())
            {
                if (WeatherManager.instance.GetSoilQualityAtPos(pos) >= highestSoilQuality)
                {
                    // The continue check runs before the new-line check, so a planter that meets
                    // both goes to the continue group.
                    if(IsContinueLineTarget(pos))
                    {
                        validPositionsPriorityA.Add(activityTargets[i]);
                    } else if (IsStartNewLineTarget(pos))
                    {
                        validPositionsPriorityB.Add(activityTargets[i]);
                    } else
                    {
                        validPositionsPriorityC.Add(activityTargets[i]);
                    }
                } else
                {
                    if (IsContinueLineTarget(pos))
                    {
                        validPositionsPriorityD.Add(activityTargets[i]);
                    }
                    else if (IsStartNewLineTarget(pos))
                    {
                        validPositionsPriorityE.Add(activityTargets[i]);
                    }
                    else
                    {
                        validPositionsPriorityF.Add(activityTargets[i]);
                    }
                }
            }
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        // The concatenation order puts every good-soil group before any poor-soil group, with the
        // nearest targets first within each group.
        validTargets.AddRange(AIActivity.SortTargetsByDistance(validPositionsPriorityA, AIAgent.posInGrid, 0f));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(validPositionsPriorityB, AIAgent.posInGrid, 0f));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(validPositionsPriorityC, AIAgent.posInGrid, 0f));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(validPositionsPriorityD, AIAgent.posInGrid, 0f));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(validPositionsPriorityE, AIAgent.posInGrid, 0f));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(validPositionsPriorityF, AIAgent.posInGrid, 0f));

        // Returns null rather than an empty list when nothing is plantable.
        if(validTargets.Count == 0)
        {
            return null;
        }

        return validTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.PlantBehavior planterBehavior = structure.GetStructureBehavior() as StructureBehavior.PlantBehavior;
        // Plantability is checked again at execution, because the planter's state may differ from
        // what it was at planning.
        if (!planterBehavior.CanBePlanted())
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        float minTime = baseExecutionTime;

        // CalculateTargetTime derives the actual duration from the 500 base time.
        float timeToExe = CalculateTargetTime(minTime);
        yield return ExecuteForTime(timeToExe, true, showBar: true);

        if (!IsExecutionInterrupted())
        {
            
            // Wild crops start at growth level 1 and others at 0.
            if(BuildManager.instance.GetCropAsset(cropToPlant).isWild)
            {
                planterBehavior.SetPlantTypeAndGrowthLevel(cropToPlant, 1);
            } else
            {
                planterBehavior.SetPlantTypeAndGrowthLevel(cropToPlant, 0);
            }
        }

        if (!executionInterrupted)
        {
            // Success is set only when the timed step was not interrupted; otherwise
            // executedSuccessfuly is left as it was.
            executedSuccessfuly = true;
        }
    }

}
