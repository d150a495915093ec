/*
 * Goal for buying resources below market value, available only while the organisation's caravan
 * family state is Purchasing. It mirrors the below-market animal goal: one reserver at a time,
 * with priority given to that reserver, or to any agent while nobody has reserved, and -1 in every
 * other state.
 */
using System.Collections.Generic;

public class GPurchaseResourcesBelowMarketValue : AIGoal
{
    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseResourcesBelowMarketValue(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GPurchaseResourcesBelowMarketValue";
        AddGoalState("NPC_purchaseBelowMarketValue");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();

        if (activeOrganization.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Purchasing)
        {
            // Without the Count test no agent could start the goal, because priority would go only
            // to an agent already in the list.
            if (reservingAgents.Contains(aiAgent) || reservingAgents.Count == 0)
            {
                return AIGoalPriorities.basePriorities["GPurchaseResourcesBelowMarketValue"];
            }
        }

        return -1;
    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        return reservingAgents.Count == 0;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        reservingAgents.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservingAgents.Remove(aiAgent);
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
