/*
 * Goal for buying animals below market value, open only while the organisation's caravan family
 * state is Purchasing. Only one agent can hold it: CanReserve needs an empty list, and priority
 * goes to the current reserver, or to any agent when nobody holds it.
 */
using System.Collections.Generic;

public class GPurchaseAnimalBelowMarketValue : AIGoal
{
    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseAnimalBelowMarketValue(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GPurchaseAnimalBelowMarketValue";
        AddGoalState("NPC_purchaseAnimalBelowMarketValue");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The organisation is read from the agent type directly, without a cast to ActiveNPC.
        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();

        if (activeOrganization.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Purchasing)
        {
            if (reservingAgents.Contains(aiAgent) || reservingAgents.Count == 0)
            {
                return AIGoalPriorities.basePriorities["GPurchaseAnimalBelowMarketValue"];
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
}
