using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Planting goal for one tree type in one zone, steered toward the zone's target ratio for that
/// tree. There is no season check here.
/// </summary>
public class GPlantTree : AIGoal
{
    TreeAsset treeAsset;
    TreeName tree;

    /// <summary>
    /// The reserver count is fed into the ratio so that assigned planting is counted in advance.
    /// </summary>
    List<AIAgent> reservers = new List<AIAgent>();

    public GPlantTree(Zone zone, TreeName tree) : base(zone)
    {
        this.tree = tree;
        treeAsset = BuildManager.instance.GetTreeAsset(tree);

        goalName = "GPlantTree" + tree.ToString();
        AddGoalState("NPC_plantTree" + tree.ToString(), true, true);
        speechBubbleIcon = treeAsset.menuSprite;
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
        ZoneBehaviors.ITreePlantingZone treePlantingZone = zone.GetZoneBehaviour() as ZoneBehaviors.ITreePlantingZone;
        if (treePlantingZone == null)
        {
            return -1;
        }

        // The ratio includes reserved agents, so each new reservation lowers this goal's pull for
        // other agents.
        float currentRatio = treePlantingZone.GetTreeAmountToTotalRatio(tree, reservers.Count);
        float targetRatio = treePlantingZone.GetTreeTargetRatio(tree);
        // A zero target excludes the tree type and guards the division by targetRatio.
        if (targetRatio == 0)
        {
            return -1;
        }

        if (currentRatio < targetRatio)
        {
            // Under target, for example current 0.25 and target 0.5, the priority is base + 0.5 *
            // range.
            return AIGoalPriorities.basePriorities["GPlantTree"] + AIGoalPriorities.dynamicRanges["GPlantTree"] * (1 - (currentRatio / targetRatio));
        }
        else if (currentRatio == targetRatio)
        {
            return AIGoalPriorities.basePriorities["GPlantTree"];
        }
        else
        {
            // Over target, the priority drops from base toward base - range as the share
            // approaches 1.
            return AIGoalPriorities.basePriorities["GPlantTree"] - AIGoalPriorities.dynamicRanges["GPlantTree"] * ((currentRatio - targetRatio) / (1 - targetRatio));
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
