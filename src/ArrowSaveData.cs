/*
 * Serializable arrow state; the target is kept as a string ID and resolved again on load.
 */
using System;
using UnityEngine;

[Serializable]
public class ArrowSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public string targetID;
    public bool hits;
    public float damage;
    public Vector3 aimPosition;
    public Vector3 currPosition;

    public int GetNumID() { return id; }
}
