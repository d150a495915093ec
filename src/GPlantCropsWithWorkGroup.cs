using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Work-group version of GPlantCrops. The priority rules are the same, but this class reports them
/// through CalculatePriorityByWorkGroup for the group assigned by order.
/// </summary>
public class GPlantCropsWithWorkGroup : GWorkGroupGoal
{
    CropAsset cropAsset;
    CropName crop;

    public override AIGoalGroup GoalGroup => AIGoalGroup.FarmFieldWork;

    /// <summary>
    /// Reservations here are kept separately from the plain GPlantCrops goal on the same zone and
    /// crop.
    /// </summary>
    List<AIAgent> reservers = new List<AIAgent>();

    public GPlantCropsWithWorkGroup(Zone zone, CropName crop, WorkGroupName order) : base(zone, order)
    {
        this.crop = crop;
        cropAsset = BuildManager.instance.GetCropAsset(crop);

        // This uses the same goal name and goal state as GPlantCrops, so both resolve to the same
        // planting action.
        goalName = "GPlantCrops" + crop.ToString();
        AddGoalState("NPC_plant" + crop.ToString(), true, true);
        speechBubbleIcon = cropAsset.menuSprite;
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }

    //Decides how important this goal is based on the NPCs weights, the goal group priority, and the current state of the world

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        // Seasons are bit flags. The goal only applies while the current season is one of the
        // crop's plantable seasons.
        if ((GameManager.instance.GetCurrentSeasonName() & cropAsset.GetPlantableSeasons()) != 0)
        {
            ZoneBehaviors.ISoilPlantingZone soilPlantingZone = zone.GetZoneBehaviour() as ZoneBehaviors.ISoilPlantingZone;
            if (soilPlantingZone == null)
            {
                return -1;
            }
            if (soilPlantingZone.IsOverPlantingLimit())
            {
                return -1;
            }

            // The reserver count is added into the ratio so that assigned planting counts as
            // already done.
            float currentRatio = soilPlantingZone.GetCropAmountToTotalRatio(crop, reservers.Count);
            float targetRatio = soilPlantingZone.GetCropTargetRatio(crop);
            // A zero target excludes the crop and also guards the division by targetRatio below.
            if (targetRatio == 0)
            {
                return -1;
            }

            var nextSeason = WorldTime.GetNextSeasonOfYearAsName(GameManager.instance.GetWorldTime());
            // If next season is not plantable, the crop's full growing time has to fit into the
            // minutes left in this season.
            if ((cropAsset.plantableSeasons & nextSeason) == 0)
            {
                uint minutesToEndOfSeason = WorldTime.GetMinutesToEndOfSeason(GameManager.instance.GetWorldTime());
                if (cropAsset.GetFullGrowingTimeInMinutes() > minutesToEndOfSeason)
                {
                    return -1; // Crop will not mature before end of season
                }
            }

            if (currentRatio < targetRatio)
            {
                // Under target, the bonus scales with the shortfall. For example, current 0.2 and
                // target 0.4 give base + 0.5 * range.
                return AIGoalPriorities.basePriorities["GPlantCrops"] + AIGoalPriorities.dynamicRanges["GPlantCrops"] * (1 - (currentRatio / targetRatio));
            }
            else if (currentRatio == targetRatio)
            {
                return AIGoalPriorities.basePriorities["GPlantCrops"];
            }
            else
            {
                // Over target, the penalty scales with how far the share sits between the target
                // and 1.
                return AIGoalPriorities.basePriorities["GPlantCrops"] - AIGoalPriorities.dynamicRanges["GPlantCrops"] * ((currentRatio - targetRatio) / (1 - targetRatio));
            }			
        }
        else
        {
            return -1;
        }
    }

    //Checks if it is possible to attempt satisfying the goal in the current world state

    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }

    //Decreases the desire to do the action, since it is reserved by an NPC and thus should be handled
    //NPCs can still use the action to fulfill the goal. It is just that the goal is now less desirable
    //which should override the acting. Since the action may still be utilized, CanDoAIAction still has to succeed

    public override void Reserve(AIAgent aiAgent)
    {
        reservers.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }
}
