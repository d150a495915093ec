/// <summary>
/// Important-layer goal for visiting a buried person. An agent already pursuing this goal instance
/// keeps base priority, so the visit continues once started. Otherwise it starts only on a Sunday
/// service day, once the hour reaches sundayServiceStopHour, and returns -1 at all other times.
/// </summary>
public class GVisitBuriedPerson : AIGoal
{
    public GVisitBuriedPerson() : base(zone: null, activeOrganization: null)
    {
        goalName = "GVisitBuriedPerson";
        AddGoalState("NPC_visitBuriedPerson", true, true);
        speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Graveyardkeeping);
        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (aiAgent.currentGoal == this)
        {
            return AIGoalPriorities.basePriorities[goalName];
        }
        uint worldTime = GameManager.instance.GetWorldTime();
        WorldTime.GetDayOfSeasonIndex(worldTime);
        if (ClergyManager.instance.IsSundayServiceDay() && WorldTime.GetHourOfDay(worldTime) >= ClergyManager.instance.clergyData.sundayServiceStopHour)
        {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }
}
