/*
 * Serializable save record holding an equipment item's id, name, visual subtype and durability.
 */
using System;

[Serializable]
public class EquipmentSaveData : ISerializableItem
{
    public int id;
    public int name;
    public int visualSubtype;
    public float durability;
}
