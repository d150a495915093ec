using static LocalizationManager;
using UnityEngine;

[CreateAssetMenu(fileName = "Crop Asset", menuName = "Behavior Types/Crop Asset", order = 1)]
public class CropAsset : ScriptableObject {
    public Sprite menuSprite;
    [SerializeField] public CropName cropName;

    [MReadOnly]
    public ResourceDefinition resourceFromHarvest;
    [MReadOnly]
    public int harvestedQuantity;
    public ProductionRecipe harvestRecipe;
    public ProductionRecipe processingRecipe;

    public Sprite[] sprites;
    public Sprite[] shadowSprites;
    public int maxGrowthLvl;
    public int groundSortingLayerLvl;
    public bool changesOnSeason;
    public int daysToFullyGrow;
    public bool isWild;
    public bool canGrowInside;
    public bool removeAfterHarvest;
    public bool singleYieldType;

    [MReadOnly] public int estimatedAmountOfHarvestsPerYear;
    [MReadOnly] public int estimatedYearlyProduce;
    [MReadOnly] public int estimatedProduceInSeason;

    [Header("Spreading")]
    public SeasonName spreadSeasons;

    [Range(0, 1)]
    public float relativeSpreadChance;

    [MReadOnly]
    public double totalSeasonsToFillArea;
    [MReadOnly]
    public double totalSeasonsToRandomizeSingleInArea;
    
    public SeasonName plantableSeasons = SeasonName.Autumn | SeasonName.Summer | SeasonName.Spring | SeasonName.Winter;
    public SeasonName plantableSeasonsInTrops = SeasonName.Autumn | SeasonName.Summer | SeasonName.Spring | SeasonName.Winter;

    //wind:
    public float windAmplitude = 1.0f;
    public float windSpeed = 2.0f;

    private void OnValidate() {
        //Analytics:
        if (harvestRecipe != null) {
            // Only the first production entry counts as the harvest yield.
            resourceFromHarvest = harvestRecipe.production[0].first;
            harvestedQuantity = harvestRecipe.production[0].second;
            
            //Calculate estimated produce per year:
            float growingTimeRateAverage = 0.75f; //The growing doesn't happen in all conditions, so this is when in average the plant is actually growing. If all growing conditions are optimal, put this to 1 (=100%)
            // Example: 28-day season, 10 days to grow at 0.75 gives 28 / 7.5 = 3.73, truncated to
            // 3 harvests per season.
            int maxHarvestsPerSeason = (int)(WorldTime.GetSeasonLengthInDays() / (daysToFullyGrow * growingTimeRateAverage));
            // Each set bit in the flags enum is one plantable season, so 3 harvests times 4
            // seasons gives 12 per year.
            estimatedAmountOfHarvestsPerYear = maxHarvestsPerSeason * Utils.BitCount((int)plantableSeasons);
            //Assuming every harvest is full harvest (without randomness), then this is:
            estimatedYearlyProduce = estimatedAmountOfHarvestsPerYear * harvestedQuantity * resourceFromHarvest.weightPerUnit;
            estimatedProduceInSeason = maxHarvestsPerSeason * harvestedQuantity * resourceFromHarvest.weightPerUnit;
        }
    }

