/*
 * Zone goal for repairing a fishing net, shown with the fish resource icon. Every agent gets the
 * same fixed base priority. Nothing tracks executions or reservations, and the Begin and End hooks
 * do nothing.
 */
using UnityEngine;


public class GRepairFishingNet : AIGoal
{
    public GRepairFishingNet(Zone zone) : base(zone)
    {
        goalName = "GRepairFishingNet";

        AddGoalState("NPC_repairFishingNet", true, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Fish);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GRepairFishingNet"];
    }
}
