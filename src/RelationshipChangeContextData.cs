/*
 * Describes a change in the relationship between two organizations, A and B, with an optional
 * third organization that influenced it, for a notification. Each setter stores the reference and
 * copies the organization's name, so the names can be restored from a save without the references.
 * Saving writes JSON with each organization as a numeric ID, or -1 for none. LoadSaveData restores
 * the change and the names, and BindSaveData then resolves each ID on its own. These records never
 * merge.
 */
using System;
using UnityEngine;

[Serializable]
public class RelationshipChangeContextDataSaveData {
    public int worldOrganizationAID;
    public int worldOrgnaizationBID;
    public int influencingWorldOrganizationID;
    public float change;

    public string worldOrganizationAName;
    public string worldOrganizationBName;
    public string influceningWorldOrganizationName;

}
public class RelationshipChangeContextData : INotificationContextData, IStringSerializable {

    public WorldOrganization worldOrganizationA;
    public WorldOrganization worldOrganizationB;
    public WorldOrganization influencingWorldOrganization;
    public string worldOrganizationAName;
    public string worldOrganizationBName;
    public string influceningWorldOrganizationName;
    public float change;

    public string Serialize() {
        RelationshipChangeContextDataSaveData data = new RelationshipChangeContextDataSaveData();
        // Each of the three IDs is written separately, so any mix of present and missing
        // organizations round-trips; for example, A set and B null saves A's ID and -1.
        data.worldOrganizationAID = this.worldOrganizationA == null ? -1 : worldOrganizationA.GetNumID();
        data.worldOrgnaizationBID = this.worldOrganizationB == null ? -1 : worldOrganizationB.GetNumID();
        data.influencingWorldOrganizationID = this.influencingWorldOrganization == null ? -1 : influencingWorldOrganization.GetNumID();
        data.change = this.change;
        data.influceningWorldOrganizationName = influceningWorldOrganizationName;
        data.worldOrganizationAName = worldOrganizationAName;
        data.worldOrganizationBName = worldOrganizationBName;
        return JsonUtility.ToJson(data);
    }
    /// <summary>
    /// Sets both the influencing organization and its stored name; null clears the reference but
    /// leaves the previous name.
    /// </summary>
    public void SetInflucenringWorldOrganizationName(WorldOrganization worldOrganization) {
        influencingWorldOrganization = worldOrganization;
        if(worldOrganization != null) {
            influceningWorldOrganizationName = worldOrganization.GetOrganizationName();
        }
    }
    /// <summary>
    /// A and B follow the same pattern: a null argument leaves the earlier name untouched.
    /// </summary>
    public void SetWorldOrganizationA(WorldOrganization worldOrganization) {
        worldOrganizationA = worldOrganization;
        if(worldOrganization != null) {
            worldOrganizationAName = worldOrganization.GetOrganizationName();
        }
    }
    public void SetWorldOrganizationB(WorldOrganization worldOrganization) {
        worldOrganizationB = worldOrganization;
        if(worldOrganization != null) {
            worldOrganizationBName = worldOrganization.GetOrganizationName();
        }
    }

    /// <summary>
    /// Only the change and the names are restored here; the references wait for BindSaveData, which
    /// parses the same JSON.
    /// </summary>
    public void LoadSaveData(string data) {
        RelationshipChangeContextDataSaveData saveData = JsonUtility.FromJson<RelationshipChangeContextDataSaveData>(data);
        this.change = saveData.change;
        this.influceningWorldOrganizationName = saveData.influceningWorldOrganizationName;
        this.worldOrganizationAName = saveData.worldOrganizationAName;
        this.worldOrganizationBName = saveData.worldOrganizationBName;
    }

    public void BindSaveData(string data) {
        RelationshipChangeContextDataSaveData saveData = JsonUtility.FromJson<RelationshipChangeContextDataSaveData>(data);
        // Lookups go to the world organization database, and an ID saved as -1 leaves its field
        // unchanged.
        if (saveData.worldOrganizationAID != -1) {
            this.worldOrganizationA = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.worldOrganizationAID);
        }
        if(saveData.worldOrgnaizationBID != -1) {
            this.worldOrganizationB = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.worldOrgnaizationBID);
        }
        if(saveData.influencingWorldOrganizationID != -1) {
            this.influencingWorldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.influencingWorldOrganizationID);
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
