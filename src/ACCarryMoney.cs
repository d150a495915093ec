/*
 * Plans and performs an NPC setting aside money to carry, at most once per day and up to the NPC's
 * allowed carry amount. Planning requests a total drawn from the money already blocked plus the
 * organization's free money. Execution blocks all unblocked money in the NPC's inventory and
 * records the day's pickup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Logger;
using Unity.Mathematics;
using UnityEngine;

public class ACCarryMoney : AIActivity
{
        public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

        public ACCarryMoney(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
        {
                AddStateEffect("NPC_carryMoney", true);
                weight = 4;
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                return false;
        }

        protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
        {
                ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

                // Once money has been picked up today, no further pickups are planned.
                if (npc.PickedUpMoneyToday())
                {
                        return null;
                }

                // check if you already have money
                int currentMoney = AIAgent.inventory.GetBlockedResourceAmount(ResourceName.Money);
                // Nothing is planned when blocked money already reaches the allowed amount.
                int allowedMoneyAmout = npc.GetAllowedMoneyCarryAmount();
                if (currentMoney < allowedMoneyAmout)
                {
                        IInventoryView orgInventory = npc.GetActiveOrganization().GetOrganizationInanimateCollection(false).GetInventory();
                        int freeMoneyAmount = orgInventory.GetFreeResourceAmount(ResourceName.Money);

                        // Nothing is planned when the organization has no free money.
                        if (freeMoneyAmount > 0)
                        {
                                // The requested amount is the total to hold, capped at the
                                // allowance. For example, 20 blocked, 50 free and an allowance of
                                // 40 gives 40.
                                int amountToTake = Mathf.Min(currentMoney + freeMoneyAmount, allowedMoneyAmout);
                                List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
                                consumption.Add(new ResourceCostTuple(ResourceName.Money, amountToTake));
                                return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                        }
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

        protected override IEnumerator ExecuteActivitySteps()
        {
                ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
                int availableAmount = AIAgent.inventory.GetResourceAmount(ResourceName.Money);
                int currentBlockedAmount = AIAgent.inventory.GetBlockedResourceAmount(ResourceName.Money);
                // Every unblocked coin is blocked, whatever amount was planned.
                AIAgent.inventory.BlockResources(ResourceName.Money, availableAmount - currentBlockedAmount);
                // Marking the day here is what makes later planning return null until the next
                // day.
                npc.MarkPickedUpMoneyToday();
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
