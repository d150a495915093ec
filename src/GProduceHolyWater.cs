/// <summary>
/// Work-group goal that produces holy water, with its first resource flow aimed at Other.
/// </summary>
public class GProduceHolyWater : GWorkGroupGoal
{
    public override ResourceFlowTargetType firstResourceFlowTarget { get => ResourceFlowTargetType.Other; }

    public GProduceHolyWater(Zone zone, WorkGroupName workGroupName) : base(zone, workGroupName)
    {
        goalName = "GProduceHolyWater";

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.HolyWater);
        AddProduceGoalState(ResourceName.HolyWater);
        priorityLayer = AIGoalPriorityLayer.Standard;

    }

    /// <summary>
    /// Only days the clergy manager flags as Sunday service days get the base priority; every other
    /// day returns -1, the value these goals use when they do not apply.
    /// </summary>
    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        int dayOfSeason = (int)WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());

        if (ClergyManager.instance.IsSundayServiceDay())
        {
            return AIGoalPriorities.basePriorities["GProduceHolyWater"];
        }

        return -1;

    }
}
