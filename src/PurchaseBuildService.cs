/*
 * Lets an NPC buy construction service for blueprints of one buildable tier from an open village
 * store whose owning organization can build that tier. TryCalculateContext offers the activity
 * only during market hours and only when some blueprint is affordable. Otherwise it may raise a
 * no-funds notification for the first blueprint that is not ignored. TryGetValidTargets picks the
 * nearest store with spare capacity, or else the least loaded one. ExecuteActivitySteps sizes the
 * purchase from the village-wide workload, waits out the transaction time, checks everything
 * again, then registers blueprints in priority order against a running gold budget. Resources the
 * buying organization can supply lower each price and are handed to the service organization
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;

/// <summary>
/// Shared logic for both blueprint sources. A subclass supplies the AvailableBlueprintsModule to
/// draw from and decides what registering a blueprint with a service organization changes.
/// </summary>
public abstract class PurchaseBuildService : AIActivity
{
    /// <summary>
    /// The tier this activity buys service for. It keys the tier definition used for pricing, every
    /// organization's buildableBlueprints workload entry, and the source blueprint collections.
    /// </summary>
    protected BuildableTierName buildableTierName;

    /// <summary>
    /// Called once for each blueprint accepted in RegisterServiceOfBlueprints. priceDeduction is
    /// the market value of the resources the buying organization supplies for that blueprint.
    /// ReturnBuildService resets what the shown implementations set here.
    /// </summary>
    protected abstract void RegisterBlueprintToService(Blueprint blueprint, ActiveOrganization originalActiveOrganization, ActiveOrganization serviceActiveOrganization, int priceDeduction);

    /// <summary>
    /// Fetched again on every planning, targeting and execution pass instead of being cached, so
    /// each pass sees the current blueprint collections.
    /// </summary>
    protected abstract AvailableBlueprintsModule GetSourceBlueprintModule();

    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }

    /// <summary>
    /// The activity name is the tier's enum text. Weight 5 is handed to GOAPEdge in
    /// TryCalculateContext. The base execution time is the shared resource-transaction time, which
    /// ExecuteActivitySteps scales through CalculateTargetTime.
    /// </summary>
    public PurchaseBuildService(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, BuildableTierName buildableTierName) : base(aiAgent, sfxData, bonusEquipments, buildableTierName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.buildableTierName = buildableTierName;
        weight = 5;
        requiresProfession = false;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACPurchaseBuildService");
    }

    /// <summary>
    /// Every targetable is rejected here. The store target comes from TryGetValidTargets instead.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Labour part of the price: a fixed fee plus a per-second rate times construction time. For
    /// example, a fixed fee of 30, a rate of 0.5 and 40 seconds give 30 + RoundToInt(20) = 50.
    /// </summary>
    public static int GetPriceForBuildingBlueprint(BuildableTierName buildableTierName, IBuildableObjectAsset buildableObjectAsset)
    {
        BuildableTierDefinition definition = BuildManager.instance.GetBuildableTierDefinitions()[buildableTierName];
        return definition.serviceFixedFinishedBuildingPrice + Mathf.RoundToInt( definition.serviceByBuildTimeSecondsPrice * buildableObjectAsset.GetConstructTime());
    }

    /// <summary>
    /// Checks only the labour price, with no resource cost and no deduction.
    /// HasEnoughMoneyForAnyBlueprint uses it for blueprints that are already started.
    /// </summary>
    static private bool HasGoldForBuildingBlueprint(BuildableTierName buildableTierName, IBuildableObjectAsset buildableObjectAsset, int allowedToUseGold)
    {
        int priceForBlueprint = GetPriceForBuildingBlueprint(buildableTierName, buildableObjectAsset);
        return allowedToUseGold >= priceForBlueprint;
    }

    /// <summary>
    /// Resource part of the price, computed from current market prices. For example, 3 wood at 10
    /// and 2 stone at 5 give a raw sum of 40. With a percentage of 0.25 this becomes RoundToInt(40
    /// * 1.25) = 50, and the fixed storing fee is added on top.
    /// </summary>
    public static int GetPriceForBlueprintResources(BuildableTierName buildableTierName, IBuildableObjectAsset buildableObjectAsset)
    {
        int price_sum = 0;
        foreach (ResourceCostTupleSO requiredResource in buildableObjectAsset.GetResourceCost())
        {
            price_sum += MarketManager.instance.GetMarketPrice(requiredResource.first.resourceName) * requiredResource.second;
        }
        BuildableTierDefinition definition = BuildManager.instance.GetBuildableTierDefinitions()[buildableTierName];
        return definition.serviceFixedStoringAllResourcesPrice + Mathf.RoundToInt(price_sum * (1 + definition.serviceByPercentageOfResourceCostPrice));
    }

    /// <summary>
    /// Full price for an unstarted blueprint: labour plus every resource at marked-up market price.
    /// The priority-list passes start from this value and subtract any deduction.
    /// </summary>
    public static int GetPriceForBuildingBlueprintWithResources(BuildableTierName buildableTierName, IBuildableObjectAsset buildableObjectAsset)
    {
        return GetPriceForBuildingBlueprint(buildableTierName, buildableObjectAsset) + GetPriceForBlueprintResources(buildableTierName, buildableObjectAsset);
    }

    /// <summary>
    /// Compares against the full undeducted price, so it can report false even when the
    /// organization's own stock would make the blueprint affordable.
    /// </summary>
    private bool HasGoldForBuildingAndResources(int allowedToUseGold, IBuildableObjectAsset buildableObjectAsset)
    {
        int priceForBuildingBlueprintWithResources = GetPriceForBuildingBlueprintWithResources(buildableTierName, buildableObjectAsset);
        return allowedToUseGold >= priceForBuildingBlueprintWithResources;
    }

    /// <summary>
    /// Cheap affordability check used only for planning. Started blueprints are tested on labour
    /// price alone. Unstarted ones are tested on the full price, without the resource deductions
    /// that registration later applies.
    /// </summary>
    private bool HasEnoughMoneyForAnyBlueprint(AvailableBlueprintsModule availableBlueprintsModule, int allowedToUseGold)
    {
        foreach (Blueprint startedBlueprint in availableBlueprintsModule.startedBlueprints)
        {
            if (!startedBlueprint.IsInIgnoreMode() && HasGoldForBuildingBlueprint(buildableTierName, startedBlueprint.GetBuildableObjectAsset(), allowedToUseGold))
                return true;
        }
        // Once any started blueprint exists, even if every one is ignored, unstarted blueprints
        // are never considered. RegisterServiceOfBlueprints and GetTotalRequestableBlueprints
        // follow the same rule.
        if (availableBlueprintsModule.startedBlueprints.Count > 0)
            return false;
        // Items are grouped by runs of equal priority that sit next to each other. The first group
        // holding a blueprint that is not ignored settles the answer, so lower-priority groups
        // count only when every earlier group is entirely ignored.
        List<AvailableBlueprintsModule.BlueprintListItem> priority_list = availableBlueprintsModule.blueprintPriorityList;
        int searching_i = 0;
        while (searching_i < priority_list.Count)
        {
            var priority = priority_list[searching_i].priority;

            // After this loop, i is one past the last item of the current run. For priorities [2,
            // 2, 1] starting at 0, i stops at 2.
            var i = searching_i + 1;
            for (; i < priority_list.Count; ++i) 
                if (priority != priority_list[i].priority)
                    break;

            bool foundAtLeastOneBlueprint = false;

            // The range starts at index 0, so earlier runs are scanned again. They only reach this
            // point when all their items were ignored, so they never change the result.
            foreach (AvailableBlueprintsModule.BlueprintListItem blueprintListItem in priority_list.GetRange(0, i))
            {
                bool allAreIgnored = true;
                for (int j = 0; j < blueprintListItem.blueprints.Count; j++)
                {
                    if (!blueprintListItem.blueprints[j].IsInIgnoreMode())
                    {
                        allAreIgnored = false;
                        break;
                    }
                }
                // An item with an empty blueprint list counts as all ignored.
                foundAtLeastOneBlueprint |= !allAreIgnored;
                if (!allAreIgnored && HasGoldForBuildingAndResources(allowedToUseGold, blueprintListItem.buildableObjectAsset))
                    return true;
            }

            // A group with a live blueprint that none of the gold can cover ends the search with
            // false rather than falling through to cheaper lower-priority groups.
            if (foundAtLeastOneBlueprint)
                return false;
            searching_i = i;

        }
        return false;
    }

    /// <summary>
    /// Resets a blueprint registered by either subclass. The deduction and builder are cleared. An
    /// owned blueprint is unmarked on its zone owner. An unowned one is moved from the world's
    /// requested collection back to the unrequested one for its tier.
    /// </summary>
    public static void ReturnBuildService(Blueprint blueprint)
    {
        blueprint.SetPriceDeductionForResources(0);
        blueprint.SetBuilder(null);
        ActiveOrganization organization = blueprint.GetOwningZone()?.GetZoneOwner();
        if (organization != null)
            organization.MarkBlueprintUnregisteredForService(blueprint);
        else
        {
            BuildableTierName buildableTier = blueprint.GetBuildableTier();
            WorldManager.instance.unownedNonBuildableRequestedBlueprints[buildableTier].RemoveBlueprint(blueprint);
            WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[buildableTier].AddBlueprint(blueprint);
        }
    }

    /// <summary>
    /// Works out how many of the missing resource units the buying organization can supply, and
    /// their market value. Units already promised to earlier blueprints in the same pass, held in
    /// usedResourcesForPriceDeduction, are subtracted first. Each amount is capped at what the
    /// blueprint still needs, and only positive amounts are recorded.
    /// </summary>
    void GetPriceDeductionByResourcesUsed(ActiveOrganization activeOrganization, List<ResourceCostTuple> missingResources, IInventoryView inventory, Dictionary<ResourceName, int> usedResourcesForPriceDeduction, out int priceDeduction, out List<ResourceCostTuple> resourcesUsed, bool fromWarehouse)
    {
        priceDeduction = 0;
        resourcesUsed = new List<ResourceCostTuple>();
        // This branch gets serviceSelf, meaning the buyer is the ruling organization. It draws on
        // free inventory alone. The other branch is also limited by the organization's remaining
        // sell allowance.
        if (fromWarehouse)
        {
            foreach (ResourceCostTuple resourceCostTuple in missingResources)
            {
                // A missing key leaves numUsed at 0.
                usedResourcesForPriceDeduction.TryGetValue(resourceCostTuple.first, out int numUsed);
                // Mathf.Min with one argument just returns that value. For example, 6 free units
                // with 2 already promised and 3 needed give min(4, 3) = 3.
                int soldAmount = Mathf.Min(Mathf.Min(inventory.GetFreeResourceAmount(resourceCostTuple.first)) - numUsed, resourceCostTuple.second);
                if (soldAmount > 0)
                {
                    resourcesUsed.Add(new ResourceCostTuple(resourceCostTuple.first, soldAmount));
                    priceDeduction += MarketManager.instance.GetMarketPrice(resourceCostTuple.first) * soldAmount;
                }
            }
        }
        else
        {
            for (int i = 0; i < missingResources.Count; i++)
            {
                ResourceName resourceName = missingResources[i].first;

                StructureBehavior.StoreBehavior ownedStorefront = activeOrganization.GetOwnedStorefront();
                int availableInWarehouse = inventory.GetFreeResourceAmount(resourceName);
                // A storefront adds its free stock only if the organization owns one.
                int availableInStorefront = ownedStorefront != null ? ownedStorefront.GetStructure().GetInventory().GetFreeResourceAmount(resourceName) : 0;

                activeOrganization.remainingSellDict.TryGetValue(resourceName, out int sellAmount);
                usedResourcesForPriceDeduction.TryGetValue(missingResources[i].first, out int numUsed);
                // For example, a sell allowance of 10, 4 units in the warehouse and 3 in the
                // storefront give min(10, 7) = 7. With 2 already promised that leaves 5, and a
                // need of 3 caps it at 3. The deduction is then 3 times the market price.
                int soldAmount = Mathf.Min(sellAmount, availableInWarehouse + availableInStorefront) - numUsed;
                soldAmount = Mathf.Min(soldAmount, missingResources[i].second);
                if (soldAmount > 0)
                {

                    resourcesUsed.Add(new ResourceCostTuple(missingResources[i].first, soldAmount));
                    priceDeduction += MarketManager.instance.GetMarketPrice(missingResources[i].first) * soldAmount;
                }
            }
        }
    }

    /// <summary>
    /// Registers blueprints with serviceActiveOrganization until the gold or the purchase allowance
    /// runs out. It then hands the resources that produced deductions over to the service
    /// organization. Keep the selection rules in step with GetTotalRequestableBlueprints, which
    /// simulates this same pass to size allowedPurchaseAmount.
    /// </summary>
    void RegisterServiceOfBlueprints(AvailableBlueprintsModule availableBlueprintsModule, ActiveOrganization originalActiveOrganization, ActiveOrganization serviceActiveOrganization, int allowedToUseGold, int allowedPurchaseAmount)
    {
        bool serviceSelf = originalActiveOrganization.IsRulingOrganization();
        // Copies are iterated because RegisterBlueprintToService can move blueprints between the
        // module's collections; the unowned subclass removes them from this very module.
        List<Blueprint> started_blueprints = new List<Blueprint>(availableBlueprintsModule.startedBlueprints);
        IInventoryView organization_inventory = originalActiveOrganization.inanimateWithStoreInventoryCollection.GetInventory();
        // Running total of resource units promised so far. It shrinks the deductions of later
        // blueprints and is the exact set handed over at the end.
        Dictionary<ResourceName, int> resourcesToBeSoldByOrganization = new Dictionary<ResourceName, int>();

        for (int i = 0; i < started_blueprints.Count; i++)
        {
            Blueprint blueprint = started_blueprints[i];
            if (blueprint.IsInIgnoreMode())
                continue;

            // Started blueprints pay labour only, minus the value of the resources still missing
            // that the organization can cover from its own stock.
            int priceOfBlueprint = GetPriceForBuildingBlueprint(buildableTierName, blueprint.GetBuildableObjectAsset());
            List<ResourceCostTuple> missingResources = blueprint.GetRemainingBlueprintCost();
            int priceDeduction;
            List<ResourceCostTuple> resourcesUsed;
            GetPriceDeductionByResourcesUsed(originalActiveOrganization, missingResources, organization_inventory, resourcesToBeSoldByOrganization, out priceDeduction, out resourcesUsed, serviceSelf);
            priceOfBlueprint -= priceDeduction;
            // An unaffordable started blueprint is skipped rather than ending the pass, so a
            // cheaper one later in the list can still be registered.
            if (allowedToUseGold >= priceOfBlueprint)
            {
                RegisterBlueprintToService(blueprint, originalActiveOrganization, serviceActiveOrganization, priceDeduction);
                allowedToUseGold -= priceOfBlueprint;
                Utils.AccumulateResourcesToDict(resourcesToBeSoldByOrganization, resourcesUsed);
                allowedPurchaseAmount--;
                if (allowedPurchaseAmount <= 0)
                    break;
            }
        }
        // Unstarted blueprints are only served when no started blueprint exists, and only if
        // allowance remains.
        if (availableBlueprintsModule.startedBlueprints.Count > 0 || allowedPurchaseAmount <= 0)
            return;

        List<AvailableBlueprintsModule.BlueprintListItem> blueprint_list = new List<AvailableBlueprintsModule.BlueprintListItem>(availableBlueprintsModule.blueprintPriorityList);
        int searching_i = 0;

        while (searching_i < blueprint_list.Count)
        {
            var priority = blueprint_list[searching_i].priority;

            var i = searching_i + 1;
            for (; i < blueprint_list.Count; i++) 
                if (priority != blueprint_list[i].priority)
                    break;

            // Despite its name, this flag is set when a blueprint could not be afforded. After the
            // current priority group finishes, it stops the search before lower-priority groups.
            bool allIgnored = false;

            // searching_i moves to the next run before the items are processed, so the breaks
            // below cannot cause a run to be scanned twice.
            var list_of_same_priority = blueprint_list.GetRange(searching_i, i - searching_i);
            searching_i = i;

            foreach (AvailableBlueprintsModule.BlueprintListItem blueprintListItem in list_of_same_priority)
            {
                int priceOfCertainBlueprintWithResources = GetPriceForBuildingBlueprintWithResources(buildableTierName, blueprintListItem.buildableObjectAsset);

                int blueprintCount = blueprintListItem.blueprints.Count;
                // The whole resource cost of the asset is treated as missing for an unstarted
                // blueprint. The deep copy keeps the asset's own list apart from the list handed
                // to the deduction step.
                List<ResourceCostTuple> missingResources = Utils.DeepCopyResourceList(blueprintListItem.buildableObjectAsset.GetResourceCost());

                List<Blueprint> blueprints = new List<Blueprint>(blueprintListItem.blueprints);
                for (int j = 0; j < blueprintCount; j++)
                {
                    if (blueprints[j].IsInIgnoreMode())
                        continue;

                    int priceDeduction;
                    List<ResourceCostTuple> resourcesUsed;
                    // The deduction is worked out again for each blueprint of the same asset,
                    // because earlier ones in the loop have already claimed stock. For example,
                    // with 5 stone free and 3 needed each, the first blueprint is deducted 3 and
                    // the second only 2.
                    GetPriceDeductionByResourcesUsed(originalActiveOrganization, missingResources, organization_inventory, resourcesToBeSoldByOrganization, out priceDeduction, out resourcesUsed, serviceSelf);
                    int finalPrice = priceOfCertainBlueprintWithResources - priceDeduction;
                    // This break leaves only the current item's blueprints. Other items in the
                    // same priority group are still tried before the search stops.
                    if (allowedToUseGold < finalPrice)
                    {
                        allIgnored = true;
                        break;
                    }
                    RegisterBlueprintToService(blueprints[j], originalActiveOrganization, serviceActiveOrganization, priceDeduction);
                    allowedToUseGold -= finalPrice;
                    Utils.AccumulateResourcesToDict(resourcesToBeSoldByOrganization, resourcesUsed);
                    allowedPurchaseAmount--;
                    if (allowedPurchaseAmount <= 0)
                        break;
                }
                if (allowedPurchaseAmount <= 0)
                    break;
            }
            if (allIgnored || allowedPurchaseAmount <= 0)
                break;
        }

        // For the ruling organization, resources go through warehouse contracts with no purchase.
        // Otherwise they are reported to the market as sold by the buying organization and
        // delivered through family contracts. In both cases the service organization is told it
        // bought them.
        if (serviceSelf)
        {
            ACPurchaseResources.CreateContractsThroughWarehouseWithoutPurchase(resourcesToBeSoldByOrganization, serviceActiveOrganization, AIAgent, false);
            serviceActiveOrganization.OnResourcePurchased(resourcesToBeSoldByOrganization, serviceSelf);
        }
        else
        {
            MarketManager.instance.OnResourcesSold(resourcesToBeSoldByOrganization, originalActiveOrganization, true);
            ACPurchaseResources.CreateContractsThroughFamily(resourcesToBeSoldByOrganization, originalActiveOrganization.inanimateWithStoreInventoryCollection, originalActiveOrganization, serviceActiveOrganization, AIAgent, false);
            serviceActiveOrganization.OnResourcePurchased(resourcesToBeSoldByOrganization, serviceSelf);
        }
    }

    /// <summary>
    /// Dry run of RegisterServiceOfBlueprints with the same order, prices and shared deduction
    /// tracking, but it registers nothing and has no purchase cap. It returns how many blueprints
    /// the gold would cover.
    /// </summary>
    int GetTotalRequestableBlueprints(AvailableBlueprintsModule availableBlueprintsModule, ActiveOrganization originalActiveOrganization, int allowedToUseGold)
    {
        int num_requestable_blueprints = 0;
        bool serviceSelf = originalActiveOrganization.IsRulingOrganization();
        List<Blueprint> started_blueprints = new List<Blueprint>(availableBlueprintsModule.startedBlueprints);
        IInventoryView organization_inventory = originalActiveOrganization.inanimateWithStoreInventoryCollection.GetInventory();
        Dictionary<ResourceName, int> resourcesToBeSoldByOrganization = new Dictionary<ResourceName, int>();

        for (int i = 0; i < started_blueprints.Count; i++)
        {
            Blueprint blueprint = started_blueprints[i];
            if (blueprint.IsInIgnoreMode())
                continue;

            int priceOfBlueprint = GetPriceForBuildingBlueprint(buildableTierName, blueprint.GetBuildableObjectAsset());
            List<ResourceCostTuple> missingResources = blueprint.GetRemainingBlueprintCost();
            int priceDeduction;
            List<ResourceCostTuple> resourcesUsed;
            GetPriceDeductionByResourcesUsed(originalActiveOrganization, missingResources, organization_inventory, resourcesToBeSoldByOrganization, out priceDeduction, out resourcesUsed, serviceSelf);
            priceOfBlueprint -= priceDeduction;
            if (allowedToUseGold >= priceOfBlueprint)
            {
                allowedToUseGold -= priceOfBlueprint;
                Utils.AccumulateResourcesToDict(resourcesToBeSoldByOrganization, resourcesUsed);
                num_requestable_blueprints++;
            }
        }

        // As in the registering pass, any started blueprint rules out counting unstarted ones.
        if (availableBlueprintsModule.startedBlueprints.Count > 0)
            return num_requestable_blueprints;

        List<AvailableBlueprintsModule.BlueprintListItem> blueprint_list = new List<AvailableBlueprintsModule.BlueprintListItem>(availableBlueprintsModule.blueprintPriorityList);
        int searching_i = 0;

        while (searching_i < blueprint_list.Count)
        {
            var priority = blueprint_list[searching_i].priority;

            var i = searching_i + 1;
            for (; i < blueprint_list.Count; i++) 
                if (priority != blueprint_list[i].priority)
                    break;

            bool allIgnored = false;

            var list_of_same_priority = blueprint_list.GetRange(searching_i, i - searching_i);
            searching_i = i;

            foreach (AvailableBlueprintsModule.BlueprintListItem blueprintListItem in list_of_same_priority)
            {
                int priceOfCertainBlueprintWithResources = GetPriceForBuildingBlueprintWithResources(buildableTierName, blueprintListItem.buildableObjectAsset);

                int blueprintCount = blueprintListItem.blueprints.Count;
                List<ResourceCostTuple> missingResources = Utils.DeepCopyResourceList(blueprintListItem.buildableObjectAsset.GetResourceCost());

                List<Blueprint> blueprints = new List<Blueprint>(blueprintListItem.blueprints);
                for (int j = 0; j < blueprintCount; j++)
                {
                    if (blueprints[j].IsInIgnoreMode())
                        continue;

                    int priceDeduction;
                    List<ResourceCostTuple> resourcesUsed;
                    GetPriceDeductionByResourcesUsed(originalActiveOrganization, missingResources, organization_inventory, resourcesToBeSoldByOrganization, out priceDeduction, out resourcesUsed, serviceSelf);
                    int finalPrice = priceOfCertainBlueprintWithResources - priceDeduction;
                    if (allowedToUseGold < finalPrice)
                    {
                        allIgnored = true;
                        break;
                    }
                    num_requestable_blueprints++;
                    allowedToUseGold -= finalPrice;
                    Utils.AccumulateResourcesToDict(resourcesToBeSoldByOrganization, resourcesUsed);
                }
            }
            // Stops before lower-priority groups once any blueprint in this group was
            // unaffordable, the same as the registering pass.
            if (allIgnored)
                break;
        }
        return num_requestable_blueprints;
    }

    /// <summary>
    /// Returns true as soon as any blueprint, started or in the priority list, is not in ignore
    /// mode.
    /// </summary>
    private bool AnyNonIgnoredBlueprintInCollections(AvailableBlueprintsModule blueprintsModule)
    {
        for (int i = 0; i < blueprintsModule.startedBlueprints.Count; i++)
        {
            if (!blueprintsModule.startedBlueprints[i].IsInIgnoreMode())
                return true;
        }
        for (int i = 0; i < blueprintsModule.blueprintPriorityList.Count; i++)
        {
            var blueprints = blueprintsModule.blueprintPriorityList[i].blueprints;
            for (int j = 0; j < blueprints.Count; j++)
            {
                if (!blueprints[j].IsInIgnoreMode())
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Planning gate for this activity. It returns an edge only if the market window is open, some
    /// open store's owner can build the tier, and HasEnoughMoneyForAnyBlueprint passes. Every other
    /// path returns null, sometimes after raising a notification.
    /// </summary>
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        int marketStart = MarketManager.instance.marketData.marketsOpenHour;
        int marketEnd = MarketManager.instance.marketData.marketsCloseHour;
        int purchaseDelay = MarketManager.instance.marketData.marketWaitToPurchaseHour;
        uint currentHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        // The allowed window is from opening plus the purchase delay, up to but not including
        // closing. With opening 8, delay 1 and closing 18, hours 9 to 17 pass.
        if (currentHour < marketStart + purchaseDelay || currentHour >= marketEnd)
            return null;

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization toOrganization = activeNPC.GetActiveOrganization();

        List<StructureBehavior.StoreBehavior> village_open_stores = new List<StructureBehavior.StoreBehavior>();
        foreach (StructureBehavior.StoreBehavior storeBehavior in MarketManager.instance.villageOpenStores)
        {
            if (storeBehavior.GetOwningOrganization() != null && storeBehavior.GetOwningOrganization().CanBuildBuildableTier(buildableTierName))
                village_open_stores.Add(storeBehavior);
        }
        if (village_open_stores.Count == 0)
            return null;

        // Uses gold not already reserved, counted against this planner node.
        int currentGold = ACPurchaseResources.GetNonReservedGoldCoins(toOrganization, AIAgent, node);

        AvailableBlueprintsModule availableBlueprintsModule = GetSourceBlueprintModule();
        if (HasEnoughMoneyForAnyBlueprint(availableBlueprintsModule, currentGold))
            return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);

        // Reaching here means blueprints exist but none is affordable. The notification step below
        // runs only for the shopper, or for anyone when no shopper role is assigned.
        if (availableBlueprintsModule.startedBlueprints.Count > 0 || availableBlueprintsModule.blueprintPriorityList.Count > 0)
        {
            if (toOrganization.OrganizationAIOrchestrator.HasRoleAssigned(FamilyAIOrchestratorRoles.Shopper) && !toOrganization.OrganizationAIOrchestrator.IsOrchestratorRole(activeNPC, FamilyAIOrchestratorRoles.Shopper))
                return null;
            if (!AnyNonIgnoredBlueprintInCollections(availableBlueprintsModule))
                return null;

            List<INotificationTarget> notificationTargets = new List<INotificationTarget>();
            Blueprint firstNotIgnoredBlueprint = GetFirstNonIgnoreBlueprint(availableBlueprintsModule);
            // noFundsNotified is set when the notification fires, so each blueprint raises it at
            // most once through this path.
            if (firstNotIgnoredBlueprint != null && !firstNotIgnoredBlueprint.noFundsNotified)
            {
                notificationTargets.Add(firstNotIgnoredBlueprint);
                firstNotIgnoredBlueprint.noFundsNotified = true;
                var contextData = new ActiveOrganizationNotificationContextData();
                contextData.SetActiveOrganization(activeNPC.GetActiveOrganization());
                NotificationManager.instance.TriggerNotification(NotificationName.NotEnoughMoneyForConstruction, NotificationContextTypeName.Default, contextData, notificationTargets);
            }
        }
        return null;
    }

    /// <summary>
    /// Same search order as AnyNonIgnoredBlueprintInCollections: started blueprints first, then the
    /// priority list in list order. Returns null if every blueprint is ignored.
    /// </summary>
    private Blueprint GetFirstNonIgnoreBlueprint(AvailableBlueprintsModule blueprintsModule)
    {
        List<Blueprint> startedBlueprints = blueprintsModule.startedBlueprints;
        for (int i = 0; i < startedBlueprints.Count; i++)
        {
            Blueprint blueprint = startedBlueprints[i];
            if (!blueprint.IsInIgnoreMode())
                return blueprint;
        }
        for (int i = 0; i < blueprintsModule.blueprintPriorityList.Count; i++)
        {
            List<Blueprint> blueprints = blueprintsModule.blueprintPriorityList[i].blueprints;
            for (int j = 0; j < blueprints.Count; j++)
            {
                Blueprint blueprint = blueprints[j];
                if (!blueprint.IsInIgnoreMode())
                    return blueprint;
            }
        }
        return null;
    }

    /// <summary>
    /// Picks exactly one store. It is the closest one whose owner still has room for every
    /// requestable blueprint, or else the one with the lowest ratio of current load to capacity.
    /// Returns null if no store qualifies.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveOrganization toOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        int currentGold = ACPurchaseResources.GetNonReservedGoldCoins(toOrganization, AIAgent, AIAgent.currentGoal);

        AvailableBlueprintsModule availableBlueprintsModule = GetSourceBlueprintModule();
        int num_requestable_blueprints = GetTotalRequestableBlueprints(availableBlueprintsModule, toOrganization, currentGold);

        BuildableTierDefinition buildableTierDefinition = BuildManager.instance.GetBuildableTierDefinitions()[buildableTierName];
        HashSet<StructureBehavior.StoreBehavior> storeBehaviors = MarketManager.instance.villageOpenStores;
        Vector3Int my_pos = AIAgent.GetPosInGrid();

        List<StoreZoneSortTarget> ordered_stores_by_closest = new List<StoreZoneSortTarget>();
        // When the tier has no builtByZone, distance is measured to the store itself among owners
        // that can build the tier. Otherwise it is measured to the owner's closest zone able to
        // build it, and owners with no such zone are dropped.
        if (buildableTierDefinition.builtByZone == null)
        {
            foreach (var store_behavior in storeBehaviors)
            {
                var owner = store_behavior.GetOwningOrganization();
                if (owner != null && owner.CanBuildBuildableTier(buildableTierName))
                {
                    ordered_stores_by_closest.Add(new StoreZoneSortTarget
                    {
                        storeStructure = store_behavior.GetStructure(),
                        sqrDist = (store_behavior.GetStructure().GetPosInGrid() - my_pos).sqrMagnitude
                    });
                }
            }
        }
        else
        {
            foreach (var store_behavior in storeBehaviors)
            {
                ActiveOrganization owner = store_behavior.GetOwningOrganization();
                if (owner == null)
                    continue;
                Zone closest_owner_zone = owner.GetClosestZoneForBuildBuildableTier(buildableTierName, my_pos);
                if (closest_owner_zone != null)
                {
                    ordered_stores_by_closest.Add(new StoreZoneSortTarget
                    {
                        storeStructure = store_behavior.GetStructure(),
                        sqrDist = (closest_owner_zone.zonePivot - my_pos).sqrMagnitude
                    });
                }
            }
        }

        if (ordered_stores_by_closest.Count == 0)
            return null;

        // Sorted by squared grid distance, nearest first. Squaring keeps the order and avoids a
        // square root.
        ordered_stores_by_closest.Sort((StoreZoneSortTarget targetA, StoreZoneSortTarget targetB) =>
        {
            return targetA.sqrDist - targetB.sqrDist;
        });

        float min_rel_workload = float.MaxValue;
        IAITargetable best_fallback_workload_store = null;
        int maxCapPerMember = GameManager.instance.gameSettings.buildServiceMaxCapPerMember;

        foreach (var table_dist_pair in ordered_stores_by_closest)
        {
            ActiveOrganization owner = (table_dist_pair.storeStructure.GetStructureBehavior() as StructureBehavior.StoreBehavior).GetOwningOrganization();
            int active_members = owner.GetActiveMembers().Count;
            // Capacity grows with active members. For example, 2 per member with 4 members gives
            // 8.
            int cap = maxCapPerMember * active_members;
            int current = owner.buildableBlueprints[buildableTierName].GetTotalAmountOfBlueprints();

            // The spare room must be strictly larger than the request. With 3 requestable, a cap
            // of 8 and 4 current, 3 < 4 selects this store. With 4 requestable it would not.
            if (num_requestable_blueprints < (cap - current))
            {
                List<IAITargetable> validTargets = new List<IAITargetable>();
                validTargets.Add(table_dist_pair.storeStructure);
                return validTargets;
            }
            else
            {
                // An owner with no active members has a cap of 0. The ratio is then infinite or
                // NaN, never below float.MaxValue, so such a store is never the fallback.
                float rel_workload = ((float)current) / cap;
                if (rel_workload < min_rel_workload)
                {
                    min_rel_workload = rel_workload;
                    best_fallback_workload_store = table_dist_pair.storeStructure;
                }
            }
        }
        
        if (best_fallback_workload_store != null)
        {
            List<IAITargetable> validTargets = new List<IAITargetable>();
            validTargets.Add(best_fallback_workload_store);
            return validTargets;
        }

        return null;
    }

    /// <summary>
    /// Totals current blueprints and capacity for this tier over every open store whose owner can
    /// build it. An organization is added once for each of its open stores.
    /// </summary>
    void GetSumCurrentAndCapOfAllServiceOrganizations(out int sumCurrentByAllOrganizations, out int sumCapByAllOrganizations)
    {
        sumCurrentByAllOrganizations = 0;
        sumCapByAllOrganizations = 0;
        
        int maxCapPerMember = GameManager.instance.gameSettings.buildServiceMaxCapPerMember;
        foreach (var store_behavior in MarketManager.instance.villageOpenStores)
        {
            ActiveOrganization owner = store_behavior.GetOwningOrganization();
            if (owner == null || !owner.CanBuildBuildableTier(buildableTierName))
                continue;
            int active_members = owner.GetActiveMembers().Count;
            sumCapByAllOrganizations += maxCapPerMember * active_members;
            sumCurrentByAllOrganizations += owner.buildableBlueprints[buildableTierName].GetTotalAmountOfBlueprints();
        }
    }

    /// <summary>
    /// Number of blueprints to register at this store. The village-wide load ratio is floored at 1
    /// and scaled by buildServiceAllowedWorkloadRatio to set a target load for the store. The
    /// amount is what lifts the store to that target, capped at what the gold covers.
    /// </summary>
    int CalculateAllowedPurchaseAmount(AvailableBlueprintsModule blueprintsModule, ActiveOrganization ourOrganization, int gold, StructureBehavior.StoreBehavior store)
    {
        float allowedWorkloadRatio = GameManager.instance.gameSettings.buildServiceAllowedWorkloadRatio;
        int total_requestable_blueprints = GetTotalRequestableBlueprints(blueprintsModule, ourOrganization, gold);

        GetSumCurrentAndCapOfAllServiceOrganizations(out int current_sum, out int cap_sum);
        // With no capacity anywhere, nothing is bought. This also avoids dividing by zero below.
        if (cap_sum == 0)
        {
            return 0;
        }

        // For example, 4 requestable, 6 current and 20 total capacity give 0.5, which the floor
        // raises to 1.0. With an allowed ratio of 0.8, a store with cap 10 and 5 current targets
        // ceil(8) - 5 = 3, and min(4, 3) = 3.
        float rel_sum_workload = Mathf.Max(((float)(total_requestable_blueprints + current_sum)) / cap_sum, 1.0f);
        float rel_targetted_workload = rel_sum_workload * allowedWorkloadRatio;

        int maxCapPerMember = GameManager.instance.gameSettings.buildServiceMaxCapPerMember;

        ActiveOrganization owner = store.GetOwningOrganization();
        int active_members = owner.GetActiveMembers().Count;
        int cap = maxCapPerMember * active_members;
        int current = owner.buildableBlueprints[buildableTierName].GetTotalAmountOfBlueprints();

        // This can be zero or negative when the store is already at or above its target.
        // ExecuteActivitySteps treats that as failure.
        int dest_num_requested = Mathf.CeilToInt(rel_targetted_workload * cap) - current;

        return Mathf.Min(total_requestable_blueprints, dest_num_requested);
    }

    /// <summary>
    /// The store is checked and the allowance worked out both before and after the timed wait. The
    /// owner, gold and blueprints can change while the agent is busy, and only the post-wait values
    /// are used to register.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.StoreBehavior store_behavior = ((Structure)(activityExecutionTarget)).GetStructureBehavior() as StructureBehavior.StoreBehavior;
        // The store may have lost its owner, or the owner its ability to build this tier, since
        // targeting.
        if (!store_behavior.HasOwner() || !store_behavior.GetOwningOrganization().CanBuildBuildableTier(buildableTierName))
        {
            executedSuccessfuly = false;
            yield break;
        }
        ActiveOrganization fromOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        int currentGold = ACPurchaseResources.GetNonReservedGoldCoins(fromOrganization, AIAgent, AIAgent.currentGoal);

        AvailableBlueprintsModule availableBlueprintsModule = GetSourceBlueprintModule();
        var allowedPurchaseAmount = CalculateAllowedPurchaseAmount(availableBlueprintsModule, fromOrganization, currentGold, store_behavior);
        if (allowedPurchaseAmount <= 0)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The agent spends the scaled transaction time at the store before anything is registered.
        var time_to_sleep = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time_to_sleep, false, null, true);

        if (!store_behavior.HasOwner() || !store_behavior.GetOwningOrganization().CanBuildBuildableTier(buildableTierName))
        {
            executedSuccessfuly = false;
            yield break;
        }
        fromOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        currentGold = ACPurchaseResources.GetNonReservedGoldCoins(fromOrganization, AIAgent, AIAgent.currentGoal);
        availableBlueprintsModule = GetSourceBlueprintModule();
        allowedPurchaseAmount = CalculateAllowedPurchaseAmount(availableBlueprintsModule, fromOrganization, currentGold, store_behavior);

        if (allowedPurchaseAmount <= 0)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // An interrupted wait registers nothing, even when the checks above pass.
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            var recv_organization = store_behavior.GetOwningOrganization();
            RegisterServiceOfBlueprints(availableBlueprintsModule, fromOrganization, recv_organization, currentGold, allowedPurchaseAmount);
        }
        else
        {
            executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// Sort record for TryGetValidTargets. sqrDist is the squared grid distance from the agent to
    /// the store or to the owner's nearest suitable zone.
    /// </summary>
    struct StoreZoneSortTarget
    {
        public Structure storeStructure;
        public int sqrDist;
    }
}

/// <summary>
/// Serves blueprints owned by the agent's own organization that are not yet requested.
/// </summary>
public class ACPurchaseBuildService : PurchaseBuildService
{
    public ACPurchaseBuildService(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, BuildableTierName buildableTierName) : base(aiAgent, sfxData, bonusEquipments, buildableTierName)
    {
        // The planner effect key carries the tier name, so a goal can ask for this service for one
        // specific tier.
        AddStateEffect("NPC_purchaseBuildService" + buildableTierName.ToString(), true);
    }

    protected override AvailableBlueprintsModule GetSourceBlueprintModule()
    {
        return AIAgent.AIAgentType.GetActiveOrganization().nonBuildableUnrequestedBlueprints[buildableTierName];
    }

    /// <summary>
    /// The blueprint keeps the deduction and its builder, and its organization records it as
    /// registered. ReturnBuildService clears all three.
    /// </summary>
    protected override void RegisterBlueprintToService(Blueprint blueprint, ActiveOrganization originalActiveOrganization, ActiveOrganization serviceActiveOrganization, int priceDeduction)
    {
        blueprint.SetPriceDeductionForResources(priceDeduction);
        blueprint.SetBuilder(serviceActiveOrganization);
        originalActiveOrganization.MarkBlueprintRegisteredForService(blueprint);
    }
}

/// <summary>
/// Serves world blueprints with no owning organization, on behalf of the agent's organization.
/// </summary>
public class ACPurchaseBuildServiceUnowned : PurchaseBuildService
{
    public ACPurchaseBuildServiceUnowned(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, BuildableTierName buildableTierName) : base(aiAgent, sfxData, bonusEquipments, buildableTierName)
    {
        // Uses a key prefix separate from the owned variant, so the two activities satisfy
        // different planner effects for the same tier.
        AddStateEffect("NPC_purchaseBuildServiceUnowned" + buildableTierName.ToString(), true);
    }

    protected override AvailableBlueprintsModule GetSourceBlueprintModule()
    {
        return WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[buildableTierName];
    }

    /// <summary>
    /// Moving the blueprint from the unrequested to the requested collection takes it out of the
    /// source module. That is why RegisterServiceOfBlueprints iterates over copied lists, and why
    /// ReturnBuildService moves it back.
    /// </summary>
    protected override void RegisterBlueprintToService(Blueprint blueprint, ActiveOrganization originalActiveOrganization, ActiveOrganization serviceActiveOrganization, int priceDeduction)
    {
        blueprint.SetPriceDeductionForResources(priceDeduction);
        blueprint.SetBuilder(serviceActiveOrganization);
        WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[buildableTierName].RemoveBlueprint(blueprint);
        WorldManager.instance.unownedNonBuildableRequestedBlueprints[buildableTierName].AddBlueprint(blueprint);
    }
}
