/// <summary>
/// Builds a zone's blueprint. The tier enum's text is appended to NPC_buildBlueprint to name the
/// goal state. Non-labourers of the demesne get -1 and every other agent gets base priority.
/// </summary>
public class GBuildBlueprintNormal : GBuildBlueprint
{
    public GBuildBlueprintNormal(ActiveOrganization activeOrganization, Zone zone, BuildableTierName buildableTierName) : base(activeOrganization, zone) 
    {
        goalName = "GBuildBlueprintNormal";
        AddGoalState("NPC_buildBlueprint" + buildableTierName);
    }

    //PRIORITY-------------------------------------------------

    public override float CalculatePriority(AIAgent aiAgent)
    {
        var activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.worldNPC.IsNonLabourerOfDemesne())
            return -1f;
        return AIGoalPriorities.basePriorities["GBuildBlueprintNormal"];
    }
}
