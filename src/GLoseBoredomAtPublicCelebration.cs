/// <summary>
/// Important-layer goal that aims to make NPC_isBoredPublicCelebration false, with no icon. The
/// agent is cast to ActiveNPC, and the priority is the base value only when
/// PublicCelebrationManager says that NPC should attend the celebration; otherwise it is -1.
/// Beginning and ending execution do nothing.
/// </summary>
public class GLoseBoredomAtPublicCelebration : AIGoal {
    public GLoseBoredomAtPublicCelebration() : base(null, null) {
        goalName = "GLoseBoredomAtPublicCelebration";
        AddGoalState("NPC_isBoredPublicCelebration", false);

        speechBubbleIcon = null;
        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }
    public override float CalculatePriority(AIAgent aiAgent) {
        if (PublicCelebrationManager.instance.ShouldAttendPublicCelebration(aiAgent.AIAgentType as ActiveNPC)) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }
}
