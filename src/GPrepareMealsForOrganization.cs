/*
 * Works out how many meals of each quality an organization still lacks, and uses that to decide
 * whether NPCs should prepare meals. Targets come either from CalculateAutomatedMealTargets or
 * from the organization's manual settings. GetRequiredMeals turns them into a MealDemand by
 * subtracting stored meals through AccountAndDeduct. CalculatePriority offers the goal only when
 * that demand is non-zero. A second GetRequiredMeals overload splits the need into ordered,
 * opposite-ordered and inn counts, using a fixed order of fallback deductions. The public
 * reservedAgents list is shared with GFinishCookMeal, which takes it in its constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain per-quality meal counts, all zero until they are filled in.
/// </summary>
public class MealTargets
{
	public int excellentMeals = 0;
	public int goodMeals = 0;
	public int normalMeals = 0;
	public int simpleMeals = 0;
}

/// <summary>
/// Fixed counts are meals still missing after subtracting stock of the same quality. Flexible
/// counts are what remains after lower-quality stock also substitutes, and they are filled only
/// when supplementing is allowed. Simple meals have no flexible count.
/// </summary>
public class MealDemand
{
	public int excellentMealsFixed = 0;
	public int excellentMealsFlexible = 0;
	public int goodMealsFixed = 0;
	public int goodMealsFlexible = 0;
	public int normalMealsFixed = 0;
	public int normalMealsFlexible = 0;
	public int simpleMealsFixed = 0;

	public bool DemandExists()
	{
		// This is true if any of the seven counts is positive. Because the fixed counts are
		// included, flexible substitution alone never clears the demand.
		return ((excellentMealsFixed > 0) || (excellentMealsFlexible > 0) || (goodMealsFixed > 0) || (goodMealsFlexible > 0) || (normalMealsFixed > 0) || (normalMealsFlexible > 0) || (simpleMealsFixed > 0));
	}

	public int GetTotalMealsToFind()
    {
		// Only fixed counts are summed; flexible counts are left out.
		return excellentMealsFixed + goodMealsFixed + normalMealsFixed + simpleMealsFixed;
    }
}

// A class that has a number of required meals for the ActiveOrganization
// These meals can be either new meals to be fetched & cooked, or they can be meals already present in the storage
// The fetched meals are inserted straight into the current storage, which should be the ActiveOrganization OrganizationProperty
public class GPrepareMeals : AIGoal
{
	/// <summary>
	/// This list is public so that GFinishCookMeal's constructor can take the same list object;
	/// reserving through either goal adds to this one list.
	/// </summary>
	public List<AIAgent> reservedAgents = new List<AIAgent>();
	public GPrepareMeals(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GPrepareMeals";
		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);
		priorityLayer = AIGoalPriorityLayer.Standard;
		AddGoalState("NPC_hasStoredCookingIngredient", true, true);
	}

	public override void BeginExecution()
	{
		
	}

	public override void EndExecution()
	{
		
	}

	/// <summary>
	/// Both values drop by the smaller of the two, so stock counted against one need cannot be
	/// counted again. Example: source 3 and required 5 become source 0 and required 2.
	/// </summary>
	private static void AccountAndDeduct(ref int source, ref int required)
    {
		int deductAmount = Mathf.Min(required, source);
		source -= deductAmount;
		required -= deductAmount;
    }

	public static MealTargets CalculateAutomatedMealTargets(ActiveOrganization activeOrganization, bool hasInn)
    {
		int memberCount = activeOrganization.GetActiveMembers().Count;
		MealTargets targets = new MealTargets();
		// The need per member is daily consumption times stock days; for example, 2 × 3 gives 6.
		float nutritionAmount = NPCManager.instance.npcData.dailyMealConsumption * NPCManager.instance.npcData.mealsCookingStockDaysAmount;
		if (activeOrganization.IsRulingOrganization())
        {
			//Ruler
			int rulerMemberCount = activeOrganization.worldOrganization.GetWorkGroups()[WorkGroupName.Ruler][0].GetMemberCount();
			// Members of the first Ruler work group get excellent meals and all other members get
			// normal ones. Example: 5 members, 2 rulers and 6 per member give excellent 12 and
			// normal 18.
			targets.excellentMeals = Mathf.RoundToInt(rulerMemberCount * nutritionAmount);
			targets.normalMeals = Mathf.RoundToInt((memberCount - rulerMemberCount) * nutritionAmount);
		} 
		else if (activeOrganization.IsClergyOrganization())
        {
			//Clergy
			int ministryCount = 0;
			// Without a Ministry work group, ministryCount stays 0, so every clergy member counts
			// toward normal meals.
			if (activeOrganization.worldOrganization.GetWorkGroups().ContainsKey(WorkGroupName.Ministry))
            {
				ministryCount = activeOrganization.worldOrganization.GetWorkGroups()[WorkGroupName.Ministry][0].GetMemberCount();
			}
			targets.excellentMeals = Mathf.RoundToInt(ministryCount * nutritionAmount);
			targets.normalMeals = Mathf.RoundToInt((memberCount - ministryCount) * nutritionAmount);
		}
		else if (activeOrganization.IsArtisanFamilyBusiness() || activeOrganization.IsSubjectivelyWealthy())
        {
			// Artisan family businesses and subjectively wealthy organizations want good meals for
			// every member.
			targets.goodMeals = Mathf.RoundToInt(memberCount * nutritionAmount);
		}
		else
        {
			targets.normalMeals = Mathf.RoundToInt(memberCount * nutritionAmount);
		}

		// The maximum amounts of four familyStockData entries are rounded and added to the
		// excellent, good, normal and simple targets, in that order, on top of the members' needs.
		if (hasInn)
        {
			targets.excellentMeals += Mathf.RoundToInt(activeOrganization.familyStockData[31].currentMaxAmount);
			targets.goodMeals += Mathf.RoundToInt(activeOrganization.familyStockData[34].currentMaxAmount);
			targets.normalMeals += Mathf.RoundToInt(activeOrganization.familyStockData[40].currentMaxAmount);
			targets.simpleMeals += Mathf.RoundToInt(activeOrganization.familyStockData[109].currentMaxAmount);
		}

		return targets;
    }

	public static MealDemand GetRequiredMeals(ActiveOrganization activeOrganization, bool hasInn)
	{
		MealDemand mealDemand = new MealDemand();

		// Automated targets are recalculated on every call; manual targets are read straight from
		// the organization.
		if (activeOrganization.mealTargetsAreAutomated)
        {
			MealTargets targets = CalculateAutomatedMealTargets(activeOrganization, hasInn);
			mealDemand.excellentMealsFixed = targets.excellentMeals;
			mealDemand.goodMealsFixed = targets.goodMeals;
			mealDemand.normalMealsFixed = targets.normalMeals;
			mealDemand.simpleMealsFixed = targets.simpleMeals;
		}
        else
        {
			mealDemand.excellentMealsFixed = activeOrganization.excellentMealsTarget;
			mealDemand.goodMealsFixed = activeOrganization.goodMealsTarget;
			mealDemand.normalMealsFixed = activeOrganization.normalMealsTarget;
			mealDemand.simpleMealsFixed = activeOrganization.simpleMealsTarget;
		}

		IInventoryView inventory = activeOrganization.GetOrganizationInanimateCollection(true).GetInventory();
		int totalExcellent = inventory.GetResourceAmount(ResourceName.ExcellentMeal);
		int totalGood = inventory.GetResourceAmount(ResourceName.GoodMeal);
		int totalNormal = inventory.GetResourceAmount(ResourceName.NormalMeal);
		int totalSimple = inventory.GetResourceAmount(ResourceName.SimpleMeal);

		// First, each quality is covered only by stock of its own quality. The leftovers stay in
		// the locals for the supplementing pass.
		AccountAndDeduct(ref totalExcellent, ref mealDemand.excellentMealsFixed);
		AccountAndDeduct(ref totalGood, ref mealDemand.goodMealsFixed);
		AccountAndDeduct(ref totalNormal, ref mealDemand.normalMealsFixed);
		AccountAndDeduct(ref totalSimple, ref mealDemand.simpleMealsFixed);

		// The flexible counts start at the remaining fixed counts. Leftover lower-quality stock
		// then fills them, best quality first, and the shared totals are drawn down as it does.
		// Example: excellent flexible 4, with good 3 and normal 2 left over, becomes 0 and leaves
		// 1 normal for the good need.
		if (activeOrganization.allowSupplementingMeals)
        {
			mealDemand.excellentMealsFlexible = mealDemand.excellentMealsFixed;
			mealDemand.goodMealsFlexible = mealDemand.goodMealsFixed;
			mealDemand.normalMealsFlexible = mealDemand.normalMealsFixed;
			mealDemand.simpleMealsFixed = mealDemand.simpleMealsFixed;

			AccountAndDeduct(ref totalGood, ref mealDemand.excellentMealsFlexible);
			AccountAndDeduct(ref totalNormal, ref mealDemand.excellentMealsFlexible);
			AccountAndDeduct(ref totalSimple, ref mealDemand.excellentMealsFlexible);
			AccountAndDeduct(ref totalNormal, ref mealDemand.goodMealsFlexible);
			AccountAndDeduct(ref totalSimple, ref mealDemand.goodMealsFlexible);
			AccountAndDeduct(ref totalSimple, ref mealDemand.normalMealsFlexible);
		}

		return mealDemand;
	}

	/// <summary>
	/// Unlike the first overload, this one ignores manual and automated targets and derives all
	/// counts from member numbers. It returns the remaining shortfalls through the out parameters.
	/// </summary>
	public static void GetRequiredMeals(ActiveOrganization activeOrganization, bool hasInn, out int innRequiredMeals, out int familyRequiredOppositeOrderedMeals, out int familyRequiredOrderedMeals, bool rulerCookForSelf)
	{
		WorldOrganization worldOrganization = activeOrganization.worldOrganization;
		innRequiredMeals = 0;
		familyRequiredOppositeOrderedMeals = 0;
		familyRequiredOrderedMeals = 0;
		IInventoryView inventory = activeOrganization.GetOrganizationInanimateCollection(true).GetInventory();
		int totalExcellent = inventory.GetResourceAmount(ResourceName.ExcellentMeal);
		int totalGood = inventory.GetResourceAmount(ResourceName.GoodMeal);
		int totalNormal = inventory.GetResourceAmount(ResourceName.NormalMeal);
		int totalSimple = inventory.GetResourceAmount(ResourceName.SimpleMeal);

		int memberCount = activeOrganization.GetActiveMembers().Count;

		if (worldOrganization.IsClergyOrganization())
		{
			int artisanFamilyBusinessCount = 0;

			// This counts the Ruler work-group members of player-controlled ruling organizations,
			// plus the active members of player-controlled artisan family businesses.
			foreach (ActiveOrganization otherActiveOrganization in NPCManager.instance.activeOrganizationDB.GetAllItems())
			{
				if (otherActiveOrganization.IsControlledOrOwnedByPlayer())
				{
					if (otherActiveOrganization.IsRulingOrganization())
					{
						foreach (WorkGroup workGroup in otherActiveOrganization.worldOrganization.GetWorkGroups()[WorkGroupName.Ruler])
						{
							artisanFamilyBusinessCount += workGroup.GetMemberCount();
						}
					}
					else if (otherActiveOrganization.worldOrganization.IsArtisanFamilyBusiness())
					{
						artisanFamilyBusinessCount += otherActiveOrganization.GetActiveMembers().Count;
					}
				}
			}

			int ministryMemberCount = 0;
			if (worldOrganization.GetWorkGroups().ContainsKey(WorkGroupName.Ministry))
			{
				ministryMemberCount = worldOrganization.GetWorkGroups()[WorkGroupName.Ministry][0].GetMemberCount();
			}

			// A tenth of that count, rounded, is added to the ministry count. Example: 23 counted
			// gives 2; with 3 ministers and 6 per member, (3+2)×6 = 30 ordered meals. The int cast
			// truncates any fraction.
			familyRequiredOrderedMeals = (int)((ministryMemberCount + Mathf.RoundToInt(artisanFamilyBusinessCount * 0.1f)) * NPCManager.instance.npcData.dailyMealConsumption * NPCManager.instance.npcData.mealsCookingStockDaysAmount);
			familyRequiredOppositeOrderedMeals = (int)((memberCount - ministryMemberCount) * NPCManager.instance.npcData.dailyMealConsumption * NPCManager.instance.npcData.mealsCookingStockDaysAmount);
		}
		else if (activeOrganization.IsRulingOrganization())
		{
			int rulerMemberCount = worldOrganization.GetWorkGroups()[WorkGroupName.Ruler][0].GetMemberCount();
			familyRequiredOrderedMeals = (int)(rulerMemberCount * NPCManager.instance.npcData.dailyMealConsumption * NPCManager.instance.npcData.mealsCookingStockDaysAmount);
			// When the ruler cooks only for themself, the other members add nothing, so the
			// opposite-ordered count stays 0.
			if (!rulerCookForSelf)
            {
				familyRequiredOppositeOrderedMeals = (int)((memberCount - rulerMemberCount) * NPCManager.instance.npcData.dailyMealConsumption * NPCManager.instance.npcData.mealsCookingStockDaysAmount);
			}
		}
		else
		{
			// Every other organization puts all its members into the ordered count.
			familyRequiredOrderedMeals = (int)(memberCount * NPCManager.instance.npcData.dailyMealConsumption * NPCManager.instance.npcData.mealsCookingStockDaysAmount);
		}

		// The order decides who gets the stock. Ordered meals take excellent and then good stock;
		// opposite-ordered meals take normal and then simple; next, ordered meals fall back to the
		// leftover normal and simple; last, opposite-ordered meals take leftover good and
		// excellent. Example: ordered 10 and opposite 5, with stock E4 G2 N6 S0, leave ordered 3
		// and opposite 0.
		AccountAndDeduct(ref totalExcellent, ref familyRequiredOrderedMeals);
		AccountAndDeduct(ref totalGood, ref familyRequiredOrderedMeals);
		AccountAndDeduct(ref totalNormal, ref familyRequiredOppositeOrderedMeals);
		AccountAndDeduct(ref totalSimple, ref familyRequiredOppositeOrderedMeals);
		AccountAndDeduct(ref totalNormal, ref familyRequiredOrderedMeals);
		AccountAndDeduct(ref totalSimple, ref familyRequiredOrderedMeals);
		AccountAndDeduct(ref totalGood, ref familyRequiredOppositeOrderedMeals);
		AccountAndDeduct(ref totalExcellent, ref familyRequiredOppositeOrderedMeals);

		if (hasInn)
		{
			// The inn need is the four rounded maximum amounts added into one count. It is covered
			// only by stock left after the family needs, highest quality first.
			innRequiredMeals = Mathf.RoundToInt(activeOrganization.familyStockData[31].currentMaxAmount) + Mathf.RoundToInt(activeOrganization.familyStockData[34].currentMaxAmount) + Mathf.RoundToInt(activeOrganization.familyStockData[40].currentMaxAmount) + Mathf.RoundToInt(activeOrganization.familyStockData[109].currentMaxAmount);
			AccountAndDeduct(ref totalExcellent, ref innRequiredMeals);
			AccountAndDeduct(ref totalGood, ref innRequiredMeals);
			AccountAndDeduct(ref totalNormal, ref innRequiredMeals);
			AccountAndDeduct(ref totalSimple, ref innRequiredMeals);
		}

		//Force the cooking of a meal in the specially-made cooking tutorial
		if (familyRequiredOrderedMeals == 0 && IsTutorialCookingGoalActive())
        {
			// This is raised only from zero, so a real ordered demand stays as computed.
			familyRequiredOrderedMeals = 1;
        }
	}

    public static bool IsTutorialCookingGoalActive()
    {
		// The null check stops the group name from being read when no goal group is active.
		return GameManager.instance.gameMode == GameMode.Tutorial && GameManager.instance.activeGoalGroup != null && GameManager.instance.activeGoalGroup.groupName == GoalGroupName.CookingFood;
    }

	public static bool RulerHasCooks(ActiveOrganization activeOrganization)
    {
		// This reads the member count of the first Cooks work group only; both this goal and
		// GFinishCookMeal use it to choose who may cook.
		return activeOrganization.worldOrganization.GetWorkGroups()[WorkGroupName.Cooks][0].GetMemberCount() > 0;
	}

    //Decides how important this goal is based on the NPCs weights, the goal group priority, and the current state of the world
    public override float CalculatePriority(AIAgent aiAgent)
    {
		// An agent that already holds a reservation keeps the base priority. It skips the hour,
		// role and demand checks below, so its cooking continues past hour 20 or after the demand
		// is met.
		if (reservedAgents.Contains(aiAgent))
        {
			return AIGoalPriorities.basePriorities["GPrepareMeals"];
        }

		// From hour 20 onward, agents without a reservation do not start this goal.
		if (WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) >= 20)
        {
			return -1;
		}

		ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
		ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();
		if (activeNPC.GetWorldOrganization().IsRulingOrganization())
        {
			bool rulerHasCooks = RulerHasCooks(activeOrganization);
			// In a ruling organization that has cooks, only demesne cooks may do this; without
			// cooks, only ruling members may.
			if ((rulerHasCooks && !activeNPC.worldNPC.IsDemesneCook()) || (!rulerHasCooks && !activeNPC.worldNPC.IsRulingMember()))
            {
				return -1;
            }
        }
		ActiveOrganization ownOrganization = activeNPC.GetActiveOrganization();
		bool hasInn = false;
		// Any owned zone with inn behaviour sets the flag; later zones cannot clear it.
		foreach (Zone zone in ownOrganization.GetOwnedZones(false))
		{
			if (zone.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
			{
				hasInn = true;
			}
		}
		// Agents busy with bar, store or purchase goals are not pulled away to cook.
		if (!GPrepareMealsNoninterruptive.CanInterrupt(aiAgent.currentGoal))
        {
			return -1;
        }
		
		// The demand is recomputed from current stock on every evaluation, so the goal drops to -1
		// once stored meals cover every count.
		if (GetRequiredMeals(ownOrganization, hasInn).DemandExists())
        {
			return AIGoalPriorities.basePriorities["GPrepareMeals"];
        }
        else
        {
			return -1;
		}
	}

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
		// List.Remove drops only the first matching entry, so an agent added twice stays listed
		// once.
		reservedAgents.Remove(aiAgent);
	}
}
