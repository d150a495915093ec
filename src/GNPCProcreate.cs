/// <summary>
/// Cooperative Emergency goal for an NPC to have sex with a partner. It applies only at night, when
/// the NPC is not pregnant, its procreate need exceeds the definition's threshold and it has no
/// AngryWithPartner debuff. A partner adds a fixed bonus keyed by the goal name.
/// </summary>
public class GNPCProcreate : AICooperativeGoal
{
    public GNPCProcreate() : base(null, null)
    {
        goalName = "GNPCProcreate";

        AddGoalState("NPC_IJustHadSex");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HaveSex);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }
    
    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;

        uint timeOfDay = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());

        // The window wraps past midnight, so the test uses OR: 79200 seconds is 22 hours and 21600
        // is 6 hours. Second 80000 of the day passes and second 30000 fails.
        bool timeCriteria = timeOfDay >= 79200 || timeOfDay < 21600;
        if (!activeNPC.isPregnant
            && aiAgent.needs[Needs.AgentNeedName.Procreate].GetValue()
                > ((Needs.ProcreateNeedNPCDefinition)aiAgent.needs[Needs.AgentNeedName.Procreate]
                    .GetNeedDefinition()).procreationHaveSexThreshold.percentage
            && !aiAgent.GetDebuffModule().HasDebuff(Debuffs.AgentDebuffType.AngryWithPartner))
        {
            if (timeCriteria)
            {
                return AIGoalPriorities.basePriorities[goalName];
            }
        }
        
        return -1;
    }
    
    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses[goalName];
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
