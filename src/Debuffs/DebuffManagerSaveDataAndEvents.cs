/*
 * Declares the debuff change events, which carry the changed agent or health-condition debuff
 * type, and the debuff manager's saved next plague timestamp.
 */
using static Inventory;
using UnityEngine;
using UnityEngine.Events;
using Timespan = System.TimeSpan;

namespace Debuffs
{
    public class OnAgentDebuffChange : UnityEvent<AgentDebuffType>
    { }
    
    public class OnAgentHealthConditionDebuffChange : UnityEvent<AgentHealthConditionDebuffType>
    { }
    
    [System.Serializable]
    public class DebuffManagerSaveData : ISerializableItem
    {
        public uint nextPlagueTimestamp;
    }
}
