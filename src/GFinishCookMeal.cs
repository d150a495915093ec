using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Completes a meal started under GPrepareMeals. It shares that goal's reservation list, so agents
/// reserved here also keep GPrepareMeals at full priority.
/// </summary>
public class GFinishCookMeal : AIGoal
{
	List<AIAgent> reservedAgents;

	public override bool TryForbidStoreAwayAfterCompletionOnSameGoalType => false;

	public GFinishCookMeal(ActiveOrganization activeOrganization, GPrepareMeals prepareMealsGoal) : base(null, activeOrganization)
	{
		goalName = "GFinishCookMeal";
		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);
		priorityLayer = AIGoalPriorityLayer.Standard;
		AddGoalState("NPC_finishCraftMeal", true, true);
		// The list is shared by reference with the GPrepareMeals goal passed in.
		reservedAgents = prepareMealsGoal.reservedAgents;
	}

	public override void BeginExecution()
	{
		
	}

	public override void EndExecution()
	{
		
	}

    //Decides how important this goal is based on the NPCs weights, the goal group priority, and the current state of the world
    public override float CalculatePriority(AIAgent aiAgent)
    {
		ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
		ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
		if (activeNPC.GetWorldOrganization().IsRulingOrganization())
		{
			bool rulerHasCooks = GPrepareMeals.RulerHasCooks(activeOrganization);
			// This uses the same cook-or-ruler rule as GPrepareMeals, so the agent who starts a
			// meal is also eligible to finish it.
			if ((rulerHasCooks && !activeNPC.worldNPC.IsDemesneCook()) || (!rulerHasCooks && !activeNPC.worldNPC.IsRulingMember()))
			{
				return -1;
			}
		}

		if (!GPrepareMealsNoninterruptive.CanInterrupt(aiAgent.currentGoal))
        {
			return -1;
		}
		// There is no demand check, because the meal is already under way.
		return AIGoalPriorities.basePriorities["GFinishCookMeal"];
    }

    //Checks if it is possible to attempt satisfying the goal in the current world state

    public override bool CanReserve(AIAgent aiAgent)
	{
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
