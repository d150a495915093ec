/// <summary>
/// Emergency-layer goal toward NPC_participateInUprising, with a sword icon. The priority is the
/// base value only while a Resistance opposition event is active and OppositionManager says this
/// NPC should join in defence or in offence; otherwise it is -1.
/// </summary>
public class GParticipateInUprising : AIGoal {
    public GParticipateInUprising() : base(null, null) {
        goalName = "GParticipateInUprising";
        AddGoalState("NPC_participateInUprising", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC activeNpc = aiAgent.AIAgentType as ActiveNPC;
        if (OppositionManager.instance.IsOppositionEventActive(OppositionGroupTypes.Resistance)) {
            if (OppositionManager.instance.ShouldParticipateInUprisingInDefence(activeNpc) || OppositionManager.instance.ShouldParticipateInUprisingInOffence(activeNpc)) {
                return AIGoalPriorities.basePriorities[goalName];
            }

        }
        return -1f;
    }
}
