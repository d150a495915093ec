/*
 * Lets an agent buy goods for the collect step it is paired with, paying with its own money. At
 * planning time, TryCalculateContext prices what the parent collect edge takes and turns that into
 * a money cost. At run time, TryGetValidTargets and ExecuteActivitySteps read plan step 0, using
 * its consume target and production, to pick a seller's open store, check stock, settle the
 * transaction and notify the market and the organizations. The static Create helpers then reserve
 * the bought goods in nearby inventories as ground contracts, shrinking the dictionary they are
 * given. The GetNonReservedGoldCoins overloads tell how much money an organization may still
 * spend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
public class ACPurchaseResources : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    /// <summary>
    /// Money is taken from the agent itself and the goods go to another target. TryCalculateContext
    /// builds its edges to match: the agent is the consumption target and money is the only
    /// consumption.
    /// </summary>
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACPurchaseResources(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) :
        base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_purchaseGroundResourceContract");
        //state preconditions and effects
        weight = 1000;
        requiresProfession = false;
        // The base time comes from shared game settings and is scaled by CalculateTargetTime
        // before the wait in ExecuteActivitySteps.
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund() {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Purchasing) + " " + LocalizationManager.GetUIText("ResourcesLabel");
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false; //no targetable reservations are done here
    }

    /// <summary>
    /// Returns the money the organization and the agent can still spend at a planning node. It
    /// takes the organization collection's free money plus the agent's free money, then subtracts
    /// three things: what the plan so far already pulls from that collection (its maximum demand),
    /// the money this node produces up to the agent's own money, and taxed money the goal may not
    /// touch. Example: 100 in the organization, 20 with the agent, 30 pulled, 10 produced and 5
    /// taxed give 100 + 20 - (30 + min(10, 20)) - 5 = 75.
    /// </summary>
    public static int GetNonReservedGoldCoins(ActiveOrganization activeOrganization, AIAgent AIAgent, GOAPPlanner.GOAPNode node) {
        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> planSoFar = node.GetAllResourceFlows();
        Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem> nodeResourceFlows = node.GetResourceFlow();

        int fromTarget = 0;
        Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem> resourcesPulled;
        GOAPPlanner.ResourceFlowItem goldPulled;
        // Both lookups must succeed; if the plan draws nothing from the collection, or draws no
        // money from it, fromTarget stays 0.
        if (planSoFar.TryGetValue(activeOrganization.GetOrganizationInanimateCollection(supplementGuestInventory: false), out resourcesPulled) && resourcesPulled.TryGetValue(ResourceName.Money, out goldPulled)) {
            fromTarget = goldPulled.GetMaximumDemand();
        }

        int fromAgent = AIAgent.GetInventory().GetFreeResourceAmount(ResourceName.Money);

        GOAPPlanner.ResourceFlowItem goldPushed;
        if (nodeResourceFlows.TryGetValue(ResourceName.Money, out goldPushed)) {
            // Money produced at this node counts as already spoken for, capped at the agent's free
            // money.
            fromTarget += Mathf.Min(goldPushed.goalProduction, fromAgent);
        }

        //reserved resources
        int taxedFromAgent = 0;
        Dictionary<ResourceName, int> allowedTaxedResources;
        // When the goal may not spend all taxed resources, the out dictionary gives the taxed
        // amounts. Its money entry, if any, is subtracted; a missing entry leaves taxedFromAgent
        // at 0 because TryGetValue writes the default.
        if (!AllowedToUseAllTaxedResources(node.GetGoal(), AIAgent, out allowedTaxedResources)) {
            allowedTaxedResources.TryGetValue(ResourceName.Money, out taxedFromAgent);
        }

        return activeOrganization.GetOrganizationInanimateCollection(supplementGuestInventory: false).GetInventory().GetFreeResourceAmount(ResourceName.Money) 
            + fromAgent - fromTarget - taxedFromAgent; //do not have to subtract bank amount
    }
    /// <summary>
    /// Variant without a planning node: organization plus agent free money, minus the taxed money
    /// the goal may not use, with no plan flows considered. Example: 100 + 20 - 5 = 115.
    /// </summary>
    public static int GetNonReservedGoldCoins(ActiveOrganization activeOrganization, AIAgent AIAgent, AIGoal goal) {
        int fromAgent = AIAgent.GetInventory().GetFreeResourceAmount(ResourceName.Money);

        int taxedFromAgent = 0;
        Dictionary<ResourceName, int> allowedTaxedResources;
        if(!AllowedToUseAllTaxedResources(goal, AIAgent, out allowedTaxedResources)) {
            allowedTaxedResources.TryGetValue(ResourceName.Money, out taxedFromAgent);
        }

        return activeOrganization.GetOrganizationInanimateCollection(supplementGuestInventory: false).GetInventory().GetFreeResourceAmount(ResourceName.Money) 
            + fromAgent - taxedFromAgent; //do not have to subtract bank amount
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        // A ruling organization gets no purchase edge; reaching this point is logged as an error.
        if ((AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().IsRulingOrganization()) {
            Logger.LogAllError("Checking for warehouse family in purchase, should've been checked before");
            return null; //ruler got resources before, going for food most likely now
        }
        int unitsInOrder = 0;
        // An edge is built only under a parent edge whose activity is
        // ACCollectContractedResourcesWithPurchase; the goods that parent edge consumes are the
        // goods being bought. Under any other parent, or none, the method returns null.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedResourcesWithPurchase) {
            int totalPrice = 0;
            List<ResourceCostTuple> productionList = node.parentEdge.consumption;
            // A below-market collection prices warehouse goods at the caravan warehouse price
            // instead of the local one.
            bool bellowMarket = node.parentEdge.activity is ACCollectContractedResourcesBelowMarketValue;
            if (node.parentEdge.consumptionTarget is WarehouseInventoryCollection) {
                foreach (ResourceCostTuple rct in productionList) {
                    // Each resource adds its price times its amount. Example: 3 wood at 4 and 2
                    // potatoes at 5 give totalPrice 22 and unitsInOrder 5.
                    totalPrice += (bellowMarket ? MarketManager.instance.GetCaravanWarehousePrice(rct.first) : MarketManager.instance.GetLocalWarehousePrice(rct.first)) * rct.second;
                    unitsInOrder += rct.second;
                }
            } else if (node.parentEdge.consumptionTarget is FamilyInventoryCollection) {
                FamilyInventoryCollection familyCollection = node.parentEdge.consumptionTarget as FamilyInventoryCollection;
                // Caravan families sell at the import price and other families at the market
                // price; any other consumption target gives no edge.
                if (familyCollection.ActiveOrganization.baseOrganization.IsCaravanFamily()) {
                    foreach (ResourceCostTuple rct in productionList) {
                        totalPrice += MarketManager.instance.GetResourceImportPrice(rct.first) * rct.second;
                        unitsInOrder += rct.second;
                    }
                } else {
                    foreach (ResourceCostTuple rct in productionList) {
                        totalPrice += MarketManager.instance.GetMarketPrice(rct.first) * rct.second;
                        unitsInOrder += rct.second;
                    }
                }
            } else {
                return null;
            }

            List<ResourceCostTuple> consumptionList = null;
            // With a total of 0 the edge has no consumption at all, so a free order costs the
            // agent no money.
            if (totalPrice > 0) {
                consumptionList = new List<ResourceCostTuple>();
                consumptionList.Add(new ResourceCostTuple(ResourceName.Money, totalPrice));
            }

            // A new list is built from the field, so the edge does not hold the activity's own
            // preconditions list; the local name hides the field.
            List<Tuple<string, bool>> statePreconditions = new List<Tuple<string, bool>>(this.statePreconditions);

            return new GOAPPlanner.GOAPEdge(activity: this,
                                   consumptionTarget: AIAgent,
                                   consumption: consumptionList,
                                   production: null,
                                   effects: stateEffects,
                                   preconditions: statePreconditions,
                                   parentNode: node,
                                   weight: weight);

        } else {
            return null;
        }
    }

    /// <summary>
    /// Works from plan step 0: its consume target is the seller and its production is what gets
    /// bought. Every requested amount must fit under both the seller's sell amount and the free
    /// stock, and one shortfall returns null. Otherwise the seller's open stores are returned
    /// nearest first, or null when there are none. Example: 5 wood wanted, a sell amount of 8 and 4
    /// free in the player inventory give min(8, 4) = 4 &lt; 5, so there are no targets.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        IAIResourceFlowTarget target = AIAgent.CAPlan[0].consumeTarget;
        Dictionary<ResourceName, int> toPurchase = AIAgent.CAPlan[0].production;
        bool bellowMarket = AIAgent.CAPlan[0].activity is ACCollectContractedResourcesBelowMarketValue;
        if (target is WarehouseInventoryCollection) {
            bool notEnoughResources = false;
            // Warehouse goods are counted in the player's inventory, with the sell amount taken
            // from the caravan or local warehouse figures.
            IInventoryView inv = PlayerManager.instance.playerInventory.GetInventory();
            foreach (KeyValuePair<ResourceName, int> kvp in toPurchase) {
                int sellAmount = 0;
                if (bellowMarket) {
                    sellAmount = MarketManager.instance.GetCaravanWarehouseSellAmount(kvp.Key);
                } else {
                    sellAmount = MarketManager.instance.GetLocalWarehouseSellAmount(kvp.Key);
                }
                int amountInInv = inv.GetFreeResourceAmount(kvp.Key);
                if (Mathf.Min(sellAmount, amountInInv) < kvp.Value) {
                    notEnoughResources = true;
                    break;
                }
            }

            if (notEnoughResources) {
                //don't factor them in without WarehouseContract
                return null;
            }
            // Any open warehouse store may serve the purchase; no ownership filter applies in this
            // branch.
            HashSet<StructureBehavior.StoreBehavior> openStores = MarketManager.instance.warehouseOpenStores;
            List<IAITargetable> allStructureTargets = new List<IAITargetable>();
            foreach (var store in openStores) {
                allStructureTargets.Add(store.GetStructure());
            }
            if (allStructureTargets.Count == 0) {
                return null;
            }
            return SortTargetsByDistance(allStructureTargets, AIAgent.GetPosInGrid());
        } else if (target is FamilyInventoryCollection) {
            ActiveOrganization organization = (target as FamilyInventoryCollection).ActiveOrganization;

            bool notEnoughResources = false;
            IInventoryView inv = organization.inanimateWithStoreInventoryCollection.GetInventory();
            Dictionary<ResourceName, int> sellDict = organization.remainingSellDict;
            foreach (KeyValuePair<ResourceName, int> kvp in toPurchase) {
                int sellAmount = 0;
                // A resource missing from remainingSellDict leaves sellAmount at 0, so it fails
                // the check for any positive request.
                sellDict.TryGetValue(kvp.Key, out sellAmount);
                int amountInInv = inv.GetFreeResourceAmount(kvp.Key);
                if (Mathf.Min(sellAmount, amountInInv) < kvp.Value) {
                    notEnoughResources = true;
                    break;
                }
            }

            if (notEnoughResources) {
                //don't factor them in without WarehouseContract
                return null;
            }

            HashSet<StructureBehavior.StoreBehavior> openStores;
            // Caravan and village stores are kept in separate sets, and only stores owned by the
            // selling organization are kept from the chosen set.
            if (organization.baseOrganization.IsCaravanFamily()) {
                openStores = MarketManager.instance.caravanOpenStores;
            } else {
                openStores = MarketManager.instance.villageOpenStores;
            }
            List<IAITargetable> allStructureTargets = new List<IAITargetable>();
            foreach (var store in openStores) {
                if(store.GetOwningOrganization() == organization) {
                    allStructureTargets.Add(store.GetStructure());
                }
            }
            if (allStructureTargets.Count == 0) {
                return null;
            }
            return SortTargetsByDistance(allStructureTargets, AIAgent.GetPosInGrid());
        }
        return null;
    }

    /// <summary>
    /// Returns true as soon as the target holds any free amount of any requested resource.
    /// Requested amounts are not compared, and an empty dictionary gives false.
    /// </summary>
    private static bool HasInterestingResource(IAITargetable target, Dictionary<ResourceName, int> leftToTake) {
        IInventoryView targetInventory = target.GetInventory();
        foreach (var kvp in leftToTake) {
            if (targetInventory.GetFreeResourceAmount(kvp.Key) > 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reserves dictToBuy's goods in player inventories, nearest holding first, without changing
    /// warehouse sale figures. Each visited inventory gives min(free, still needed) of every
    /// resource, reserved for the buying organization under one ticket. dictToBuy is changed in
    /// place, so the caller can read what stayed unreserved. Example: 5 wood needed, the nearest
    /// inventory has 3 and the next has 4, giving contracts for 3 then 2, after which the
    /// dictionary is empty and the method returns.
    /// </summary>
    public static void CreateContractsThroughWarehouseWithoutPurchase(Dictionary<ResourceName, int> dictToBuy, 
        ActiveOrganization buyOrganization, AIAgent AIAgent, bool saveContractInNextPlanStep) {
        List<IAITargetable> allPlayerInventories = PlayerManager.instance.playerInventory.GetTargets();

        List<IAITargetable> validPlayerInventories = new List<IAITargetable>();

        foreach (IAITargetable target in allPlayerInventories) {
            // Inventories holding none of the wanted goods are dropped before sorting.
            if(HasInterestingResource(target, dictToBuy)) {
                validPlayerInventories.Add(target);
            }
        }

        validPlayerInventories = AIActivity.SortTargetsByDistance(validPlayerInventories, AIAgent.GetPosInGrid());

        Dictionary<ResourceName, bool> resourceBlacklist = MarketManager.instance.outOfStockNotified;
        foreach (var target in validPlayerInventories) {
            Inventory targetInventory = target.GetInventory() as Inventory;
            List<ResourceCostTuple> contractResources = new List<ResourceCostTuple>();
            foreach (var kvp in dictToBuy) {
                int resAmount = Mathf.Min(targetInventory.GetFreeResourceAmount(kvp.Key), kvp.Value);

                if (resAmount > 0) {
                    contractResources.Add(new ResourceCostTuple(kvp.Key, resAmount));
                }
            }
            if (contractResources.Count > 0) {
                //reserve them!
                foreach (var resTuple in contractResources) {
                    // Amounts are deducted only after the scan over dictToBuy has finished, since
                    // changing a dictionary while it is being enumerated throws; an entry that
                    // reaches 0 is removed.
                    dictToBuy[resTuple.first] -= resTuple.second;
                    if (dictToBuy[resTuple.first] == 0) {
                        dictToBuy.Remove(resTuple.first);
                    }
                }
                ResourceTicket ticket = targetInventory.ReserveResources(contractResources, buyOrganization);
                GroundResourceContract newContract = new GroundResourceContract() {
                    target = target,
                    ticket = ticket
                };
                // saveContractInNextPlanStep decides who holds the contract: plan step 0's
                // contracts, keyed by target, or the buying organization.
                if (saveContractInNextPlanStep) {
                    AIAgent.CAPlan[0].contracts.Add(newContract.target, newContract);
                } else {
                    buyOrganization.AddContract(newContract);
                }

                // The search stops once everything is reserved; if the inventories run out first,
                // the remainder stays in dictToBuy.
                if (dictToBuy.Count == 0) {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same reservation walk as CreateContractsThroughWarehouseWithoutPurchase. In addition, every
    /// reserved amount is reported through RemoveSoldResourceFromWarehouse with the isCaravanBuyer
    /// flag, which ExecuteActivitySteps fills with its below-market flag.
    /// </summary>
    public static void CreateContractsThroughWarehouse(Dictionary<ResourceName, int> dictToBuy, 
        ActiveOrganization buyOrganization, AIAgent AIAgent, bool saveContractInNextPlanStep, bool isCaravanBuyer) {
        List<IAITargetable> allPlayerInventories = PlayerManager.instance.playerInventory.GetTargets();

        List<IAITargetable> validPlayerInventories = new List<IAITargetable>();

        foreach(IAITargetable target in allPlayerInventories) {
            if(HasInterestingResource(target, dictToBuy)) {
                validPlayerInventories.Add(target);
            }
        }

        validPlayerInventories = AIActivity.SortTargetsByDistance(validPlayerInventories, AIAgent.GetPosInGrid());

        Dictionary<ResourceName, bool> resourceBlacklist = MarketManager.instance.outOfStockNotified;
        foreach (var target in validPlayerInventories) {
            Inventory targetInventory = target.GetInventory() as Inventory;
            List<ResourceCostTuple> contractResources = new List<ResourceCostTuple>();
            foreach (var kvp in dictToBuy) {
                int resAmount = Mathf.Min(targetInventory.GetFreeResourceAmount(kvp.Key), kvp.Value);

                if (resAmount > 0) {
                    contractResources.Add(new ResourceCostTuple(kvp.Key, resAmount));
                }
            }
            if (contractResources.Count > 0) {
                //reserve them!
                foreach (var resTuple in contractResources) {
                    dictToBuy[resTuple.first] -= resTuple.second;
                    if (dictToBuy[resTuple.first] == 0) {
                        dictToBuy.Remove(resTuple.first);
                    }
                    // The warehouse removal happens per resource, inside the same loop that
                    // deducts from dictToBuy.
                    MarketManager.instance.RemoveSoldResourceFromWarehouse(resTuple.first, resTuple.second, isCaravanBuyer);
                }
                ResourceTicket ticket = targetInventory.ReserveResources(contractResources, buyOrganization);
                GroundResourceContract newContract = new GroundResourceContract() {
                    target = target,
                    ticket = ticket
                };
                if (saveContractInNextPlanStep) {
                    AIAgent.CAPlan[0].contracts.Add(newContract.target, newContract);
                } else {
                    buyOrganization.AddContract(newContract);
                }

                if (dictToBuy.Count == 0) {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Reserves dictToBuy's goods in the selling family's inventories for the buyer. Targets
    /// holding wanted goods are split into store structures and everything else, and each group is
    /// sorted by distance. Stores come first, so a farther store is drained before a nearer storage
    /// spot. Reserved amounts are also taken off the seller's remainingSellDict.
    /// </summary>
    public static void CreateContractsThroughFamily(Dictionary<ResourceName, int> dictToBuy, 
        FamilyInventoryCollection familyInventoryCollection, ActiveOrganization sellOrganization, 
        ActiveOrganization buyOrganization, AIAgent AIAgent, bool saveContractInNextPlanStep) {
        List<IAITargetable> targetList = familyInventoryCollection.GetTargets();

        List<IAITargetable> storeTargetList = new List<IAITargetable>();
        List<IAITargetable> structureTargetList = new List<IAITargetable>();
        List<IAITargetable> carryTargetList = new List<IAITargetable>();

        foreach (var target in targetList) {
            if (HasInterestingResource(target, dictToBuy)) {
                Structure structure = target as Structure;
                if(structure != null && structure.GetStructureBehavior() is StructureBehavior.StoreBehavior) {
                    storeTargetList.Add(target);
                } else {
                    structureTargetList.Add(target);
                }
            }
        }

        List<IAITargetable> validTargetList = AIActivity.SortTargetsByDistance(storeTargetList, AIAgent.GetPosInGrid());
        validTargetList.AddRange(AIActivity.SortTargetsByDistance(structureTargetList, AIAgent.GetPosInGrid()));

        Dictionary<ResourceName, int> sellDict = sellOrganization.remainingSellDict;

        foreach (var target in validTargetList) {
            Inventory targetInventory = target.GetInventory() as Inventory;
            List<ResourceCostTuple> contractResources = new List<ResourceCostTuple>();
            foreach (var kvp in dictToBuy) {
                int resAmount = Mathf.Min(targetInventory.GetFreeResourceAmount(kvp.Key), kvp.Value);

                if (resAmount > 0) {
                    contractResources.Add(new ResourceCostTuple(kvp.Key, resAmount));
                }
            }
            if (contractResources.Count > 0) {
                //reserve them!
                foreach (var resTuple in contractResources) {
                    dictToBuy[resTuple.first] -= resTuple.second;
                    if (dictToBuy[resTuple.first] == 0) {
                        dictToBuy.Remove(resTuple.first);
                    }
                    // The sell allowance only shrinks for resources it lists; entries dropped at
                    // zero or below make later TryGetValue lookups give 0.
                    if (sellDict.ContainsKey(resTuple.first)) {
                        sellDict[resTuple.first] -= resTuple.second;
                        if (sellDict[resTuple.first] <= 0) {
                            sellDict.Remove(resTuple.first);
                        }
                    }
                }
                ResourceTicket ticket = targetInventory.ReserveResources(contractResources, buyOrganization);
                GroundResourceContract newContract = new GroundResourceContract() {
                    target = target,
                    ticket = ticket
                };
                if (saveContractInNextPlanStep) {
                    AIAgent.CAPlan[0].contracts.Add(newContract.target, newContract);
                } else {
                    buyOrganization.AddContract(newContract);
                }

                if (dictToBuy.Count == 0) {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Buys at the store chosen as target; a store without an owner fails at once. Otherwise the
    /// agent waits the purchase time and, if not interrupted, rechecks the seller's stock and sell
    /// amount. Then ProcessTransaction settles the agent's reserved resources before any market or
    /// organization update, so a failed payment leaves those untouched. After the sale is reported,
    /// the bought goods are reserved as contracts in plan step 0, and the buyer organization
    /// records the purchase.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps() {
        StructureBehavior.StoreBehavior storeBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.StoreBehavior;
        if (!storeBehavior.HasOwner()) {
            executedSuccessfuly = false;
            yield break;
        }
        float targetExecutionTime = CalculateTargetTime(baseExecutionTime);

        //executing for time doesn't take into account of the purchase this agent will do multiple times. eg 2 wood 2 potatoes
        yield return ExecuteForTime(targetExecutionTime, storeTimeInTarget: false, executingSFXOverride: null, showBar: true); //time for purchase
        if (!IsExecutionInterrupted()) {
            ActiveOrganization organization = storeBehavior.GetOwningOrganization();
            // The owner is read again after the wait, and a null owner ends the purchase as
            // failed.
            if (organization == null) {
                executedSuccessfuly = false;
                yield break;
            }
            //buy where only money needed
            Dictionary<ResourceName, int> toPurchase = AIAgent.CAPlan[0].production;
            bool bellowMarket = AIAgent.CAPlan[0].activity is ACCollectContractedResourcesBelowMarketValue;

            // Working copy: the contract helpers empty it in place, while toPurchase must stay
            // whole for the purchase records at the end. UnregisterPlannedPurchase gets it before
            // the helpers run, while it still holds the full order.
            Dictionary<ResourceName, int> ticketDict = new Dictionary<ResourceName, int>(toPurchase);

            IAIResourceFlowTarget target = AIAgent.CAPlan[0].consumeTarget;
            ActiveOrganization buyerOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            if (target is WarehouseInventoryCollection) {
                bool notEnoughResources = false;
                IInventoryView inv = PlayerManager.instance.playerInventory.GetInventory();
                foreach (KeyValuePair<ResourceName, int> kvp in toPurchase) {
                    int sellAmount = 0;
                    if (bellowMarket) {
                        sellAmount = MarketManager.instance.GetCaravanWarehouseSellAmount(kvp.Key);
                    } else {
                        sellAmount = MarketManager.instance.GetLocalWarehouseSellAmount(kvp.Key);
                    }
                    int amountInInv = inv.GetFreeResourceAmount(kvp.Key);
                    if (Mathf.Min(sellAmount, amountInInv) < kvp.Value) {
                        notEnoughResources = true;
                        break;
                    }
                }

                if (notEnoughResources) {
                    //dynamically available, can go into any of them if available.
                    //it's saved into the plan step economic activities though, making it more predictable for agent depending on it
                    executedSuccessfuly = false;
                    yield break;
                }
                // Whatever the agent has reserved is what ProcessTransaction settles.
                Dictionary<ResourceName, int> resourcesToTransact = AIAgent.GetReservedResources();

                executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToTransact); //this should go first always

                if (!executedSuccessfuly) {
                    executedSuccessfuly = false;
                    yield break;
                }

                // The sale is credited to the store's owning organization, together with the
                // below-market flag.
                MarketManager.instance.OnResourcesSoldThroughWarehouse(toPurchase, organization, bellowMarket);

                // In this branch planned purchases are unregistered on the active ruling
                // organization, not on the store owner as in the family branch.
                PlayerManager.instance.GetActiveRulingOrganization().UnregisterPlannedPurchase(ticketDict);
                //now for the extra quantity that isn't available in inventories, make contracts with the same or other structures
                CreateContractsThroughWarehouse(ticketDict, buyerOrganization, AIAgent, true, bellowMarket);
            } else if (target is FamilyInventoryCollection) {
                //dynamically available, can go into any of them if available.
                //it's saved into the plan step economic activities though, making it more predictable for agent depending on it
                ActiveOrganization sellerActiveOrg = (target as FamilyInventoryCollection).ActiveOrganization;
                bool notEnoughResources = false;
                IInventoryView inv = sellerActiveOrg.inanimateWithStoreInventoryCollection.GetInventory();
                // Same stock check as in TryGetValidTargets, repeated because stock can change
                // during the wait.
                Dictionary<ResourceName, int> sellDict = sellerActiveOrg.remainingSellDict;
                foreach (KeyValuePair<ResourceName, int> kvp in toPurchase) {
                    int sellAmount = 0;
                    sellDict.TryGetValue(kvp.Key, out sellAmount);
                    int amountInInv = inv.GetFreeResourceAmount(kvp.Key);
                    if (Mathf.Min(sellAmount, amountInInv) < kvp.Value) {
                        notEnoughResources = true;
                        break;
                    }
                }

                if (notEnoughResources) {
                    executedSuccessfuly = false;
                    yield break;
                }

                Dictionary<ResourceName, int> resourcesToTransact = AIAgent.GetReservedResources();

                executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToTransact); //this should go first always

                if (!executedSuccessfuly) {
                    executedSuccessfuly = false;
                    yield break;
                }

                // Caravan families do not report a sale to the market; they only note that they sold.
                if (!organization.baseOrganization.IsCaravanFamily()) {
                    //not a sell action for caravan family
                    MarketManager.instance.OnResourcesSold(toPurchase, organization, AIAgent.CAPlanStep.consumption != null && AIAgent.CAPlanStep.consumption.Count > 0);
                } else {
                    organization.OnCaravanSoldAny();
                }

                // Here the planned purchase is unregistered on the store's owner, and contracts
                // are made against that owner's store inventory collection.
                organization.UnregisterPlannedPurchase(ticketDict);
                CreateContractsThroughFamily(ticketDict, organization.inanimateWithStoreInventoryCollection, organization, buyerOrganization, AIAgent, saveContractInNextPlanStep: true);
            } else {
                //couldn't do purchase, should do something else
                executedSuccessfuly = false;
                yield break;
            }
            // Each contract helper returns once ticketDict is empty, so anything left means part
            // of the order could not be reserved.
            if (ticketDict.Count != 0) {
                Logger.LogAllError("Did a purchase of wares, but didn't receive all of them");
            }
            // Purchases made for the three purchase goals go to OnResourcePurchased and all others
            // to the ad hoc variant. The third argument is true when the current plan step has a
            // non-empty consumption, which TryCalculateContext fills only for a priced order.
            if(AIAgent.currentGoal is GPurchaseAnimal || AIAgent.currentGoal is GPurchaseResources || AIAgent.currentGoal is GPurchaseResourcesAnimalFood) {
                buyerOrganization.OnResourcePurchased(toPurchase, target is WarehouseInventoryCollection, AIAgent.CAPlanStep.consumption != null && AIAgent.CAPlanStep.consumption.Count > 0, bellowMarket);
            } else {
                buyerOrganization.OnResourcePurchasedAdHoc(toPurchase, target is WarehouseInventoryCollection, AIAgent.CAPlanStep.consumption != null && AIAgent.CAPlanStep.consumption.Count > 0, bellowMarket);
            }
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }

    /// <summary>
    /// The cost is the current plan step's consumption, the money priced in TryCalculateContext,
    /// whatever target is given.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        List<ResourceCostTuple> executionCost = new List<ResourceCostTuple>();
        foreach (var kvp in AIAgent.CAPlanStep.consumption) {
            executionCost.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }
        return executionCost;
    }
}
