/// <summary>
/// Gives rulers an emergency-layer goal toward Agent_leaveVillageByCoup. CalculatePriority returns
/// the base priority stored under "GLeaveMapByCoup" only when the game is over, the trigger is
/// CoupDetat and the NPC's assigned work group is Ruler; otherwise it returns -1.
/// </summary>
public class GLeaveMapByCoup : AIGoal {
    public GLeaveMapByCoup() : base(null, null) {
        goalName = "GLeaveMap";
        AddGoalState("Agent_leaveVillageByCoup", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.LeaveVillage);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC activeNpc = aiAgent.AIAgentType as ActiveNPC;
        if (GameManager.instance.IsGameOver() && GameManager.instance.GetGameOverTrigger() == GameOverTrigger.CoupDetat && activeNpc.GetAssignedWorkGroupName() == WorkGroupName.Ruler) {
            return AIGoalPriorities.basePriorities["GLeaveMapByCoup"];
        }
        return -1f;
    }
}
