/// <summary>
/// Work-group goal for loading the paper drier. Its goal state, NPC_LoadPaperDrier, is built from
/// the structure enum name, and its work-group priority is the constant GDryWetPaper base value.
/// </summary>
public class GDryWetPaper : GWorkGroupGoal
{
    public GDryWetPaper(Zone zone, WorkGroupName workGroupPurpose) : base(zone, workGroupPurpose)
    {
        goalName = "GDryWetPaper";

        AddGoalState($"NPC_Load{StructureName.PaperDrier.ToString()}");
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.PaperStack);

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
        return AIGoalPriorities.basePriorities["GDryWetPaper"];
    }
}
