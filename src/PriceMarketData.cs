/*
 * Simulates the price of one market good. Each day, UpdateMarketPrice folds the accumulated supply
 * and sales into per-day moving averages over the year, using the reference curves when no supply
 * arrived. From these it derives a target factor by comparing desired supply with estimated
 * supply, moves the current factor toward it by a bounded daily step, and maps the factor to a
 * price around basePrice, where 0.5 means the base price. The constructor must run first, because
 * it supplies basePrice, the reference arrays and the MovingAverage objects that LoadSaveData
 * fills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PriceMarketDataSaveData : ISerializableItem
{
    public float lastPrice;
    public float currentNormalizedFactor;
    public float targetNoramlizedFactor;
    public float yesterdaySold;
    public float yesterdaySupplied;
    public float dailyAccumulatedSupply;
    public float dailyAccumulatedSold;
    public MovingAverageSaveData averageDemand;
    public MovingAverageSaveData averageSupply;

    public bool wasProfitable;
}

public class PriceMarketData : ISerializable
{
    public float currentPrice;
    public float lastPrice;
    /// <summary>
    /// A value of 0.5 means supply and demand are at the desired ratio, which gives basePrice.
    /// </summary>
    private float currentNormalizedFactor; // 0-1
    private float targetNormalizedFactor;
    /// <summary>
    /// The previous processed day's totals. Their difference, supplied minus sold, is the unsold
    /// stock carried into the next day's supply calculation.
    /// </summary>
    private float yesterdaySold;
    private float yesterdaySupplied;

    public float dailyAccumulatedSupply;
    public float dailyAccumulatedSold;
    private MovingAverage averageDemand;
    private MovingAverage averageSupply;
    /// <summary>
    /// Indexed by day of year, so each array needs at least WorldTime.daysInYear entries.
    /// </summary>
    private float[] referenceDemandForYear;
    private float[] referenceSupplyForYear;
    private float[] referenceStockDaysForYear;
    private float basePrice;

    private string debugValue;

    public bool wasProfitable = true;

    public PriceMarketData(string debugValue, int basePrice, float[] referenceDemandForYear, float[] referenceSupplyForYear, float[] referenceStockDaysForYear)
    {
        this.debugValue = debugValue;
        this.basePrice = basePrice;
        currentPrice = basePrice;
        lastPrice = basePrice;
        targetNormalizedFactor = 0.5f;
        currentNormalizedFactor = 0.5f;
        this.referenceDemandForYear = referenceDemandForYear;
        this.referenceSupplyForYear = referenceSupplyForYear;
        this.referenceStockDaysForYear = referenceStockDaysForYear;
        averageDemand = new MovingAverage(MovingAverage.MovingAverageType.Simple, referenceDemandForYear);
        averageSupply = new MovingAverage(MovingAverage.MovingAverageType.Simple, referenceSupplyForYear);
    }

    /// <summary>
    /// A negative daily supply means more was sold than arrived. Part of it is forgiven using
    /// yesterday's unsold stock beyond what the averaged yearly surplus already covers. For
    /// example, -10 with 18 left over and no yearly surplus becomes min(8, 0) = 0, and 0 is
    /// recorded. Whatever stays negative is taken from the surplus days instead, and nothing is
    /// recorded for this day.
    /// </summary>
    private void AddSupplyToAverage(float dailySupply, uint day)
    {
        // Too much demand and consumption, so deduct the excess consumption
        if(dailySupply < 0f)
        {
            float averageDemandValue = averageDemand.GetAverageValue();
            float averageSupplyValue = averageSupply.GetAverageValue();

            uint yearLengthInDays = WorldTime.daysInYear;

            float yesterdaySellingPotential = yesterdaySupplied - yesterdaySold;

            float sellPotentialLeftForYear = Mathf.Max((averageSupplyValue - averageDemandValue) * yearLengthInDays, 0f);

            float sellingPotentialLeft = Mathf.Max(0f, yesterdaySellingPotential - sellPotentialLeftForYear);
            dailySupply = Mathf.Min(dailySupply + sellingPotentialLeft, 0f);
        }

        if(dailySupply < 0f)
        {
            DeductNegativeDemandFromPositives(dailySupply, day);
            return;
        }

        averageSupply.AddValueToIndex(dailySupply, (int)day);
    }

    /// <summary>
    /// Takes the deficit from the stored supply of each surplus day in proportion to its surplus,
    /// never more than that day's surplus. For example, surpluses of 2 and 6 (total 8) with a
    /// deficit of 4 lose 1 and 3.
    /// </summary>
    private void DeductNegativeDemandFromPositives(float dailySupply, uint day)
    {
        dailySupply = -dailySupply;

        int daysInYear = (int)WorldTime.daysInYear;
        int dayIndex;
        float tempSupplyValue, tempDemandValue;

        float tempTotalNonNegative = 0f;

        // This total is the surplus of the days with more supply than demand; each such day's
        // share is its own surplus divided by it.
        for(dayIndex = 0; dayIndex < daysInYear; dayIndex++)
        {
            tempTotalNonNegative += Mathf.Max(0f, averageSupply.currentValues[dayIndex] - averageDemand.currentValues[dayIndex]);
        }
        // No day has a surplus to take the deficit from.
        if (tempTotalNonNegative <= 0f)
        {
            return;
        }
        for(dayIndex = 0; dayIndex < daysInYear; dayIndex++)
        {
            tempSupplyValue = averageSupply.currentValues[dayIndex];
            tempDemandValue = averageDemand.currentValues[dayIndex];

            float tempValueDiff = tempSupplyValue - tempDemandValue;

            if(tempValueDiff < 0f)
            {
                continue;
            }

            float tempDeductionFactor = tempValueDiff / tempTotalNonNegative;
            float tempReadjustValue = Mathf.Min(tempValueDiff, tempDeductionFactor * dailySupply);
            averageSupply.ChangeAtIndex(dayIndex, -tempReadjustValue);
        }
    }

    /// <summary>
    /// Demand is recorded as given, with no adjustment.
    /// </summary>
    private void AddDemandToAverage(float dailyDemand, uint day)
    {
        averageDemand.AddValueToIndex(dailyDemand, (int)day);
    }

    public void UpdateMarketPrice(uint day)
    {
        // Moves back one day and wraps around, so day 0 processes the data of the last day of the
        // year.
        day = (WorldTime.daysInYear + day - 1) % WorldTime.daysInYear;

        // No diliveries done, so add the reference data to it.
        if(dailyAccumulatedSupply == 0f)
        {
            dailyAccumulatedSupply = referenceSupplyForYear[(int)day];
            dailyAccumulatedSold = referenceDemandForYear[(int)day];

            // Today's intake minus yesterday's unsold stock. For example, 10 arriving after 30
            // supplied and 12 sold gives -8. Here the reference figures are used, and afterwards
            // yesterday's totals are reset to zero, so the next day has nothing to subtract.
            float supply = dailyAccumulatedSupply - yesterdaySupplied + yesterdaySold;

            AddSupplyToAverage(supply, day);
            AddDemandToAverage(dailyAccumulatedSold, day);

            yesterdaySold = 0f;
            yesterdaySupplied = 0f;
        }
        else
        {
            float supply = dailyAccumulatedSupply - yesterdaySupplied + yesterdaySold;

            AddSupplyToAverage(supply, day);
            AddDemandToAverage(dailyAccumulatedSold, day);

            // Real figures become yesterday's, so the next day's supply is reduced by today's
            // unsold stock.
            yesterdaySold = dailyAccumulatedSold;
            yesterdaySupplied = dailyAccumulatedSupply;
        }

        // The accumulators are cleared for the next day, and lastPrice keeps the price from before
        // this update.
        dailyAccumulatedSupply = 0f;
        dailyAccumulatedSold = 0f;

        lastPrice = currentPrice;

        UpdateFactor(day);

        UpdatePrice();
    }

    /// <summary>
    /// The target comes from desired supply (average demand × year length) divided by estimated
    /// supply (average supply × year length plus yesterday's leftover beyond the reference stock
    /// share). For example, demand 4, supply 5 and 100 days give 400/500 = 0.8, which is 0.5 when
    /// desiredSoldStockPercentage is 0.8. The current factor then moves by at most 0.5 /
    /// daysForPriceChange per day, so 10 days allow 0.05.
    /// </summary>
    private void UpdateFactor(uint day)
    {
        float yearConsumptionAndTax = averageDemand.GetAverageValue();
        float yearSupply = averageSupply.GetAverageValue();

        float yesterdayNumberSold = yesterdaySupplied - yesterdaySold;

        float referenceSoldStockYesterday = referenceStockDaysForYear[(int)day];

        float consumptionAndTaxYesterday = yearConsumptionAndTax * referenceSoldStockYesterday;
        uint yearLength = WorldTime.daysInYear;

        float desiredSupply = yearConsumptionAndTax * yearLength;
        float currentSupplyAverage = Mathf.Max(0f, yesterdayNumberSold - consumptionAndTaxYesterday) + (yearSupply * yearLength);

        if (currentSupplyAverage <= 0f)
        {
            targetNormalizedFactor = GetNormalizedFactor(1f);
        }
        else
        {
            float currentFactor = (desiredSupply / currentSupplyAverage);
            targetNormalizedFactor = GetNormalizedFactor(currentFactor);
        }

        int priceChangeGradualizationDays = MarketManager.instance.marketData.daysForPriceChange;
        if (GameManager.instance.IsGameModuleActive(GameModuleName.MarketVolatility))
            priceChangeGradualizationDays = Mathf.RoundToInt(priceChangeGradualizationDays * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.MarketVolatility));


        float perDayChange = 0.5f / priceChangeGradualizationDays;

        currentNormalizedFactor = currentNormalizedFactor + Mathf.Clamp(targetNormalizedFactor - currentNormalizedFactor, -perDayChange, perDayChange);
    }

    /// <summary>
    /// Piecewise-linear map from [0, 1] to [0, 1] that sends desiredSoldStockPercentage to 0.5.
    /// With 0.8, an input of 0.4 gives 0.25 and 0.9 gives 0.75.
    /// </summary>
    private float GetNormalizedFactor(float factor)
    {
        factor = Mathf.Clamp01(factor);

        float desiredSoldStockPercentage = MarketManager.instance.marketData.desiredSoldStockPercentage;


        if (factor < desiredSoldStockPercentage)
            return 0.5f * (factor / (desiredSoldStockPercentage));
        else
            return 0.5f + 0.5f * ((factor - desiredSoldStockPercentage) / (1f - desiredSoldStockPercentage));
    }

    private float GetNonNormalizedFactor(float normalizedFactor)
    {
        float desiredSoldStockPercentage = MarketManager.instance.marketData.desiredSoldStockPercentage;

        if (normalizedFactor < 0.5f)
            return desiredSoldStockPercentage * normalizedFactor / 0.5f;
        else
            return ((1f - desiredSoldStockPercentage) * (normalizedFactor - 0.5f)) / 0.5f - 1f;
    }

    /// <summary>
    /// When the MarketVolatility module is off, the price stays at basePrice. Otherwise, below 0.5
    /// it interpolates from basePrice × min% up to basePrice, and above 0.5 from basePrice up to
    /// basePrice × max%, with each half shaped by its curve. For example, base 100, min 0.5, factor
    /// 0.25 and a linear curve give 75. The result never drops below 1.
    /// </summary>
    private void UpdatePrice()
    {
        Vector2 minMaxPriceByPercentage = MarketManager.instance.marketData.minMaxPriceByPercentage;

        if(GameManager.instance.IsGameModuleActive(GameModuleName.MarketVolatility) == false)
        {
            currentPrice = basePrice;
            return;
        }
        else if (currentNormalizedFactor < 0.5f)
        {
            currentPrice = Mathf.Lerp(basePrice * minMaxPriceByPercentage.x, basePrice, MarketManager.instance.marketData.priceCurveBelowThreshold.Evaluate((currentNormalizedFactor) / 0.5f));
        }
        else if (currentNormalizedFactor > 0.5f)
        {
            currentPrice = Mathf.Lerp(basePrice, basePrice * minMaxPriceByPercentage.y, MarketManager.instance.marketData.priceCurveAboveThreshold.Evaluate((currentNormalizedFactor - 0.5f) / 0.5f));
        }
        else
        {
            currentPrice = basePrice;
        }

        currentPrice = Mathf.Max(currentPrice, 1f);
    }

    /// <summary>
    /// The amount is ceil((desired% × average supply − (average demand + sold today / yearDays)) /
    /// (1 / yearDays)), floored at 0, and zero supply returns 0. For example, supply 10, desired
    /// 0.5, demand 3, sold 4 and 4 days give (5 − 4) / 0.25 = 4.
    /// </summary>
    public int GetAllowedCaravanPurchaseAmount()
    {
        float demand = averageDemand.GetAverageValue();

        float supply = averageSupply.GetAverageValue();
        if (supply == 0f)
        {
            return 0;
        }
        float targetSupplyForYear = MarketManager.instance.marketData.desiredSoldStockPercentage * supply;

        float yearLengh = 1f / WorldTime.GetYearLengthInDays();
        int numberOfItemsCanAfford = Mathf.Max(0, Mathf.CeilToInt((targetSupplyForYear - (demand + dailyAccumulatedSold * yearLengh)) / yearLengh));

        return numberOfItemsCanAfford;
    }

    /// <summary>
    /// currentPrice is not saved, because LoadSaveData rebuilds it from the loaded factor.
    /// </summary>
    public ISerializableItem Serialize()
    {
        PriceMarketDataSaveData data = new PriceMarketDataSaveData();
        data.lastPrice = lastPrice;
        data.currentNormalizedFactor = currentNormalizedFactor;
        data.targetNoramlizedFactor = targetNormalizedFactor;
        data.yesterdaySold = yesterdaySold;
        data.yesterdaySupplied = yesterdaySupplied;
        data.dailyAccumulatedSupply = dailyAccumulatedSupply;
        data.dailyAccumulatedSold = dailyAccumulatedSold;
        data.averageDemand = (MovingAverageSaveData)averageDemand.Serialize();
        data.averageSupply = (MovingAverageSaveData)averageSupply.Serialize();

        // When LoadingManager reports a loaded version before (0, 15, 0), wasProfitable is written
        // as true instead of the field's value.
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 15, 0))
        {
            data.wasProfitable = true;
        }
        else
        {
            data.wasProfitable = wasProfitable;
        }

        return data;
    }
    /// <summary>
    /// Each MovingAverage coroutine gets a single MoveNext, so it runs only up to its first yield.
    /// MarketManager and GameManager must be ready, because UpdatePrice runs at the end.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        PriceMarketDataSaveData data = (PriceMarketDataSaveData)saveData;

        lastPrice = data.lastPrice;
        currentNormalizedFactor = data.currentNormalizedFactor;
        targetNormalizedFactor = data.targetNoramlizedFactor;
        yesterdaySold = data.yesterdaySold;
        yesterdaySupplied = data.yesterdaySupplied;
        dailyAccumulatedSupply = data.dailyAccumulatedSupply;
        dailyAccumulatedSold = data.dailyAccumulatedSold;
        wasProfitable = data.wasProfitable;

        averageDemand.LoadSaveData(data.averageDemand).MoveNext();
        averageSupply.LoadSaveData(data.averageSupply).MoveNext();

        UpdatePrice();

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        PriceMarketDataSaveData data = (PriceMarketDataSaveData)saveData;
        averageDemand.BindSaveData(data.averageDemand).MoveNext();
        averageSupply.BindSaveData(data.averageSupply).MoveNext();

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        averageDemand.AfterLoadingFinished().MoveNext();
        averageSupply.AfterLoadingFinished().MoveNext();

        yield break;
    }
}
