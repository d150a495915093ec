/// <summary>
/// Emergency-layer cooperative goal for being tended by a doctor. An NPC that RequiresTending gets
/// base priority. An NPC that does not need tending gets 0 rather than -1. The partner bonus comes
/// from the fixed GTendByDoctor entry, whoever the partner is.
/// </summary>
public class GTendByDoctor : AICooperativeGoal
{
    public GTendByDoctor() : base(zone: null, activeOrganization: null)
    {
        goalName = "GTendByDoctor";
        AddGoalState("Agent_tendByDoctor", true, true);
        speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Nursing);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.RequiresTending())
        {
            return AIGoalPriorities.basePriorities[goalName];
        }
        activeNPC.GetAssignedWorkGroupName();
        return 0f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GTendByDoctor"];
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }
}
