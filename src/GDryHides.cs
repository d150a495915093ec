/// <summary>
/// Two fixed-priority hide-working goals in the Standard layer, both showing the leather icon.
/// GDryHides targets the NPC_loadTanningLog state and GStretchHides targets a state named after the
/// leather stretching frame structure. Neither priority reads the agent, and their execution hooks
/// do nothing.
/// </summary>
public class GDryHides : AIGoal
{
    public GDryHides(Zone zone) : base(zone, null)
    {
        goalName = "GDryHides";

        AddGoalState("NPC_loadTanningLog");
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Leather);
        
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GDryHides"];
    }
}   

public class GStretchHides : AIGoal
{
    public GStretchHides(Zone zone) : base(zone, null)
    {
        goalName = "GStretchHides";

        // Interpolating the enum name gives the state NPC_LoadLeatherStretchingFrame.
        AddGoalState($"NPC_Load{StructureName.LeatherStretchingFrame.ToString()}");
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Leather);
        
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GStretchHides"];
    }
}   
