/*
 * Single-buyer goal for buying animal food for an organisation. It checks in order: ruling
 * organisations are out, the reserver keeps the goal, other agents are blocked while it is held,
 * and then a clergy test applies. The goal applies when any animal in the organisation's
 * animal-food plan has weight left to buy.
 */
using System.Collections.Generic;

public class GPurchaseResourcesAnimalFood : AIGoal
{
    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseResourcesAnimalFood(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GPurchaseResourcesAnimalFood";
        AddGoalState("NPC_purchaseResourceAnimalFood");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        ActiveOrganization organization = activeNPC.GetActiveOrganization();

        if (organization.IsRulingOrganization())
        {
            return -1;
        }

        if (reservingAgents.Contains(aiAgent))
        {
            return AIGoalPriorities.basePriorities["GPurchaseResourcesAnimalFood"];
        }

        if (reservingAgents.Count > 0)
        {
            return -1;
        }

        // Here a clergy organisation drops out when ShouldClergyMemberPurchaseResources returns
        // true for this NPC.
        if (organization.IsClergyOrganization() == true && organization.worldOrganization.ShouldClergyMemberPurchaseResources(activeNPC))
        {
            return -1;
        }

        bool weightLeft = false;
        // The loop stops at the first positive weight; with weights {A:0, B:5} it sets the flag at
        // B.
        foreach (KeyValuePair<AnimalName, int> animalFoodWeight in organization.buyAnimalFoodInfo.animalFoodWeightLeft)
        {
            if (animalFoodWeight.Value > 0)
            {
                weightLeft = true;
                break;
            }
        }

        if (weightLeft)
        {
            // The priority is the literal 51, not an entry from the base priority table.
            return 51;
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
