/*
 * Pairs an AIAgent with the ActivityPlanStep planned for it.
 */
#region Agent Activity Planning

public struct PlannedAgents
{
    public AIAgent agent;
    public ActivityPlanStep step;
}
#endregion
