/*
 * This is the work-group variant of the brewing-station goal: it has the same goal name, state
 * key, icon and priority entry, but it is built with a work group order.
 */
using UnityEngine;

public class GPrepareBrewingStationForWorkGroup : GWorkGroupGoal
{
    public GPrepareBrewingStationForWorkGroup(Zone parent, StructureName structureName, WorkGroupName order) : base(parent, order)
    {
        goalName = "GPrepareBrewingStation";
        AddGoalState("NPC_preparedBrewingStation" + structureName.ToString(), true, true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Construct);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <summary>
    /// This returns the same base priority entry as the plain variant, so both variants rank
    /// equally.
    /// </summary>
    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GPrepareBrewingStation"];
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }
}
