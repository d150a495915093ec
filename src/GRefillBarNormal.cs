/// <summary>
/// Standard-layer bar refill that applies on every day at its base priority.
/// </summary>
public class GRefillBarNormal : GRefillBar
{
    public GRefillBarNormal(Zone parent) : base(parent)
    {
        goalName = "GRefillBarNormal";

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        bool isPublicCelebrationDay = PublicCelebrationManager.instance.IsPublicCelebrationDay();
        // As in the celebration variant, an agent already occupying a bar gets 100 on top of the
        // base.
        if (aiAgent.currentGoal != null && aiAgent.currentGoal is GOccupyBar)
        {
            return AIGoalPriorities.basePriorities["GRefillBarNormal"] + 100;
        }

        return AIGoalPriorities.basePriorities["GRefillBarNormal"];
    }
}