    /// <summary>
    /// Balancing pass that overwrites harvestedQuantity and the resource's yearly estimate; climate
    /// matters here, unlike in OnValidate, which uses plantableSeasons directly.
    /// </summary>
    public void ApplyFarmingQuantityCalculation() {
        int baseGold = 120;
        int goldSellCoefficient = 40;
        int currencyMultiplier = 5;
        int harvestCount = 0;

        float growingTimeRateAverage = 0.75f; //The growing doesn't happen in all conditions, so this is when in average the plant is actually growing. If all growing conditions are optimal, put this to 1 (=100%)
        float harvestRateAverage = 0.75f; //Same thing, but for a full sized harvest, to include randomness

        if (cropName == CropName.Hop || cropName == CropName.Grape) {
            if (cropName == CropName.Hop) {
                harvestCount = 8;
            } else if (cropName == CropName.Grape) {
                harvestCount = 8;
            }

            int hopGoldAmountPerBine = 50;

            //Calculate yearly profit:
            int totalYearlyResourceAmount = (int)(WorldTime.GetYearLengthInDays() * harvestCount * currencyMultiplier / hopGoldAmountPerBine);

            //Calculate absolute quantity:
            int maxHarvestsPerSeason = (int)(WorldTime.GetSeasonLengthInDays() / (daysToFullyGrow * growingTimeRateAverage));
            estimatedAmountOfHarvestsPerYear = maxHarvestsPerSeason * Utils.BitCount((int)GetPlantableSeasons());
            // Integer division; a zero harvests-per-year count, from a long grow time or no
            // plantable season, is treated as one harvest.
            harvestedQuantity = totalYearlyResourceAmount / Mathf.Max(1, estimatedAmountOfHarvestsPerYear);
            resourceFromHarvest.estimatedProduceAmountPerYear = totalYearlyResourceAmount;
            return;
        }

        // Single-yield crops always give one unit, so only the estimated yearly gold is derived.
        if (singleYieldType) {
            harvestedQuantity = 1;

            int maxHarvestsPerSeason = (int)(WorldTime.GetSeasonLengthInDays() / (daysToFullyGrow * growingTimeRateAverage));
            estimatedAmountOfHarvestsPerYear = maxHarvestsPerSeason * Utils.BitCount((int)GetPlantableSeasons());
            resourceFromHarvest.estimatedProduceAmountPerYear = (int)(estimatedAmountOfHarvestsPerYear * baseGold * harvestRateAverage);
            return;
        }

        //Calculate how much gold per day is being earned with all the trips included:
        float oneCarryTripMoneyPerDay = 250.0f * WorldTime.GetYearLengthInDays() * 2 * goldSellCoefficient / baseGold / 3;

        //Calculate the amount of crop that we'd need to generate that amount:
        int maxHarvestsPerSeason2 = (int)(WorldTime.GetSeasonLengthInDays() / (daysToFullyGrow * growingTimeRateAverage));
        // Dividing by harvests per season spreads that target over the harvests; zero harvests
        // is treated as one harvest.
        float numberOfHarvestsPerDayMinmumForPriceCalculation = oneCarryTripMoneyPerDay / Mathf.Max(1, maxHarvestsPerSeason2);
        estimatedAmountOfHarvestsPerYear = (maxHarvestsPerSeason2 * Utils.BitCount((int)GetPlantableSeasons()));
        // Truncated to int, so a heavy resource can round the quantity down to 0.
        harvestedQuantity = (int)(numberOfHarvestsPerDayMinmumForPriceCalculation / resourceFromHarvest.weightPerUnit);
        //Estimate yearly produce by multiplying it with the estimate amount of season that the plant will grow in:
        resourceFromHarvest.estimatedProduceAmountPerYear = (int)(harvestedQuantity * estimatedAmountOfHarvestsPerYear * baseGold * harvestRateAverage);
    }

    public SeasonName GetPlantableSeasons() {
        // Tropical climates use their own season set, so estimates differ by the active climate.
        if (WeatherManager.instance.activeClimate.templateName == ClimateTemplateName.Tropics) {
            return plantableSeasonsInTrops;
        }
        return plantableSeasons;
    }

    /// <summary>
    /// Returns the time in minutes that is required to increment the growth level by one.
    /// </summary>
    /// <returns></returns>
    public float GetGrowingTimeInMinutesPerLevel() {
        // Float division so levels may end mid-minute; maxGrowthLvl of 0 gives infinity.
        return GetFullGrowingTimeInMinutes() / (float)maxGrowthLvl;
    }

    /// <summary>
    /// Returns the time in minutes that is required to reach the last growth level from an empty ground tile.
    /// </summary>
    /// <returns></returns>
    public int GetFullGrowingTimeInMinutes() {
        // Example: 2.5 days gives 2.5 * 1440 = 3600 minutes, truncated toward zero.
        return (int)(daysToFullyGrow * 24f * 60f);
    }
}
