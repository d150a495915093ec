using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Planting goal for one crop in one zone. Priority rises while the crop's share of the zone is
/// below its target ratio and falls once the share is above it.
/// </summary>
public class GPlantCrops : AIGoal
{
    CropAsset cropAsset;
    CropName crop;

    public override AIGoalGroup GoalGroup => AIGoalGroup.FarmFieldWork;

    /// <summary>
    /// Agents that currently hold a reservation on this goal. Their count is passed into the ratio
    /// so that reserved planting is treated as already under way.
    /// </summary>
    List<AIAgent> reservers = new List<AIAgent>();

    public GPlantCrops(Zone zone, CropName crop) : base(zone)
    {
        this.crop = crop;
        cropAsset = BuildManager.instance.GetCropAsset(crop);

        goalName = "GPlantCrops" + crop.ToString();
        // The goal state key is built from the crop name, so each crop has its own goal state and
        // planting action.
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

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Seasons are combined as bit flags. The goal is only considered while the current season
        // shares a flag with the crop's plantable seasons.
        if ((GameManager.instance.GetCurrentSeasonName() & cropAsset.GetPlantableSeasons()) != 0)
        {
            ZoneBehaviors.ISoilPlantingZone soilPlantingZone = zone.GetZoneBehaviour() as ZoneBehaviors.ISoilPlantingZone;
            if (soilPlantingZone == null)
            {
                return -1;
            }
            // A zone at its planting limit returns -1 even if this crop is under its target.
            if (soilPlantingZone.IsOverPlantingLimit())
            {
                return -1;
            }

            // Passing reservers.Count raises the ratio for each agent already assigned. This stops
            // more agents from piling onto the same crop.
            float currentRatio = soilPlantingZone.GetCropAmountToTotalRatio(crop, reservers.Count);
            float targetRatio = soilPlantingZone.GetCropTargetRatio(crop);
            // A zero target means this crop is not wanted here. The check also keeps the division
            // below from dividing by zero.
            if (targetRatio == 0)
            {
                return -1;
            }

            var nextSeason = WorldTime.GetNextSeasonOfYearAsName(GameManager.instance.GetWorldTime());
            // If the crop cannot be planted next season either, it has to mature before this
            // season ends.
            if ((cropAsset.plantableSeasons & nextSeason) == 0)
            {
                uint minutesToEndOfSeason = WorldTime.GetMinutesToEndOfSeason(GameManager.instance.GetWorldTime());
                if (cropAsset.GetFullGrowingTimeInMinutes() > minutesToEndOfSeason)
                {
                    return -1; // Crop will not mature before end of season												  
                }
            }

            // Below target, priority rises toward base + range as the share falls to zero. For
            // example, current 0.1 and target 0.4 give base + 0.75 * range.
            if (currentRatio < targetRatio)
            {
                return AIGoalPriorities.basePriorities["GPlantCrops"] + AIGoalPriorities.dynamicRanges["GPlantCrops"] * (1 - (currentRatio / targetRatio));
            }
            else if (currentRatio == targetRatio)
            {
                return AIGoalPriorities.basePriorities["GPlantCrops"];
            }
            else
            {
                // Above target, priority falls toward base - range as the share nears 1. For
                // example, current 0.6 and target 0.4 give base - range * 0.2 / 0.6, which is base
                // - range / 3.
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
        // Reservations are counted in the ratio above, so every Reserve call needs a matching
        // FreeReservation.
        reservers.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }
}
