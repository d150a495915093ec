/*
 * Serializable save record holding the corpse database snapshot for saving.
 */
using System;
using UnityEngine;

[Serializable]
public class NPCCorpseManagerSaveData : ISerializableItem {
    public ObjectDBSaveData<CorpseSaveData> corpseDB;
}
