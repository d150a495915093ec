/*
 * Tracks food-purchase conditions: a normal-meal flag, remaining amounts per ingredient for
 * excellent purchases, and per-ingredient amounts plus weight counters for normal purchases.
 * Serialize flattens each dictionary into parallel id and amount collections, and LoadSaveData
 * rebuilds them by matching positions. The normal-ingredient dictionary gets every
 * CookingIngredient value at construction and Clear only zeroes it, so indexing it by any enum
 * value finds a key. The excellent dictionary starts empty and holds only the keys that are loaded
 * or added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;

[System.Serializable]
public class ConditionedPurchaseFoodSaveData : ISerializableItem
{
    public bool normalMeal;
    /// <summary>
    /// Unity's FormerlySerializedAs lets data stored under the old field name load into this
    /// renamed field.
    /// </summary>
    [FormerlySerializedAs("ingredientPurchaseCategoriesIDs")]
    public int[] excellentIngredientPurchaseCategoriesIDs;
    [FormerlySerializedAs("ingredientPurchaseCategoriesAmounts")]
    public int[] excellentIngredientPurchaseCategoriesAmounts;

    public int mostNormalIngridientID;
    public int mostNormalIngredientWeight;
    public int mostNormalIngredientWeightLeft;
    public int anyIngredientWeight;
    public int anyIngredientWeightLeft;
    public List<int> normalIngredientPurchaseCategoriesIDs;
    public List<int> normalIngredientPurchaseCategoriesAmounts;
}
public class ConditionedPurchaseFood : ISerializable
{
    public bool normalMeal;
    public Dictionary<CookingIngredient, int> excellentIngredientPurchaseCategoriesLeft;

    public Dictionary<CookingIngredient, int> normalIngredientPurchaseCategories;
    public CookingIngredient normalMostIngridient;
    public int normalNonMostIngredientWeight;
    public int normalNonMostIngredientWeightLeft;
    public int normalAnyIngredientWeight;
    public int normalAnyIngredientWeightLeft;
    public ConditionedPurchaseFood()
    {
        excellentIngredientPurchaseCategoriesLeft = new Dictionary<CookingIngredient, int>();
        normalIngredientPurchaseCategories = new Dictionary<CookingIngredient, int>();
        // Pre-filling every enum value with 0 lets later code read or assign
        // normalIngredientPurchaseCategories[x] for any ingredient without checking for the key
        // first.
        foreach (CookingIngredient value in System.Enum.GetValues(typeof(CookingIngredient)))
        {
            normalIngredientPurchaseCategories.Add(value, 0);
        }
    }
    public void Clear()
    {
        normalMeal = false;
        // The excellent dictionary loses its keys, while the normal dictionary below keeps all of
        // its keys and only has its values reset to 0.
        excellentIngredientPurchaseCategoriesLeft.Clear();
        normalMostIngridient = CookingIngredient.Undefined;
        normalNonMostIngredientWeight = 0;
        normalNonMostIngredientWeightLeft = 0;
        normalAnyIngredientWeight = 0;
        normalAnyIngredientWeightLeft = 0;
        foreach (CookingIngredient value in System.Enum.GetValues(typeof(CookingIngredient)))
        {
            normalIngredientPurchaseCategories[value] = 0;
        }
    }
    
    #region Save/Load
    public ISerializableItem Serialize()
    {
        ConditionedPurchaseFoodSaveData saveData = new ConditionedPurchaseFoodSaveData();

        saveData.normalMeal = normalMeal;
        // Both arrays take the dictionary's Count and are filled in one pass in enumeration order,
        // so index i pairs an ingredient id with its amount.
        saveData.excellentIngredientPurchaseCategoriesIDs = new int[excellentIngredientPurchaseCategoriesLeft.Count];
        saveData.excellentIngredientPurchaseCategoriesAmounts = new int[excellentIngredientPurchaseCategoriesLeft.Count];
        int index = 0;
        foreach (KeyValuePair<CookingIngredient, int> entry in excellentIngredientPurchaseCategoriesLeft)
        {
            saveData.excellentIngredientPurchaseCategoriesIDs[index] = (int)entry.Key;
            saveData.excellentIngredientPurchaseCategoriesAmounts[index] = entry.Value;
            index++;
        }

        saveData.mostNormalIngridientID = (int)normalMostIngridient;
        // The runtime normalNonMost fields are written to the save fields named
        // mostNormalIngredientWeight and mostNormalIngredientWeightLeft, and LoadSaveData reads
        // them back from those same fields, so the pairing stays consistent.
        saveData.mostNormalIngredientWeight = normalNonMostIngredientWeight;
        saveData.mostNormalIngredientWeightLeft = normalNonMostIngredientWeightLeft;
        saveData.anyIngredientWeight = normalAnyIngredientWeight;
        saveData.anyIngredientWeightLeft = normalAnyIngredientWeightLeft;

        saveData.normalIngredientPurchaseCategoriesIDs = new List<int>();
        saveData.normalIngredientPurchaseCategoriesAmounts = new List<int>();
        // Every enum key is written, including those with amount 0, because the constructor
        // pre-filled them all.
        foreach (KeyValuePair<CookingIngredient, int> entry in normalIngredientPurchaseCategories)
        {
            saveData.normalIngredientPurchaseCategoriesIDs.Add((int)entry.Key);
            saveData.normalIngredientPurchaseCategoriesAmounts.Add(entry.Value);
        }
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ConditionedPurchaseFoodSaveData conditionedPurchaseFoodSaveData = (ConditionedPurchaseFoodSaveData)saveData;

        normalMeal = conditionedPurchaseFoodSaveData.normalMeal;

        // A missing array is skipped. Otherwise the amounts array must be at least as long as the
        // ids array, and Dictionary.Add throws on a key that is already present, so loading
        // expects a fresh or cleared instance.
        if (conditionedPurchaseFoodSaveData.excellentIngredientPurchaseCategoriesIDs != null)
        {
            for (int j = 0; j < conditionedPurchaseFoodSaveData.excellentIngredientPurchaseCategoriesIDs.Length; j++)
            {
                excellentIngredientPurchaseCategoriesLeft.Add((CookingIngredient)conditionedPurchaseFoodSaveData.excellentIngredientPurchaseCategoriesIDs[j], conditionedPurchaseFoodSaveData.excellentIngredientPurchaseCategoriesAmounts[j]);
            }
        }

        normalMostIngridient = (CookingIngredient)conditionedPurchaseFoodSaveData.mostNormalIngridientID;
        normalNonMostIngredientWeight = conditionedPurchaseFoodSaveData.mostNormalIngredientWeight;
        normalNonMostIngredientWeightLeft = conditionedPurchaseFoodSaveData.mostNormalIngredientWeightLeft;
        normalAnyIngredientWeight = conditionedPurchaseFoodSaveData.anyIngredientWeight;
        normalAnyIngredientWeightLeft = conditionedPurchaseFoodSaveData.anyIngredientWeightLeft;

        if (conditionedPurchaseFoodSaveData.normalIngredientPurchaseCategoriesIDs != null)
        {
            for (int j = 0; j < conditionedPurchaseFoodSaveData.normalIngredientPurchaseCategoriesIDs.Count; j++)
            {
                // This assignment uses the indexer, so it overwrites the pre-filled zeros rather
                // than adding entries, and repeated ids keep the last amount.
                normalIngredientPurchaseCategories[(CookingIngredient)conditionedPurchaseFoodSaveData.normalIngredientPurchaseCategoriesIDs[j]] = conditionedPurchaseFoodSaveData.normalIngredientPurchaseCategoriesAmounts[j];
            }
        }

        yield break;
    }
    /// <summary>
    /// No other objects are referenced, so the bind and after-load steps have nothing to do.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }
    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    #endregion
}
