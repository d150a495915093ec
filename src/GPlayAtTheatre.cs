/*
 * Defines a goal, tied to a theatre zone, that requests the theatre be emptied after a play. It
 * always reports the same base priority, and its execution hooks do nothing.
 */
using UnityEngine;

public class GPlayAtTheatre : AIGoal
{
    public GPlayAtTheatre(Zone zone) : base(zone)
    {
        goalName = "GPlayAtTheatre";
        // The goal state names the end result, an emptied theatre, rather than the act of playing.
        AddGoalState("NPC_emptyTheatreAfterPlay", true, true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GPlayAtTheatre"];
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }
}
