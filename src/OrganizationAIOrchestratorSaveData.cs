/*
 * Serializable ISerializableItem that holds two integer ID lists, npcIDs and roleIDs, with no
 * behaviour of its own.
 */
using OdinSerializer;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class OrganizationAIOrchestratorSaveData : ISerializableItem
{
    public List<int> npcIDs;
    public List<int> roleIDs;
}
