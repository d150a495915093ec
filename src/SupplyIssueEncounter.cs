/*
 * Lets an organization ask the ruler for goods it still lacked after yesterday's market. For each
 * resource left in its remaining buy list, the market's surplus for that resource is subtracted.
 * The rest is capped by the player's free stock, and the result must exceed the unit count worth
 * minWealthThresholdPerResource at base price. CanRequestEncounter stops at the first such
 * resource, while CalculateEncounterContextData collects all of them as the transaction.
 * Resolution donates that transaction after checking that the ruling organization can afford it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SupplyIssueEncounter", menuName = "PublicHearingEncounters/SupplyIssueEncounter")]
public class SupplyIssueEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public int minWealthThresholdPerResource;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        Dictionary<ResourceName, int> marketResourceDemands = MarketManager.instance.lastDayDemandedResources;
        Dictionary<ResourceName, int> marketResourceOffers = MarketManager.instance.lastDayOfferedResources;
        IInventoryView organizationInventories = PlayerManager.instance.playerInventory.GetInventory();

        foreach (KeyValuePair<ResourceName, int> resourcePair in activeOrganization.lastDayRemainingBuyDict)
        {
            // A resource missing from either market dictionary reads as 0 through TryGetValue.
            marketResourceOffers.TryGetValue(resourcePair.Key, out int keeperMarketResourceSell);
            marketResourceDemands.TryGetValue(resourcePair.Key, out int keeperMarketResourceBuy);
            // This is the market surplus for the day and is never negative; for example, 8 offered
            // and 5 demanded gives 3.
            int obtainedResources = Mathf.Max(0, keeperMarketResourceSell - keeperMarketResourceBuy);

            int availableResources = Mathf.Min(organizationInventories.GetFreeResourceAmount(resourcePair.Key), resourcePair.Value - obtainedResources);
            // This is integer division: a threshold of 100 at base price 30 gives 3, so more than
            // 3 units must remain.
            int minResourceAmountPerWealthThreshold = minWealthThresholdPerResource / EconomyManager.instance.GetResourceBasePrice(resourcePair.Key);

            // Worked case: remaining buy 10, surplus 3 and 20 free in stock give min(20, 7) = 7,
            // and 7 > 3 triggers the request.
            if (availableResources > minResourceAmountPerWealthThreshold)
            {
                return true;
            }
        }

        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        Dictionary<ResourceName, int> marketResourceDemands = MarketManager.instance.lastDayDemandedResources;
        Dictionary<ResourceName, int> marketResourceOffers = MarketManager.instance.lastDayOfferedResources;
        IInventoryView organizationInventories = PlayerManager.instance.playerInventory.GetInventory();

        List<ResourceCostTuple> transaction = new List<ResourceCostTuple>();

        foreach (KeyValuePair<ResourceName, int> resourcePair in activeOrganization.lastDayRemainingBuyDict)
        {
            marketResourceOffers.TryGetValue(resourcePair.Key, out int keeperMarketResourceSell);
            marketResourceDemands.TryGetValue(resourcePair.Key, out int keeperMarketResourceBuy);
            int obtainedResources = Mathf.Max(0, keeperMarketResourceSell - keeperMarketResourceBuy);

            int availableResources = Mathf.Min(organizationInventories.GetFreeResourceAmount(resourcePair.Key), resourcePair.Value - obtainedResources);
            int minResourceAmountPerWealthThreshold = minWealthThresholdPerResource / EconomyManager.instance.GetResourceBasePrice(resourcePair.Key);

            if (availableResources > minResourceAmountPerWealthThreshold)
            {
                // The capped available amount is requested, not the full remaining buy amount.
                transaction.Add(new ResourceCostTuple(resourcePair.Key, availableResources));
            }
        }

        return new PublicHearingEncounterContextData { transaction = transaction };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Affordability covers the whole list at once, so a single unaffordable resource blocks
        // the entire donation.
        return PlayerManager.instance.GetActiveRulingOrganization().CanDonateResources(context.transaction);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        foreach (ResourceCostTuple resourceCost in context.transaction)
        {
            PlayerManager.instance.GetActiveRulingOrganization().DonateToOtherFamily(resourceCost.first, resourceCost.second, activeNpc.GetActiveOrganization(), true, true);
        }
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Empty by design.
    }
}
