/*
 * Holds a jewelcrafting table's saved state as fields for JSON serialization.
 */
using UnityEngine;

namespace StructureBehavior
{
	[System.Serializable]
	public class JewelcraftingTableBehaviorSaveData  : ISerializableItem
	{
		public bool hasContent;
		public bool isActive;
		public bool hasWorkState;
		public int workStateResource;
	}
}
