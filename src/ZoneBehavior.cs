/*
 * Provides the base for zone behaviours. Each one is tied to a parent Zone and owns a list of AI
 * goals. Saving stores one AIGoalSaveData per goal plus an optional JSON string from the subclass.
 * Loading and binding match saved entries to live goals by goal name and then call the subclass
 * hooks. Serialize, InitData, AfterLoadingFinished and both load steps read goals.Count, so goals
 * needs to be assigned before any of them runs.
 */
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ZoneBehaviorSaveData : ISerializableItem
{
    public AIGoalSaveData[] goalSaveData;
    public string specificJsonData;
}


public abstract class ZoneBehavior : ISerializable
{
    protected Zone parent;
    /// <summary>
    /// The behaviour's goals. Saved entries are matched to these by GetGoalName, so each name is
    /// expected to identify one goal.
    /// </summary>
    protected List<AIGoal> goals;
    public abstract void TargetableAddedToZone(IAITargetable targetable);
    public abstract void TargetableRemovedFromZone(IAITargetable targetable);

    /// <summary>
    /// True when any production entry of the zone asset lets the player change its priority.
    /// </summary>
    public bool HasManagableProductionPriority()
    {
        foreach (var production in parent.GetZoneAsset().GetResourceProduction())
        {
            if (production.playerCanModifyPriority)
            {
                return true;
            }
        }

        return false;
    }

    public List<AIGoal> GetZoneGoals()
    {
        return goals;
    }

    public void SetParentZone(Zone zone)
    {
        this.parent = zone;
    }

    public Zone GetParentZone()
    {
        return this.parent;
    }

    /// <summary>
    /// Saves goals in list order and appends whatever SerializeSpecific returns. The base version
    /// returns null.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ZoneBehaviorSaveData zoneSaveData = new ZoneBehaviorSaveData();
        zoneSaveData.goalSaveData = new AIGoalSaveData[goals.Count];
        for (int i = 0; i < goals.Count; i++)
        {
            zoneSaveData.goalSaveData[i] = (AIGoalSaveData)goals[i].Serialize();
        }

        zoneSaveData.specificJsonData = SerializeSpecific();
        return zoneSaveData;
    }
    protected virtual string SerializeSpecific()
    {
        return null;
    }
    /// <summary>
    /// For each saved entry, only the first goal with the same name is loaded. Entries with no
    /// matching goal are ignored, and so are goals with no saved entry.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ZoneBehaviorSaveData zoneSaveData = (ZoneBehaviorSaveData)saveData;
        for (int i = 0; i < zoneSaveData.goalSaveData.Length; i++)
        {
            for (int j = 0; j < goals.Count; j++)
            {
                if (zoneSaveData.goalSaveData[i].goalName == goals[j].GetGoalName())
                {
                    // The goal's coroutine is advanced once with MoveNext rather than yielded, so
                    // only its work up to the first yield runs here. BindSaveData and
                    // AfterLoadingFinished call their goal coroutines the same way.
                    goals[j].LoadSaveData(zoneSaveData.goalSaveData[i]).MoveNext();
                    break;
                }
            }
        }
        LoadSaveDataSpecific(zoneSaveData.specificJsonData);
        yield return 0;
    }
    protected virtual void LoadSaveDataSpecific(string jsonData)
    {

    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ZoneBehaviorSaveData zoneSaveData = (ZoneBehaviorSaveData)saveData;
        for (int i = 0; i < zoneSaveData.goalSaveData.Length; i++)
        {
            for (int j = 0; j < goals.Count; j++)
            {
                if (zoneSaveData.goalSaveData[i].goalName == goals[j].GetGoalName())
                {
                    goals[j].BindSaveData(zoneSaveData.goalSaveData[i]).MoveNext();
                    break;
                }
            }
        }
        BindSaveDataSpecific(zoneSaveData.specificJsonData);
        yield return 0;
    }
    protected virtual void BindSaveDataSpecific(string jsonData)
    {

    }

    /// <summary>
    /// Initialises each goal in list order.
    /// </summary>
    public void InitData()
    {
        for (int i = 0; i < goals.Count; i++)
        {
            goals[i].InitData();
        }
    }

    /// <summary>
    /// Finishes every goal first and then calls the OnAfterLoadingFinished hook, so subclasses see
    /// goals that have already been restored.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        for (int i = 0; i < goals.Count; i++)
        {
            goals[i].AfterLoadingFinished().MoveNext();
        }

        OnAfterLoadingFinished();
        yield break;
    }

    public virtual void OnAfterLoadingFinished()
    {

    }

    public virtual void OnZoneDeleted()
    {

    }


}
