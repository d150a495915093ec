/*
 * Defines a zone goal that asks for a brewing station to be prepared, at a constant base priority.
 */
using UnityEngine;

public class GPrepareBrewingStation : AIGoal
{
    public GPrepareBrewingStation(Zone parent, StructureName structureName) : base(parent)
    {
        goalName = "GPrepareBrewingStation";
        // The structure name is appended to the state key, so each station type gets its own goal
        // state.
        AddGoalState("NPC_preparedBrewingStation" + structureName.ToString(), true, true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Construct);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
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
