/*
 * Goal for an NPC to attend a theatre play. An NPC that wants to see it gets the base priority
 * from theatreStartWalkHour up to, but not including, theatreEndHour. Once the goal is running, it
 * keeps its priority whatever the hour.
 */
using UnityEngine;


public class GSeeTheatrePlay : AIGoal
{
    public GSeeTheatrePlay() : base(null)
    {
        goalName = "GSeeTheatrePlay";

        AddGoalState("NPC_seeTheatrePlay", true, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        //To prevent stopping goal
        if (aiAgent.currentGoal == this)
            return AIGoalPriorities.basePriorities["GSeeTheatrePlay"];

        uint worldTime = GameManager.instance.GetWorldTime();
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        uint hour = WorldTime.GetHourOfDay(worldTime);
        // With a start of 18 and an end of 22, hours 18 to 21 qualify and hour 22 does not.
        if (npc.WantToSeeTheatre() && hour >= TheatreManager.instance.theatreData.theatreStartWalkHour && hour < TheatreManager.instance.theatreData.theatreEndHour)
        {
            return AIGoalPriorities.basePriorities["GSeeTheatrePlay"];
        }

        return -1;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
