/*
 * Single-buyer trading goal for buying animals for an organisation. Ruling organisations never
 * take it. Otherwise the agent holding the reservation keeps the base priority and other agents
 * get -1 while it is held. With no reservation, the goal applies when the organisation plans any
 * butcherable purchase or a nonzero male or female animal count.
 */
using System.Collections.Generic;

public class GPurchaseAnimal : AIGoal
{
    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseAnimal(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GPurchaseAnimal";
        AddGoalState("NPC_purchaseAnimal");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveOrganization organization = (aiAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        if (organization.IsRulingOrganization())
        {
            return -1;
        }

        if (reservingAgents.Contains(aiAgent))
        {
            return AIGoalPriorities.basePriorities["GPurchaseAnimal"];
        }

        if (reservingAgents.Count > 0)
        {
            return -1;
        }

        // The planning flag accumulates with |= over both dictionaries, so one nonzero entry is
        // enough. For example, males {A:0} with females {B:2} gives true.
        bool planning = organization.buyButcherableAnimalOrCorpseSAUInfo > 0;
        foreach (KeyValuePair<AnimalName, int> kvp in organization.buyNormalAnimalMaleInfo)
        {
            planning |= kvp.Value != 0;
        }
        foreach (KeyValuePair<AnimalName, int> kvp in organization.buyNormalAnimalFemaleInfo)
        {
            planning |= kvp.Value != 0;
        }

        if (planning)
        {
            return AIGoalPriorities.basePriorities["GPurchaseAnimal"];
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
