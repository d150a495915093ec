/// <summary>
/// Clergy variant of blueprint building. It shares the tier-based goal state but returns its own
/// base priority for every agent, with no labourer check.
/// </summary>
public class GBuildBlueprintSecondaryClergy : GBuildBlueprint
{
    public GBuildBlueprintSecondaryClergy(ActiveOrganization activeOrganization, Zone zone, BuildableTierName buildableTierName) : base(activeOrganization, zone) 
    {
        goalName = "GBuildBlueprintSecondaryClergy";
        AddGoalState("NPC_buildBlueprint" + buildableTierName);
    }

    //PRIORITY-------------------------------------------------

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GBuildBlueprintSecondaryClergy"];
    }
}
