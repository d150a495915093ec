/*
 * A plain serializable record holding an organization's numeric ID and name.
 */
using System;
using UnityEngine;

[Serializable]
public class ActiveOrganizationNotificationContextDataSaveData {
    public int activeOrganizationID;
    public string organizationName;
}
