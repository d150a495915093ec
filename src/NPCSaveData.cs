/*
 * Two serializable records keep an NPC's demesne payment figures and its opposition inclination
 * with timestamps.
 */
using System;

[Serializable]
public class NPCDemesneSaveData {
    public int demesnePaymentToCollect;
    public int demesnePaymentReceived;
    public float demesnePayTargetDistance;
}
[Serializable]
public class NPCOppositionSaveData {
    public bool isInclinedForOpposition;
    public uint lastInclnedForOppositionTimestamp;
    public uint oppositionJoinTimestamp;
}
