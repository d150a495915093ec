/*
 * Serializable save record for NPCProfession; professionType holds the NPCProfessionName enum as
 * an int.
 */
using System;
using UnityEngine;

[System.Serializable]
public class NPCProfessionSaveData : ISerializableItem{
    public int professionType;
    public int professionLvl;
    public float xp;
    public bool waitingForRemoval;
}
