/*
 * Serializable form of BaseAnimal. Enums are stored as ints, and parents and children as numeric
 * IDs that BaseAnimal.BindSaveData resolves.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class BaseAnimalSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int animalName;
    public int ageGroup;
    public int visualVariationID;
    public uint birthTime;
    public int gender;
    public int STR;
    public int INT;
    public int DEX;
    public List<int> parents;
    public List<int> children;
    public AncestrySaveData ancestry;
    public List<EquipmentSaveData> equipmentSaveData;

    /// <summary>
    /// Unity fills this from data saved under the name visualVariation. BaseAnimal.LoadSaveData
    /// prefers it over visualVariationID when it parses.
    /// </summary>
    [FormerlySerializedAs("visualVariation")]
    public string visualVariationOld;

    public int GetNumID() { return id; }
}
