/// <summary>
/// Work-group version of crop treatment. GWorkGroupGoal calls CalculatePriorityByWorkGroup only for
/// NPCs whose assigned work group matches the order passed in, and that returns the fixed
/// GTreatCrops priority. It shares the G_TreatCrops name and state.
/// </summary>
public class GTreatCropsWithWorkGroup : GWorkGroupGoal
{
    public GTreatCropsWithWorkGroup(Zone zone, WorkGroupName order) : base(zone, order)
    {
        goalName = "G_TreatCrops";
        AddGoalState("NPC_treatCrops", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Wheat);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GTreatCrops"];
    }
}
