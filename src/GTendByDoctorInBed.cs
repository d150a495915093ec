/// <summary>
/// In-bed variant of doctor tending in the Emergency layer. It has the same priority rule: base
/// priority when the NPC RequiresTending, and 0 otherwise. Its partner bonus is looked up by
/// goalName, which is GTendByDoctorInBed, whoever the partner is.
/// </summary>
public class GTendByDoctorInBed : AICooperativeGoal
{
    public GTendByDoctorInBed() : base(zone: null, activeOrganization: null)
    {
        goalName = "GTendByDoctorInBed";
        AddGoalState("Agent_tendByDoctorInBed", true, true);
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
        return AIGoalPriorities.partnerBonuses[goalName];
    }
}
