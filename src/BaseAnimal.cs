/*
 * Holds the lasting data of one animal: species, age group, gender, birth time, stats, lineage and
 * equipment. It also holds links to its WorldAnimal, ActiveAnimal and corpse when they exist.
 * Loading runs in three steps: LoadSaveData copies plain values, BindSaveData turns stored parent
 * and child IDs into objects from AnimalManager's baseAnimalDB, and AfterLoadingFinished finishes
 * the ancestry once. Nested ancestry routines are driven with a single MoveNext, which runs them
 * synchronously up to their first yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseAnimal : ISerializable, IMortalObject, IDBItem
{
    public int id;
    
    public ActiveAnimal activeAnimal;
    public WorldAnimal worldAnimal;

    public Corpse activeCorpse;

    public AnimalAsset animalAsset;
    public AnimalName animalName;
    public AnimalAgeGroup animalAgeGroup;
    public Gender gender;
    public uint birthTime;
    public int STR;
    public int INT;
    public int DEX;

    public int visualVariation;
    public Sprite previewSprite;

    public Dictionary<string, SpritesheetAnimation> animations;

    public List<BaseAnimal> parents;
    public List<BaseAnimal> children;
    public Ancestry ancestry;

    /// <summary>
    /// Each slot from GetAnimalEquipmentSlots has a key from construction on, with null meaning
    /// empty, so lookups such as equipments[EquipmentSlot.Body] find a key.
    /// </summary>
    public Dictionary<EquipmentSlot, Equipment> equipments;

    private bool hasExecutedAfterLoadingFinished;

    public BaseAnimal()
    {
        parents = new List<BaseAnimal>();
        children = new List<BaseAnimal>();
        ancestry = new Ancestry(null, null, -1);

        // Seeds the slot keys. WorldAnimal.CanBeMounted indexes Body and Feet directly and depends
        // on these keys.
        InitAllowedEquipment();
    }

    public ISerializableItem Serialize()
    {
        BaseAnimalSaveData saveData = new BaseAnimalSaveData();

        saveData.id = this.id;
        saveData.ancestry = (AncestrySaveData) ancestry.Serialize();
        saveData.animalName = (int) animalName;
        saveData.ageGroup = (int) animalAgeGroup;
        saveData.visualVariationID = visualVariation;
        saveData.birthTime = birthTime;
        saveData.gender = (int) gender;
        saveData.STR = STR;
        saveData.DEX = DEX;
        saveData.INT = INT;
        // Family links are stored as numeric IDs and turned back into objects in BindSaveData.
        saveData.parents = new List<int>();
        foreach (BaseAnimal parent in parents)
        {
            saveData.parents.Add(parent.GetNumID());
        }
        saveData.children = new List<int>();
        foreach (BaseAnimal child in children)
        {
            saveData.children.Add(child.GetNumID());
        }

        saveData.equipmentSaveData = new List<EquipmentSaveData>();
        foreach (KeyValuePair<EquipmentSlot, Equipment> keyValuePair in equipments)
        {
            // Empty slots are skipped. The slot key itself is not written, only each Equipment's
            // own save data.
            if (keyValuePair.Value != null)
            {
                saveData.equipmentSaveData.Add((EquipmentSaveData) keyValuePair.Value.Serialize());
            }
        }

        return saveData;
    }

    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        BaseAnimalSaveData animalSaveData = (BaseAnimalSaveData)saveData;

        animalName = VersionPatchUtilities.LoadAnimalNameValue(animalSaveData.animalName);
        ancestry.LoadSaveData(animalSaveData.ancestry).MoveNext();
        animalAgeGroup = (AnimalAgeGroup) animalSaveData.ageGroup;
        visualVariation = animalSaveData.visualVariationID;
        // When the string field parses after leading zeros are trimmed, it overrides
        // visualVariationID with its value minus one, floored at -1. For example, "03" gives 2 and
        // "1" gives 0, while "0" trims to "", fails to parse and leaves visualVariationID in
        // place.
        if (animalSaveData.visualVariationOld != null && Int32.TryParse(animalSaveData.visualVariationOld.TrimStart('0'), out int loadedVariation))
        {
            visualVariation = Mathf.Max(loadedVariation - 1, -1);
        }
        birthTime = animalSaveData.birthTime;
        gender = (Gender) animalSaveData.gender;
        STR = animalSaveData.STR;
        DEX = animalSaveData.DEX;
        INT = animalSaveData.INT;

        yield break;
    }

    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        BaseAnimalSaveData animalSaveData = (BaseAnimalSaveData)saveData;
        
        ancestry.BindSaveData(animalSaveData.ancestry).MoveNext();
        foreach (int parentID in animalSaveData.parents)
        {
            // IDs not found in the DB are dropped, so the lists can come out shorter than the
            // saved ones.
            BaseAnimal parentAnimal = AnimalManager.instance.baseAnimalDB.GetItemByID(parentID);
            if (parentAnimal != null)
            {
                parents.Add(parentAnimal);
            }
        }
        foreach (int childID in animalSaveData.children)
        {
            BaseAnimal childAnimal = AnimalManager.instance.baseAnimalDB.GetItemByID(childID);
            if (childAnimal != null)
            {
                children.Add(childAnimal);
            }
        }

        yield break;
    }

    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        // WorldAnimal.AfterLoadingFinished also calls this; the flag keeps the ancestry step from
        // running twice.
        if (hasExecutedAfterLoadingFinished) yield break;

        ancestry.AfterLoadingFinished().MoveNext();

        hasExecutedAfterLoadingFinished = true;

        yield break;
    }

    #region Equipment
    /// <summary>
    /// Builds a new list on each call, so callers may change it freely.
    /// </summary>
    public static List<EquipmentSlot> GetAnimalEquipmentSlots()
    {
        List<EquipmentSlot> result = new List<EquipmentSlot>();
        result.Add(EquipmentSlot.Head);
        result.Add(EquipmentSlot.Body);
        result.Add(EquipmentSlot.Feet);

        return result;
    }

    private void InitAllowedEquipment()
    {
        List<EquipmentSlot> allowedEquipments = GetAnimalEquipmentSlots();

        equipments = new Dictionary<EquipmentSlot, Equipment>();
        foreach (EquipmentSlot equipmentSlot in allowedEquipments)
        {
            equipments.Add(equipmentSlot, null);
        }
    }
    #endregion

    public string GetID()
    {
        return "AnimalBase_" + this.id;
    }

    public int GetNumID()
    {
        return this.id;
    }

    public void OnPrepareDestroyDBItem()
    {
    
    }

    public void OnDestroyDBItem()
    {
    }

    public Sprite GetPreviewSprite()
    {
        return this.previewSprite;
    }

    public int GetAnimalWeight()
    {
        return animalAsset.animalWeight;
    }

    /// <summary>
    /// Stores the given references as they are, replacing the previous ones.
    /// </summary>
    public void UpdateVisuals(Dictionary<string, SpritesheetAnimation> animations, Sprite previewSprite)
    {
        this.animations = animations;
        this.previewSprite = previewSprite;
    }

    public bool HasWorldAnimal()
    {
        return worldAnimal != null;
    }

    public bool HasActiveAnimal()
    {
        return activeAnimal != null;
    }
}
