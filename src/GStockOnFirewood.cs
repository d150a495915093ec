/*
 * Gets labourers or cooks of the organization to produce firewood until the stock reaches four per
 * active member. Each reserved agent counts as bringing three, so reservations lower how many more
 * agents the priority check admits. A reserved agent keeps base priority until FreeReservation
 * removes it, even past the role filter.
 */
using System.Collections.Generic;

public class GStockOnFirewood : AIGoal
{
    private List<AIAgent> reservedAgents = new List<AIAgent>();

    public GStockOnFirewood(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GStockOnFirewood";
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Firewood);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddProduceGoalState(ResourceName.Firewood);
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (reservedAgents.Contains(aiAgent))
        {
            return AIGoalPriorities.basePriorities[goalName];
        }
        if ((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOrCookOfDemesne())
        {
            return -1f;
        }
        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
        int count = activeOrganization.GetActiveMembers().Count;
        int resourceAmount = activeOrganization.GetInventory().GetResourceAmount(ResourceName.Firewood);
        // Example: 5 members and 12 firewood give 20-12=8 missing. With two reservations 8-6=2 is
        // above 0, so another agent qualifies; with three, 8-9 is negative and the agent gets -1.
        int missingFirewood = count * 4 - resourceAmount;
        if (missingFirewood > 0)
        {
            int reservedFirewood = reservedAgents.Count * 3;
            if (missingFirewood - reservedFirewood > 0)
            {
                return AIGoalPriorities.basePriorities[goalName];
            }
        }
        return -1f;
    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        // Any agent may reserve here, and the limit comes only from the priority check above.
        return true;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        reservedAgents.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservedAgents.Remove(aiAgent);
    }
}
