/*
 * Works out a family's resource position and its artificial demand. It totals the free resources
 * in the family inventory and in the stores it owns, and the resources reserved by open contracts
 * and by members' plan steps. Several Calculate methods turn needs for potions, firewood, meals,
 * animal food and equipment into amounts added to a shared cost dictionary. They also refill
 * buy-info fields (buyFoodInfo, buyAnimalFoodInfo, buyEquipmentList) with the shortfall that stock
 * cannot cover. GetTotalBuyListsValue and GetTotalBuyListSet then price or enumerate those buy
 * lists. Several calculations subtract what costDict already holds, so the order they run in
 * changes what later ones see as available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ActiveOrganization {

	/// <summary>
	/// Sums reserved resources from three sources into one dictionary: every available contract's
	/// ticket, each active member's current plan step, and every step of that member's CAPlan. The
	/// same resource from different sources is added together, and resources nobody reserved get no
	/// key.
	/// </summary>
	Dictionary<ResourceName, int> GetTotalContractedResourceDict() {
		var resultDict = new Dictionary<ResourceName, int>();
		foreach(var contract in availableContracts) {
			foreach(var resPair in contract.Value.ticket.reservedResources) {
				if(resultDict.ContainsKey(resPair.Key)) {
					resultDict[resPair.Key] += resPair.Value;
				} else {
					resultDict.Add(resPair.Key, resPair.Value);
				}
			}
		}

		// The current plan step and the remaining CAPlan are read separately, and each goes
		// through AccumulateContractFromPlanStep into the same result.
		foreach(var npc in activeFamilyMembers) {
			var CAPlan = npc.AIAgent.CAPlan;
			var curPlanStep = npc.AIAgent.CAPlanStep;
			if(curPlanStep != null) {
				AccumulateContractFromPlanStep(curPlanStep, resultDict);
			}
			if(CAPlan != null) {
				foreach(var planStep in CAPlan) {
					AccumulateContractFromPlanStep(planStep, resultDict);
				}
			}
		}
		return resultDict;
	}

	//Retrieves a dictionary containing the free resource amounts of the family inventory and of the family's stores
	Dictionary<ResourceName, int> GetInventoryWithStoreDict() {
		// Only positive free amounts get a key, so callers use TryGetValue and read a missing
		// resource as zero.
		var allInvDict = allInventoryCollection.GetInventory().GetAllowedResourceContent();

		var resultDict = new Dictionary<ResourceName, int>();
		foreach(var invKeyPair in allInvDict) {
			var freeResourceAmount = invKeyPair.Value.GetFreeAmount();
			if(freeResourceAmount > 0) {
				resultDict.Add(invKeyPair.Key, freeResourceAmount);
			}
		}

		// Free amounts in stores owned by this organization are added onto the family's own
		// amounts. For example, 30 free wood at home plus 12 in an owned store gives 42.
		foreach(var store in MarketManager.instance.allStores) {
			if(store.GetOwningOrganization() == this) {
				foreach(var invKeyPair in store.GetStructure().GetInventory().GetAllowedResourceContent()) {
					var freeResourceAmount = invKeyPair.Value.GetFreeAmount();
					if(freeResourceAmount > 0) {
						if(resultDict.ContainsKey(invKeyPair.Key)) {
							resultDict[invKeyPair.Key] += freeResourceAmount;
						} else {
							resultDict.Add(invKeyPair.Key, freeResourceAmount);
						}
					}
				}
			}
		}
		return resultDict;
	}

	/// <summary>
	/// Shifts the previous day's total into totalLastLastDayMoney before overwriting it, so the
	/// shift has to come first. Free money plus contracted money becomes the new total, for example
	/// 50 in stock and 20 reserved gives 70.
	/// </summary>
	void UpdateFamilyMoney() {
		var currentInventory = GetInventoryWithStoreDict();
		var totalContractedDict = GetTotalContractedResourceDict();
		totalLastLastDayMoney = totalLastDayMoney;
		currentInventory.TryGetValue(ResourceName.Money, out var moneyInvAmount);
		totalContractedDict.TryGetValue(ResourceName.Money, out var moneyContractAmount);
		totalLastDayMoney = moneyInvAmount + moneyContractAmount;
	}

	/// <summary>
	/// Estimates the gold needed for every outstanding buy list at current market prices. Each
	/// entry is price times quantity, so an entry of 3 units at price 10 adds 30.
	/// </summary>
	public int GetTotalBuyListsValue() {
		var goldValue = 0;
		foreach(var sup in buyPotionsList) {
			goldValue += MarketManager.instance.GetMarketPrice(sup.first) * sup.second;
		}
		foreach(var sup in buyCommodityList) {
			goldValue += MarketManager.instance.GetMarketPrice(sup.first) * sup.second;
		}
		foreach(var sup in buyMaterialsList) {
			goldValue += MarketManager.instance.GetMarketPrice(sup.first) * sup.second;
		}
		foreach(var sup in buyDrinksList) {
			goldValue += MarketManager.instance.GetMarketPrice(sup.first) * sup.second;
		}
		foreach(var sup in buyEquipmentList) {
			//Assume it's the first value
			foreach(var tuple in sup.priorityOrder) {
				goldValue += MarketManager.instance.GetMarketPrice(tuple.first) * tuple.second;
				break;
			}
		}
		{
			if(buyFoodInfo.normalMeal) {
				//Replace later with real calculation?
				var weightPerMeal = NPCManager.instance.npcData.weightPerMeal;
				// Outstanding ingredient weight is turned into whole meals, rounded up. For
				// example, a weight of 30 plus 10 with weightPerMeal 15 gives 40/15 = 2.67, so 3
				// normal meals are priced.
				var totalMealsPlanned = Mathf.CeilToInt((buyFoodInfo.normalAnyIngredientWeight + buyFoodInfo.normalNonMostIngredientWeight) / (float)weightPerMeal);
				goldValue += MarketManager.instance.GetMarketPrice(ResourceName.NormalMeal) * totalMealsPlanned;
			} else {
				// In the excellent case, the weights left over for all ingredient categories are
				// summed and priced as excellent meals with the same rounding up.
				var totalExcellentWeightLeft = 0;
				foreach(var ingPair in buyFoodInfo.excellentIngredientPurchaseCategoriesLeft) {
					totalExcellentWeightLeft += ingPair.Value;
				}
				//Replace later with real calculation?
				var weightPerMeal = NPCManager.instance.npcData.weightPerMeal;
				var totalMealsPlanned = Mathf.CeilToInt(totalExcellentWeightLeft / (float)weightPerMeal);
				goldValue += MarketManager.instance.GetMarketPrice(ResourceName.ExcellentMeal) * totalMealsPlanned;
			}

		}
		{
			// Every animal's leftover food weight is priced as straw. The weight is divided by the
			// straw unit weight in integer division, so 25 over a unit weight of 10 prices 2
			// straw.
			foreach(var animalFoodWeightPair in buyAnimalFoodInfo.animalFoodWeight) {
				//Replace with real calculation later!
				goldValue += MarketManager.instance.GetMarketPrice(ResourceName.Straw) * (animalFoodWeightPair.Value / EconomyManager.instance.GetResourceWeight(ResourceName.Straw));
			}
		}
		{
			// Male and female animals still to buy are both priced at the offspring market price
			// per head.
			foreach(var malesToBuyPair in buyNormalAnimalMaleInfo) {
				goldValue += MarketManager.instance.GetOffspringMarketPrice(malesToBuyPair.Key) * malesToBuyPair.Value;
			}
			foreach(var malesToBuyPair in buyNormalAnimalFemaleInfo) {
				goldValue += MarketManager.instance.GetOffspringMarketPrice(malesToBuyPair.Key) * malesToBuyPair.Value;
			}
		}
		// Butcherable animal or corpse demand is priced per SAU and rounded up to whole gold.
		goldValue += Mathf.CeilToInt(MarketManager.instance.GetSAUPrice() * buyButcherableAnimalOrCorpseSAUInfo);
		return goldValue;
	}

	/// <summary>
	/// Collects the resource names on the buy lists rather than their value. Unlike the pricing
	/// method, it includes every equipment option in a priority order and not only the first.
	/// </summary>
	public HashSet<ResourceName> GetTotalBuyListSet() {
		var resultSet = new HashSet<ResourceName>();
		foreach(var sup in buyPotionsList) {
			resultSet.Add(sup.first);
		}
		foreach(var sup in buyCommodityList) {
			resultSet.Add(sup.first);
		}
		foreach(var sup in buyMaterialsList) {
			resultSet.Add(sup.first);
		}
		foreach(var sup in buyDrinksList) {
			resultSet.Add(sup.first);
		}
		foreach(var sup in buyEquipmentList) {
			foreach(var tuple in sup.priorityOrder) {
				resultSet.Add(tuple.first);
			}
		}
		{
			// Food adds the whole set of cooking ingredient resources, but only when some
			// ingredient weight is still outstanding.
			if(buyFoodInfo.normalMeal) {
				if(buyFoodInfo.normalAnyIngredientWeight + buyFoodInfo.normalNonMostIngredientWeight > 0) {
					resultSet.UnionWith(EconomyManager.instance.resourceFactory.GetCookingIngredientResources());
				}
			} else {
				var totalCookingIngredientsVolume = 0;
				foreach(var ingPair in buyFoodInfo.excellentIngredientPurchaseCategoriesLeft) {
					totalCookingIngredientsVolume += ingPair.Value;
				}
				if(totalCookingIngredientsVolume > 0) {
					resultSet.UnionWith(EconomyManager.instance.resourceFactory.GetCookingIngredientResources());
				}
			}

		}
		{
			// Only animals with positive outstanding food weight add their feeder resources. Each
			// such animal must have an entry in this dictionary, because the indexer throws
			// otherwise.
			var animalFeederResourceDict = AnimalManager.instance.GetAnimalFeederResourceSets();
			foreach(var animalFoodWeightPair in buyAnimalFoodInfo.animalFoodWeight) {
				if(animalFoodWeightPair.Value > 0) {
					foreach(var res in animalFeederResourceDict[animalFoodWeightPair.Key]) {
						resultSet.Add(res);
					}
				}
			}
		}
		return resultSet;
	}

	/// <summary>
	/// Adds a step's contract reservations into the caller's dictionary in place, summing duplicate
	/// resources in the same way as the available-contracts loop.
	/// </summary>
	void AccumulateContractFromPlanStep(ActivityPlanStep step, Dictionary<ResourceName, int> contractResourceDict) {
		//There might be more than one contract, That is the point of the dictionary
		foreach(var contractPair in step.contracts) {
			foreach(var resPair in contractPair.Value.ticket.reservedResources) {
				if(contractResourceDict.ContainsKey(resPair.Key)) {
					contractResourceDict[resPair.Key] += resPair.Value;
				}else{
					contractResourceDict.Add(resPair.Key, resPair.Value);
				}
			}
		}
	}

	/// <summary>
	/// Each owned zone owes its gold plus clergy gold minus gold it receives, with each term
	/// rounded up on its own. For example, 10.2 + 3.5 − 4.1 gives 11 + 4 − 5 = 10. A zone that
	/// receives more than it pays lowers the total. Only the family inventory's free money is
	/// compared, not store stock.
	/// </summary>
	bool HasMoneyToPayRent() {
		var totalRent = 0;
		foreach(var ownedZone in allOwnedZones) {
			var goldToPay = Mathf.CeilToInt(ownedZone.currentSeasonGoldToPay) + Mathf.CeilToInt(ownedZone.currentSeasonClergyGoldToPay) - Mathf.CeilToInt(ownedZone.currentSeasonGoldToBeReceived);
			totalRent += goldToPay;
		}

		return totalRent <= allInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);
	}

	private void CalculatePotionArtificialCosts(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> taxedDict, Dictionary<ResourceName, int> yesterdayProducedDict) {
		// Young members are counted apart from adults, and an adult with a partner counts as
		// married.
		var currentNPCCount = activeFamilyMembers.Count;
		int adultCount = 0, youngCount = 0, marriedCount = 0;
		foreach(var npc in activeFamilyMembers) {
			if(npc.ageGroup == NPCAgeGroup.Young) {
				youngCount++;
			} else {
				if(npc.GetPartner() != null) {
					marriedCount++;
				}
				adultCount++;
			}
		}

		var potionList = new List<ResourceCostTuple>();
		//Love
		potionList.Add(new ResourceCostTuple(ResourceName.LovePotion, Mathf.CeilToInt(marriedCount * 0.25f)));
		Utils.AccumulateResourcesToDict(costDict, potionList);
	}

	/// <summary>
	/// Each member needs 4 firewood. Clergy demand is that base need times the configured number of
	/// days, worked out before the family's own use lowers woodDemand. For example, 3 members need
	/// 12, and over 2 days the clergy demand is 24.
	/// </summary>
	void CalculateFireWoodArtificialCosts(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> yesterdayProducedDict, Dictionary<ResourceName, int> clergyPredictedDemandDict) {
		var woodDemand = activeFamilyMembers.Count * 4;
		var clergyDemand = woodDemand * MarketManager.instance.marketData.clergyDemandPredictedDaysToAvoidSelling;

		var suppliesList = new List<ResourceCostTuple>();
		//First take the firewood already available
		familyInventory.TryGetValue(ResourceName.Firewood, out var familyFirewoodAmount);
		contractResourceDict.TryGetValue(ResourceName.Firewood, out var reservedFirewoodAmount);
		costDict.TryGetValue(ResourceName.Firewood, out var spentFirewoodAmount);
		yesterdayProducedDict.TryGetValue(ResourceName.Firewood, out var yesterdayrFirewoodAmount);
		// Available firewood is stock plus reserved minus what costDict has already charged, so
		// earlier calculations that cost firewood shrink it.
		var totalFirewood = familyFirewoodAmount + reservedFirewoodAmount - spentFirewoodAmount;
		if(totalFirewood > 0) {
			//First we use Firewood for our own family

			//Remove from woodDemand value
			var useFirst = Mathf.Min(woodDemand, totalFirewood);
			if(useFirst > 0) {
				suppliesList.Add(new ResourceCostTuple(ResourceName.Firewood, useFirst));
				woodDemand -= useFirst;
				//Then we try to use the rest for clergy
				var useFirstClergy = Mathf.Min(clergyDemand, totalFirewood - useFirst);
				if(useFirstClergy > 0 && IsClergyOrganization()) {
					clergyDemand -= useFirstClergy;
					Utils.AccumulateResourcesToDict(clergyPredictedDemandDict, new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Firewood, useFirstClergy) });
				}
			}
		}

		//Then wood
		var reqWood = Mathf.CeilToInt(woodDemand / 10.0f);
		//Bought for families themselves
		if(reqWood > 0) {
			suppliesList.Add(new ResourceCostTuple(ResourceName.Wood, reqWood));
		}
		Utils.AccumulateResourcesToDict(costDict, suppliesList);
		// Clergy demand still uncovered becomes predicted wood demand with the same division by
		// 10, and it is recorded only for clergy organizations.
		var reqClergyWood = Mathf.CeilToInt(clergyDemand / 10.0f);

		if(reqClergyWood > 0 && IsClergyOrganization()) {
			Utils.AccumulateResourcesToDict(clergyPredictedDemandDict, new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Wood, reqClergyWood) });
		}
	}

	/// <summary>
	/// For inn families, the rounded current max amounts of the four meal stocks are summed, each
	/// rounded on its own. Every other family gets 0.
	/// </summary>
	public int TryGetExtraEstimatedMealsFromInnOrTavern() {
		if(IsInnFamily()) {
			return Mathf.RoundToInt(familyStockData[(int)ResourceName.ExcellentMeal].currentMaxAmount) + Mathf.RoundToInt(familyStockData[(int)ResourceName.GoodMeal].currentMaxAmount)+ Mathf.RoundToInt(familyStockData[(int)ResourceName.NormalMeal].currentMaxAmount) + Mathf.RoundToInt(familyStockData[(int)ResourceName.SimpleMeal].currentMaxAmount);
		}
		return 0;
	}

	/// <summary>
	/// Resets buyFoodInfo and then fills it again along with costDict. Cooked meals in stock are
	/// always costed in full. Meals still to find are covered from ingredient stock by category,
	/// and any weight that stock cannot cover is left in buyFoodInfo to be bought.
	/// </summary>
	private void CalculateFoodArtificialCosts(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> taxedDict, Dictionary<ResourceName, int> yesterdayProducedDict, bool canPayRentWithCurrentGold, Dictionary<ResourceName, int> clergyPredictedDemandDict) {
		var suppliesList = new List<ResourceCostTuple>();
		var clergySuppliesList = new List<ResourceCostTuple>();
		buyFoodInfo.Clear();

		familyInventory.TryGetValue(ResourceName.SimpleMeal, out var simpleMeal);
		if(simpleMeal > 0) {
			suppliesList.Add(new ResourceCostTuple(ResourceName.SimpleMeal, simpleMeal));
		}
		familyInventory.TryGetValue(ResourceName.NormalMeal, out var normalMeal);
		if(normalMeal > 0) {
			suppliesList.Add(new ResourceCostTuple(ResourceName.NormalMeal, normalMeal));
		}
		familyInventory.TryGetValue(ResourceName.GoodMeal, out var goodMeal);
		if(goodMeal > 0) {
			suppliesList.Add(new ResourceCostTuple(ResourceName.GoodMeal, goodMeal));
		}
		familyInventory.TryGetValue(ResourceName.ExcellentMeal, out var excellentMeal);
		if(excellentMeal > 0) {
			suppliesList.Add(new ResourceCostTuple(ResourceName.ExcellentMeal, excellentMeal));
		}

		var reqMeals = GPrepareMeals.GetRequiredMeals(this, IsInnFamily());
		var totalMealsToFind = reqMeals.GetTotalMealsToFind();
		//While the cooking goal is active, always plan for a minimum of meals
		if(GameManager.instance.gameMode == GameMode.Tutorial && GameManager.instance.activeGoalGroup != null && GameManager.instance.activeGoalGroup.groupName == GoalGroupName.CookingFood) {
			// In the tutorial's cooking goal group, at least 10 meals are planned even if fewer
			// are required.
			totalMealsToFind = Mathf.Max(totalMealsToFind, 10);
		}
		//We want to have a diversity of ingredients
		var ingredientsWeightMapRaw = new Dictionary<CookingIngredient, int>();
		var ingredientsWeightMapSetRaw = new Dictionary<CookingIngredient, List<ResourceCostTuple>>();
		foreach(CookingIngredient ing in Enum.GetValues(typeof(CookingIngredient))) {
			if(ing != CookingIngredient.Undefined) {
				ingredientsWeightMapRaw.Add(ing, 0);
				ingredientsWeightMapSetRaw.Add(ing, new List<ResourceCostTuple>());
			}
		}
		//Stage 0: Evaluate the volammounts of food we have
		foreach(var invKeyPair in familyInventory) {
			if(EconomyManager.instance.IsResourceIngredient(invKeyPair.Key)) {
				var amount = invKeyPair.Value;
				contractResourceDict.TryGetValue(invKeyPair.Key, out var contracted);
				costDict.TryGetValue(invKeyPair.Key, out var costed);
				taxedDict.TryGetValue(invKeyPair.Key, out var taxed);
				yesterdayProducedDict.TryGetValue(invKeyPair.Key, out var yestWorkProduction);
				// The update measure counts yesterday's production in full.
				var toCheckAmountForUpdate = amount + contracted + yestWorkProduction - costed - taxed;
				// The buy measure never gains from yesterday's production and only loses when
				// costs exceed it. With 5 in stock, 3 produced yesterday and 4 costed, the update
				// measure is 4 and the buy measure is 5 − 1 = 4. With 6 produced, they are 7 and
				// 5.
				var toCheckAmountForBuy = amount + contracted + Mathf.Min(0, yestWorkProduction - costed) - taxed;
				// An ingredient joins its category only when both measures are positive, and its
				// weight is unit weight times the buy amount.
				if(toCheckAmountForUpdate > 0 && toCheckAmountForBuy > 0) {
					var ingType = EconomyManager.instance.GetResourceIngredient(invKeyPair.Key);
					ingredientsWeightMapRaw[ingType] += EconomyManager.instance.GetResourceWeight(invKeyPair.Key) * toCheckAmountForBuy;
					ingredientsWeightMapSetRaw[ingType].Add(new ResourceCostTuple(invKeyPair.Key, toCheckAmountForBuy));
				}
			}
		}

		// With no meals to find, no ingredients are reserved, but cooked meals in stock are still
		// costed below.
		if(totalMealsToFind > 0) {
			//Stage 1: Populate the reserved ingridient weights
			var reservedIngredientsVolume = new Dictionary<CookingIngredient, int>();
			reservedIngredientsVolume.Add(CookingIngredient.Meat, 0);
			reservedIngredientsVolume.Add(CookingIngredient.AnimalProduct, 0);
			reservedIngredientsVolume.Add(CookingIngredient.MadeProduct, 0);
			reservedIngredientsVolume.Add(CookingIngredient.Grain, 0);
			reservedIngredientsVolume.Add(CookingIngredient.Vegetable, 0);
			reservedIngredientsVolume.Add(CookingIngredient.Fruit, 0);
			// The excellent path needs fixed excellent or good meals and enough money for rent.
			// Otherwise the normal meal path is used.
			var excellentMealPreference = reqMeals.excellentMealsFixed > 0 || reqMeals.goodMealsFixed > 0;
			if(excellentMealPreference && canPayRentWithCurrentGold) {
				buyFoodInfo.normalMeal = false;
				// Each category gets half the total meal weight through integer division. For
				// example, 4 meals at weightPerMeal 10 give 20 per category. Existing weight up to
				// 20 is reserved, and any shortfall is stored as that category's weight still to
				// buy.
				var excellentIngredients = totalMealsToFind * NPCManager.instance.npcData.weightPerMeal / 2;
				foreach(CookingIngredient ing in Enum.GetValues(typeof(CookingIngredient))) {
					if(ing != CookingIngredient.Undefined) {
						var reservedWeight = Mathf.Min(ingredientsWeightMapRaw[ing], excellentIngredients);
						var remainingAmount = excellentIngredients - reservedWeight;
						if(remainingAmount > 0) {
							buyFoodInfo.excellentIngredientPurchaseCategoriesLeft.Add(ing, excellentIngredients - reservedWeight);
						}
						reservedIngredientsVolume[ing] = reservedWeight;
					}
				}
			} else {
				buyFoodInfo.normalMeal = true;
				var totalIngredientsNeeded = totalMealsToFind * NPCManager.instance.npcData.weightPerMeal;
				// Fills reservedIngredientsVolume from existing stock and returns the categories
				// sorted by existing weight, largest first.
				NormalMealCalculation(ingredientsWeightMapRaw, reservedIngredientsVolume, totalIngredientsNeeded, out var remaining, out var ingridientsOrder);

				// Uncovered weight is split between the non-top categories, enough to bring them
				// up to the top category, and any category. For example, Meat 12 and Grain 4
				// reserved out of 40 needed give a non-most weight of 8 and an any weight of 40 −
				// 16 − 8 = 16.
				if(remaining > 0) {
					var anyMeatSum = 0;
					foreach(var key in ingridientsOrder) {
						anyMeatSum += reservedIngredientsVolume[key];
					}

					var mostMeatVolume = reservedIngredientsVolume[ingridientsOrder[0]];
					var nonMostMeatVolume = anyMeatSum - mostMeatVolume;
					var nonMostMeatRemaining = Mathf.Max(0, mostMeatVolume - nonMostMeatVolume);

					buyFoodInfo.normalMostIngridient = ingridientsOrder[0];
					buyFoodInfo.normalNonMostIngredientWeight = nonMostMeatRemaining;
					buyFoodInfo.normalNonMostIngredientWeightLeft = buyFoodInfo.normalNonMostIngredientWeight;
					buyFoodInfo.normalAnyIngredientWeight = totalIngredientsNeeded - anyMeatSum - nonMostMeatRemaining;
					buyFoodInfo.normalAnyIngredientWeightLeft = buyFoodInfo.normalAnyIngredientWeight;
				}
			}

			//Stage 2 : Convert Reserved ingridient weights into current reservations
			foreach(var pair in reservedIngredientsVolume) {
				var volumeRequired = pair.Value;
				for(int i = 0; i < ingredientsWeightMapSetRaw[pair.Key].Count; i++) {
					var item = ingredientsWeightMapSetRaw[pair.Key][i];
					var unitWeight = EconomyManager.instance.GetResourceWeight(item.first);
					var numNeededConsume = Mathf.Min(Mathf.CeilToInt(volumeRequired / (float)unitWeight), item.second);
					if(numNeededConsume > 0) {
						suppliesList.Add(new ResourceCostTuple(item.first, numNeededConsume));
						volumeRequired -= unitWeight * numNeededConsume;
						item.second -= numNeededConsume;
						ingredientsWeightMapRaw[pair.Key] -= numNeededConsume * unitWeight;
						if(item.second <= 0) {
							// Removing the used-up entry and stepping i back keeps the next entry
							// from being skipped.
							ingredientsWeightMapSetRaw[pair.Key].RemoveAt(i);
							i--;
						}
						if(volumeRequired < 0) {
							break;
						}
					}
				}
			}
		}

		Utils.AccumulateResourcesToDict(clergyPredictedDemandDict, clergySuppliesList);
		// Costs are added only at the end, so the costDict reads in Stage 0 do not see this
		// method's own additions.
		Utils.AccumulateResourcesToDict(costDict, suppliesList);
	}

	void NormalMealCalculation(Dictionary<CookingIngredient, int> existingIngredients, Dictionary<CookingIngredient, int> toReserveWeight, int totalWeightRequired, out int remaining, out List<CookingIngredient> ingridientsOrder) {
		// The first target is half the required weight, using integer division.
		var totalWeightRequiredMin3 = totalWeightRequired / 2;
		int totalExisitingWeight = 0;
		ingridientsOrder = new List<CookingIngredient>();
		foreach(var pair in existingIngredients) {
			totalExisitingWeight += pair.Value;
			ingridientsOrder.Add(pair.Key);
		}
		//Sort Categories by highest weight
		ingridientsOrder.Sort((ing1, ing2) => { return existingIngredients[ing2] - existingIngredients[ing1]; });

		//Populate reserved existing ingredients
		remaining = totalWeightRequiredMin3;
		var orderIndexBeyond2Third = ingridientsOrder.Count;
		// If the top category alone exceeds the half, only the half is reserved from it. Otherwise
		// whole categories are reserved until one exceeds what remains. That one is reserved in
		// full, and remaining becomes the half minus the overshoot. With a half of 20 and weights
		// 15, 8, 6, 2: 15 leaves 5, then 8 overshoots by 3, so remaining becomes 17.
		for(var i = 0; i < ingridientsOrder.Count; i++) {
			var key = ingridientsOrder[i];
			var weight = existingIngredients[key];
			if(i == 0 && weight > totalWeightRequiredMin3) {
				toReserveWeight[key] = Mathf.Min(weight, totalWeightRequiredMin3);
				orderIndexBeyond2Third = i + 1;
				break;
			} else if(weight > remaining) {
				toReserveWeight[key] = weight;
				remaining = totalWeightRequiredMin3 - (weight - remaining);
				orderIndexBeyond2Third = i + 1;
				break;
			} else {
				toReserveWeight[key] = weight;
				remaining = remaining - weight;
				continue;
			}
		}
		//Keep reserving from the following ingredients
		for(var i = orderIndexBeyond2Third; i < ingridientsOrder.Count; i++) {
			var key = ingridientsOrder[i];
			var weight = existingIngredients[key];
			if(weight > remaining) {
				toReserveWeight[key] = Mathf.Min(weight, remaining);
				remaining = remaining - toReserveWeight[key];
				break;
			} else {
				toReserveWeight[key] += weight;
				remaining = remaining - weight;
				continue;
			}
		}
	}

	private void CalculateAnimalFoodArtificialCosts(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> taxedDict, Dictionary<ResourceName, int> yesterdayProducedDict) {
		//STEP 1: Add straw for forest feeders
		buyAnimalFoodInfo.Clear();
		// Each forest feeder needs straw equal to the feeder's max capacity divided by the straw
		// unit weight in integer division. For example, 2 feeders of capacity 50 with a unit
		// weight of 5 cost 20 straw.
		if(forestFeedersCount != 0) {
			var forestFeederNeededStrawWeight = Mathf.RoundToInt(forestFeedersCount * EconomyManager.instance.GetInventoryDefinition(InventoryType.Feeder).maxCapacity) / EconomyManager.instance.GetResourceWeight(ResourceName.Straw);
			if(forestFeederNeededStrawWeight > 0) {
				if(costDict.ContainsKey(ResourceName.Straw)) {
					costDict[ResourceName.Straw] += forestFeederNeededStrawWeight;
				} else {
					costDict.Add(ResourceName.Straw, forestFeederNeededStrawWeight);
				}
			}
		}

		//STEP 2 : Collect the feeders assigned to the family's animals
		var existingNeeds = false;
		// Feeders are grouped by the animal they are assigned to. The HashSet counts a feeder
		// shared by several animals only once, and only feeders with at least one assigned animal
		// count.
		var assignedFeedersDict = new Dictionary<AnimalName, HashSet<StructureBehavior.FeederBehavior>>();
		foreach(AnimalName anim in Enum.GetValues(typeof(AnimalName))) {
			assignedFeedersDict.Add(anim, new HashSet<StructureBehavior.FeederBehavior>());
		}
		foreach(var animPair in activeAnimalMemberDict) {
			foreach(var anim in animPair.Value) {
				if(anim.assignedFeeder != null) {
					if(anim.assignedFeeder.GetNumAssignedAnimals() > 0) {
						assignedFeedersDict[anim.assignedFeeder.assignedAnimalName].Add(anim.assignedFeeder);
						existingNeeds = true;
					}
				}
			}
		}
		if(existingNeeds) {
			var flatDemandIncrease = MarketManager.instance.marketData.flatDemandBonusForAnimalFood;

			//Step 3 : for each animal feeder compare existing amount of food to - convert from weight to number of feeders
			foreach(AnimalName anim in Enum.GetValues(typeof(AnimalName))) {
				// Each animal needs the full capacity of each of its distinct feeders.
				var neededFeederWeight = Mathf.RoundToInt(assignedFeedersDict[anim].Count * EconomyManager.instance.GetInventoryDefinition(InventoryType.Feeder).maxCapacity);

				if(neededFeederWeight > 0) {
					//Go thorugh the valid resources
					foreach(var resName in AnimalManager.instance.GetAnimalFeederResources(anim)) {
						//Get amount of this resource
						familyInventory.TryGetValue(resName, out var invAmount);
						contractResourceDict.TryGetValue(resName, out var contractedAmount);
						costDict.TryGetValue(resName, out var costedAmount);
						taxedDict.TryGetValue(resName, out var taxedAmount);
						yesterdayProducedDict.TryGetValue(resName, out var yesterdayProducedAmount);
						// Available amounts use the same update and buy measures as food
						// ingredients, so earlier costs and taxes reduce them.
						var totalAmountUpdate = invAmount + contractedAmount + yesterdayProducedAmount - costedAmount - taxedAmount;
						var totalAmountBuyEstimate = invAmount + contractedAmount + Mathf.Min(0, yesterdayProducedAmount - costedAmount) - taxedAmount;
						if(totalAmountUpdate > 0 && totalAmountBuyEstimate > 0) {
							//Calculate the number of materials needed
							var requiredMat = Mathf.CeilToInt(neededFeederWeight / (float)EconomyManager.instance.GetResourceWeight(resName));
							var purchaseAmount = Mathf.Min(requiredMat, totalAmountBuyEstimate);
							if(purchaseAmount > 0) {
								if(costDict.ContainsKey(resName)) {
									costDict[resName] += purchaseAmount;
								} else {
									costDict.Add(resName, purchaseAmount);
								}
								neededFeederWeight -= purchaseAmount * EconomyManager.instance.GetResourceWeight(resName);
								if(neededFeederWeight <= 0) {
									break;
								}
							}
						}
					}
					// Weight no valid resource could cover is stored per animal, and
					// GetTotalBuyListsValue prices it as straw.
					if(neededFeederWeight > 0) {
						buyAnimalFoodInfo.animalFoodWeight.Add(anim, neededFeederWeight);
						buyAnimalFoodInfo.animalFoodWeightLeft.Add(anim, neededFeederWeight);
					}
				}
			}
		}
	}

	//Artificial demand of equipment for the family members
	private void CalculateClothingArtificialCosts(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> taxedDict, Dictionary<ResourceName, int> yesterdayProducedDict, bool canPayRentWithCurrentGold, Dictionary<int, Equipment> equipmentContent) {
		// Equipment priority data is refreshed for members whose data is dirty before
		// equipmentPurchaseAndPriorityData is read below.
		foreach(var npc in activeFamilyMembers) {
			if(npc.IsEquipmentDataDirty()) {
				npc.UpdateEquipmentPriority();
			}
		}

		var suppliesList = new List<ResourceCostTuple>();

		int adultCount = 0, youngCount = 0, int12AndOver = 0;
		foreach(var npc in activeFamilyMembers) {
			if(npc.baseNPC.ageGroup == NPCAgeGroup.Young) {
				youngCount++;
			} else {
				adultCount++;
				if(npc.baseNPC.INT > 5) {
					int12AndOver++;
				}
			}
		}
		var isAutumn = GameManager.instance.GetCurrentSeasonName() == SeasonName.Autumn;

		// Priority entries are grouped by hash. The first entry with a hash sets the bonus and
		// slot list, and later entries only raise the count. A slot can be bought only if it is
		// marked for purchase and its rent and wealth requirements are met.
		var equipmentToCheckByHash = new Dictionary<int, EquipmentToCheck>();
		foreach(var npc in activeFamilyMembers) {
			foreach(var pr in npc.equipmentPurchaseAndPriorityData) {

				if(equipmentToCheckByHash.TryGetValue(pr.hash, out var existingEquipmentToCheck)) {
					existingEquipmentToCheck.accumulatedAmount++;
				} else {
					var newEquipmentToCheck = new EquipmentToCheck();
					newEquipmentToCheck.equipmentSlotPriorities = new List<Tuple<EquipmentName, bool>>();
					newEquipmentToCheck.bonus = pr.basePercentage + (pr.buyExtraAutumn && isAutumn ? pr.autumnExtraPercentage : 0);
					newEquipmentToCheck.accumulatedAmount = 1;

					foreach(var data in pr.equipmentData) {
						if(data.accountForPurchase) {
							newEquipmentToCheck.equipmentSlotPriorities.Add(
								new Tuple<EquipmentName, bool>(
									data.equipmentName,
									data.purchase && (!data.canPayRentRequirement || canPayRentWithCurrentGold) && (!data.isWealthyRequirement || IsSubjectivelyWealthy())
								)
							);
						}
					}

					equipmentToCheckByHash.Add(pr.hash, newEquipmentToCheck);
				}
			}
		}


		foreach(var equipmentToCheck in equipmentToCheckByHash.Values) {
			// The target amount is the member count times the bonus, rounded. For example, 3
			// members at 1.2 give 4 pieces.
			equipmentToCheck.amount = Mathf.RoundToInt(equipmentToCheck.accumulatedAmount * equipmentToCheck.bonus);
		}

		//let's to get how many pieces are being used
		var alreadyEquippedAmountDict = new Dictionary<ResourceName, int>();
		foreach(var npc in activeFamilyMembers) {
			foreach(var keyPair in npc.equipments) {
				if(keyPair.Value != null && keyPair.Value.GetDurabilityPercentage() > MarketManager.instance.marketData.equipmentValidDurabilityForDemand) {
					var resource = EconomyManager.instance.GetConnectedResource(keyPair.Value.GetEquipmentName());
					if(alreadyEquippedAmountDict.ContainsKey(resource)) {
						alreadyEquippedAmountDict[resource]++;
					}else{
						alreadyEquippedAmountDict.Add(resource, 1);
					}
				}
			}
		}

		// buyEquipmentList is rebuilt from scratch on every call.
		buyEquipmentList.Clear();
		foreach(var sup in equipmentToCheckByHash.Values) {
			var priorityConditionedOrder = new List<ResourceCostTuple>();
			var accountedForEquipmentBonus = 0;
			// Slots are walked in priority order, and accountedForEquipmentBonus carries what
			// earlier slots covered. With a target of 4, slot A with 2 held and 1 in stock takes
			// 1, so 3 are covered. If A can be bought, it records 1 still to buy. Slot B then
			// takes the last 1 and the loop stops.
			foreach(var equipment in sup.equipmentSlotPriorities) {
				var resourceKey = EconomyManager.instance.GetConnectedResource(equipment.first);

				var accountedForEquippedEquipment = 0;
				// Pieces of this equipment in the passed equipmentContent also count as held if
				// above the durability threshold.
				foreach(var equipmentPair in equipmentContent) {
					if(equipmentPair.Value.GetEquipmentName() == equipment.first && equipmentPair.Value.GetDurabilityPercentage() > MarketManager.instance.marketData.equipmentValidDurabilityForDemand) {
						accountedForEquippedEquipment++;
					}
				}

				alreadyEquippedAmountDict.TryGetValue(resourceKey, out var alreadyEquippedAmount);

				accountedForEquippedEquipment += alreadyEquippedAmount;

				familyInventory.TryGetValue(resourceKey, out var invAmount);
				contractResourceDict.TryGetValue(resourceKey, out var contractedAmount);
				costDict.TryGetValue(resourceKey, out var costedAmount);
				taxedDict.TryGetValue(resourceKey, out var taxedAmount);
				yesterdayProducedDict.TryGetValue(resourceKey, out var yesterdayProducedAmount);
				var totalAmount = invAmount + contractedAmount + yesterdayProducedAmount - costedAmount - taxedAmount;
				var totalAmount2 = invAmount + contractedAmount + Mathf.Min(0, yesterdayProducedAmount - costedAmount) - taxedAmount;
				// If either measure is negative, an error is logged and nothing is taken from
				// stock for this slot.
				if(totalAmount < 0 || totalAmount2 < 0) {
					Logger.LogAllError("Demand was created for equipment outside artificial demand " + resourceKey);
					totalAmount2 = 0;
				}
				var numNeededConsume = Mathf.Min(Mathf.Max(0, sup.amount - accountedForEquippedEquipment - accountedForEquipmentBonus), totalAmount2);
				if(numNeededConsume > 0) {
					suppliesList.Add(new ResourceCostTuple(resourceKey, numNeededConsume));
				}
				accountedForEquipmentBonus += accountedForEquippedEquipment;
				accountedForEquipmentBonus += numNeededConsume;
				if(accountedForEquipmentBonus >= sup.amount) {
					break;
				}

				// A purchasable slot reached before the target is covered records the remaining
				// shortfall. The pricing method uses only the first recorded slot.
				if(equipment.second) {
					priorityConditionedOrder.Add(new ResourceCostTuple(resourceKey, sup.amount - accountedForEquipmentBonus));
				}
			}

			if(priorityConditionedOrder.Count != 0) {
				buyEquipmentList.Add(new ConditionedPurchaseEquipment() { priorityOrder = priorityConditionedOrder });
			}
		}

		// Equipment costs go into costDict only after all groups are done, so the reads above see
		// only costs from earlier calculations.
		foreach(var sup in suppliesList) {
			if(costDict.TryGetValue(sup.first, out var costAmount)) {
				costDict[sup.first] = sup.second + costAmount;
			} else {
				costDict.Add(sup.first, sup.second);
			}
		}
	}
}
