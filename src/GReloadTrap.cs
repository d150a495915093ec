/*
 * Zone goal for reloading a trap. Its priority drops by one for each execution in progress on this
 * instance, so with a base of 5 and two agents running it, the next agent sees 3.
 */
using UnityEngine;


public class GReloadTrap : AIGoal
{
    int executionCounter = 0;
    
    public GReloadTrap(Zone zone) : base(zone)
    {
        goalName = "GReloadTrap";

        AddGoalState("NPC_trapReloaded", true, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.ReloadingTrap);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GReloadTrap"] - executionCounter;
    }

    public override void BeginExecution()
    {
        executionCounter++;
    }

    public override void EndExecution()
    {
        executionCounter--;
    }
}
