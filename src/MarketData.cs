/*
 * A single shared asset of market tuning values: price change curves, allowed stock curves by
 * season pattern, family supply and zone demand rates, trading hours, private storefront distances
 * and clergy settings. Its only logic is OnValidate, which the Unity editor runs when values
 * change in the Inspector. OnValidate clamps the market hours to 0 to 24. It also caps each of the
 * two decrease max rates at a bound derived from its desired-percentage range, so the Inspector
 * cannot keep a larger value.
 */
using UnityEngine;

/// <summary>
/// This data should generally be only read as this is used for all Markets.
/// </summary>
[CreateAssetMenu(fileName = "MarketData", menuName = "Data/MarketData")]
public class MarketData : ScriptableObject {
    [Header("Resource Price Change")]
    [Range(0, 1f)] public float desiredSoldStockPercentage;
    [Range(0, 1f)] public Vector2 minMaxPriceByPercentage;

    public AnimationCurve priceCurveBelowThreshold;
    public AnimationCurve priceCurveAboveThreshold;
    public float caravanBuyPricePercentage;
    public int daysForPriceChange;

    [Header("Resource allowed stock")]
    public AnimationCurve stockDaysCurveOneSeason;
    public AnimationCurve stockDaysCurveTwoSeasonSplit;
    public AnimationCurve stockDaysCurveTwoSeasonConsecutive;
    public AnimationCurve stockDaysCurveThreeSeason;
    public float stockDaysBase;

    [Header("Family Supply")]
    [MinMaxSlider]
    public Vector2 familyDesiredSoldStockPercentage;

    [Header("Min Max Supply Increase Per %")]
    [Range(0, 10f)] public float familySellStockIncreaseMaxRate = 1f;
    [Range(0, 1f)] public float familySellStockIncreaseRatePerPercentage;

    [Header("Min Max Supply Decrease Per %")]
    [Range(0, 1f)] public float familySellStockDecreaseMaxRate = 1f;
    [Range(0, 1f)] public float familySellStockDecreasesRatePerPercentage;

    [Header("Animal Food Demand")]
    [Range(0, 1f)] public float flatDemandBonusForAnimalFood;

    [Header("Zone Demand")]
    [MinMaxSlider]
    public Vector2 zoneDesiredConsumedStockPercentage;

    [Header("Zone Demand % Change Rate")]
    [Range(0f, 1f)] public float zoneDemandIncreaseMaxRate = 1f;
    [Range(0f, 1f)] public float zoneDemandIncreaseRatePerPercentage;

    [Header("ZoneDemand Decrease Per %")]
    [Range(0f, 1f)] public float zoneDemandDecreaseMaxRate = 1f;
    [Range(0f, 1f)] public float zoneDemandDecreaseRatePerPercentage;

    [Header("Market Operation")]
    public int marketsOpenHour;
    public int marketsCloseHour;
    public int marketWaitToPurchaseHour;

    [Header("Caravan")]
    public int caravanMarketsOpenHour;
    public int caravanMarketsCloseHour;

    [Header("Purchase logic")]
    [Range(0, 1f)] public float equipmentValidDurabilityForDemand;

    [Header("Services")]
    public int servicePayStartHour;
    public int servicePayEndHour;

    [Header("Private storefront")]
    public uint privateStoreStayTimeAfterLastSellMinutes;

    public float privateStorefrontSellerMaxDistance;
    public float privateStorefrontBuyerDistanceTrigger;

    [Header("Clergy")]
    public int clergyDemandPredictedDaysToAvoidSelling;

    private void OnValidate() {
        // Each hour is clamped on its own, so nothing here keeps the close hour after the open
        // hour.
        marketsOpenHour = Mathf.Clamp(marketsOpenHour, 0, 24);
        marketsCloseHour = Mathf.Clamp(marketsCloseHour, 0, 24);

        // The cap is 1 - x * (2 - y) for the family range (x, y); for example x = 0.4 and y = 0.8
        // give 1 - 0.4 * 1.2 = 0.52, so a configured rate of 0.7 drops to 0.52 while 0.3 stays. A
        // large x can push the cap below zero, as x = 1 and y = 0 give -1.
        familySellStockDecreaseMaxRate = Mathf.Min(familySellStockDecreaseMaxRate, 1f - (familyDesiredSoldStockPercentage.x * (1f + (1f - familyDesiredSoldStockPercentage.y))));
        // The same bound applied to zone demand. With x = 0.5 and y = 0.9 it gives 1 - 0.5 * 1.1 =
        // 0.45. Here the max rate is capped, as for family supply.
        zoneDemandDecreaseMaxRate = Mathf.Min(zoneDemandDecreaseMaxRate, 1f - (zoneDesiredConsumedStockPercentage.x * (1f + (1f - zoneDesiredConsumedStockPercentage.y))));
    }
}
