/*
 * Plans the purchase of an animal to butcher, or of an animal corpse, for the NPC's organization.
 * TryCalculateContext builds a village, caravan and warehouse option per animal type and sorts
 * them by relative price. It walks the options and keeps an affordable candidate, replacing it
 * only with a pricier one, and prefers corpses when the buyer has a knackery that can store one.
 * The winner becomes the execution target of the returned planning edge, and its price becomes the
 * money cost. ACPurchaseAnimal then finds the seller's stores and runs the trade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ACPurchaseButcherableOrCorpseAnimal : ACPurchaseAnimal
{
	public ACPurchaseButcherableOrCorpseAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
	{
		// Passed to the planning edge; the normal-animal purchases use 10.
		weight = 5;
		AddStateEffect("NPC_purchaseAnimal", true);
	}

    /// <summary>
    /// Sorts the given list in place, most decayed first, and returns that same list. Example:
    /// decays 0.1, 0.6, 0.3 become 0.6, 0.3, 0.1. Math.Sign(decayB - decayA) is positive when B is
    /// more decayed, which places B earlier. With the take-the-first-match loops below, the most
    /// decayed corpse still under the decay limit is tried first.
    /// </summary>
    public static List<Corpse> SortCorpsesByDecay(List<Corpse> corpses){
        corpses.Sort(delegate (Corpse corpseA, Corpse corpseB) {
            float decayA = corpseA.GetDecayPercentage();
            float decayB = corpseB.GetDecayPercentage();
            if(decayA == decayB){
                return 0;
            }
            else{
                return Math.Sign(decayB - decayA);
            }
        });

        return corpses;
    }

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
        // Outside the market's villager purchase hours no edge is offered.
        if (MarketManager.instance.IsValidVillagerPurchaseHour() == false){
            return null;
        }
        
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization buyingOrganization = activeNPC.GetActiveOrganization();
        // The organization's butcherable-or-corpse demand value must be positive for this activity
        // to plan at all.
        if(buyingOrganization.buyButcherableAnimalOrCorpseSAUInfo <= 0.0f)
        {
            return null;
        }

        // Budget for every cost check below: a candidate must cost at most this much.
        int currentMoney = ACPurchaseResources.GetNonReservedGoldCoins(buyingOrganization, AIAgent, node);
        // Corpses are considered only if some owned zone has a knackery that can currently store a
        // corpse; both loops stop at the first one found.
        bool hasValidCorpseFacility = false;
        foreach(Zone zone in buyingOrganization.GetOwnedZones(filterAssignedVilla: true)){
            foreach(StructureBehavior.KnackeryBehavior other in zone.knackeryBehaviors){
                if(other.CanStoreCorpse()){
                    hasValidCorpseFacility = true;
                    break;
                }
            }
            if(hasValidCorpseFacility){
                break;
            }
        }


        List<PurchaseOption> purchaseOptions = new List<PurchaseOption>();
        // Three options per animal type except Undefined: village market, caravan and warehouse.
        // Each ratio divides an SAU price by the standard starting price. The village and caravan
        // SAU prices do not depend on the animal, so those options share one ratio across all
        // types, and only the warehouse ratio varies by type.
        foreach (AnimalName animalName in System.Enum.GetValues(typeof(AnimalName))) {
            if(animalName != AnimalName.Undefined){
                int actualPrice = MarketManager.instance.GetButcherableMarketPrice(animalName);
                int caravanPrice = MarketManager.instance.GetCaravanButcherablePurchasingPrice(animalName);
                int localPrice = MarketManager.instance.GetLocalButcherableWarehousePrice(animalName);

                int startingPrice = AnimalManager.instance.GetStandardAnimalUnitStartingPrice();
                float myPricePercentageDiff = MarketManager.instance.GetSAUPrice();
                float caravanPricePercentageDiff = MarketManager.instance.GetCaravanSAUPrice();
                float warehousePricePercentageDiff = MarketManager.instance.GetLocalButcherableSAUPrice(animalName);

                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 0, fromWarehouse = 0, price = actualPrice, pricePercentageDiff = myPricePercentageDiff / startingPrice});
                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 1, fromWarehouse = 0, price = caravanPrice, pricePercentageDiff = caravanPricePercentageDiff / startingPrice});
                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 0, fromWarehouse = 1, price =  localPrice, pricePercentageDiff = warehousePricePercentageDiff / startingPrice});
            }
        }

        // Cheapest ratio first. Ties go village, then warehouse, then caravan: with the same
        // caravan flag, fromWarehouse 0 sorts before 1, and otherwise the non-caravan option sorts
        // first.
        purchaseOptions.Sort(delegate(PurchaseOption optionA, PurchaseOption optionB) { 
            if(optionA.pricePercentageDiff != optionB.pricePercentageDiff){
                return Math.Sign(optionA.pricePercentageDiff - optionB.pricePercentageDiff);
            }
            else if(optionA.fromCaravan == optionB.fromCaravan){
                return (optionA.fromWarehouse - optionB.fromWarehouse);
            }
            else{
                return (optionA.fromCaravan - optionB.fromCaravan);
            }
        });



        // Store lists are copied and sorted by squared grid distance from the NPC, nearest first,
        // so among equal prices the nearer store's candidate is met first.
        Vector3Int npcPos = activeNPC.GetPosInGrid();
        List<StructureBehavior.StoreBehavior> villageOpenStores = new List<StructureBehavior.StoreBehavior>(MarketManager.instance.villageOpenStores);
        villageOpenStores.Sort(delegate(StructureBehavior.StoreBehavior storeA, StructureBehavior.StoreBehavior storeB) {
            return ((storeA.GetStructure().GetPosInGrid() - npcPos).sqrMagnitude - (storeB.GetStructure().GetPosInGrid() - npcPos).sqrMagnitude);
        });

        List<StructureBehavior.StoreBehavior> caravanOpenStores = new List<StructureBehavior.StoreBehavior>(MarketManager.instance.caravanOpenStores);
        caravanOpenStores.Sort(delegate(StructureBehavior.StoreBehavior storeA, StructureBehavior.StoreBehavior storeB) {
            return ((storeA.GetStructure().GetPosInGrid() - npcPos).sqrMagnitude - (storeB.GetStructure().GetPosInGrid() - npcPos).sqrMagnitude);
        });

        // 拿一口价最小，这是基准实际SAU价格百分比
        float pricingMode = purchaseOptions[0].pricePercentageDiff;
        // Ratios within 0.001 of pricingMode count as equal. Once a candidate exists, the first
        // option outside that band ends the search, and each pick resets pricingMode to its own
        // option's ratio.
        float acceptedEuqalityError = 0.001f;

        IAITargetable animalOrCorpse = null;
        // int.MinValue lets the first affordable candidate win; every later pick must cost
        // strictly more.
        int highestValidPrice = int.MinValue;

        foreach(PurchaseOption option in purchaseOptions){
            int basePrice = option.price;
            AnimalName animalName = option.animalName;

            // 在所有符合的情况里面，如果可购买动物实际SAU价格百分并不等于基准实际SAU价格百分比，直接中断这个循环
            if(animalOrCorpse != null && Mathf.Abs(pricingMode - option.pricePercentageDiff) > acceptedEuqalityError){
                break;
            }

            if(option.fromWarehouse == 1){
                // The warehouse option is searched only while at least one warehouse store is
                // open.
                if(MarketManager.instance.warehouseOpenStores.Count > 0){
                    if(hasValidCorpseFacility){
                        List<Corpse> warehouseCorpses = SortCorpsesByDecay(MarketManager.instance.GetWarehouseLocalSellAnimalCorpses(animalName));
                        foreach(Corpse warehouseCorpse in warehouseCorpses){
                            // Cost is the price percentage times the option's base price, rounded
                            // up: 0.45 × 50 = 22.5 gives 23.
                            int costForAnimal = Mathf.CeilToInt(warehouseCorpse.GetPricePercentage() * basePrice);

                            // A corpse must also be under the allowed decay percentage. The break
                            // leaves the list at the first match, so the pick is the most decayed
                            // qualifying corpse, not the dearest.
                            if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney && warehouseCorpse.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage){
                                highestValidPrice = costForAnimal;
                                animalOrCorpse = warehouseCorpse;
                                pricingMode = option.pricePercentageDiff;
                                break;
                            }
                        }
                    }
                    
                    // Live butcherable animals are searched only while no corpse has been picked
                    // in this option or an earlier one. A picked corpse is never replaced by a
                    // live animal.
                    if(animalOrCorpse is Corpse == false){
                        List<ActiveAnimal> warehouseLocalSellButcherableAnimals = MarketManager.instance.GetWarehouseLocalSellButcherableAnimals(animalName);
                        foreach(ActiveAnimal warehouseAnimal in warehouseLocalSellButcherableAnimals){
                            int costForAnimal = Mathf.CeilToInt(warehouseAnimal.GetPricePercentageForButcherable() * basePrice);

                            if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                highestValidPrice = costForAnimal;
                                animalOrCorpse = warehouseAnimal;
                                pricingMode = option.pricePercentageDiff;
                                break;
                            }
                        }
                    }
                }
            }
            else if(option.fromCaravan == 1){
                // Caravan stores are scanned nearest first, and every one is scanned. The break
                // exits only the inner list, so a pricier qualifying corpse at a farther store
                // still replaces a nearer pick.
                if(hasValidCorpseFacility){
                    foreach(StructureBehavior.StoreBehavior store in caravanOpenStores){
                        ActiveOrganization owningOrg = store.GetOwningOrganization();
                        if(owningOrg != null){
                            // The seller's per-type corpse list is read by indexer and reordered
                            // in place by SortCorpsesByDecay.
                            List<Corpse> organizationSellingCorpses = SortCorpsesByDecay(owningOrg.corpseAnimalSellDict[animalName]);
                            foreach(Corpse organizationCorpse in organizationSellingCorpses){
                                int costForAnimal = Mathf.CeilToInt(organizationCorpse.GetPricePercentage() * basePrice);

                                if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney && organizationCorpse.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage){
                                    highestValidPrice = costForAnimal;
                                    animalOrCorpse = organizationCorpse;
                                    pricingMode = option.pricePercentageDiff;
                                    break;
                                }
                            }
                        }
                    }
                }

                if(animalOrCorpse is Corpse == false){
                    foreach(StructureBehavior.StoreBehavior store in caravanOpenStores){
                        ActiveOrganization owningOrg = store.GetOwningOrganization();
                        if(owningOrg != null){
                            List<ActiveAnimal> organizationSellingAnimals = owningOrg.butcherAnimalSellDict[animalName];
                            foreach(ActiveAnimal organizationAnimal in organizationSellingAnimals){
                                int costForAnimal = Mathf.CeilToInt(organizationAnimal.GetPricePercentageForButcherable() * basePrice);

                                if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                    highestValidPrice = costForAnimal;
                                    animalOrCorpse = organizationAnimal;
                                    pricingMode = option.pricePercentageDiff;
                                    break;
                                }
                            }
                        }
                    }
                }




            }
            else{
                // Same scan as the caravan branch, run over the distance-sorted village stores.
                if(hasValidCorpseFacility){
                    foreach(StructureBehavior.StoreBehavior store in villageOpenStores){
                        ActiveOrganization owningOrg = store.GetOwningOrganization();

                        // 封锁从同组织商店购买的可能
                        if(owningOrg != null && owningOrg != buyingOrganization){
                            List<Corpse> organizationSellingCorpses = SortCorpsesByDecay(owningOrg.corpseAnimalSellDict[animalName]);
                            foreach(Corpse organizationCorpse in organizationSellingCorpses){
                                int costForAnimal = Mathf.CeilToInt(organizationCorpse.GetPricePercentage() * basePrice);
                                
                                // 没有其他购买价格更高的情况下，离所在村落最近的动物优先
                                if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney && organizationCorpse.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage){
                                    highestValidPrice = costForAnimal;
                                    animalOrCorpse = organizationCorpse;
                                    pricingMode = option.pricePercentageDiff;
                                    break;
                                }
                            }
                        }
                    }
                }
                
                if(animalOrCorpse is Corpse == false){
                    foreach(StructureBehavior.StoreBehavior store in villageOpenStores){
                        ActiveOrganization owningOrg = store.GetOwningOrganization();

                        // 封锁从同组织商店购买的可能
                        if(owningOrg != null && owningOrg != buyingOrganization){
                            List<ActiveAnimal> organizationSellingAnimals = owningOrg.butcherAnimalSellDict[animalName];
                            foreach(ActiveAnimal organizationAnimal in organizationSellingAnimals){
                                int costForAnimal = Mathf.CeilToInt(organizationAnimal.GetPricePercentageForButcherable() * basePrice);
                                
                                // 没有其他购买价格更高的情况下，离所在村落最近的动物优先
                                if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                    highestValidPrice = costForAnimal;
                                    animalOrCorpse = organizationAnimal;
                                    pricingMode = option.pricePercentageDiff;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        // The price goes into both cost lists of the edge, and the pick becomes its target; a
        // price of zero or less adds no money cost.
        if(animalOrCorpse != null){
            List<ResourceCostTuple> cost = new List<ResourceCostTuple>();
            if(highestValidPrice > 0){
                cost.Add(new ResourceCostTuple(ResourceName.Money, highestValidPrice));
            }

            return new GOAPPlanner.GOAPEdge(this, AIAgent, cost, cost, stateEffects, statePreconditions, node, weight, animalOrCorpse);
		}

		return null;
	}

    /// <summary>
    /// Only warehouse sales are rechecked. A corpse owned by the ruling organization must still be
    /// in the warehouse's local corpse list. A ruling organization's live animal must still be in
    /// the local butcherable list, unless the buyer is a caravan. Every other target returns true.
    /// </summary>
    protected override bool ValidateAnimalOrCorpseIsForSale(IAITargetable targetToPurchase, ActiveOrganization buyingOrganization){
        bool sellFromRuling = false;
        Corpse corpse = targetToPurchase as Corpse;
        if(corpse != null){
            ActiveOrganization corpseOrg = corpse.GetOwningActiveOrganization();
            BaseAnimal animalType = corpse.mortalBase as BaseAnimal;
            sellFromRuling = corpseOrg.IsRulingOrganization();
            if(sellFromRuling){
                // 尸体在售卖
                List<Corpse> warehouseAnimals = MarketManager.instance.GetWarehouseLocalSellAnimalCorpses(animalType.animalName);
                if(warehouseAnimals.Contains(corpse) == false){
                    return false;
                }
            }
        }
        else{
            ActiveAnimal animal = targetToPurchase as ActiveAnimal;
            if(animal != null){
                ActiveOrganization animalOrg = animal.GetActiveOrganization();
                BaseAnimal animalType = animal.baseAnimal;
                sellFromRuling = animalOrg.IsRulingOrganization();
                if(buyingOrganization.GetOrganizationType() != OrganizationType.Caravan){
                    if(sellFromRuling){
                        // 动物在售卖
                        List<ActiveAnimal> warehouseAnimals = MarketManager.instance.GetWarehouseLocalSellButcherableAnimals(animalType.animalName);
                        if(warehouseAnimals.Contains(animal) == false){
                            return false;
                        }
                    }
                }
            }
        }

        // 假定经过前置验证状态的需求已经足够，所以不再进行无效性检测

        return true;
    }
}
