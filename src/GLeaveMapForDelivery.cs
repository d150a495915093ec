/// <summary>
/// Emergency-layer goal toward Agent_leaveVillageForDelivery, shown with the delivery icon. Its
/// priority is the base value while the NPC's world organization has any active deliveries or its
/// world NPC holds a delivery; once both are clear it returns -1.
/// </summary>
public class GLeaveMapForDelivery : AIGoal {
    public GLeaveMapForDelivery() : base(null, null) {
        goalName = "GLeaveMapForDelivery";
        AddGoalState("Agent_leaveVillageForDelivery", true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.DeliveringDelivery);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC activeNpc = aiAgent.AIAgentType as ActiveNPC;
        if (activeNpc.GetWorldOrganization().activeDeliveries.Count > 0 || activeNpc.worldNPC.holdingDelivery != null) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }
}
