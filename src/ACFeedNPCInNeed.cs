/*
 * Lets a resting or fainted NPC be fed by another NPC through the cooperative GOAP planner. As
 * initiator, the hungry NPC first checks its eat need. It then looks for a partner who passes
 * TestCooperativePriority and whose inventory holds a preferred food: jail guards if it is a
 * prisoner, then nurses if it should rest, then members of its own organization. As cooperator,
 * the feeder takes the first preferred food found in its own or its organization's inventory and
 * sizes the amount from the initiator's need. During execution the fed side waits for the partner,
 * runs the shared timed step, then lowers its eat need by the food the partner reserved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ACFeedNPCInNeed : AICooperativeActivity
    {
        /// <summary>
        /// Food names in preference order for ordinary eaters; lists are scanned front to back, so
        /// the first entry that has stock wins.
        /// </summary>
        private List<ResourceName> normalPrioritizedEatenResources;
        /// <summary>
        /// Used in place of the normal list for NPCs whose IsOppositeMealQualityEater returns true.
        /// </summary>
        private List<ResourceName> oppositePrioritizedEatenResources;

        public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

        public ACFeedNPCInNeed(
            AIAgent aiAgent, 
            ActivitySFXData sfxData,
            List<EquipmentName> bonusEquipments,
            List<ResourceName> normalPrioritizedEatenResources,
            List<ResourceName> oppositePrioritizedEatenResources,
            int weight
            ) : base(aiAgent, sfxData, bonusEquipments, "")
        {
            this.normalPrioritizedEatenResources = normalPrioritizedEatenResources;
            this.oppositePrioritizedEatenResources = oppositePrioritizedEatenResources;
            // State effect the planner can match against a goal that requires this NPC to have
            // been fed.
            AddStateEffect("NPC_fedNPCInNeed", true);
            this.weight = weight;
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
            // Rejects every targetable; the cooperative methods below build their own target lists
            // instead.
            return false;
        }

        public override string GetActivityGerund()
        {
            // An agent whose plan step has no cooperative partner is the feeding side and shows
            // this activity's own gerund. The fed side, or an agent with no plan step, shows the
            // generic eating gerund.
            if (AIAgent.CAPlanStep != null && AIAgent.CAPlanStep.cooperativePartner == null)
            {
                return LocalizationManager.GetActivityGerund(nameof(ACFeedNPCInNeed));
            }
            else
            {
                return LocalizationManager.GetDisplayName(GenericActivityGerund.Eating);
            }
                
        }

        /// <summary>
        /// The food list follows the eating trait of the NPC being fed, not that of the feeder.
        /// </summary>
        private List<ResourceName> GetFoodPrioritizesForNPC(ActiveNPC npc)
        {
            if (npc.IsOppositeMealQualityEater())
            {
                return oppositePrioritizedEatenResources;
            }

            return normalPrioritizedEatenResources;
        }

        public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
        {
            ActiveNPC thisNPC = (ActiveNPC)AIAgent.AIAgentType;

            bool shouldRest = thisNPC.ShouldRestToHeal();
            // A conscious NPC qualifies only if it should rest to heal and already lies in a bed
            // fit for resting and tending; a fainted NPC skips both checks.
            if (!AIAgent.isFainted)
            {
                if (!shouldRest || !thisNPC.IsInCorrectBedForRestingAndTending())
                {
                    return null;
                }
            }

            // Returns null while the eat need value is below the definition's eating threshold.
            // For example, a need of 30 against a threshold of 40 stops the plan here.
            if (AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() < ((Needs.EatNeedNPCDefinition)AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition()).eatingThreshold.percentage)
            {
                return null;
            }

            Vector3Int taskIniPos = AIAgent.GetPosInGrid();

            IAITargetable currentTarget;
            // When the NPC occupies a bed, feeding happens at that bed; otherwise it happens at
            // the location targetable of its current map cell.
            if (AIAgent.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.BedBehavior)
            {
                currentTarget = structure;
            }
            else
            {
                currentTarget = WorldManager.instance.mapData[taskIniPos.x, taskIniPos.y].locationTargetable;
            }

            //PRISONER
            if (thisNPC.IsInJail())
            {
                // Food for prisoners comes from the active ruling organization's inventory, while
                // the guards come from the world ruling organization's DayJailors groups.
                IInventoryView industryInventoryView = PlayerManager.instance.GetActiveRulingOrganization().GetOrganizationInanimateCollection().GetInventory();
                List<WorkGroup> guards = PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.DayJailors];

                // This cheap pass over the groups avoids the inventory scan when no guard is
                // active at all.
                bool guardsAreAvailable = false;
                foreach (WorkGroup group in guards)
                {
                    if (group.GetActiveMembers().Count > 0)
                    {
                        guardsAreAvailable = true;
                        break;
                    }
                }

                if (guardsAreAvailable)
                {
                    // One free unit of any preferred food is enough here; the amount actually used
                    // is set later by the cooperator side.
                    bool couldBeAvailable = false;
                    List<ResourceName> priorities = GetFoodPrioritizesForNPC(thisNPC);
                    foreach (ResourceName prioRN in priorities)
                    {
                        if (industryInventoryView.HasFreeResourceAmount(prioRN, 1))
                        {
                            couldBeAvailable = true;
                            break;
                        }
                    }

                    if (couldBeAvailable)
                    {
                        // The first guard who is conscious, not resting, and accepts through
                        // TestCooperativePriority becomes the partner. The edge carries no
                        // resources, only the target and the partner.
                        foreach (WorkGroup group in guards)
                        {
                            foreach (ActiveNPC guard in group.GetActiveMembers())
                            {
                                if (!guard.AIAgent.isFainted)
                                {
                                    if (!guard.ShouldRestToHeal())
                                    {
                                        float priority;
                                        bool isInteractable = guard.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent);

                                        if (isInteractable)
                                        {
                                            GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects,
                                                statePreconditions, node, weight, currentTarget, guard.AIAgent, null, null, null);
                                            return edge;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                // A prisoner never falls through to the nurse or organization cases, even when no
                // guard can help.
                return null;
            }

            //MedBay case
            if (shouldRest)
            {
                // Only the first work group under Nurses is searched, and food is checked in the
                // active clergy family's inventory.
                IInventoryView clergyView = ClergyManager.instance.GetActiveClergyFamily().GetOrganizationInanimateCollection().GetInventory();
                WorkGroup nurses = ClergyManager.instance.GetWorldClergyFamily().GetWorkGroups()[WorkGroupName.Nurses][0];

                // With no active nurse, no food, or no willing nurse, control falls through to the
                // organization case instead of returning.
                if (nurses.GetActiveMembers().Count != 0)
                {
                    bool couldBeAvailable = false;
                    List<ResourceName> priorities = GetFoodPrioritizesForNPC(thisNPC);
                    foreach (ResourceName prioRN in priorities)
                    {
                        if (clergyView.HasFreeResourceAmount(prioRN, 1))
                        {
                            couldBeAvailable = true;
                            break;
                        }
                    }

                    if (couldBeAvailable)
                    {
                        foreach (ActiveNPC nurse in nurses.GetActiveMembers())
                        {
                            if (!nurse.AIAgent.isFainted)
                            {
                                if (!nurse.ShouldRestToHeal())
                                {
                                    float priority;
                                    bool isInteractable = nurse.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent);

                                    if (isInteractable)
                                    {
                                        GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects,
                                            statePreconditions, node, weight, currentTarget, nurse.AIAgent, null, null, null);
                                        return edge;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //REGULAR NPC CASE
            ActiveOrganization organization = thisNPC.GetActiveOrganization();
            // Last resort: the NPC's own organization supplies both the food check and the pool of
            // possible feeders.
            IInventoryView industryVV = organization.GetOrganizationInanimateCollection().GetInventory();

            List<ActiveNPC> npcsInIndustry = organization.GetActiveMembers();

            bool couldBeAvailable2 = false;
            List<ResourceName> priorities2 = GetFoodPrioritizesForNPC(thisNPC);
            foreach (ResourceName prioRN in priorities2)
            {
                if (industryVV.HasFreeResourceAmount(prioRN, 1))
                {
                    couldBeAvailable2 = true;
                    break;
                }
            }

            if (couldBeAvailable2)
            {
                foreach (ActiveNPC npc in npcsInIndustry)
                {
                    // Skips the asking NPC itself and any fainted member.
                    if (npc != thisNPC && !npc.AIAgent.isFainted)
                    {
                        // When the asker is conscious, members who themselves should rest are
                        // skipped. When the asker is fainted, even members who should rest may
                        // feed it.
                        if (!AIAgent.isFainted)
                        {
                            if (npc.ShouldRestToHeal())
                            {
                                continue;
                            }
                        }

                        float priority;
                        bool isInteractable = npc.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent);

                        if (isInteractable)
                        {
                            GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects,
                                statePreconditions, node, weight, currentTarget, npc.AIAgent, null, null, null);
                            // Returns the first member found in list order, not the nearest or
                            // best-scored one; the priority value is not compared.
                            return edge;
                        }
                    }
                }
            }

            return null;
        }

        public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
        {
            // A fainted agent cannot act as feeder.
            if (AIAgent.isFainted)
            {
                return null;
            }

            ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
            // reservedByPartner is the initiator. This mirrors the initiator side: a feeder who
            // should rest declines unless the initiator is fainted.
            if (AIAgent.reservedByPartner.isFainted == false)
            {
                if (activeNPC.ShouldRestToHeal())
                {
                    return null;
                }
            }

            float initiatorsNeedValue = AIAgent.reservedByPartner.needs[Needs.AgentNeedName.Eat].GetValue();

            //this is only about getting something so the NPC can eat, not covering the whole need
            IInventoryView npcIV = AIAgent.GetInventory();
            // Stock is counted from both the feeder's carried inventory and its organization's
            // inventory.
            IInventoryView industrial = activeNPC.GetActiveOrganization().GetOrganizationInanimateCollection().GetInventory();

            // The food list is chosen by the initiator's trait, since the initiator is the one who
            // eats.
            List<ResourceName> prios = GetFoodPrioritizesForNPC((ActiveNPC)AIAgent.reservedByPartner.AIAgentType);
            foreach (ResourceName r in prios)
            {
                // For example, 1 carried unit plus 2 free in the organization gives 3.
                int freeAmount = npcIV.GetFreeResourceAmount(r) + industrial.GetFreeResourceAmount(r);
                if (freeAmount > 0)
                {
                    // Only the first resource in priority order that has any stock is used; later
                    // entries are never considered.
                    List<ResourceCostTuple> finalConsumption = CalculateFinalTransaction(r, freeAmount, initiatorsNeedValue);
                    // The cooperator's edge carries only the consumption, with no target or
                    // partner.
                    GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, finalConsumption, null, stateEffects,
                        statePreconditions, node, weight, null, null, null, null, null);

                    return edge;
                }
            }

            return null;
        }

        private List<ResourceCostTuple> CalculateFinalTransaction(
            ResourceName resourceName, int freeAmount, float needValue
            )
        {
            float replenishValue = ACEat.CalculateFoodReplenishValue(resourceName);
            // Amount is min(free, max(1, floor(need / replenish))). With need 50 and replenish 20,
            // floor(2.5) is 2, so 3 free units become 2. With need 10, floor(0.5) is 0, which is
            // raised to 1.
            freeAmount = Mathf.Min(freeAmount, Mathf.Max(1, Mathf.FloorToInt(needValue / replenishValue)));
            


            List<ResourceCostTuple> consumption = new();
            consumption.Add(new ResourceCostTuple(resourceName, freeAmount));

            return consumption;
        }

        /// <summary>
        /// Only re-tests the partner already stored in the plan step against the current goal. The
        /// outputs stay null and 0 when there is no partner or it declines.
        /// </summary>
        public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
        {
            ActiveNPC thisNPC = (ActiveNPC)AIAgent.AIAgentType;
            bool shouldRest = thisNPC.ShouldRestToHeal();

            finalAgent = null;
            finalPriority = 0;

            if(AIAgent.CAPlanStep.cooperativePartner != null)
            {
                float priority;
                bool isInteractable = AIAgent.CAPlanStep.cooperativePartner.TestCooperativePriority(AIAgent.currentGoal, this, out priority, AIAgent);

                if (isInteractable)
                {
                    finalAgent = AIAgent.CAPlanStep.cooperativePartner;
                    finalPriority = priority;
                }
            }
        }

        public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
        {
            // With no initiator reserved, no cooperation target can be produced.
            if (AIAgent.reservedByPartner == null)
            {
                return null;
            }

            // The fed side stays where it is and targets its own cell.
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                Vector3Int target = AIAgent.GetPosInGrid();
                return new List<IAITargetable>() { WorldManager.instance.mapData[target.x, target.y].locationTargetable };
            }
            else
            {
                // The feeder goes to the initiator's bed if it occupies one. Otherwise it picks
                // from location targetables around the initiator, sorted by distance from the
                // feeder.
                if(AIAgent.reservedByPartner.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.BedBehavior)
                {
                    return new() { structure };
                }

                Vector3Int target = AIAgent.reservedByPartner.GetPosInGrid();
                return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(target), AIAgent.GetPosInGrid());
            }
        }

        protected override System.Collections.IEnumerator ExecuteActivitySteps()
        {
            // Leaves the current targetable unless it is a bed, so a bed-bound NPC keeps its bed
            // while being fed.
            if(!(AIAgent.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.BedBehavior))
            {
                AIAgent.LeaveTargetable();
            }

            targetTime = CalculateTargetTime(baseExecutionTime);

            yield return WaitForPartner();

            if(!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
            {
                executedSuccessfuly = false;
                yield break;
            }


            //new system - doesn't need serialiazation because it's local
            Dictionary<ResourceName, int> tendConsumedFromDoctor = null;
            // Copies the partner's reserved amounts before the shared step, so later changes to
            // that reservation do not alter what is credited afterwards.
            if (AIAgent.CAPlanStep.cooperativePartner != null && AIAgent.CAPlanStep.cooperativePartner.GetReservedResources() != null)
            {
                tendConsumedFromDoctor = new(AIAgent.CAPlanStep.cooperativePartner.GetReservedResources());
            }


            // Turns to face the partner only when the partner's execution target is a location; at
            // a bed the NPC keeps its orientation.
            if (AIAgent.reservedPartner.CAPlanStep.executionTarget is LocationTargetable)
            {
                ActiveNPC thisNPC = (ActiveNPC)AIAgent.AIAgentType;

                Vector3Int askerPos = thisNPC.GetPosInGrid();
                List<Vector3Int> reservedPos = new()
                {
                    AIAgent.reservedPartner.GetPosInGrid()
                };

                thisNPC.RotateToPositionIdle(askerPos, reservedPos);
            }

            yield return ExecuteForTimeWithPartner(true);

            if (!IsExecutionInterrupted())
            {
                executedSuccessfuly = true;

                if(tendConsumedFromDoctor != null)
                {
                    foreach(var kvp in tendConsumedFromDoctor)
                    {
                        // Lowers the eat need by the replenish value times the count for each
                        // resource. For example, 2 units at 20 each lower it by 40.
                        AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, ACEat.CalculateFoodReplenishValue(kvp.Key) * kvp.Value);
                    }
                }
            }
                

            // The time counter is reset whether or not the step succeeded.
            ResetTimePassed();
        }

        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
            List<ResourceCostTuple> cost = new List<ResourceCostTuple>();
            // The cost mirrors the consumption stored on the plan step; an empty consumption
            // yields null rather than an empty list.
            foreach (var item in AIAgent.CAPlanStep.consumption)
            {
                cost.Add(new ResourceCostTuple(item.Key, item.Value));
            }
            if (cost.Count == 0) return null;
            return cost;
        }

        public override bool IsReservingAccessPoints(IAITargetable target)
        {
            return false;
        }
    }
