/*
 * Holds a favor point count for a notification and saves it as a one-field JSON object through
 * JsonUtility. LoadSaveData restores the count; BindSaveData parses the same text but keeps
 * nothing, as there is no reference to resolve. These records never merge: ShouldMerge is false
 * and MergeData returns null.
 */
using System;
using UnityEngine;

[Serializable]
public class FavorPointsNotificationContextDataSaveData {
    public int favorPoints;
}

public class FavorPointsNotificationContextData : INotificationContextData, IStringSerializable {
    public int favorPoints;
    public string Serialize() {
        FavorPointsNotificationContextDataSaveData data = new FavorPointsNotificationContextDataSaveData();
        data.favorPoints = this.favorPoints;
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        FavorPointsNotificationContextDataSaveData saveData = JsonUtility.FromJson<FavorPointsNotificationContextDataSaveData>(data);
        this.favorPoints = saveData.favorPoints;
    }

    public void BindSaveData(string data) {
        FavorPointsNotificationContextDataSaveData saveData = JsonUtility.FromJson<FavorPointsNotificationContextDataSaveData>(data);
    }

    public void AfterLoadingFinished() {
    }

    public INotificationContextData MergeData(INotificationContextData data) {
        return null;
    }
    public bool ShouldMerge(INotificationContextData data) {
        return false;
    }
}
