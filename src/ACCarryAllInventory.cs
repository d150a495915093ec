/*
 * Plans and performs an NPC packing everything it should carry into its own inventory, with no
 * walking or waiting. Planning builds a target amount per resource from three sources: the
 * organization's free stock until the carry-weight budget runs out, the NPC's own stock, and
 * resources reserved in the organization's ground contracts while budget remains. Each amount is
 * the total the NPC should end up holding. Execution only marks every currently unblocked resource
 * in the NPC's inventory as blocked, and it always succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Logger;
using Unity.Mathematics;
using UnityEngine;

public class ACCarryAllInventory : AIActivity
{
        public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
        public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

        public ACCarryAllInventory(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
        {
                AddStateEffect("NPC_carryAllInventory", true);
                weight = 4;
                requiresProfession = false;
        }

        /// <summary>
        /// No structure is ever a target; the only target is the agent's own cell, from
        /// TryGetValidTargets.
        /// </summary>
        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                return false;
        }

        protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
        {
                // The agent is assumed to be an NPC. The result of `as` is dereferenced at once,
                // so any other agent type throws here.
                ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
                ActiveOrganization org = npc.GetActiveOrganization();

                // The weight budget is member carry weight times the difficulty multiplier; for
                // example, 50 × 1.5 gives 75.
                float availableBackpackSpace = CaravanManager.instance.caravanData.memberCarryWeight * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.CaravanGoodsAmount);
                IInventoryView orgInventory = org.GetOrganizationInanimateCollection(false).GetInventory();
                IInventoryView npcInventory = npc.GetInventory();

                Dictionary<ResourceName, int> retVal = new Dictionary<ResourceName, int>();
                foreach (KeyValuePair<ResourceName, Resource> entry in orgInventory.GetExistingResourceContent())
                {
                        int amountToBeTransfered = entry.Value.GetFreeAmount();
                        if (amountToBeTransfered > 0)
                        {
                                // The entry is the total the NPC should hold, not the transfer.
                                // For example, 10 free wood in the organization plus 4 already
                                // carried gives 14.
                                retVal.Add(entry.Key, amountToBeTransfered + npcInventory.GetResourceAmount(entry.Key));
                                // The whole free amount is added before the budget is checked.
                                // With 75 left and 10 units weighing 8 each, the budget drops to
                                // -5 and the scan stops, keeping all 10.
                                availableBackpackSpace -= amountToBeTransfered * entry.Value.GetWeightPerUnit();
                                if (availableBackpackSpace <= 0) { break; }
                        }
                }

                // Resources the NPC already holds that were not taken from the organization are
                // listed at their free amount, provided some of them are still unblocked.
                foreach (KeyValuePair<ResourceName, Resource> entry in npcInventory.GetExistingResourceContent())
                {
                        if (!retVal.ContainsKey(entry.Key))
                        {
                                int amountToBeTransfered = entry.Value.GetFreeAmount();
                                if (entry.Value.GetUnblockedAmount() > 0)
                                {
                                        retVal.Add(entry.Key, amountToBeTransfered);
                                }
                        }
                }

                // Ground contracts are only considered while some carry weight remains.
                if (availableBackpackSpace > 0)
                {
                        foreach (KeyValuePair<IAITargetable, GroundResourceContract> kvp in org.availableContracts)
                        {
                                foreach (KeyValuePair<ResourceName, int> kvp2 in kvp.Value.ticket.reservedResources)
                                {
                                        if (retVal.ContainsKey(kvp2.Key))
                                        {
                                                // When the resource is already listed, its total
                                                // already includes what the NPC holds, so only the
                                                // reserved amount is added.
                                                retVal[kvp2.Key] += kvp2.Value;
                                        }
                                        else
                                        {
                                                retVal.Add(kvp2.Key, kvp2.Value + npcInventory.GetResourceAmount(kvp2.Key));
                                        }
                                        availableBackpackSpace -= kvp2.Value * EconomyManager.instance.GetResourceWeight(kvp2.Key);
                                        // This break leaves only the current contract. Each later
                                        // contract still adds its first reserved resource before
                                        // the negative budget stops it again.
                                        if (availableBackpackSpace <= 0) { break; }
                                }
                        }
                }

                // An empty list means nothing to carry, so no edge is produced.
                List<ResourceCostTuple> transaction = Utils.ToList(retVal);
                if (transaction.Count != 0)
                {
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                }
                else
                {
                        return null;
                }
        }

        protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
        {
                // The activity is performed where the agent stands.
                Vector3Int pos = AIAgent.GetPosInGrid();
                List<IAITargetable> retVal = new List<IAITargetable>();
                retVal.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
                return retVal;
        }

        /// <summary>
        /// Blocking is the whole action: every unblocked amount in the NPC's inventory is marked
        /// blocked. The transfers themselves are not done here.
        /// </summary>
        protected override IEnumerator ExecuteActivitySteps()
        {
                Inventory NPCInventory = (Inventory)AIAgent.GetInventory();
                Dictionary<ResourceName, Resource> resourceContent = NPCInventory.GetExistingResourceContent();
                List<ResourceCostTuple> resourceList = new();

                foreach (KeyValuePair<ResourceName, Resource> entry in resourceContent)
                {
                        int amountToBlock = entry.Value.GetUnblockedAmount();
                        if (amountToBlock > 0)
                        {
                                resourceList.Add(new ResourceCostTuple(entry.Key, amountToBlock));
                        }
                }

                // BlockResources is skipped when nothing is left unblocked.
                if (resourceList.Count > 0)
                {
                        NPCInventory.BlockResources(resourceList);
                }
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
