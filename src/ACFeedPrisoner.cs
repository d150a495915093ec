/*
 * Lets an NPC deliver meals to prisoners as a cooperative GOAP activity. The initiator picks the
 * first meal in mealPriority with at least wantedCarriedMeals free in its organization's
 * inventory. It then offers that meal to the first prisoner who has not picked up meals today,
 * carries fewer than wanted, and accepts. The prisoner accepts unconditionally as cooperator.
 * Execution waits for the partner, faces it, and runs the timed step. It then transfers the
 * reserved meals with the prisoner as the activity target, blocks them in the prisoner's
 * inventory, and marks the daily pickup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ACFeedPrisoner : AICooperativeActivity
    {
        /// <summary>
        /// Meal resources in preference order; the first one with enough free stock is delivered.
        /// </summary>
        List<ResourceName> mealPriority;
        public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
        public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;

        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

        public ACFeedPrisoner(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, List<ResourceName> mealPriority) :
        base(agent, sfxData, bonusEquipment, "")
        {
            AddStateEffect("NPC_feedPrisoner", true);
            this.mealPriority = mealPriority;
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
            // Rejects every targetable; the cooperative methods below build their own target lists
            // instead.
            return false;
        }

        public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
        {
            IInventoryView governmentInventory = ((ActiveNPC)AIAgent.AIAgentType).GetActiveOrganization().GetOrganizationInanimateCollection().GetInventory();
            // Only read after the loop has set it, because the method returns early when no meal
            // qualifies.
            ResourceName chosenPrio = ResourceName.BeerBarrel;

            bool SufficientMealExists = false;

            foreach (ResourceName resource in mealPriority)
            {
                // A resource qualifies only if the full wantedCarriedMeals amount is free, even
                // when a prisoner needs fewer.
                if(governmentInventory.GetFreeResourceAmount(resource) >= NPCManager.instance.npcData.wantedCarriedMeals)
                {
                    SufficientMealExists = true;
                    chosenPrio = resource;
                    break;
                }
            }

            if (!SufficientMealExists)
            {
                return null;
            }

            List<ActiveNPC> prisoners = CriminalityManager.instance.GetPrisoners();
            foreach (ActiveNPC prisoner in prisoners)
            {
                if (!prisoner.PickedUpMealsToday())
                {
                    // Counts only these four meal kinds toward what the prisoner already carries.
                    int mealNumber = 0;
                    mealNumber += prisoner.GetInventory().GetResourceAmount(ResourceName.ExcellentMeal);
                    mealNumber += prisoner.GetInventory().GetResourceAmount(ResourceName.GoodMeal);
                    mealNumber += prisoner.GetInventory().GetResourceAmount(ResourceName.NormalMeal);
                    mealNumber += prisoner.GetInventory().GetResourceAmount(ResourceName.SimpleMeal);
                    if (mealNumber < NPCManager.instance.npcData.wantedCarriedMeals)
                    {
                        float priority;
                        bool isInteractable = prisoner.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent);

                        if (isInteractable)
                        {
                            // For example, if wantedCarriedMeals is 3 and the prisoner carries 1,
                            // the shortfall is 2.
                            int amountNeeded = NPCManager.instance.npcData.wantedCarriedMeals - mealNumber;
                            var transaction = new List<ResourceCostTuple>()
                                {
                                    new ResourceCostTuple(chosenPrio, amountNeeded)
                                };

                            // The same list is passed as both consumption and production, with the
                            // prisoner as the partner.
                            GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, transaction,
                                transaction, stateEffects,
                                statePreconditions, node, weight, null, prisoner.AIAgent, null, null, null);

                            return edge;
                        }
                    }
                }
            }

            return null;
        }

        public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
        {
            // The prisoner's side always accepts, with no resources, target or partner on its
            // edge.
            GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects,
                statePreconditions, node, weight, null, null, null, null, null);

            return edge;
        }

        public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
        {
            FindPartnerAsInitiatorByPlanReservation(out finalAgent, out finalPriority);
        }

        public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
        {
            Vector3Int target;
            // The deliverer walks to location targetables around the prisoner, nearest first,
            // while the prisoner targets its own cell.
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                target = AIAgent.reservedPartner.GetPosInGrid();
                return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(target), AIAgent.GetPosInGrid());
            }
            else
            {
                target = AIAgent.GetPosInGrid();
                return new List<IAITargetable>() { WorldManager.instance.mapData[target.x, target.y].locationTargetable };
            }
        }

        protected override System.Collections.IEnumerator ExecuteActivitySteps()
        {
            AIAgent.LeaveTargetable();

            yield return WaitForPartner();

            if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
            {
                executedSuccessfuly = false;
                yield break;
            }

            ActiveNPC thisNPC = (ActiveNPC)AIAgent.AIAgentType;

            Vector3Int askerPos = thisNPC.GetPosInGrid();
            List<Vector3Int> reservedPos = new()
            {
                AIAgent.reservedPartner.GetPosInGrid()
            };

            thisNPC.RotateToPositionIdle(askerPos, reservedPos);

            targetTime = CalculateTargetTime(baseExecutionTime);
            // Reserved resources are captured before the timed step and used for the transfer
            // afterwards.
            Dictionary<ResourceName, int> reservedResources = AIAgent.GetReservedResources();
            ActiveNPC otherNPC = (ActiveNPC)AIAgent.reservedPartner.AIAgentType;

            yield return ExecuteForTimeWithPartner(true);

            if (!executionInterrupted)
            {
                // Success also requires that the prisoner still has a world NPC after the step.
                if (otherNPC.worldNPC != null)
                {
                    executedSuccessfuly = true;
                }
            }

            // The transaction result overrides success, so a failed transfer marks the whole
            // activity unsuccessful.
            if(executedSuccessfuly && reservedResources.Count > 0)
            {
                // ProcessTransaction runs with the prisoner as the current activity target, and
                // the previous target is restored immediately afterwards.
                var saved = AIAgent.GetCurrentActivityTarget();
                AIAgent.SetCurrentActivityTarget(otherNPC);
                executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);
                AIAgent.SetCurrentActivityTarget(saved);

                if (executedSuccessfuly)
                {
                    // Blocking the delivered meals and marking the pickup makes this prisoner fail
                    // the PickedUpMealsToday check during planning.
                    otherNPC.AIAgent.inventory.BlockResources(Utils.ToList(reservedResources));
                    otherNPC.MarkPickedUpMealsToday();
                }
            }
            


            ResetTimePassed();
        }

        public override bool IsReservingAccessPoints(IAITargetable target)
        {
            return false;
        }

        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
            List<ResourceCostTuple> cost = new List<ResourceCostTuple>();
            foreach (var item in AIAgent.CAPlanStep.consumption)
            {
                cost.Add(new ResourceCostTuple(item.Key, item.Value));
            }
            if (cost.Count == 0) return null;
            return cost;
        }
    }
