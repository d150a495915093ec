/*
 * Records how a noble's stay went for a notification: which faults were found (bed, meal,
 * temperature, villa, missing bishop or chapel), whether it ended early, a change value, and the
 * host organization. The organization's name is copied when the organization is set and saved
 * alongside its ID, so the name is back after LoadSaveData, before BindSaveData resolves the ID.
 * Saving writes all of this as JSON. These records never merge.
 */
using System;
using UnityEngine;

[Serializable]
public class NobleHostingContextDataSaveData {
    public int worldOrganizationID;
    public bool badBed;
    public bool badMeal;
    public bool badTemperature;
    public bool uglyVilla;
    public bool noBishopOrChapel;
    public bool endedEarly;
    public float change;
    public string worldOrganizationName;
}

public class NobleHostingContextData : INotificationContextData, IStringSerializable {
    public WorldOrganization worldOrganization;
    public bool badBed;
    public bool badMeal;
    public bool badTemperature;
    public bool uglyVilla;
    public bool noBishopOrChapel;
    public bool endedEarly;
    public float change;
    public string worldOrganizationName;
    /// <summary>
    /// A null organization clears the reference but leaves any earlier name in place.
    /// </summary>
    public void SetWorldOrganization(WorldOrganization worldOrganization) {
        this.worldOrganization = worldOrganization;
        if(this.worldOrganization != null) {
            worldOrganizationName = worldOrganization.GetOrganizationName();
        }
    }

    public string Serialize() {
        NobleHostingContextDataSaveData data = new NobleHostingContextDataSaveData();
        data.badBed = this.badBed;
        data.badMeal = this.badMeal;
        data.badTemperature = this.badTemperature;
        data.uglyVilla = this.uglyVilla;
        data.noBishopOrChapel = this.noBishopOrChapel;
        data.endedEarly = this.endedEarly;
        data.change = this.change;
        // Like the other records, falls back to -1 when the organization is not set.
        data.worldOrganizationID = worldOrganization != null ? worldOrganization.GetNumID() : -1;
        data.worldOrganizationName = worldOrganizationName;
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        NobleHostingContextDataSaveData saveData = JsonUtility.FromJson<NobleHostingContextDataSaveData>(data);
        this.badBed = saveData.badBed;
        this.badMeal = saveData.badMeal;
        this.badTemperature = saveData.badTemperature;
        this.uglyVilla = saveData.uglyVilla;
        this.noBishopOrChapel = saveData.noBishopOrChapel;
        this.endedEarly = saveData.endedEarly;
        // The change value and the name come back here; the organization reference waits for
        // BindSaveData, which reads the same JSON.
        this.change = saveData.change;
        this.worldOrganizationName = saveData.worldOrganizationName;
    }
    /// <summary>
    /// True if at least one of the five fault flags is set, with endedEarly not counted. For
    /// example, only badMeal set gives true, while only endedEarly set gives false.
    /// </summary>
    public bool AnyFlagIsActive() {
        return badMeal || badBed || badTemperature || uglyVilla || noBishopOrChapel;
    }

    public void BindSaveData(string data) {
        NobleHostingContextDataSaveData saveData = JsonUtility.FromJson<NobleHostingContextDataSaveData>(data);
        // Looks up the ID only when saving wrote a real one.
        if (saveData.worldOrganizationID != -1) {
            this.worldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.worldOrganizationID);
        }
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
