/*
 * Holds one notification: its definition, its targets, the positions captured when it was created,
 * and an optional typed context payload. Saving replaces targets with their string IDs and the
 * context with the text it serializes to. Loading happens in two steps. LoadSaveData rebuilds the
 * definition and positions and creates an empty context object chosen by the context type.
 * BindSaveData then resolves the target IDs and binds that context, so the two steps must run in
 * that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.GraphicsBuffer;

[System.Serializable]
public class NotificationSaveData : ISerializableItem {
    public int notificationNameID;
    /// <summary>
    /// String IDs of the targets, later resolved through Utils.GetDBItemByID.
    /// </summary>
    public List<string> targets;
    public List<Vector3Int> targetLocations;
    public int contextType;
    /// <summary>
    /// The serialized form of the context object, produced by its own Serialize.
    /// </summary>
    public string contextData;
}

public class Notification : ISerializable {
    public NotificationDefinition notificationDefinition;
    public List<INotificationTarget> targets;
    public List<Vector3Int> targetLocations;
    public INotificationContextData contextData;
    public NotificationContextTypeName contextTypeName;
    /// <summary>
    /// Not part of NotificationSaveData, so after a load it keeps its default of false.
    /// </summary>
    public bool withNotify;
    
    /// <summary>
    /// Only targetLocations starts as an empty list; targets, definition and context stay null.
    /// </summary>
    public Notification() {
        targetLocations = new List<Vector3Int>();
    }

    public Notification(NotificationDefinition notificationDefinition
        , List<INotificationTarget> targets
        , NotificationContextTypeName contextTypeName
        , INotificationContextData contextData
        , bool withNotify) {
        this.notificationDefinition = notificationDefinition;
        this.targets = targets;
        this.contextTypeName = contextTypeName;
        this.withNotify = withNotify;
        this.contextData = contextData;
        this.targets = targets;
        this.targetLocations = new List<Vector3Int>();
        // Positions are captured once, here, so later movement of a target is not reflected.
        if (targets != null) {
            foreach (var target in targets) {
                this.targetLocations.Add(target.GetNotificationPosition());
            }
        }

    }

    #region Save Data
    /// <summary>
    /// Some context types share a class, such as the two delivery types and the two relationship
    /// types. Any type without a case, such as Default, returns null, which leaves the notification
    /// without context.
    /// </summary>
    private INotificationContextData CreateEmptyContextDataForType(NotificationContextTypeName contextTypeName) {
        switch (contextTypeName) {
            case NotificationContextTypeName.Resource:
                return new ResourceNotificationContextData();
            case NotificationContextTypeName.ResourceCategory:
                return new ResourceCollectionNotificationContextData();
            case NotificationContextTypeName.DeathType:
                return new DeathNotificationContextData();
            case NotificationContextTypeName.ResourceDeliveryFamily:
                return new DeliveryNotificationContextData();
            case NotificationContextTypeName.ResourceDeliveryRoyals:
                return new DeliveryNotificationContextData();
            case NotificationContextTypeName.Favor:
                 return new FavorPointsNotificationContextData();
            case NotificationContextTypeName.CriminalAct: 
                return new CriminalActNotificationContextData();
            case NotificationContextTypeName.Regiment:
                return new WorkGroupNotificationContextData();
            case NotificationContextTypeName.ActiveOrganization:
                 return new ActiveOrganizationNotificationContextData();
            case NotificationContextTypeName.WorldOrganization:
                 return new WorldOrganizationNotificationContextData();
            case NotificationContextTypeName.ActiveNPC:
                 return new ActiveNPCNotificationContextData();
            case NotificationContextTypeName.RoyalReputationInfluenced:
                return new RelationshipChangeContextData();
            case NotificationContextTypeName.ReputatioWithFamilyChanged:
                return new RelationshipChangeContextData();
            case NotificationContextTypeName.Targetable:
                return new TargetNotificationContextData();
            case NotificationContextTypeName.NobleHosting:
                return new NobleHostingContextData();
            case NotificationContextTypeName.ResourceAmountCollection:
                return new ResourceAmountcollectionContextData();
            default:
                return null;
        }
    }
    public ISerializableItem Serialize() {
        NotificationSaveData sd = new NotificationSaveData();
        
        sd.notificationNameID = (int) notificationDefinition.notificationName;
        
        if (targets != null) {
            sd.targets = new List<string>();
            foreach (var dbItem in targets) {
                // Equals(null) also catches Unity objects that have been destroyed, which compare
                // equal to null; such targets are dropped from the save.
                if (dbItem != null && !dbItem.Equals(null)) {
                    sd.targets.Add(dbItem.GetID());
                }
            }
        }

        // Every location is copied even when targets were dropped, so the two saved lists can
        // differ in length.
        sd.targetLocations = new List<Vector3Int>();
        foreach (var tgt in targetLocations) {
            sd.targetLocations.Add(tgt);
        }
        
        sd.contextType = (int)contextTypeName;
        if(contextData != null)
            sd.contextData = contextData.Serialize();
        
        
        return sd;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData) {
        var nsd = (NotificationSaveData) saveData;
        
        notificationDefinition = NotificationManager.instance.GetNotificationDefinition((NotificationName)nsd.notificationNameID);


        contextTypeName = (NotificationContextTypeName)nsd.contextType;

        // If the save has no locations, the list from the constructor is kept.
        if (nsd.targetLocations != null) {
            targetLocations = new List<Vector3Int>();
            foreach (var tl in nsd.targetLocations) {
                targetLocations.Add(tl);
            }
        }

        // The context object is created here so that BindSaveData can bind into it afterwards.
        contextData = CreateEmptyContextDataForType(contextTypeName);
        
        if(contextData != null && nsd.contextData != null)
            contextData.LoadSaveData(nsd.contextData);
        
        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData) {
        var nsd = (NotificationSaveData) saveData;
        
        if(nsd.targets != null) {
            targets = new List<INotificationTarget>();
            foreach (var dbItemID in nsd.targets) {
                if(dbItemID != null) {
                    // A lookup that returns null adds a null entry, which Serialize later skips.
                    targets.Add((INotificationTarget) Utils.GetDBItemByID(dbItemID));
                   
                }
            }
        }

      
        
        if(contextData != null && nsd.contextData != null)
            contextData.BindSaveData(nsd.contextData);

        yield break;
    }
    public IEnumerator AfterLoadingFinished() {
        if(contextData != null)
            contextData.AfterLoadingFinished();
        
        yield break;
    }
    #endregion
}
