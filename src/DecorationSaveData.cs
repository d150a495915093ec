/*
 * Serializable record of a placed decoration, with its name, rotation, position, animation,
 * removal mark, behavior state and visual variation.
 */
using UnityEngine;

[System.Serializable]
public class DecorationSaveData : IDBItemSaveData
{
    public int decorationName;
    public int decorationID;
    public int rotation;
    public Vector2 pivot;
    public Vector3Int posInGrid;
    public int activeAnimationSetID;
    public bool isMarkedToBeRemoved;
    public float timePassed;
    public AgentPlanReservableModuleSaveData agentPlanReservableModuleSaveData;
    public DecorationBehaviorSaveData decorationBehaviorSaveData;
    public uint lastInaccessibleMarkTimestamp;
    public int variationID;

    /// <summary>
    /// decorationID, not decorationName, serves as the record's numeric ID.
    /// </summary>
    public int GetNumID()
    {
        return decorationID;
    }
}
