/*
 * Holds the AI manager's save record and the event type raised when agents are removed.
 */
using OdinSerializer;
using UnityEngine;
using UnityEngine.Events;
using System;

[System.Serializable]
public class AIManagerSaveData : ISerializableItem
{
    public ObjectDBSaveData<ActivityPlanStepSaveData> activityPlanStepDB;
}

public class OnAIAgentChanged : UnityEvent<AIAgent>
{
}
