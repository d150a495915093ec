using UnityEngine;

/// <summary>
/// A notification context data that is used for notification containing an active organization.
/// </summary>
public class ActiveOrganizationNotificationContextData : INotificationContextData, IStringSerializable
{
    /// <summary>
    /// The active organization for this context data.
    /// </summary>
    public ActiveOrganization activeOrganization;

    /// <summary>
    /// The name of the active organization at the time of notification context data creation.
    /// </summary>
    public string organizationName;

    /// <summary>
    /// A method used to set active organization.
    /// </summary>
    public void SetActiveOrganization(ActiveOrganization activeOrganization)
    {
        // The name is cached so the notification can still show it after the organization is gone
        // or fails to bind on load.
        this.activeOrganization = activeOrganization;
        if (activeOrganization != null)
        {
            organizationName = activeOrganization.GetOrganizationName();
        }
    }

    public string Serialize()
    {
        // An absent organization is saved as id -1, which BindSaveData treats as nothing to look
        // up.
        return JsonUtility.ToJson(new ActiveOrganizationNotificationContextDataSaveData()
        {
            activeOrganizationID = activeOrganization == null ? -1 : activeOrganization.GetNumID(),
            organizationName = organizationName
        });
    }

    /// <summary>
    /// Only the cached name is restored here; the organization reference is resolved later in
    /// BindSaveData, once the database can be queried.
    /// </summary>
    public void LoadSaveData(string data)
    {
        ActiveOrganizationNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<ActiveOrganizationNotificationContextDataSaveData>(data);
        this.organizationName = notificationContextData.organizationName;
    }

    /// <summary>
    /// Binds loaded in save data to certain environment, for this instance it is active organization.
    /// </summary>
    public void BindSaveData(string data)
    {
        ActiveOrganizationNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<ActiveOrganizationNotificationContextDataSaveData>(data);
        if (notificationContextData.activeOrganizationID != -1)
        {
            // Runs only for a saved id other than -1; the name loaded earlier stays as it was
            // saved.
            this.activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(notificationContextData.activeOrganizationID);
        }
    }

    public void AfterLoadingFinished()
    {
        //Nothing (yet).
    }

    /// <summary>
    /// The incoming data replaces this one outright, so the newest context wins.
    /// </summary>
    public INotificationContextData MergeData(INotificationContextData data)
    {
        return data;
    }

    public bool ShouldMerge(INotificationContextData data)
    {
        ActiveOrganizationNotificationContextData thisData = data as ActiveOrganizationNotificationContextData;
        // Merging needs the same context type and the very same organization instance; two null
        // organizations also count as a match.
        return thisData != null && this.activeOrganization == thisData.activeOrganization;
    }
}
