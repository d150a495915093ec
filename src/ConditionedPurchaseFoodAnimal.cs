/*
 * Keeps, for each animal, a total food weight and a remaining weight in two dictionaries that are
 * meant to share keys. Serialize writes them as three parallel arrays indexed together, walking
 * animalFoodWeight and looking up the same animal in animalFoodWeightLeft. LoadSaveData maps each
 * saved id through VersionPatchUtilities and adds the resulting animal to both dictionaries.
 */
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ConditionedPurchaseAnimalFoodSaveData : ISerializableItem
{
    public int[] animalNameID;
    public int[] animalFoodWeightAmount;
    public int[] animalFoodWeightAmountLeft;
}
public class ConditionedPurchaseAnimalFood : ISerializable
{
    public Dictionary<AnimalName, int> animalFoodWeight;
    public Dictionary<AnimalName, int> animalFoodWeightLeft;
    public ConditionedPurchaseAnimalFood()
    {
        animalFoodWeight = new Dictionary<AnimalName, int>();
        animalFoodWeightLeft = new Dictionary<AnimalName, int>();
    }
    public void Clear()
    {
        animalFoodWeight.Clear();
        animalFoodWeightLeft.Clear();
    }
    #region Save/Load
    public ISerializableItem Serialize()
    {
        ConditionedPurchaseAnimalFoodSaveData saveData = new ConditionedPurchaseAnimalFoodSaveData();

        saveData.animalNameID = new int[animalFoodWeight.Count];
        saveData.animalFoodWeightAmount = new int[animalFoodWeight.Count];
        saveData.animalFoodWeightAmountLeft = new int[animalFoodWeightLeft.Count];
        int index = 0;
        foreach (KeyValuePair<AnimalName, int> entry in animalFoodWeight)
        {
            saveData.animalNameID[index] = (int)entry.Key;
            saveData.animalFoodWeightAmount[index] = entry.Value;
            // The indexer throws KeyNotFoundException when an animal is missing from
            // animalFoodWeightLeft, so every key in animalFoodWeight must also be present there.
            saveData.animalFoodWeightAmountLeft[index] = animalFoodWeightLeft[entry.Key];
            index++;
        }
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ConditionedPurchaseAnimalFoodSaveData conditionedPurchaseAnimalFoodSaveData = (ConditionedPurchaseAnimalFoodSaveData)saveData;
        // The id array must not be null, and Add throws on a duplicate mapped animal, so this
        // expects empty dictionaries, as after construction or Clear.
        for (int i = 0; i < conditionedPurchaseAnimalFoodSaveData.animalNameID.Length; i++)
        {
            // The same saved id is mapped once for each dictionary, so both dictionaries receive
            // the same key at index i.
            animalFoodWeight.Add(VersionPatchUtilities.LoadAnimalNameValue(conditionedPurchaseAnimalFoodSaveData.animalNameID[i]), conditionedPurchaseAnimalFoodSaveData.animalFoodWeightAmount[i]);
            animalFoodWeightLeft.Add(VersionPatchUtilities.LoadAnimalNameValue(conditionedPurchaseAnimalFoodSaveData.animalNameID[i]), conditionedPurchaseAnimalFoodSaveData.animalFoodWeightAmountLeft[i]);
        }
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
}
