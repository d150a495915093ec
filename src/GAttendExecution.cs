/// <summary>
/// Sends NPCs to watch an execution once CriminalityManager says it is time to move there; military
/// of the demesne get -1. Attendance is capped through a list on CriminalityManager. Reserve adds
/// the agent and FreeReservation removes it. CanReserve allows a new reservation only while that
/// list is shorter than maxExecutionAttenders, so a maximum of zero admits nobody.
/// </summary>
public class GAttendExecution : AIGoal
{
    public GAttendExecution() : base(null, null)
    {
        goalName = "GAttendExecution";
        AddGoalState("NPC_attendExecution");

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);

        priorityLayer = AIGoalPriorityLayer.Important;
    }

    //PRIORITY-------------------------------------------------

    public override float CalculatePriority(AIAgent aiAgent)
	{
        if (!CriminalityManager.instance.ShouldStartMovingToExecution())
            return -1f;
        var npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc.worldNPC.IsMilitaryOfDemesne())
            return -1f;

        return AIGoalPriorities.basePriorities["GAttendExecution"];
	}

    //RESERVATIONS ---------------------------

    public override bool CanReserve(AIAgent aiAgent)
    {
        return CriminalityManager.instance.reservedExecutionAttenders.Count < CriminalityManager.instance.criminalityData.maxExecutionAttenders;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        CriminalityManager.instance.reservedExecutionAttenders.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        CriminalityManager.instance.reservedExecutionAttenders.Remove(aiAgent);
    }
}
