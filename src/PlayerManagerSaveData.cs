/*
 * Serializable save state for the player manager: the ruling family's id, whether the intro
 * message was confirmed, and the settlement debuff module's data.
 */
using System;
using UnityEngine;
using Debuffs;

[Serializable]
public class PlayerManagerSaveData : ISerializableItem
{
    public int rulingFamilyID;
    public bool hasConfirmedIntroMessage;
    public DebuffModuleSaveData settlementDebuffModuleSaveData;
}
