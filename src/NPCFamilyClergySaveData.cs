/*
 * Serializable save-data marker that stores no fields.
 */
using System;
using UnityEngine;

[System.Serializable]
public class NPCFamilyClergySaveData : ISerializableItem
{
}
