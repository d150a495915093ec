/*
 * A serializable record of bed state for two spots, A and B, each with NPC, owner and inn owner
 * IDs and an inn timer.
 */
using System;
using UnityEngine;


namespace StructureBehavior
{
    [Serializable]
    public class BedBehaviorSaveData : ISerializableItem
    {
        public int NPCIDspotA;
        public int NPCIDspotB;
        public int OwnerNPCIDspotA;
        public int OwnerNPCIDspotB;
        public int innOwnerNPCIDspotA;
        public int innOwnerNPCIDspotB;
        public int innSpotATimer;
        public int innSpotBTimer;
    }
}
