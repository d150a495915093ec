using System;
using UnityEngine;

[Serializable]
public class TargetNotificationContextDataSaveData
{
    /// <summary>
    /// The id of the targetable. Can be null if not applicable.
    /// </summary>
    public string targetableID;

    /// <summary>
    /// The display name of the targetable.
    /// We save the display name compared to other context data,
    /// so we perserve the name in case JIT spawning destroys the object.
    /// </summary>
    public string targetableDisplayName;
}

/// <summary>
/// A notification context data that is used for notification containing a targetable.
/// </summary>
public class TargetNotificationContextData : INotificationContextData, IStringSerializable
{
    /// <summary>
    /// The targetable for this context data.
    /// </summary>
    public IAITargetable targetable;

    /// <summary>
    /// The display name of the targetable at the time of notification context data creation.
    /// We save the display name compared to other context data,
    /// so we perserve the name in case JIT spawning destroys the object.
    /// </summary>
    public string targetableDisplayName;

    /// <summary>
    /// A method used to set targetable.
    /// </summary>
    public void SetTargetable(IAITargetable targetable)
    {
        this.targetable = targetable;
        if (targetable != null)
        {
            // The name is stored now because the object may be destroyed later, and the
            // notification must still be able to show it.
            targetableDisplayName = targetable.GetTargetableDisplayName();
        }
        else
        {
            // With no target the name is cleared to empty, so it cannot keep a stale value from an
            // earlier target.
            targetableDisplayName = "";
        }
    }

    public string Serialize()
    {
        TargetNotificationContextDataSaveData saveData = new TargetNotificationContextDataSaveData();
        if (targetable != null)
        {
            // With no target the id stays null, which BindSaveData reads as nothing to resolve.
            saveData.targetableID = targetable.GetID();
        }
        saveData.targetableDisplayName = targetableDisplayName;
        return JsonUtility.ToJson(saveData);
    }

    public void LoadSaveData(string data)
    {
        TargetNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<TargetNotificationContextDataSaveData>(data);
        // Only the display name is restored here; the target itself is looked up in BindSaveData.
        this.targetableDisplayName = notificationContextData.targetableDisplayName;
    }

    /// <summary>
    /// Binds loaded in save data to certain environment, for this instance it is targetable.
    /// </summary>
    public void BindSaveData(string data)
    {
        TargetNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<TargetNotificationContextDataSaveData>(data);
        if (notificationContextData.targetableID != null)
        {
            // Only when an id was saved; the saved display name is kept even if this lookup finds
            // nothing.
            this.targetable = Utils.GetTargetableByID(notificationContextData.targetableID);
        }
    }

    public void AfterLoadingFinished()
    {
        //Nothing (yet).
    }

    public INotificationContextData MergeData(INotificationContextData data)
    {
        // The incoming context replaces this one without any combining.
        return data;
    }

    public bool ShouldMerge(INotificationContextData data)
    {
        TargetNotificationContextData thisData = data as TargetNotificationContextData;
        // Reference equality, so only the same target object merges; two null targets also match.
        return thisData != null && this.targetable == thisData.targetable;
    }
}
