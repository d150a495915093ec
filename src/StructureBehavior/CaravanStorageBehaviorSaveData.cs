/*
 * Save record holding the owner ID for caravan storage.
 */
using System;
using UnityEngine;

namespace StructureBehavior
{
	[System.Serializable]
	public class CaravanStorageBehaviorSaveData : ISerializableItem
	{
        public int ownerID;
    }
}
