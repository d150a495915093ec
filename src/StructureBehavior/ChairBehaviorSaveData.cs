/*
 * Serializable save record for a chair's state: occupant NPC IDs for two seats, theatre-spot owner
 * NPC IDs with their timers, and jail-assigned NPC IDs.
 */
namespace StructureBehavior
{
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class ChairBehaviorSaveData : ISerializableItem
    {
        public int NPCIDseatA;
        public int NPCIDseatB;
        public int theatreOwnerNPCIDspotA;
        public int theatreOwnerNPCIDspotB;
        public int theatreSpotATimer;
        public int theatreSpotBTimer;
        public List<int> jailAssignedNPCIDs;
    }
}
