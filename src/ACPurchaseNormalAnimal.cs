/*
 * Plans the purchase of a live animal, limited to the types and sexes the buying organization asks
 * for. TryCalculateContext builds a village, caravan and warehouse option for each wanted type and
 * sorts them by price relative to the offspring base price. It returns an edge for the first
 * option whose source holds an affordable animal of a wanted sex, choosing the dearest such
 * animal. Execution and ownership transfer come from ACPurchaseAnimal, which calls
 * ValidateAnimalOrCorpseIsForSale to confirm warehouse listings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ACPurchaseNormalAnimal : ACPurchaseAnimal
{
	public ACPurchaseNormalAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
	{
		weight = 10;
		AddStateEffect("NPC_purchaseAnimal", true);
	}
	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
        // Outside the market's villager purchase hours no edge is offered.
        if (MarketManager.instance.IsValidVillagerPurchaseHour() == false){
            return null;
        }
        
        ActiveOrganization buyingOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        int currentMoney = ACPurchaseResources.GetNonReservedGoldCoins(buyingOrganization, AIAgent, node);

        List<PurchaseOption> purchaseOptions = new List<PurchaseOption>();
        foreach (AnimalName animalName in System.Enum.GetValues(typeof(AnimalName))) {
            // A type is considered only if the organization's male or female demand for it is
            // positive. Both flags are copied into each option to filter animals by sex.
            bool wantsMale = buyingOrganization.buyNormalAnimalMaleInfo[animalName] > 0;
            bool wantsFemale = buyingOrganization.buyNormalAnimalFemaleInfo[animalName] > 0;
            if(wantsMale || wantsFemale){
                // Each ratio is a source price divided by the offspring base price. The float cast
                // avoids integer division, so 12 / 10 gives 1.2 rather than 1.
                int actualPrice = AnimalManager.instance.GetOffspringBasePrice(animalName);
                int localMarketPrice = MarketManager.instance.GetOffspringMarketPrice(animalName);
                int caravanMarketPrice = MarketManager.instance.GetOffspringImportPrice(animalName);
                int localWarehousePrice = MarketManager.instance.GetLocalOffspringWarehousePrice(animalName);

                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 0, fromWarehouse = 0, price = localMarketPrice, pricePercentageDiff = (localMarketPrice / (float)actualPrice), wantsMale = wantsMale, wantsFemale = wantsFemale});
                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 1, fromWarehouse = 0, price = caravanMarketPrice, pricePercentageDiff = (caravanMarketPrice / (float)actualPrice), wantsMale = wantsMale, wantsFemale = wantsFemale});
                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 0, fromWarehouse = 1, price =  localWarehousePrice, pricePercentageDiff = (localWarehousePrice / (float)actualPrice), wantsMale = wantsMale, wantsFemale = wantsFemale});
            }
        }

        // Cheapest ratio first; ties go village, then warehouse, then caravan.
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

        // Options are tried in sorted order, and the first one that yields an animal returns at
        // once. The pick and highestValidPrice reset for each option.
        foreach(PurchaseOption option in purchaseOptions){
            ActiveAnimal animalToPurchase = null;
            int highestValidPrice = int.MinValue;

            AnimalName animalName = option.animalName;
            int basePrice = option.price;
            if(option.fromWarehouse == 1){
                if(MarketManager.instance.warehouseOpenStores.Count > 0){
                    List<ActiveAnimal> warehouseLocalSellNormalAnimals = MarketManager.instance.GetWarehouseLocalSellNormalAnimals(animalName);
                    // Every listed animal is scanned without breaking. The dearest animal of a
                    // wanted sex within budget is kept, and on equal prices the earlier animal
                    // stays.
                    foreach(ActiveAnimal warehouseAnimal in warehouseLocalSellNormalAnimals){
                        if(option.WantsAnimalBySpecifiedSex(warehouseAnimal.baseAnimal.gender)){
                            int costForAnimal = Mathf.CeilToInt(warehouseAnimal.GetPricePercentageForNormal() * basePrice);
                            if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                highestValidPrice = costForAnimal;
                                animalToPurchase = warehouseAnimal;
                            }
                        }
                    }
                }
            }
            else{
                if(option.fromCaravan == 1){
                    // 村落之间商队交易
                    foreach(StructureBehavior.StoreBehavior store in MarketManager.instance.caravanOpenStores){
                        ActiveOrganization owningOrg = store.GetOwningOrganization();
                        if(owningOrg != null){
                            List<ActiveAnimal> organizationSellingAnimals = owningOrg.normalAnimalSellDict[animalName];
                            foreach(ActiveAnimal organizationAnimal in organizationSellingAnimals){
                                if(option.WantsAnimalBySpecifiedSex(organizationAnimal.baseAnimal.gender)){
                                    int costForAnimal = Mathf.CeilToInt(organizationAnimal.GetPricePercentageForNormal() * basePrice);
                                    if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                        highestValidPrice = costForAnimal;
                                        animalToPurchase = organizationAnimal;
                                    }
                                }
                            }
                        }
                    }                    
                }
                else{
                    foreach(StructureBehavior.StoreBehavior store in MarketManager.instance.villageOpenStores){
                        ActiveOrganization owningOrg = store.GetOwningOrganization();
                        // Stores of the buying organization are skipped for village purchases but
                        // not for caravan purchases.
                        if(owningOrg != null && owningOrg != buyingOrganization){
                            List<ActiveAnimal> organizationSellingAnimals = owningOrg.normalAnimalSellDict[animalName];
                            foreach(ActiveAnimal organizationAnimal in organizationSellingAnimals){                                
                                if(option.WantsAnimalBySpecifiedSex(organizationAnimal.baseAnimal.gender)){
                                    int costForAnimal = Mathf.CeilToInt(organizationAnimal.GetPricePercentageForNormal() * basePrice);
                                    if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                        highestValidPrice = costForAnimal;
                                        animalToPurchase = organizationAnimal;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if(animalToPurchase != null){
                List<ResourceCostTuple> cost = new List<ResourceCostTuple>();
                // A price of zero or less adds no money cost to the edge.
                if(highestValidPrice > 0){
                    cost.Add(new ResourceCostTuple(ResourceName.Money, highestValidPrice));
                }

                return new GOAPPlanner.GOAPEdge(this, AIAgent, cost, cost, stateEffects, statePreconditions, node, weight, animalToPurchase);
    		}
        }
		return null;
	}

    /// <summary>
    /// When the seller is the ruling organization, the animal must still be in the warehouse's
    /// caravan list if the buyer is a caravan, or in its local list otherwise. Other sellers and
    /// non-animal targets pass.
    /// </summary>
    protected override bool ValidateAnimalOrCorpseIsForSale(IAITargetable targetToPurchase, ActiveOrganization buyingOrganization){
        bool sellFromRuling = false;
        ActiveAnimal animal = targetToPurchase as ActiveAnimal;

        if(animal != null){
            ActiveOrganization animalOrg = animal.GetActiveOrganization();
            BaseAnimal animalType = animal.baseAnimal;
            sellFromRuling = animalOrg.IsRulingOrganization();
            if(buyingOrganization.GetOrganizationType() == OrganizationType.Caravan){
                if(sellFromRuling){
                    // 动物在售卖
                    List<ActiveAnimal> warehouseAnimals = MarketManager.instance.GetWarehouseCaravanSellNormalAnimals(animalType.animalName);
                    if(warehouseAnimals.Contains(animal) == false){
                        return false;
                    }
                }
            }
            else{
                if(sellFromRuling){
                    // 动物在售卖
                    List<ActiveAnimal> warehouseAnimals = MarketManager.instance.GetWarehouseLocalSellNormalAnimals(animalType.animalName);
                    if(warehouseAnimals.Contains(animal) == false){
                        return false;
                    }
                }
            }
        }

        // 假定经过前置验证状态的需求已经足够，所以不再进行无效性检测

        return true;
    }
}
