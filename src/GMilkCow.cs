/// <summary>
/// Cooperative goal toward NPC_MilkedCow; both constructors, with or without a zone, run the same
/// Init. In the personal priority, NPC agents flagged IsNonStablehandOfDemesne get -1, other NPCs
/// get the base value, and non-NPC agents get 0. The partner bonus is the fixed partnerBonuses
/// entry for "GMilkCow", whichever two agents are paired.
/// </summary>
public class GMilkCow : AICooperativeGoal {
    public GMilkCow() : base(null, null) {
        Init();
    }
    public GMilkCow(Zone zone) : base(zone, null) {
        Init();
    }

    private void Init() {
        goalName = "GMilkCow";
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Milk);
        priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("NPC_MilkedCow", true);
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }
    protected override float CalculatePriorityPersonal(AIAgent aiAgent) {
        var npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc != null) {
            if (npc.worldNPC.IsNonStablehandOfDemesne()) {
                return -1f;
            }
            return AIGoalPriorities.basePriorities[goalName];
        }
        return 0f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem) {
        return AIGoalPriorities.partnerBonuses[goalName];
    }
}
