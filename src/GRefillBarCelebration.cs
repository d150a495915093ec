/// <summary>
/// Important-layer bar refill that applies only on public celebration days.
/// </summary>
public class GRefillBarCelebration : GRefillBar
{
    public GRefillBarCelebration(Zone parent) : base(parent)
    {
        goalName = "GRefillBarCelebration";

        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if(PublicCelebrationManager.instance.IsPublicCelebrationDay())
        {
            // An agent currently occupying a bar gets 100 extra, so a base of 40 becomes 140.
            if (aiAgent.currentGoal != null && aiAgent.currentGoal is GOccupyBar)
            {
                return AIGoalPriorities.basePriorities["GRefillBarCelebration"] + 100;
            }

            return AIGoalPriorities.basePriorities["GRefillBarCelebration"];
        }

        return -1;
    }
}
