/*
 * Pays for drinks an NPC has just collected under contract at a bar, then reserves those drinks in
 * the bar's inventory for the NPC's organization. Planning adds this edge only after an
 * ACCollectContractedAlcoholFromBar edge, while the inn is open and the organization can spend in
 * the inn. It prices the collected drinks at market rates as a single money cost. Target search
 * and execution both read the bar and the required amounts from the first step of the agent's plan
 * and check the bar's free stock. On success the sale is reported to the market and the
 * organization, and a ground resource contract is stored on that first plan step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPurchaseAlcohol : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;//alcohol shopping is expected and shouldn't be changed casually

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// When set, only money blocked in the agent's own inventory may pay; otherwise the
    /// organization's non-reserved gold coins are used.
    /// </summary>
    private bool onlyUsePrivateMoney;

    public ACPurchaseAlcohol(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, bool onlyUsePrivateMoney)
        : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        weight = 4;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        AddStateEffect("NPC_purchaseAlcohol", true, true);

        this.onlyUsePrivateMoney = onlyUsePrivateMoney;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) => false;

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Purchasing) + " " + LocalizationManager.GetDisplayName(ResourceType.Drink);
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Check to see if the last action was drinking contracted alcohol at a bar, and if so, pay for the amount of drinks ordered.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedAlcoholFromBar)
        {
            //make sure the inn is open
            int innAndTavernOpenTime = VisitorManager.instance.GetInnAndTavernOpenHour();
            int innAndTavernCloseTime = VisitorManager.instance.GetInnAndTavernClosehour();

            if (PublicCelebrationManager.instance.IsPublicCelebrationDay())
            {
                // On a celebration day the window is widened to include the celebration start
                // hour: open 18, close 23 and a start hour of 12 give 12 to 23.
                innAndTavernOpenTime = Mathf.Min((int)PublicCelebrationManager.instance.publicCelebrationData.publicCelebrationStartHour, innAndTavernOpenTime);
                innAndTavernCloseTime = Mathf.Max((int)PublicCelebrationManager.instance.publicCelebrationData.publicCelebrationStartHour, innAndTavernCloseTime);
            }

            uint currentHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
            // The close hour is exclusive; a close hour before the open hour means the window
            // runs past midnight.
            bool innIsOpen = innAndTavernOpenTime <= innAndTavernCloseTime
                ? currentHour >= innAndTavernOpenTime && currentHour < innAndTavernCloseTime
                : currentHour >= innAndTavernOpenTime || currentHour < innAndTavernCloseTime;
            if (!innIsOpen)
                return null;

            ActiveOrganization owner = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

            // An organization without money to spend in the inn gets no edge, whatever the price.
            if (!owner.HasMoneyToSpendInInn())
                return null;

            int totalResourceValue = 0;

            foreach(ResourceCostTuple resource in node.parentEdge.consumption)
            {
                // Example: 3 units priced 4 plus 2 units priced 5 give a total of 22 money.
                totalResourceValue += MarketManager.instance.GetMarketPrice(resource.first) * resource.second;
            }

            List<ResourceCostTuple> moneyCost = null;
            // Drinks worth nothing produce no money cost, so the edge then carries null
            // consumption.
            if (totalResourceValue > 0)
            {
                moneyCost = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, totalResourceValue) };
            }

            if (onlyUsePrivateMoney)
            {
                // In private mode the agent's blocked Money must cover the total: 22 blocked
                // passes a total of 22, but 21 fails.
                if (this.AIAgent.inventory.GetBlockedResourceAmount(ResourceName.Money) < totalResourceValue)
                    return null;
            }
            else if (ACPurchaseResources.GetNonReservedGoldCoins(owner, this.AIAgent, node) < totalResourceValue)
            {
                return null;
            }

            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, moneyCost, null, stateEffects, statePreconditions,
                node, weight);
        }
        return null;
    }


    protected override List<IAITargetable>? TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;
        if (ReferenceEquals(this.AIAgent.CAPlanStep.activity, this))
            planStep = this.AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep candidateStep in this.AIAgent.CAPlan)
            {
                if (ReferenceEquals(candidateStep.activity, this))
                {
                    planStep = candidateStep;
                    break;
                }
            }
        }

        if (planStep != null)
        {
            // The bar and the amounts come from the plan's first step, not from planStep; planStep
            // only confirms that this activity is in the plan.
            IAIResourceFlowTarget barAtConsumeResourceFlow = this.AIAgent.CAPlan[0].consumeTarget;

            //double check our chosen bar has the amount of the resource we need
            if (barAtConsumeResourceFlow != null && !barAtConsumeResourceFlow.Equals(null))
            {
                Dictionary<ResourceName, int> requiredResource = this.AIAgent.CAPlan[0].production;

                bool barLacksResources = false;
                IInventoryView otherInv = barAtConsumeResourceFlow.GetInventory();
                foreach (KeyValuePair<ResourceName, int> resource in requiredResource)
                {
                    int freeResourceAmount = otherInv.GetFreeResourceAmount(resource.Key);
                    // Each resource must be fully available as free stock; a single shortfall
                    // rejects the bar.
                    if (resource.Value > freeResourceAmount)
                    {
                        barLacksResources = true;
                        break;
                    }
                }

                if (barLacksResources)
                    return null;

                List<IAITargetable> validTargets = new List<IAITargetable>();
                validTargets.Add((IAITargetable)barAtConsumeResourceFlow);
                return validTargets;
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The execution target must be a structure with a BarStorageStructureBehavior; bar is used
        // later to find the owning zone.
        BarStorageStructureBehavior bar = ((activityExecutionTarget as Structure).GetStructureBehavior() as BarStorageStructureBehavior);


        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false, null, true);

        // Stock is checked again after the wait because the bar's free stock can change meanwhile;
        // a shortfall fails without paying.
        bool barLacksResource = false;
        Structure? consumeTarget = (this.AIAgent.CAPlan[0].consumeTarget as Structure);
        Inventory otherInv = consumeTarget.GetInventory() as Inventory;
        Dictionary<ResourceName, int> requiredResource = this.AIAgent.CAPlan[0].production;
        foreach (KeyValuePair<ResourceName, int> resource in requiredResource)
        {
            int freeResourceAmount = otherInv.GetFreeResourceAmount(resource.Key);
            if (freeResourceAmount < resource.Value)
            {
                barLacksResource = true;
                break;

            }
        }
        if (barLacksResource)
        {
            executedSuccessfuly = false;
            yield break;
        }

        Dictionary<ResourceName, int> reservedResources = this.AIAgent.GetReservedResources();

        // ProcessTransaction's result decides success; with nothing reserved, the step succeeds
        // without a transaction.
        if (reservedResources.Count > 0)
            executedSuccessfuly = this.AIAgent.ProcessTransaction(reservedResources);
        else
            executedSuccessfuly = true;

        if (executedSuccessfuly)
        {
            // The required amounts are copied and turned into tuples, the form that
            // ReserveResources takes.
            Dictionary<ResourceName, int> buyResourceCommunication = new Dictionary<ResourceName, int>(requiredResource);

            List<ResourceCostTuple> contractCommunication = new List<ResourceCostTuple>();

            foreach (KeyValuePair<ResourceName, int> resource in buyResourceCommunication)
            {
                contractCommunication.Add(new ResourceCostTuple(resource.Key, resource.Value));
            }

            //payment mech here

            Zone owningZone = bar.GetStructure().GetOwningZone();
            // The sale is reported only when the bar's zone has a tenure; the last argument is
            // true when the current step has any consumption.
            if (owningZone != null && owningZone.GetZoneTenure() != null)
            {
                ActiveOrganization? barOwner = owningZone.GetZoneTenure().GetOwner();

                MarketManager.instance.OnResourcesSold(requiredResource, barOwner, (this.AIAgent.CAPlanStep.consumption!= null && this.AIAgent.CAPlanStep.consumption.Count > 0));
            }

            if (contractCommunication.Count > 0)
            {
                ActiveOrganization org = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
                // The drinks are reserved for the organization, and the resulting ticket is kept
                // in a contract keyed by the bar structure on the first plan step.
                ResourceTicket ticket = otherInv.ReserveResources(contractCommunication, org);

                GroundResourceContract contract = new GroundResourceContract();
                contract.target = consumeTarget;
                contract.ticket = ticket;

                this.AIAgent.CAPlan[0].contracts.Add(contract.target, contract);
                // The organization is also told of the ad hoc purchase, with the same consumption
                // flag as the market report.
                org.OnResourcePurchasedAdHoc(requiredResource, false, (this.AIAgent.CAPlanStep.consumption != null && this.AIAgent.CAPlanStep.consumption.Count > 0));
            }
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> consumableInventory = new List<ResourceCostTuple>();
        // Converts the current plan step's consumption dictionary into tuples; an empty dictionary
        // gives null, meaning no cost.
        foreach (KeyValuePair<ResourceName, int> flowResource in this.AIAgent.CAPlanStep.consumption)
        {
            consumableInventory.Add(new ResourceCostTuple(flowResource.Key, flowResource.Value));
        }

        if (consumableInventory.Count == 0)
            return null;

        return consumableInventory;
    }
}
