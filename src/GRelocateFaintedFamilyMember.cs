/*
 * Emergency cooperative goal that moves a fainted family member with the help of a conscious one.
 * A fainted NPC outside jail gets the base priority, and all others get 0.
 */
using UnityEngine;


public class GRelocateFaintedFamilyMember : AICooperativeGoal
{
    public override bool ForbidStoreAwayBeforeRunning { get => true; }

    public GRelocateFaintedFamilyMember(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GRelocateFaintedFamilyMember";

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

        priorityLayer = AIGoalPriorityLayer.Emergency;

        AddGoalState("NPC_relocatedFainted", true, true);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;

        // A fainted NPC that is in jail falls through to 0.
        if(npc.AIAgent.isFainted && !npc.IsInJail())
            return AIGoalPriorities.basePriorities["GRelocateFaintedFamilyMember"];

        return 0;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        // Only mixed pairs get the bonus: one fainted and one awake agent earn it, while two awake
        // or two fainted agents get -1.
        if (aiAgentUs.isFainted != aiAgentThem.isFainted)
            return AIGoalPriorities.partnerBonuses["GRelocateFaintedFamilyMember"];

        return -1;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
