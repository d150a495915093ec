/// <summary>
/// Emergency-layer heat-source goal that is active only inside a time window chosen by
/// UseNearbyWithHighPriority. For NPCs that sleep at night, the window wraps past midnight: seconds
/// of day from 79200 (hour 22) or below 21600 (hour 6). For all other NPCs it runs from 32400 to
/// 64800 (hours 9 to 18). Outside the window the priority is -1.
/// </summary>
public class GManageHeatSourceAtNight : GManageHeatSource {
    public GManageHeatSourceAtNight(ActiveOrganization activeOrganization) : base(activeOrganization) {
        goalName = "GManageHeatSourceAtNight";
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public static bool UseNearbyWithHighPriority(ActiveNPC npc) {
        uint secondsOfDay = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
        if (npc.SleepsAtNight()) {
            return secondsOfDay >= 79200u || secondsOfDay < 21600u;
        }
        return secondsOfDay >= 32400u && secondsOfDay < 64800u;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        if (UseNearbyWithHighPriority(aiAgent.AIAgentType as ActiveNPC)) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

}
