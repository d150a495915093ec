/// <summary>
/// Standard-layer goal toward NPC_observedArt. The priority is the base value only for NPCs that
/// WantToObserveArt. If such an NPC also wants to see the theatre, the current hour must be at or
/// after theatreStartWalkHour and before theatreEndHour. Every other case returns -1.
/// </summary>
public class GObserveArt : AIGoal {
    public GObserveArt() : base(null, null) {
        goalName = "GObserveArt";
        AddGoalState("NPC_observedArt", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Art);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (npc.WantToObserveArt()) {
            if (!npc.WantToSeeTheatre() || hourOfDay >= TheatreManager.instance.theatreData.theatreStartWalkHour && hourOfDay < TheatreManager.instance.theatreData.theatreEndHour) {
                return AIGoalPriorities.basePriorities[goalName];
            }
        }
        return -1f;
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }
}
