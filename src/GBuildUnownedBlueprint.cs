/// <summary>
/// Builds blueprints with no zone, passing null to the base. Its goal state is
/// NPC_buildUnownedBlueprint plus the tier's enum text. Non-labourers of the demesne get -1 and
/// other agents get base priority.
/// </summary>
public class GBuildUnownedBlueprint : GBuildBlueprint
{
    public GBuildUnownedBlueprint(ActiveOrganization activeOrganization, BuildableTierName buildableTierName) : base(activeOrganization, null) 
    {
        goalName = "GBuildUnownedBlueprint";
        AddGoalState("NPC_buildUnownedBlueprint" + buildableTierName);
    }

    //PRIORITY-------------------------------------------------

    public override float CalculatePriority(AIAgent aiAgent)
    {
        var activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.worldNPC.IsNonLabourerOfDemesne())
            return -1f;

        return AIGoalPriorities.basePriorities["GBuildUnownedBlueprint"];
    }
}
