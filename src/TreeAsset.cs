/*
 * Describes one tree or bush type as a Unity asset: sprites, growth, cutting and removal recipes,
 * fruit harvesting and spreading. Helper methods answer fruit and growth timing questions, and
 * ApplyFruitYieldCalculation writes computed fruit amounts into the harvest recipe and its
 * resource. OnValidate mirrors the harvest recipe's first output into read-only fields and
 * estimates the seasonal produce weight.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Tree Asset", menuName = "Behavior Types/Tree Asset", order = 0)]
public class TreeAsset : ScriptableObject
{
    public Sprite menuSprite;

    public TreeName treeName;
    public Sprite[] sprites;
    public Sprite[] shadowSprites;
    public Sprite trunkMask;
    public bool isBush;
    public int fullGrownLvl;
    public int growthTimeInMinutes;

    public ProductionRecipe woodCuttingRecipe;
    public ProductionRecipe treeRemovalRecipe;

    [Header("Fruits")]
    public int fruitBatchesPerSeason;
    public SeasonName fruitsInSeason;
    public Sprite fruitSprite;
    public ProductionRecipe fruitHarvestRecipe;
    [MReadOnly] public ResourceDefinition resourceFromFruit;
    [MReadOnly] public int resourcesPerHarvest;
    public bool fruitsFall;
    public bool degradesOnGround;
    public Sprite[] fruitsOnTheGround;
    [MReadOnly] public int estimatedProduceInSeason;

    [Header("Spreading")]
    public SeasonName spreadSeasons;
    [Range(0, 1)]
    public float relativeSpreadChance;
    [MReadOnly]
    public double totalSeasonsToFillArea;
    [MReadOnly]
    public double totalSeasonsToRandomizeSingleInArea;

    /// <summary>
    /// Sizes each fruit batch from meal needs: weightPerMeal times year length in days times
    /// dailyMealConsumption times 30, then divided by 200, by 3 and by fruitBatchesPerSeason. That
    /// weight becomes units of the first harvest output, and the yearly estimate is units times
    /// batches times 200 times 0.8. Example: 1, 20 days, 3 meals and 2 batches give 1.5, so 1 unit
    /// at weight 1, and 1 * 2 * 200 * 0.8 = 320. Needs NPCManager.instance to be set.
    /// </summary>
    public void ApplyFruitYieldCalculation()
    {
        var yearlyProductionEstimation = 200;
        var animalAverageCaloriesPercent = 30;
        var estimatedYieldOfTreesForHarvest = 0.8f;

        if (fruitHarvestRecipe != null)
        {
            float processedProduceWeightPerYear = (float)NPCManager.instance.npcData.weightPerMeal * WorldTime.GetYearLengthInDays() * NPCManager.instance.npcData.dailyMealConsumption
                      * animalAverageCaloriesPercent / yearlyProductionEstimation / 3 /
                      fruitBatchesPerSeason;

            fruitHarvestRecipe.production[0].second = (int)(processedProduceWeightPerYear / fruitHarvestRecipe.production[0].first.weightPerUnit);
            fruitHarvestRecipe.production[0].first.estimatedProduceAmountPerYear =
                (int)(fruitHarvestRecipe.production[0].second *
                fruitBatchesPerSeason
                * yearlyProductionEstimation
                * estimatedYieldOfTreesForHarvest);
        }
    }
    public bool YieldsResourceFromCut(ResourceName resource)
    {
        foreach (var production in woodCuttingRecipe.production)
        {
            if (production.first.resourceName == resource
                && production.second > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Oaks never count as fruit trees, even when they have fruit batches.
    /// </summary>
    public bool IsFruitTree()
    {
        return fruitBatchesPerSeason > 0 && treeName != TreeName.OakTree;
    }

    public int GetFullGrowingTimeInMinutes()
    {
        return growthTimeInMinutes * fullGrownLvl;
    }
    /// <summary>
    /// Splits the season into one more interval than there are batches, so 3 batches give a quarter
    /// of the season each.
    /// </summary>
    public int GetFruitGrowTimeMinutes()
    {
        return (int)(WorldTime.GetSeasonLengthInMinutes() / (fruitBatchesPerSeason + 1));
    }

    public int GetFruitGrowTimeDays()
    {
        return (int)(WorldTime.GetSeasonLengthInDays() / (fruitBatchesPerSeason + 1));
    }

    void OnValidate()
    {
        if (fruitHarvestRecipe != null)
        {
            resourceFromFruit = fruitHarvestRecipe.production[0].first;
            resourcesPerHarvest = fruitHarvestRecipe.production[0].second;
        }

        if (resourceFromFruit != null)
        {
            // The estimate is a weight, not a unit count: batches times units per harvest times
            // weightPerUnit.
            estimatedProduceInSeason = (fruitBatchesPerSeason * resourcesPerHarvest * resourceFromFruit.weightPerUnit);
        }
        else
        {
            estimatedProduceInSeason = 0;
        }
    }
}
