/*
 * Plans a purchase of live animals whose price percentage difference is under the market's caravan
 * threshold, during caravan purchase hours. TryCalculateContext keeps only qualifying
 * village-market and warehouse options and sorts them by price ratio. It returns an edge for the
 * first option that has an affordable animal, choosing the dearest within budget. There is no sex
 * filter and no caravan-store source, and village stores of the buyer's own organization are not
 * excluded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ACPurchaseNormalAnimalBelowMarketPrice : ACPurchaseAnimal
{
	public ACPurchaseNormalAnimalBelowMarketPrice(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
	{
		weight = 10;
		AddStateEffect("NPC_purchaseAnimalBelowMarketValue", true);
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
        // Gated by caravan purchase hours, not the villager hours used by the other animal
        // purchases.
        if (MarketManager.instance.IsValidCaravanPurchaseHour() == false){
            return null;
        }
        
        ActiveOrganization buyingOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        int currentMoney = ACPurchaseResources.GetNonReservedGoldCoins(buyingOrganization, AIAgent, node);

        List<PurchaseOption> purchaseOptions = new List<PurchaseOption>();
        float purchaseThreshold = MarketManager.instance.GetCaravanPricePercentageDifferenceThreshold();

        foreach (AnimalName animalName in System.Enum.GetValues(typeof(AnimalName))) {
            int actualPrice = AnimalManager.instance.GetOffspringBasePrice(animalName);
            int localMarketPrice = MarketManager.instance.GetOffspringMarketPrice(animalName);
            int caravanMarketPrice = MarketManager.instance.GetCaravanOffspringWarehousePrice(animalName);

            float localPricePercentageDifference = MarketManager.instance.GetOffspringBasePricePercentageDifference(animalName);
            // A village-market option needs its price difference under the threshold and a
            // positive allowed caravan purchase amount; the amount itself is not stored in the
            // option.
            int allowedCaravanPurchaseAmount = MarketManager.instance.GetNormalAnimalAllowedCaravanPurchaseAmount(animalName);

            if(localPricePercentageDifference < purchaseThreshold && allowedCaravanPurchaseAmount > 0){
                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 0, fromWarehouse = 0, price = localMarketPrice, pricePercentageDiff = (localMarketPrice / (float)actualPrice)});
            }

            // A warehouse option needs its own difference under the threshold and the type offered
            // to caravans. Its price is the caravan offspring warehouse price.
            float warehousePricePercentageDifference = MarketManager.instance.GetWarehouseNormalAnimalBasePricePercentageDifference(animalName);
            if(warehousePricePercentageDifference < purchaseThreshold && MarketManager.instance.IsWarehouseAnimalTypeOfferedToCaravan(animalName)){
                purchaseOptions.Add(new PurchaseOption{animalName = animalName, fromCaravan = 0, fromWarehouse = 1, price = caravanMarketPrice, pricePercentageDiff = (caravanMarketPrice / (float)actualPrice)});
            }
        }
        
        // Only fromWarehouse breaks ties, so a village option comes before a warehouse option at
        // the same ratio.
        purchaseOptions.Sort(delegate(PurchaseOption optionA, PurchaseOption optionB) { 
            if(optionA.pricePercentageDiff != optionB.pricePercentageDiff){
                return Math.Sign(optionA.pricePercentageDiff - optionB.pricePercentageDiff);
            }
            else{
                return (optionA.fromWarehouse - optionB.fromWarehouse);
            }
        });

        // 寻找可售卖动物
        foreach(PurchaseOption option in purchaseOptions){
            ActiveAnimal animalToPurchase = null;
            // The pick and highestValidPrice reset for each option, and the first option that
            // yields an animal returns.
            int highestValidPrice = int.MinValue;

            AnimalName animalName = option.animalName;
            int basePrice = option.price;
            if(option.fromWarehouse == 1){
                if(MarketManager.instance.warehouseOpenStores.Count > 0){
                    // Warehouse candidates come from the caravan sell list, the same list
                    // ValidateAnimalOrCorpseIsForSale checks for caravan buyers.
                    List<ActiveAnimal> warehouseCaravanSellNormalAnimals = MarketManager.instance.GetWarehouseCaravanSellNormalAnimals(animalName);
                    foreach(ActiveAnimal warehouseAnimal in warehouseCaravanSellNormalAnimals){
                        int costForAnimal = Mathf.CeilToInt(warehouseAnimal.GetPricePercentageForNormal() * basePrice);
                        if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                            highestValidPrice = costForAnimal;
                            animalToPurchase = warehouseAnimal;
                        }
                    }
                }
            }
            else{
                // Village stores of every owner, the buyer included, are scanned, and the dearest
                // affordable animal is kept.
                foreach(StructureBehavior.StoreBehavior store in MarketManager.instance.villageOpenStores){
                    ActiveOrganization owningOrg = store.GetOwningOrganization();
                    if(owningOrg != null){
                        List<ActiveAnimal> organizationSellingAnimals = owningOrg.normalAnimalSellDict[animalName];
                        foreach(ActiveAnimal organizationAnimal in organizationSellingAnimals){
                            int costForAnimal = Mathf.CeilToInt(organizationAnimal.GetPricePercentageForNormal() * basePrice);
                            if(costForAnimal > highestValidPrice && costForAnimal <= currentMoney){
                                highestValidPrice = costForAnimal;
                                animalToPurchase = organizationAnimal;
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
    /// caravan list if the buyer is a caravan, or in its local list otherwise. Every other target
    /// passes.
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
