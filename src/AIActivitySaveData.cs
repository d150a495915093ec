/*
 * Serializable snapshot of an activity's timing state plus an activity-specific JSON payload.
 */
using System;

[Serializable]
public class AIActivitySaveData : ISerializableItem
{
    public uint penalisedTimestamp;
    public float timePassed;
    public float targetTime;
    public string specificJsonSaveData;
    public AIActivitySaveData()
    {
    }
}
