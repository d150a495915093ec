using System;
using UnityEngine;

/// <summary>
/// A notification context data that is used for notification containing a criminal act.
/// </summary>
public class CriminalActNotificationContextData : INotificationContextData, IStringSerializable
{
    /// <summary>
    /// The criminal act for this context data.
    /// </summary>
    public CriminalActName criminalAct;

    public string Serialize()
    {
        // The enum is stored as its int value, so reordering or renumbering CriminalActName
        // changes how existing saves are read.
        return JsonUtility.ToJson(new CriminalActNotificationContextDataSaveData()
        {
            criminalAct = (int)criminalAct
        });
    }

    public void LoadSaveData(string data)
    {
        CriminalActNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<CriminalActNotificationContextDataSaveData>(data);

        // The act is fully restored here because it is a plain value and needs no lookup in the
        // world.
        this.criminalAct = (CriminalActName)notificationContextData.criminalAct;
    }

    /// <summary>
    /// Binds loaded in save data to certain environment, for this instance it is criminal act.
    /// </summary>
    public void BindSaveData(string data)
    {
        // There is nothing to bind, since the criminal act holds no reference into the world.
        CriminalActNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<CriminalActNotificationContextDataSaveData>(data);
    }

    public void AfterLoadingFinished()
    {
        //Nothing (yet).
    }

    public INotificationContextData MergeData(INotificationContextData data)
    {
        return data;
    }

    public bool ShouldMerge(INotificationContextData data)
    {
        CriminalActNotificationContextData thisData = data as CriminalActNotificationContextData;
        // Any two contexts naming the same act merge, whichever the criminal.
        return thisData != null && this.criminalAct == thisData.criminalAct;
    }
}

[Serializable]
public class CriminalActNotificationContextDataSaveData
{
    public int criminalAct;
}
