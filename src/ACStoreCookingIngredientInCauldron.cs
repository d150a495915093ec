/*
 * Plans and performs the storing of cooking ingredients in a cauldron for a later meal. The
 * protected helpers turn an organization's ingredient pools into an ActivityTransaction for one
 * meal tier: how many meals to make, and which resources and amounts to consume.
 * GetTotalFreeWeight sizes each pool, and GetResourcesForRecipe takes units from a pool up to a
 * weight goal. At planning time a subclass picks a recipe and writes the meal and count into a
 * "SCIC_" plan-step effect. ExecuteActivitySteps later reads that effect back and adds the
 * ingredients to the target cauldron, while GetExecutionCost repeats the consumption stored on the
 * agent's current plan step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Subclasses supply the planning step (TryCalculateContext), which picks a cauldron with
/// GetBestCauldron and a recipe with the CreateRecipeFor* helpers below.
/// </summary>
public abstract class ACStoreCookingIngredientInCauldron : AIActivity
{
    #region Properties
    public override bool ActivityIsNotDifficultyScalable
    {
        get { return true; }
    }

    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get { return ResourceConsumeOption.Condition; }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    #endregion Properties

    #region Constructors
    public ACStoreCookingIngredientInCauldron(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, int weight)
        : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        this.weight = weight;
        this.weight = weight;
        // Execution length comes from the global resource transaction time, not from the recipe,
        // so every recipe size takes the same base time before CalculateTargetTime adjusts it.
        this.baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }
    #endregion Constructors

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACStoreCookingIngredientInCauldron");
    }

    #region Context
    /// <summary>
    /// Only structures whose behavior is a CauldronBehavior qualify; any other targetable, or a
    /// non-structure, is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if(structure != null && structure.GetStructureBehavior() is StructureBehavior.CauldronBehavior)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the nearest cauldron that holds no meal ingredients yet and for which
    /// IsOrHasPlannedReservers with this agent returns false. Returns null when there are no
    /// targets or every one is filled or reserved.
    /// </summary>
    protected IAITargetable GetBestCauldron()
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Sorting nearest first lets the loop stop at the first match and still return the closest
        // usable cauldron.
        List<IAITargetable> validTargets = SortTargetsByDistance(activityTargets, this.AIAgent.GetPosInGrid(), 0f);
        IAITargetable bestTarget = null;
        foreach (IAITargetable target in validTargets)
        {
            Structure structure = target as Structure;
            StructureBehavior.CauldronBehavior cauldronBehavior = structure.GetStructureBehavior() as StructureBehavior.CauldronBehavior;

            if (!cauldronBehavior.HasMealIngredients() && !target.IsOrHasPlannedReservers(this.AIAgent))
            {
                bestTarget = target;
                break;
            }
        }
        return bestTarget;
    }

    /// <summary>
    /// Sums the usable weight of a pool as free amount times the per-unit weight from
    /// EconomyManager. When taxed resources may not be used, each resource's taxed amount is first
    /// taken off its free amount. The dictionary is read only in that case.
    /// </summary>
    protected int GetTotalFreeWeight(IngredientsCollection collection, bool allowToUseTaxedResources, Dictionary<ResourceName, int> taxedResourceDict)
    {
        int currentWeight = 0;
        if (allowToUseTaxedResources)
        {
            foreach (KeyValuePair<ResourceName, Resource> kvp in collection.resourceContent)
            {
                int unitWeight = EconomyManager.instance.GetResourceWeight(kvp.Key);
                currentWeight += kvp.Value.GetFreeAmount() * unitWeight;
            }
        }
        else
        {
            foreach (KeyValuePair<ResourceName, Resource> kvp in collection.resourceContent)
            {
                int unitWeight = EconomyManager.instance.GetResourceWeight(kvp.Key);
                int taxedAmount = 0;
                taxedResourceDict.TryGetValue(kvp.Key, out taxedAmount);
                // Clamping at zero stops a resource whose taxed amount exceeds its free amount
                // from cancelling weight from other resources. For example, 10 free, 4 taxed and a
                // unit weight of 2 give 12, while 3 free and 5 taxed give 0.
                currentWeight += Mathf.Max(0, kvp.Value.GetFreeAmount() - taxedAmount) * unitWeight;
            }
        }

        return currentWeight;
    }

    /// <summary>
    /// Walks the pool's resources in dictionary order and takes units from each until the
    /// accumulated weight reaches maxW. It adds the unit counts into recipeCost, merging them with
    /// counts already there from earlier calls. It returns the new accumulated weight, starting
    /// from the currW passed in.
    /// </summary>
    protected float GetResourcesForRecipe(Dictionary<ResourceName, Resource> resourceContent, float maxW, float currW, ref Dictionary<ResourceName, int> recipeCost, bool allowToUseTaxedResources, Dictionary<ResourceName, int> taxedResourceDict)
    {
        foreach (KeyValuePair<ResourceName, Resource> kvp in resourceContent)
        {
            // Rounding up means the last resource taken can overshoot the goal. For example, a
            // remaining 7 at 3 per unit takes 3 units, adding 9.
            int resourceAmountToUse = Mathf.CeilToInt((maxW - currW) / kvp.Value.GetWeightPerUnit());
            int taxedAmount= 0;
            if(!allowToUseTaxedResources)
            {
                taxedResourceDict.TryGetValue(kvp.Key, out taxedAmount);
            }
            // Capped by what is free, less the taxed amount when taxed resources are not allowed.
            // A zero or negative result is skipped by the check below and adds nothing to
            // recipeCost.
            resourceAmountToUse = Mathf.Min(resourceAmountToUse, kvp.Value.GetFreeAmount() - taxedAmount);

            if (resourceAmountToUse > 0)
            {
                if (recipeCost.ContainsKey(kvp.Key))
                {
                    recipeCost[kvp.Key] += resourceAmountToUse;
                }
                else
                {
                    recipeCost.Add(kvp.Key, resourceAmountToUse);
                }

                currW += resourceAmountToUse * kvp.Value.GetWeightPerUnit();
                if (currW >= maxW)
                {
                    // Stopping here keeps later resources in the pool untouched once the goal is
                    // met.
                    break;
                }
            }
        }
        // Callers that need an exact share clamp this value themselves, because it can exceed maxW
        // through rounding up.
        return currW;
    }
    #endregion Context

    /// <summary>
    /// Cost is not recomputed here; it is copied from the consumption stored on the agent's current
    /// plan step, which was fixed when the plan was built.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        foreach(KeyValuePair<ResourceName, int> kvp in this.AIAgent.CAPlanStep.consumption)
        {
            consumption.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }
        return consumption;
    }

    /// <summary>
    /// Unlike GetBestCauldron, this ignores reservations and only requires the cauldron to be empty
    /// of meal ingredients. The result is sorted nearest first.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();
        foreach (IAITargetable target in activityTargets)
        {
            Structure structure = target as Structure;
            StructureBehavior.CauldronBehavior cauldronBehavior = structure.GetStructureBehavior() as StructureBehavior.CauldronBehavior;
            if (!cauldronBehavior.HasMealIngredients())
            {
                validTargets.Add(target);
            }
        }

        if (validTargets.Count == 0)
        {
            // Null rather than an empty list signals that no target exists.
            return null;
        }

        return SortTargetsByDistance(validTargets, this.AIAgent.GetPosInGrid(), 0f);
    }

    /// <summary>
    /// Runs as a coroutine, first for the activity's timed duration and then for the effect.
    /// Success depends on the cauldron still being empty and on the plan step carrying a "SCIC_"
    /// effect.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.CauldronBehavior cauldronBehavior = structure.GetStructureBehavior() as StructureBehavior.CauldronBehavior;

        // The cauldron may have been filled between planning and execution, so the check is
        // repeated before any time is spent.
        if (cauldronBehavior.HasMealIngredients())
        {
            //Cauldron already got meal ingredienst --> something went wrong
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;

        float targetTime = CalculateTargetTime(baseExecutionTime);
        // The ingredients are only added after the full wait, and only if execution was not
        // interrupted during it.
        yield return ExecuteForTime(targetTime, false);
        if (!IsExecutionInterrupted())
        {
            //Get meal and amount from plan step effects
            foreach (KeyValuePair<string, bool> kvp in this.AIAgent.CAPlanStep.effects)
            {
                // The key has the form "SCIC_<meal as int>_<count>". Splitting on '_' gives the
                // prefix, the meal enum value and the meal count. The first such effect found is
                // applied and the loop stops.
                if (kvp.Key.Contains("SCIC_"))
                {
                    string[] split = kvp.Key.Split('_');
                    ResourceName meal = (ResourceName)int.Parse(split[1]);
                    int usedAmount = int.Parse(split[2]);

                    cauldronBehavior.AddMealIngredients(meal, usedAmount);
                    executedSuccessfuly = true;
                    break;
                }
            }
        }
        else
        {
            executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    #region Recipe calculation for meal kinds (by family)

    #region SimpleMeals
    /// <summary>
    /// Cooks simple meals from a single ingredient pool: the first pool in CookingIngredient enum
    /// order whose free weight covers at least one meal. Returns null if no pool alone reaches one
    /// meal's weight.
    /// </summary>
    protected ActivityTransaction CreateRecipeForSimpleMeal(Dictionary<CookingIngredient, IngredientsCollection> ingredients, bool allowToUseTaxedResources, Dictionary<ResourceName, int> taxedResourceDict)
    {
        int mealWeight = NPCManager.instance.npcData.weightPerMeal;

        CookingIngredient ingredientPool = CookingIngredient.Undefined;
        bool found = false;
        int freeWeight = 0;
        // Enum declaration order decides which pool is tried first. A later pool is only used when
        // every earlier one is too light.
        foreach (CookingIngredient kvp in System.Enum.GetValues(typeof(CookingIngredient)))
        {
            int currWeightInIngredientPool = GetTotalFreeWeight(ingredients[kvp], allowToUseTaxedResources, taxedResourceDict);
            if (currWeightInIngredientPool >= mealWeight)
            {
                freeWeight = currWeightInIngredientPool;
                ingredientPool = kvp;
                found = true;
                break;
            }
        }

        if (!found)
        {
            //NPC is not able to produce simple meals
            return null;
        }

        //We use all the available weight up to the limit of 3 simple meals, NPC has to enter CraftingStation more than one time for more meals
        //NPC will not grind the station to dust, but he should not cook for the entire family with the amount of food he has at hand, because other needs will still exists and he will have to be able to satisfy as many as possible

        int mealsToProduce = Mathf.Min(3, freeWeight / mealWeight);
        // For example, with 10 weight per meal and 25 free weight, this makes min(3, 2) = 2 meals
        // and a required weight of 20.
        int requiredWeight = mealWeight * mealsToProduce;

        Dictionary<ResourceName, int> recipeCost = new Dictionary<ResourceName, int>();
        IngredientsCollection collection = ingredients[ingredientPool];

        float retW = GetResourcesForRecipe(collection.GetResourceContent(), requiredWeight, 0, ref recipeCost, allowToUseTaxedResources, taxedResourceDict);
        // The pool's free weight was already checked to cover the requirement, so a shortfall here
        // only logs an error. The transaction is still returned with the meal count unchanged.
        if (retW < (mealsToProduce * mealWeight))
        {
            Logger.LogAllError("Recipe calculation did not work out: " + retW + " = " + (mealsToProduce * mealWeight));
        }

        List<ResourceCostTuple> production = new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.SimpleMeal, mealsToProduce) };
        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> kvp in recipeCost)
        {
            consumption.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }

        return new ActivityTransaction(consumption, production);
    }
    #endregion SimpleMeals

    #region NormalMeals
    /// <summary>
    /// Cooks normal meals from several pools. About half the total weight comes from the fullest
    /// pool and the rest from the others. If that split cannot be met, the meal count is reduced to
    /// what the pools can supply.
    /// </summary>
    protected ActivityTransaction CreateRecipeForNormalMeal(Dictionary<CookingIngredient, IngredientsCollection> ingredients, bool allowToUseTaxedResources, Dictionary<ResourceName, int> taxedResourceDict)
    {
        int mealWeight = NPCManager.instance.npcData.weightPerMeal;

        int totalFreeWeight = 0;

        List<IngridientCollectionSortItem> ingridientCollections = new List<IngridientCollectionSortItem>();
        foreach (CookingIngredient kvp in System.Enum.GetValues(typeof(CookingIngredient)))
        {
            int currWeightInIngredientPool = GetTotalFreeWeight(ingredients[kvp], allowToUseTaxedResources, taxedResourceDict);
            totalFreeWeight += currWeightInIngredientPool;

            ingridientCollections.Add(new IngridientCollectionSortItem()
            {
                ingridient = kvp,
                collection = ingredients[kvp],
                freeWeight = currWeightInIngredientPool,
            });
        }

        // The meal count is bounded by the configured meals per cooking and by the combined free
        // weight of all pools.
        int mealsToProduce = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, totalFreeWeight / mealWeight);
        if(mealsToProduce == 0)
        {
            return null;
        }
        // Integer division rounds down. For example, 3 meals of 10 give 15 per half, while 3 meals
        // of 5 give 7.
        int weightPerPool = mealsToProduce * mealWeight / 2;

        //Sort pools by weight
        ingridientCollections.Sort(delegate (IngridientCollectionSortItem itemA, IngridientCollectionSortItem itemB)
        {
            // Sorts by free weight, largest first, so index 0 is the fullest pool.
            return itemB.freeWeight - itemA.freeWeight;
        });

        //Distibute
        int leftOverWeight = weightPerPool;
        // i is declared outside the loop so the second loop can carry on from the pool where this
        // one stopped.
        int i;
        // The first loop fills the first half. Pools are taken whole until one holds more than
        // what is left; any excess from that pool lowers what the later pools must supply.
        for (i = 0; i < ingridientCollections.Count; i++)
        {
            IngridientCollectionSortItem item = ingridientCollections[i];
            int collectionFreeWeight = item.freeWeight;
            // When the fullest pool alone covers half, only that half is taken from it. This
            // leaves the rest of that pool free, and all of weightPerPool is left for the other
            // pools.
            if (i == 0 && collectionFreeWeight > weightPerPool)
            {
                //Cannot be empty because higher and equal weight would be evaluated before and then this would not be first

                //Only use weight from the most full collection that is needed 
                //--> Other resources in the other collections can be used for hunger needs
                item.toUse = Mathf.Min(collectionFreeWeight, weightPerPool);
                i++;
                break;
            }

            // For example, with a half of 15 and pools of 12, 10 and 8: the 12 is taken whole,
            // leaving 3; then 10 exceeds 3, so all 10 is taken. That is 7 extra, so the other half
            // needs only 15 - 7 = 8 more.
            if (collectionFreeWeight > leftOverWeight)
            {
                item.toUse = collectionFreeWeight;
                //lower the expectation required from the other two pools by that amount of additional goods the fullest pool has
                leftOverWeight = weightPerPool - (collectionFreeWeight - leftOverWeight);
                i++;
                break;
            }
            else
            {
                //take all the remaining
                item.toUse = collectionFreeWeight;
                leftOverWeight = leftOverWeight - collectionFreeWeight;
            }
        }

        // finalFillPosition records where the second half starts, so a shortfall can later be
        // re-trimmed over just those pools.
        int finalFillPosition = i;
        // The second loop takes from the remaining pools, fully or in part, until leftOverWeight
        // reaches zero. In the example above, the pool of 8 is taken whole and the total reaches
        // 30.
        for (; i < ingridientCollections.Count; i++)
        {
            IngridientCollectionSortItem item = ingridientCollections[i];
            int collectionFreeWeight = item.freeWeight;
            if (collectionFreeWeight > leftOverWeight)
            {
                item.toUse = Mathf.Min(collectionFreeWeight, leftOverWeight);

                leftOverWeight -= item.toUse;
                break;
            }
            else
            {
                //take all the remaining
                item.toUse += collectionFreeWeight;
                leftOverWeight -= collectionFreeWeight;
            }
        }

        // A remaining shortfall scales the meal count in proportion, rounding down. The fullest
        // pool's share is reset to half the new weight, and the pools from finalFillPosition on
        // are trimmed in order to the other half. For example, a half of 15 short by 5 turns 3
        // meals into 2, with 10 weight per half.
        if (leftOverWeight != 0)
        {
            mealsToProduce = mealsToProduce * (weightPerPool - leftOverWeight) / weightPerPool;
            ingridientCollections[0].toUse = mealsToProduce * mealWeight / 2;

            int resourceRestWeight = mealsToProduce * mealWeight / 2;
            for (i = finalFillPosition; i < ingridientCollections.Count; i++)
            {
                IngridientCollectionSortItem item = ingridientCollections[i];
                int toUse = Mathf.Min(resourceRestWeight, item.toUse);
                resourceRestWeight -= toUse;
                item.toUse = toUse;
            }
        }

        // After scaling, the count can drop to zero, in which case nothing can be cooked.
        if (mealsToProduce == 0)
        {
            return null;
        }

        Dictionary<ResourceName, int> resourceFromPool = new Dictionary<ResourceName, int>();
        float currW = 0;

        // Each pool is drawn to its own toUse goal starting from zero. All draws share one cost
        // dictionary, so a resource found in several pools is summed.
        foreach (IngridientCollectionSortItem item in ingridientCollections)
        {
            currW += GetResourcesForRecipe(item.collection.GetResourceContent(), item.toUse, 0f, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        }

        List<ResourceCostTuple> production = new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.NormalMeal, mealsToProduce) };

        // Rounding up in GetResourcesForRecipe usually covers the goal or exceeds it. A shortfall
        // is only logged, and the transaction is still returned.
        if (currW < mealsToProduce * mealWeight)
        {
            Logger.LogAllError("Recipe calculation did not work out: " + currW + " = " + (mealsToProduce * mealWeight));
        }

        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> kvp in resourceFromPool)
        {
            consumption.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }

        return new ActivityTransaction(consumption, production);
    }
    #endregion NormalMeals

    #region GoodMeal
    /// <summary>
    /// Cooks good meals from three groups: meat with grain, made product with animal product, and
    /// vegetable with fruit. Each group must supply at least a per-meal quota, and the rest of the
    /// weight is filled group by group in that order.
    /// </summary>
    protected ActivityTransaction CreateRecipeForGoodMeal(Dictionary<CookingIngredient, IngredientsCollection> ingredients, bool allowToUseTaxedResources, Dictionary<ResourceName, int> taxedResourceDict)
    {
        float mealWeight = NPCManager.instance.npcData.weightPerMeal;

        // Each group's minimum per meal is the same share of a meal's weight. For example, a quota
        // of 0.3 and a meal weight of 10 give 3 per group per meal.
        float meatPoolMeatQuota = NPCManager.instance.npcData.goodMealCategoryQuota * mealWeight;
        float dairyPoolMadeProductQuota = NPCManager.instance.npcData.goodMealCategoryQuota * mealWeight;
        float fruitsPoolFruitQuota = NPCManager.instance.npcData.goodMealCategoryQuota * mealWeight;

        // Each group's free weight is the sum of the free weights of its two ingredient pools.
        float meatPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.Meat], allowToUseTaxedResources, taxedResourceDict)
                            + GetTotalFreeWeight(ingredients[CookingIngredient.Grain], allowToUseTaxedResources, taxedResourceDict);
        float dairyPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.MadeProduct], allowToUseTaxedResources, taxedResourceDict)
                            + GetTotalFreeWeight(ingredients[CookingIngredient.AnimalProduct], allowToUseTaxedResources, taxedResourceDict);
        float fruitsPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.Vegetable], allowToUseTaxedResources, taxedResourceDict)
                             + GetTotalFreeWeight(ingredients[CookingIngredient.Fruit], allowToUseTaxedResources, taxedResourceDict);

        //The highers two goal have to be filled and the rest of the weight can go to the next one

        int maxMealsPossibleFromMeat = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(meatPoolFreeWeight / meatPoolMeatQuota));
        int maxMealsPossibleFromDairy = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(dairyPoolFreeWeight / dairyPoolMadeProductQuota));
        int maxMealsPossibleFromFruit = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(fruitsPoolFreeWeight / fruitsPoolFruitQuota));
        int allMealsPossible = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)((meatPoolFreeWeight + dairyPoolFreeWeight + fruitsPoolFreeWeight) / mealWeight));

        // The meal count is the smallest of what each group's quota allows, what the combined
        // weight allows and the per-cooking cap. So any group below one quota means no good meal.
        int mealsToProduce = Mathf.Min(new[] { maxMealsPossibleFromMeat, maxMealsPossibleFromDairy, maxMealsPossibleFromFruit, allMealsPossible });
        if (mealsToProduce == 0)
        {
            return null;
        }

        List<ResourceCostTuple> production = new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.GoodMeal, mealsToProduce) };

        Dictionary<ResourceName, int> resourceFromPool = new Dictionary<ResourceName, int>();
        float meatRetW = 0;
        float dairyRetW = 0;
        float fruitRetW = 0;

        // For example, with 2 meals, a meal weight of 10 and 3 per quota, the goal is 20. The
        // first group aims for 20 - 6 - 6 = 8, leaving only the minimum quotas for the other two.
        float goal = mealWeight * mealsToProduce;

        float goalMinus2 = goal - dairyPoolMadeProductQuota * mealsToProduce - fruitsPoolFruitQuota * mealsToProduce;
        Dictionary<ResourceName, Resource> meatContent = ingredients[CookingIngredient.Meat | CookingIngredient.Grain].GetResourceContent();
        // The returned weight is clamped to the target, so an overshoot from rounding up does not
        // shrink the next group's goal.
        meatRetW = GetResourcesForRecipe(meatContent, goalMinus2, meatRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        //Not higher than required
        meatRetW = Mathf.Min(meatRetW, goalMinus2);


        // The second group covers whatever the first group fell short of, beyond its own quota,
        // while still leaving the third group its quota. In the example, if the first group
        // supplied 8, this goal is 20 - 8 - 6 = 6.
        float goalMinus1 = goal - meatRetW - fruitsPoolFruitQuota * mealsToProduce;
        Dictionary<ResourceName, Resource> dairyContent = ingredients[CookingIngredient.MadeProduct | CookingIngredient.AnimalProduct].GetResourceContent();
        dairyRetW = GetResourcesForRecipe(dairyContent, goalMinus1, dairyRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        dairyRetW = Mathf.Min(dairyRetW, goalMinus1);

        // The last group receives whatever weight the first two did not supply.
        float goalMinus0 = goal - meatRetW - dairyRetW;
        Dictionary<ResourceName, Resource> fruitContent = ingredients[CookingIngredient.Vegetable | CookingIngredient.Fruit].GetResourceContent();
        fruitRetW = GetResourcesForRecipe(fruitContent, goalMinus0, fruitRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        fruitRetW = Mathf.Min(fruitRetW, goalMinus0);

        // A shortfall is only logged; the transaction is returned with the planned meal count.
        if (meatRetW + dairyRetW + fruitRetW < goal)
        {
            Logger.LogAllError("Recipe calculation did not work out: " + meatRetW + " + " + dairyRetW + " + " + fruitRetW + " = " + goal);
        }

        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> kvp in resourceFromPool)
        {
            consumption.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }

        return new ActivityTransaction(consumption, production);
    }
    #endregion GoodMeal

    #region ExcellentMeals
    /// <summary>
    /// Cooks excellent meals from four groups: made product, animal product, meat with grain, and
    /// vegetable with fruit. It uses the same scheme as good meals, with the excellent-meal quota:
    /// each group needs its quota per meal, and earlier groups absorb the rest in that order.
    /// </summary>
    protected ActivityTransaction CreateRecipeForExcellentMeal(Dictionary<CookingIngredient, IngredientsCollection> ingredients, bool allowToUseTaxedResources, Dictionary<ResourceName, int> taxedResourceDict)
    {
        float mealWeight = NPCManager.instance.npcData.weightPerMeal;

        float madeProductPoolMadeProductQuota = NPCManager.instance.npcData.excellentMealCategoryQuota * mealWeight;
        float animalProductPoolAnimalProductQuota = NPCManager.instance.npcData.excellentMealCategoryQuota * mealWeight;
        float meatPoolMeatQuota = NPCManager.instance.npcData.excellentMealCategoryQuota * mealWeight;
        float fruitsPoolFruitQuota = NPCManager.instance.npcData.excellentMealCategoryQuota * mealWeight;

        float madeProductPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.MadeProduct], allowToUseTaxedResources, taxedResourceDict);
        float animalProductPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.AnimalProduct], allowToUseTaxedResources, taxedResourceDict);
        float meatPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.Meat], allowToUseTaxedResources, taxedResourceDict) + GetTotalFreeWeight(ingredients[CookingIngredient.Grain], allowToUseTaxedResources, taxedResourceDict);
        float fruitsPoolFreeWeight = GetTotalFreeWeight(ingredients[CookingIngredient.Vegetable], allowToUseTaxedResources, taxedResourceDict) + GetTotalFreeWeight(ingredients[CookingIngredient.Fruit], allowToUseTaxedResources, taxedResourceDict);

        //The highers two goal have to be filled and the rest of the weight can go to the next one
        int maxMealsPossibleFromMadeProduct = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(madeProductPoolFreeWeight / madeProductPoolMadeProductQuota));
        int maxMealsPossibleFromAnimalProduct = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(animalProductPoolFreeWeight / animalProductPoolAnimalProductQuota));
        int maxMealsPossibleFromMeat = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(meatPoolFreeWeight / meatPoolMeatQuota));
        int maxMealsPossibleFromFruit = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)(fruitsPoolFreeWeight / fruitsPoolFruitQuota));
        int allMealsPossible = Mathf.Min(NPCManager.instance.npcData.mealsProducedPerCooking, (int)((madeProductPoolFreeWeight + animalProductPoolFreeWeight + meatPoolFreeWeight + fruitsPoolFreeWeight) / mealWeight));

        // Any single group below its quota, or a combined weight below one meal, gives zero meals
        // and a null result.
        int mealsToProduce = Mathf.Min(new[] { maxMealsPossibleFromMadeProduct, maxMealsPossibleFromAnimalProduct, maxMealsPossibleFromMeat, maxMealsPossibleFromFruit, allMealsPossible });

        if (mealsToProduce == 0)
        {
            return null;
        }

        List<ResourceCostTuple> production = new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.ExcellentMeal, mealsToProduce) };

        Dictionary<ResourceName, int> resourceFromPool = new Dictionary<ResourceName, int>();
        float madeProductRetW = 0;
        float animalProductRetW = 0;
        float meatRetW = 0;
        float fruitRetW = 0;

        float goal = mealWeight * mealsToProduce;

        // The first group aims for the goal minus the quotas reserved for the three later groups.
        // Each following goal subtracts the amounts already taken and the quotas of the groups
        // still to come.
        float goalMinus3 = goal - animalProductPoolAnimalProductQuota * mealsToProduce - meatPoolMeatQuota * mealsToProduce - fruitsPoolFruitQuota * mealsToProduce;
        Dictionary<ResourceName, Resource> madeProductContent = ingredients[CookingIngredient.MadeProduct].GetResourceContent();
        madeProductRetW = GetResourcesForRecipe(madeProductContent, goalMinus3, madeProductRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        //Not higher than required
        madeProductRetW = Mathf.Min(madeProductRetW, goalMinus3);

        float goalMinus2 = goal - madeProductRetW - meatPoolMeatQuota * mealsToProduce - fruitsPoolFruitQuota * mealsToProduce;
        Dictionary<ResourceName, Resource> animalProductContent = ingredients[CookingIngredient.AnimalProduct].GetResourceContent();
        animalProductRetW = GetResourcesForRecipe(animalProductContent, goalMinus2, animalProductRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        //Not higher than required
        animalProductRetW = Mathf.Min(animalProductRetW, goalMinus2);


        float goalMinus1 = goal - madeProductRetW - animalProductRetW - fruitsPoolFruitQuota * mealsToProduce;
        Dictionary<ResourceName, Resource> meatContent = ingredients[CookingIngredient.Meat | CookingIngredient.Grain].GetResourceContent();
        meatRetW = GetResourcesForRecipe(meatContent, goalMinus1, meatRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        //Not higher than required
        meatRetW = Mathf.Min(meatRetW, goalMinus1);

        // The final group fills the remainder. Its returned weight is clamped so the total matches
        // the goal.
        float goalMinus0 = goal - madeProductRetW - animalProductRetW - meatRetW;
        Dictionary<ResourceName, Resource> fruitContent = ingredients[CookingIngredient.Vegetable | CookingIngredient.Fruit].GetResourceContent();
        fruitRetW = GetResourcesForRecipe(fruitContent, goalMinus0, fruitRetW, ref resourceFromPool, allowToUseTaxedResources, taxedResourceDict);
        fruitRetW = Mathf.Min(fruitRetW, goalMinus0);

        if (madeProductRetW + animalProductRetW + meatRetW + fruitRetW < goal)
        {
            Logger.LogAllError("Recipe calculation did not work out: " + madeProductRetW + " + " + animalProductRetW + " + " + meatRetW + " + " + fruitRetW + " = " + goal);
        }

        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> kvp in resourceFromPool)
        {
            consumption.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }

        return new ActivityTransaction(consumption, production);
    }
    #endregion ExcellentMeals
    #endregion Recipe calculation for meal kinds

    #region Helper classes
    /// <summary>
    /// Working record for the normal-meal distribution. freeWeight is the pool's usable weight, and
    /// toUse is the weight assigned to draw from that pool.
    /// </summary>
    public class IngridientCollectionSortItem
    {
        public CookingIngredient ingridient;
        public IngredientsCollection collection;
        public int freeWeight;
        public int toUse;
    }
    #endregion Helper classes
}
