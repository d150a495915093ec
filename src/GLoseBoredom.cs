/// <summary>
/// Nice-to-have goal that aims to make NPC_isBored false. It has no speech icon and always returns
/// the priority stored under "GLoseBoredom".
/// </summary>
public class GLoseBoredom : AIGoal {
    public GLoseBoredom() : base(null, null) {
        goalName = "G_LoseBoredom";
        AddGoalState("NPC_isBored", false);

        speechBubbleIcon = null;
        priorityLayer = AIGoalPriorityLayer.NiceToHave;
    }
    public override float CalculatePriority(AIAgent aiAgent) {
        return AIGoalPriorities.basePriorities["GLoseBoredom"];
    }
}
