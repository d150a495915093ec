/*
 * Plans and performs an NPC setting aside a number of meals to carry, trying meal types in the
 * given priority order. Planning counts the meals already blocked in the NPC's inventory and stops
 * if that meets the wanted count. Otherwise it fills the gap from the NPC's own unblocked meals
 * first. Only if the NPC has not picked up meals today does it then draw on the organization's
 * free meals. Each requirement entry is the total of that meal the NPC should hold. Execution
 * blocks every unblocked meal of the listed types and records the day's pickup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Logger;
using Unity.Mathematics;
using UnityEngine;

public class ACCarryMeals : AIActivity
{
        public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

        /// <summary>
        /// The default of 3 is replaced in the constructor by the NPC data's wanted carried meals.
        /// </summary>
        private int wantedMealsAmount = 3;
        /// <summary>
        /// This list sets both which resources count as meals and the order in which they are
        /// drawn.
        /// </summary>
        private List<ResourceName> mealPriorityList;

        public ACCarryMeals(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, List<ResourceName> mealPriorityList) : base(aiAgent, sfxData, bonusEquipment, "")
        {
                this.mealPriorityList = mealPriorityList;
                AddStateEffect("NPC_carryMeals", true);
                weight = 4;
                
                wantedMealsAmount = NPCManager.instance.npcData.wantedCarriedMeals;
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                return false;
        }

        /// <summary>
        /// Adds up to the remaining need from one source and returns true once the wanted total is
        /// reached. Example: wanted 3, total 1, 5 available and 1 already blocked gives adjusted 2,
        /// a new entry of 3, total 3, and true.
        /// </summary>
        private bool TryAdd(ResourceName mealResource, ref int totalMeals, int availableMeals, int wantedAmount, List<ResourceCostTuple> requirements, int baseAmount)
        {
                if (availableMeals > 0)
                {
                        int adjustedAmount = Mathf.Min(wantedAmount - totalMeals, availableMeals);
                        bool found = false;

                        for (int i = 0; i < requirements.Count; i++)
                        {
                                if (requirements[i].first == mealResource)
                                {
                                        // A meal type already listed from the NPC's inventory is
                                        // increased by the new share only, because its blocked
                                        // base was added when the entry was created.
                                        requirements[i].second += adjustedAmount;
                                        found = true;
                                        break;
                                }
                        }

                        if (!found)
                        {
                                // The already blocked amount is added once, so the entry expresses
                                // the total the NPC should hold of that meal.
                                requirements.Add(new ResourceCostTuple(mealResource, adjustedAmount + baseAmount));
                        }

                        totalMeals += adjustedAmount;

                        if (totalMeals == wantedAmount)
                        {
                                return true;
                        }
                }
                return false;
        }

        protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
        {
                int totalMeals = 0;
                Inventory npcInventory = AIAgent.inventory;

                Dictionary<ResourceName, int> currentBlockedValues = new Dictionary<ResourceName, int>();
                // Dictionary.Add throws on a duplicate key, so each meal may appear only once in
                // the priority list.
                foreach (ResourceName resourceName in mealPriorityList)
                {
                        int mealAmount = npcInventory.GetBlockedResourceAmount(resourceName);
                        currentBlockedValues.Add(resourceName, mealAmount);
                        totalMeals += mealAmount;
                }

                // Enough meals are already set aside, so there is nothing to plan.
                if (totalMeals >= wantedMealsAmount)
                {
                        return null;
                }

                List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();

                // check if you have meals in inventory first
                foreach (ResourceName resourceName in mealPriorityList)
                {
                        // Unblocked meals already in the NPC's inventory are used before anything
                        // from the organization.
                        int mealAmount = npcInventory.GetUnblockedResourceAmount(resourceName);
                        if (TryAdd(resourceName, ref totalMeals, mealAmount, wantedMealsAmount, consumption, currentBlockedValues[resourceName]))
                        {
                                return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                        }
                }

                // check if you haven't already picked up meals today
                if ((AIAgent.AIAgentType as ActiveNPC).PickedUpMealsToday()) { return null; }

                // check if there any meals in org inventory
                IInventoryView orgInventory = ((ActiveNPC)AIAgent.AIAgentType).GetActiveOrganization().GetOrganizationInanimateCollection(true).GetInventory();
                // The organization's meals are drawn in the same priority order, with
                // GetOrganizationInanimateCollection called with true here.
                foreach (ResourceName resourceName in mealPriorityList)
                {
                        int mealAmount = orgInventory.GetFreeResourceAmount(resourceName);
                        if (TryAdd(resourceName, ref totalMeals, mealAmount, wantedMealsAmount, consumption, currentBlockedValues[resourceName]))
                        {
                                return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                        }
                }

                // A partly filled request still yields an edge, so the NPC carries fewer meals
                // than wanted rather than none.
                if (consumption.Count != 0)
                {
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                }

                return null;
        }

        protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
        {
                List<IAITargetable> retVal = new List<IAITargetable>();
                // The activity is performed on the agent's current cell.
                retVal.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
                return retVal;
        }

        /// <summary>
        /// Execution does not re-check the planned amounts; it blocks whatever of each meal type is
        /// unblocked at this moment.
        /// </summary>
        protected override IEnumerator ExecuteActivitySteps()
        {
                foreach (ResourceName resourceName in mealPriorityList)
                {
                        int currentAmount = AIAgent.inventory.GetResourceAmount(resourceName);
                        int currentBlockedMealAmount = AIAgent.inventory.GetBlockedResourceAmount(resourceName);
                        // Total minus blocked is the unblocked part, so a meal type with nothing
                        // new blocks zero.
                        AIAgent.inventory.BlockResources(resourceName, currentAmount - currentBlockedMealAmount);
                }
                (AIAgent.AIAgentType as ActiveNPC).MarkPickedUpMealsToday();
                executedSuccessfuly = true;
                yield break;
        }

        public override bool IsReservingAccessPoints(IAITargetable target)
        {
                return false;
        }

        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
                return null;
        }

}
