/*
 * Lets an NPC pay for a meal at a bar after a contracted meal collection has been planned.
 * Planning prices the parent step's consumption at base prices and reserves that much money.
 * Target lookup reads the first plan step's consume target. Execution waits for the transaction
 * time and checks the bar's free stock again. It then takes the payment, reserves the meals in the
 * bar's inventory under a contract on the first plan step, and reports the sale. The NPC gets a
 * debuff when it paid with private money.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;
using ZoneBehaviors;

public class ACPurchaseMealFromBar : AIActivity
{
    private bool onlyUsePrivateMoney;

    public override bool ActivityIsNotDifficultyScalable  => true;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public ACPurchaseMealFromBar(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, bool onlyUsePrivateMoney, int weight):
        base(aiAgent, sfxData, bonusEquipments, "", ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_purchaseMeal", true);
        this.weight = weight;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        this.onlyUsePrivateMoney = onlyUsePrivateMoney;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// The cast to ActiveNPC assumes the agent is one. For settlement-owned agents, a zone
    /// behaviour other than InnBehavior, or an inn without the locals flag, gives false.
    /// </summary>
    bool IsAllowedToSellMealsToAgent(BarStorageStructureBehavior bar) //Only NPC settlers can purchase from Inns and only if the Inn is designated as able to serve locals (visitors can purchase freely)
    {
        if (((ActiveNPC)AIAgent.AIAgentType).GetWorldOrganization().GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            return true;
        }
        if (bar.GetStructure().GetOwningZone().GetZoneBehaviour() is InnBehavior innBehavior &&  innBehavior.canServeMealsToLocals)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns an edge only when the parent edge is a contracted meal collection. It then prices
    /// that edge's consumption at base prices, so two units at a base price of 5 reserve 10 money.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        int totalResourceAmount = 0;
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedMealFromBar)
        {
            int totalPrice = 0;
            foreach(ResourceCostTuple consumedResource in node.parentEdge.consumption)
            {
                totalPrice += EconomyManager.instance.GetResourceBasePrice(consumedResource.first) * consumedResource.second;
                totalResourceAmount += consumedResource.second; 
            }
            List<ResourceCostTuple> reservations = null;
            // A total price of zero leaves reservations null, so the edge carries no money cost.
            if (totalPrice > 0)
            {
                reservations = new List<ResourceCostTuple>();
                reservations.Add(new ResourceCostTuple(ResourceName.Money, totalPrice));
                // With the private-money restriction, money blocked in the agent's inventory must
                // cover the whole price. For example, 8 blocked against a price of 10 drops the
                // edge.
                if (onlyUsePrivateMoney && AIAgent.GetInventory().GetBlockedResourceAmount(ResourceName.Money) < totalPrice)
                {
                    return null;
                }
            }
            return new GOAPPlanner.GOAPEdge(this, AIAgent, reservations, null, stateEffects, statePreconditions, node, weight);
        }
        return null;
    }

    /// <summary>
    /// The targetProduction argument is not used; both the target and the wanted amounts come from
    /// the first step of the current plan.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        IAIResourceFlowTarget target = AIAgent.CAPlan[0].consumeTarget;
        var production = AIAgent.CAPlan[0].production;
        // The Equals(null) test also rejects an object that reports itself equal to null, as a
        // destroyed Unity object does.
        if (target != null && !target.Equals(null))
        {
            bool hasArtificialShortage = false;
            IInventoryView inventoryView = target.GetInventory();
            // A shortage means some wanted resource has less free stock than requested. For
            // example, 3 meals wanted against 2 free rejects the bar.
            foreach (var product in production)
            {
                if (inventoryView.GetFreeResourceAmount(product.Key) < product.Value)
                {
                    hasArtificialShortage = true; 
                    break;
                }
            }
            if (hasArtificialShortage)
            {
                return null;
            }
            // Direct casts: the target must be a Structure whose behaviour is a bar, or this
            // throws.
            BarStorageStructureBehavior barResourceFlowTarget = (BarStorageStructureBehavior)((Structure)target).GetStructureBehavior();
            if (!IsAllowedToSellMealsToAgent(barResourceFlowTarget))
            {
                return null;
            }
            List<IAITargetable> validTargets = new List<IAITargetable>();
            validTargets.Add((IAITargetable)target);
            return validTargets;
        }
        return null;
    }

    /// <summary>
    /// Runs only after a target was chosen. The wait comes first, and nothing is charged or
    /// reserved if execution was interrupted during it.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        BarStorageStructureBehavior bar = ((Structure)activityExecutionTarget).GetStructureBehavior() as BarStorageStructureBehavior;
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);
        if(!IsExecutionInterrupted())
        {
            var production = AIAgent.CAPlan[0].production;
            // The copy, not the live dictionary, is what becomes the list of amounts reserved in
            // the bar below.
            Dictionary<ResourceName, int> originalProduction = new Dictionary<ResourceName, int>(production);
            
            IAIResourceFlowTarget consumeTarget = AIAgent.CAPlan[0].consumeTarget;
            
            ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
            ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();
            bool hasArtificialShortage = false;
            Structure consumeTargetStructure = consumeTarget as Structure;
            Inventory consumeTargetInventory = (Inventory)consumeTargetStructure.GetInventory();
            // Repeats the planning-time stock check now that the wait is over. The activity fails
            // instead of reserving stock that is no longer free.
            foreach (var product in production)
            {
                if (consumeTargetInventory.GetFreeResourceAmount(product.Key) < product.Value)
                {
                    hasArtificialShortage = true; 
                    break;
                }
            }
            if (hasArtificialShortage)
            {
                executedSuccessfuly = false;
                yield break;
            }

            var reservedResources = AIAgent.GetReservedResources();
            // When nothing was reserved, as when planning found a zero price, the purchase counts
            // as successful with no money moved.
            if(reservedResources.Count > 0)
            {
                executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);
            }
            else
            {
                executedSuccessfuly = true;
            }
            if(executedSuccessfuly)
            {
                List<ResourceCostTuple> consumedResources = new List<ResourceCostTuple>();
                foreach (var consumedResource in originalProduction)
                {
                    consumedResources.Add(new ResourceCostTuple(consumedResource.Key, consumedResource.Value));
                }
                Zone barZone = bar.GetStructure().GetOwningZone();
                
                // The sale is reported to the market only when the bar's zone has a tenure, and it
                // is credited to the tenure's owner.
                if (barZone != null && barZone.GetZoneTenure() != null)
                {
                    ActiveOrganization tenant = barZone.GetZoneTenure().GetOwner();
                    MarketManager.instance.OnResourcesSold(production, tenant, AIAgent.CAPlanStep.consumption != null && AIAgent.CAPlanStep.consumption.Count > 0);//direct sale to NPC -> increase total purchase amount
                }

                if (consumedResources.Count > 0)
                {
                    // The meals are reserved in the bar's inventory for the buyer's organization.
                    // The ticket is stored as a contract keyed by the bar structure on the first
                    // plan step.
                    ResourceTicket ticket = consumeTargetInventory.ReserveResources(consumedResources, activeOrganization);
                    GroundResourceContract contract = new GroundResourceContract()
                    {
                        target = consumeTargetStructure,
                        ticket = ticket
                    };
                    AIAgent.CAPlan[0].contracts.Add(contract.target, contract);
                    activeOrganization.OnResourcePurchasedAdHoc(production, false, AIAgent.CAPlanStep.consumption != null && AIAgent.CAPlanStep.consumption.Count > 0, false);
                } 
                // The debuff is skipped on a public celebration day. A General-type important
                // person gets the multiplied version.
                if (activeNPC.UsesPrivateMoney() && !PublicCelebrationManager.instance.IsPublicCelebrationDay())
                {
                    Debuff<AgentDebuffType> privateMoneyDebuff = DebuffManager.instance.CreateDebuff<AgentDebuffType>(AgentDebuffType.SpentPrivateMoneyOfNecessity);
                    if (activeNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.General)
                    {
                        privateMoneyDebuff.MarkAsMultipliedEffect();
                    }
                    AIAgent.AIAgentType.GetAgentDebuffModule().AddDebuff(privateMoneyDebuff);
                }
            }
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// Copies the current plan step's consumption into cost tuples and returns null rather than an
    /// empty list when there is none.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> consumptionCost = new List<ResourceCostTuple>();
        foreach(var consumedResource in AIAgent.CAPlanStep.consumption)
        {
            consumptionCost.Add(new ResourceCostTuple(consumedResource.Key, consumedResource.Value));
        }
        if(consumptionCost.Count == 0)
        {
            return null;
        }
        return consumptionCost;
    }
}
