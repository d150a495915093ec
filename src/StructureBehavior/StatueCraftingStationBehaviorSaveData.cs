/*
 * Saved fields for a statue crafting station's optional restricted content resource.
 */
using System;

namespace StructureBehavior
{
    [Serializable]
    public class StatueCraftingStationBehaviorSaveData : ISerializableItem
    {
        public int restrictedContentResource;
        public bool hasRestrictedContentResource;
    }
}
