/*
 * Defines a cooperative departure goal shared by riders and horses. The constructor picks the goal
 * state from the agent type, so animals stay mounted and everyone else waits on a spot. Personal
 * priority follows the work group's departure flag and gives important persons their own priority
 * entry. The partner bonus is a constant.
 */
using UnityEngine;

public class GPrepareForDepartureWithHorse : AICooperativeGoal
{
    public GPrepareForDepartureWithHorse(IAIAgentType aiAgentType) : base(null, null)
    {
        goalName = "GPrepareForDepartureWithHorse";
        // The type check runs once, at construction, so each instance serves one kind of agent.
        if (aiAgentType is ActiveAnimal)
        {
            AddGoalState("Animal_remainMounted", true, true);
        }
        else
        {
            AddGoalState("NPC_waitOnSpecificSpot", true, true);
        }

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;

        // The cast yields null for non-NPC agents, such as animals, and those take the 0 branch
        // below.
        if (activeNPC != null)
        {
            WorkGroup workGroup = activeNPC.GetAssignedWorkGroup();
            if (workGroup.IsPreparingForDeparture())
            {
                // Important persons read a separate priority key, so their departure can be tuned
                // to rank differently.
                if (activeNPC.baseNPC.IsImportantPerson())
                {
                    return AIGoalPriorities.basePriorities["GPrepareForDepartureWithHorsePrioritized"];
                }
                else
                {
                    return AIGoalPriorities.basePriorities["GPrepareForDepartureWithHorse"];
                }
            }
            else
            {
                return -1;
            }
        }
        else
        {
            return 0; //Animals don't care about prioritization
        }
    }

    /// <summary>
    /// The bonus ignores both agents and always returns the configured value.
    /// </summary>
    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GPrepareForDepartureWithHorse"];
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }
}
