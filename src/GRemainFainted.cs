/*
 * Extreme-layer goal whose desired state is NPC_remainFainted. Any agent with isFainted set gets
 * the base priority, and any other agent gets -1.
 */
using UnityEngine;


public class GRemainFainted : AIGoal
{
    public GRemainFainted() : base(null)
    {
        goalName = "GRemainFainted";

        AddGoalState("NPC_remainFainted", true, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Fainted);

        priorityLayer = AIGoalPriorityLayer.Extreme;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (aiAgent.isFainted)
            return AIGoalPriorities.basePriorities["GRemainFainted"];
        
        return -1;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
