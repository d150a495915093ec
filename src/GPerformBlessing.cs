/// <summary>
/// Cooperative Standard-layer goal toward NPC_performBlessing. On Sunday service days, the personal
/// priority is -1 for everyone. Otherwise, military-category NPCs without the Blessed debuff get
/// the base value, and Ministers get 0. That military test runs first, so a military NPC without
/// the debuff gets the base value even if it is also a Minister. All other NPCs get -1. The partner
/// bonus is a fixed value, whichever two agents are paired.
/// </summary>
public class GPerformBlessing : AICooperativeGoal {
    public GPerformBlessing() : base(null, null) {
        goalName = "GPerformBlessing";
        AddGoalState("NPC_performBlessing", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent) {
        WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        if (ClergyManager.instance.IsSundayServiceDay()) {
            return -1f;
        }
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Military && !npc.GetAgentDebuffModule().HasDebuff(Debuffs.AgentDebuffType.Blessed)) {
            return AIGoalPriorities.basePriorities["GPerformBlessing"];
        }else if (npc.baseNPC.GetImportantPersonType() == ImportantPersonType.Minister) {
            return 0f;

        }
        return -1f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem) {
        return AIGoalPriorities.partnerBonuses["GPerformBlessing"];
    }

}
