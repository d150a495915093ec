/*
 * Keeps a fixed-size ring buffer of recent values and updates its mean in constant time per added
 * value. The mean is either plain or linearly weighted so that the newest value counts most.
 * nextIndex marks the oldest slot, which AddValue overwrites before advancing. In the weighted
 * mode a running sum and a weighted numerator are kept, so the mean is never recomputed from the
 * whole buffer. The full state can be copied into a save-data object and restored from one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Field-by-field copy of a MovingAverage for saving; the averaging type is stored as its enum
/// number.
/// </summary>
[System.Serializable]
public class MovingAverageSaveData : ISerializableItem
{
    public List<float> currentValues;
    public int movingAverageTypeID;
    public float averageValue;
    public float totalValue;
    public float numeratorValue;
    public int nextIndex;
}

public class MovingAverage : ISerializable
{

    /// <summary>
    /// Ring buffer whose length is set at construction, or by the array given to SetInitialValue,
    /// and which defines the averaging window.
    /// </summary>
    public List<float> currentValues;
    private MovingAverageType movingAverageType;
    private float averageValue;
    /// <summary>
    /// Used by the weighted mode only: the sum of the buffer values.
    /// </summary>
    private float totalValue;
    /// <summary>
    /// Used by the weighted mode only: the sum of each value times its rank, from 1 for the oldest
    /// up to Count for the newest.
    /// </summary>
    private float numeratorValue;
    /// <summary>
    /// Slot holding the oldest value, which the next AddValue overwrites.
    /// </summary>
    private int nextIndex;

    public enum MovingAverageType
    {
        Simple,
        Weighted
    }

    #region Serialization
    public ISerializableItem Serialize()
    {

        // The list is copied so later AddValue calls do not change the saved data.
        return new MovingAverageSaveData
        {
            currentValues = new List<float>(this.currentValues),
            movingAverageTypeID = ((int)this.movingAverageType),
            averageValue = this.averageValue,
            totalValue = this.totalValue,
            numeratorValue = this.numeratorValue,
            nextIndex = this.nextIndex
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // The explicit cast throws on any other item type; the null check only catches a null
        // argument.
        MovingAverageSaveData movingAverageSaveData = (MovingAverageSaveData)saveData;

        if (movingAverageSaveData == null)
            yield break;

        // Copies only as many slots as both lists have, so the buffer keeps its constructed
        // length. Extra saved values are dropped and missing ones keep their current values.
        int maxIndex = Mathf.Min(movingAverageSaveData.currentValues.Count, this.currentValues.Count);
        for (int i = 0; i < maxIndex; i++)
        {
            this.currentValues[i] = movingAverageSaveData.currentValues[i];
        }
        this.movingAverageType = ((MovingAverageType)movingAverageSaveData.movingAverageTypeID);
        this.averageValue = movingAverageSaveData.averageValue;
        this.totalValue = movingAverageSaveData.totalValue;
        this.numeratorValue = movingAverageSaveData.numeratorValue;
        this.nextIndex = movingAverageSaveData.nextIndex;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    #endregion

    /// <summary>
    /// Starts from a buffer of zeros. With amounts 0 the list is empty and the first AddValue fails
    /// on its index.
    /// </summary>
    public MovingAverage(int amounts, MovingAverageType movingAverageType)
    {
        this.movingAverageType = movingAverageType;
        currentValues = new List<float>(amounts);
        for (int i = 0; i < amounts; i++)
        {
            currentValues.Add(0.0f);
        }
    }

    public MovingAverage(int amounts, MovingAverageType movingAverageType, float initialValue)
    {
        this.movingAverageType = movingAverageType;
        currentValues = new List<float>(amounts);
        for (int i = 0; i < amounts; i++)
        {
            currentValues.Add(0.0f);
        }
        SetInitialValue(initialValue);
    }

    /// <summary>
    /// The window length comes from the array. nextIndex starts at 0, so the first array element
    /// counts as the oldest.
    /// </summary>
    public MovingAverage(MovingAverageType movingAverageType, float[] initialValues)
    {
        this.movingAverageType = movingAverageType;
        SetInitialValue(initialValues);
    }

    public void SetInitialValue(float initialValue)
    {
        for (int i = 0; i < currentValues.Count; i++)
        {
            currentValues[i] = initialValue;
        }
        // A constant buffer has the same plain and weighted mean, so the initial value serves as
        // the average in both modes.
        this.averageValue = initialValue;

        InitMovingAverageType();
    }

    public void SetInitialValue(float[] initialValues)
    {
        // Replaces the buffer, so the window length becomes the array length. An empty array makes
        // the average 0f / 0, which is NaN.
        currentValues = new List<float>(initialValues);

        float average = 0.0f;
        for (int i = 0; i < currentValues.Count; i++)
        {
            average += currentValues[i];
        }

        this.averageValue = average / currentValues.Count;

        InitMovingAverageType();
    }

    private void InitMovingAverageType()
    {
        switch (movingAverageType)
        {
            case MovingAverageType.Weighted:
                totalValue = 0.0f;
                numeratorValue = 0.0f;
                // Walks from the oldest slot at nextIndex. For example, values [a, b, c] with
                // nextIndex 1 are read as b, c, a with weights 1, 2, 3, giving a numerator of b +
                // 2c + 3a.
                for (int k = 0; k < currentValues.Count; k++)
                {
                    float value = currentValues[(nextIndex + k) % currentValues.Count];
                    totalValue += value;
                    numeratorValue += (k + 1) * value;
                }
                break;
        }
    }

    public void AddValue(float newestValue)
    {
        // The oldest value is read before it is overwritten because both mean updates subtract it.
        float oldestValue = currentValues[nextIndex];
        currentValues[nextIndex] = newestValue;

        nextIndex++;
        // Wraps past the last slot back to 0, so with 4 slots index 3 is followed by 0.
        nextIndex %= currentValues.Count;

        switch (movingAverageType)
        {
            case MovingAverageType.Simple:
                this.averageValue = CalculateSimpleMovingAverage(currentValues.Count, this.averageValue, newestValue, oldestValue);
                break;
            case MovingAverageType.Weighted:
                this.averageValue = CalculateWeightedMovingAverage(currentValues.Count, ref totalValue, ref numeratorValue, newestValue, oldestValue);
                break;
        }
    }

    public void AddValueToIndex(float newestValue, int targetIndex)
    {
        // Writes at targetIndex and makes the following slot the next one to be replaced.
        // targetIndex must lie in 0..Count-1 or the list index throws.
        this.nextIndex = targetIndex;
        AddValue(newestValue);
    }

    /// <summary>
    /// Adjusts averageValue by change/count, e.g. +4 on a 4-slot buffer raises the average by
    /// 1; the weighted mode also keeps its running sum and numerator in step.
    /// </summary>
    public void ChangeAtIndex(int targetIndex, float change)
    {
        currentValues[targetIndex] += change;
        averageValue += change / currentValues.Count;
        if (movingAverageType == MovingAverageType.Weighted)
        {
            totalValue += change;
            // A slot's weight is its rank counted from the oldest slot at nextIndex. With 4 slots,
            // nextIndex 3 and targetIndex 1, the weight is ((1 - 3 + 4) % 4) + 1 = 3.
            numeratorValue += (((targetIndex - nextIndex + currentValues.Count) % currentValues.Count) + 1) * change;
        }
    }

    public float GetAverageValue()
    {
        return averageValue;
    }

    //Appropriate for evenly weighted items (horizontal average... 50% wins means they are all 50%).
    private static float CalculateSimpleMovingAverage(int numWeights, float oldAverage, float newestValue, float oldestValue)
    {
        // Swaps the dropped value for the new one inside the mean. With 4 slots averaging 5,
        // replacing 2 by 10 adds 8 / 4 = 2, which gives 7.
        float change = (newestValue - oldestValue) / numWeights;
        return (oldAverage) + change;
    }

    
    //Calculate sum of similar series where the haven't yet been replaced by new values
    private static float CalculateInitialTotalValue(int numWeights, float initialValue)
    {
        float total = 0.0f;
        for (int i = 0; i < numWeights; i++)
        {
            total += initialValue;
        }

        return total;
    }

    private static float CalculateInitialNumeratorValue(int numWeights, float initialValue)
    {
        float numerator = 0.0f;
        for (int i = 0; i < numWeights; i++)
        {
            numerator += (numWeights - i) * initialValue;
        }
        return numerator;
    }

    //Appropriate if new values are weighted more than old values (best WR were over last N games)
    private static float CalculateWeightedMovingAverage(int numWeights, ref float totalOldToNew, ref float numeratorOldToNew, float newestValue, float oldestValue)
    {
        // Sum of the weights 1..n, for example 6 for a 3-slot window.
        int denominator = ((numWeights) * (numWeights + 1)) / 2;

        float newTotal = totalOldToNew + (newestValue - oldestValue);
        // Every existing weight drops by one, which subtracts the old total, and the newest value
        // enters at weight n. Oldest-to-newest [1, 2, 3] has total 6 and numerator 14; adding 4
        // gives 14 + 12 - 6 = 20, which equals 2 + 6 + 12 for [2, 3, 4], so the mean is 20 / 6.
        float newNumerator = numeratorOldToNew + (numWeights * newestValue) - totalOldToNew;

        float newEMA = newNumerator / denominator;

        // The stored sums are updated only after newNumerator has used the old total.
        totalOldToNew = newTotal;
        numeratorOldToNew = newNumerator;

        return newEMA;
    }
}
