/*
 * Represents a contract to carry resources from a sender organization to an optional receiver. It
 * may be tied to a delivery quest, carried by a WorldNPC and holding a loading site.
 * DeliverySaveData flattens it using -1 for missing references and two parallel arrays for the
 * resource dictionary. LoadSaveData restores the id and resources, then BindSaveData resolves the
 * IDs through the manager databases. Pickup, Drop and destruction each fire the sender's
 * onActiveDeliveryChange. Before destruction, OnPrepareDestroyDBItem unlinks the delivery from the
 * site, the quest, the holder and the sender.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A Unity event whose argument is the delivery that changed.
/// </summary>
public class DeliveryEvent : UnityEvent<Delivery>
{

}

/// <summary>
/// References to other objects are stored as numeric IDs, with -1 meaning none.
/// </summary>
public class DeliverySaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int deliverySenderID;
    public int deliveryReceiverID;
    public int linkedQuestID;
    public int reservedSiteID;
    //dict
    public int[] deliveredResourceIDs;
    /// <summary>
    /// Matches deliveredResourceIDs index for index.
    /// </summary>
    public int[] deliveredResourceAmounts;
    public int deliveryHolderID;

    public int GetNumID()
    {
        return id;
    }
}

/// <summary>
/// Deliveries are specific contracts to move goods from one Organization to another
/// They will linger awaiting pickup if the reciever is not available
/// </summary>
public class Delivery : IDBItem, ISerializable
{
    public int id;
    public WorldOrganization deliverySender;
    public WorldOrganization deliveryReceiver;
    public WorldNPC deliveryHolder;
    public Quest linkedQuest;
    public StructureBehavior.LoadingSiteBehavior reservedSite;
    public Dictionary<ResourceName, int> deliveredResources;
    
    //Used for DB management
    public bool markedForDestruction;

    public Delivery()
    {
        deliveredResources = new Dictionary<ResourceName, int>();
    }

    #region IDBItem Implementation

    public string GetID()
    {
        return "Delivery" + id;
    }
    
    public int GetNumID()
    {
        return id;
    }

    #endregion

    #region General

    //True if no quest is linked
    public bool IsCustom()
    {
        return linkedQuest == null;
    }

    /// <summary>
    /// Records the carrier and notifies listeners on the sender.
    /// </summary>
    public void Pickup(WorldNPC holder)
    {
        deliveryHolder = holder;
        deliverySender.onActiveDeliveryChange.Invoke(this);
    }

    public void Drop()
    {
        deliveryHolder = null;
        deliverySender.onActiveDeliveryChange.Invoke(this);
    }

    public void OnPrepareDestroyDBItem()
    {
        // The site is freed only if this delivery is the one holding its reservation.
        if (reservedSite?.reservedByDelivery == this)
        {
            reservedSite.Free();
        }

        if (linkedQuest?.questType is QuestTypeDelivery linkedDelivery)
        {
            if (linkedDelivery.activeDelivery == this)
            {
                linkedDelivery.activeDelivery = null;
            }
        }
        
        // The holder is released, and its plan interrupted, only while it is pursuing
        // GLeaveMapForDelivery.
        if(deliveryHolder != null && deliveryHolder.activeNPC != null &&
           deliveryHolder.activeNPC.AIAgent.currentGoal is GLeaveMapForDelivery)
        {
            deliveryHolder.holdingDelivery = null;
            deliveryHolder.activeNPC?.AIAgent.InterruptCurrentPlan();
        }

        // The sender is notified last, after markedForDestruction is set, so listeners can see the
        // flag.
        deliverySender.RemoveActiveDelivery(this);
        deliverySender.carriedDeliveries.Remove(this);
        markedForDestruction = true;
        deliverySender.onActiveDeliveryChange.Invoke(this);
    }

    public void OnDestroyDBItem()
    {
        
    }

    #endregion

    #region ISerializable

    public ISerializableItem Serialize()
    {
        DeliverySaveData deliverySaveData = new DeliverySaveData();
        deliverySaveData.id = id;
        deliverySaveData.deliverySenderID = deliverySender.GetNumID();
        deliverySaveData.deliveryReceiverID = deliveryReceiver != null ? deliveryReceiver.GetNumID() : -1;
        deliverySaveData.reservedSiteID = reservedSite != null ? reservedSite.GetStructure().GetNumID() : -1;
        deliverySaveData.linkedQuestID = linkedQuest != null ? linkedQuest.GetNumID() : -1;
        // Flattens the dictionary into two arrays in enumeration order. For example, two entries
        // with amounts 5 and 2 give two resource IDs and the amounts [5, 2].
        deliverySaveData.deliveredResourceIDs = new int[deliveredResources.Count];
        deliverySaveData.deliveredResourceAmounts = new int[deliveredResources.Count];
        int counter = 0;
        foreach (KeyValuePair<ResourceName, int> deliveredResourcesKvP in deliveredResources)
        {
            deliverySaveData.deliveredResourceIDs[counter] = (int)deliveredResourcesKvP.Key;
            deliverySaveData.deliveredResourceAmounts[counter] = deliveredResourcesKvP.Value;
            counter++;
        }

        deliverySaveData.deliveryHolderID = deliveryHolder == null ? -1 : deliveryHolder.GetNumID();
        return deliverySaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        DeliverySaveData deliverySaveData = saveData as DeliverySaveData;
        id = deliverySaveData.id;
        // When no arrays were saved, the empty dictionary from the constructor is kept. A repeated
        // resource ID makes Dictionary.Add throw.
        if (deliverySaveData.deliveredResourceIDs != null)
        {
            deliveredResources = new Dictionary<ResourceName, int>();
            for (int i = 0; i < deliverySaveData.deliveredResourceIDs.Length; i++)
            {
                deliveredResources.Add((ResourceName)deliverySaveData.deliveredResourceIDs[i],
                    deliverySaveData.deliveredResourceAmounts[i]);
            }
        }

        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        DeliverySaveData deliverySaveData = saveData as DeliverySaveData;
        // Second load phase: turns the saved IDs into objects. IDs stored as -1 leave their fields
        // unset.
        deliverySender = NPCManager.instance.worldOrganizationDB.GetItemByID(deliverySaveData.deliverySenderID);
        if (deliverySaveData.deliveryReceiverID != -1)
        {
            deliveryReceiver = NPCManager.instance.worldOrganizationDB.GetItemByID(deliverySaveData.deliveryReceiverID);
        }

        if (deliverySaveData.reservedSiteID != -1)
        {
            reservedSite = BuildManager.instance.structureDB.GetItemByID(deliverySaveData.reservedSiteID)
                .GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior;
        }

        if (deliverySaveData.linkedQuestID != -1)
        {
            linkedQuest = NPCManager.instance.questDB.GetItemByID(deliverySaveData.linkedQuestID);
        }

        if (deliverySaveData.deliveryHolderID != -1)
        {
            deliveryHolder = NPCManager.instance.worldNPCDB.GetItemByID(deliverySaveData.deliveryHolderID);
        }

        yield return 0;
    }

    public void LinkDeliveryQuest(QuestTypeDelivery deliveryQuest)
    {
        linkedQuest = deliveryQuest.parent;
        deliveryQuest.activeDelivery = this;
        // Copies the order into a new dictionary, so later edits to deliveredResources leave the
        // quest's order untouched.
        deliveredResources = new Dictionary<ResourceName, int>();
        foreach (KeyValuePair<ResourceName, int> kvp in deliveryQuest.deliveryOrder)
        {
            deliveredResources.Add(kvp.Key, kvp.Value);
        }
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield return 0;
    }

    #endregion

    public int CalculateDeliveryValue()
    {
        // Sums base price times amount, multiplies by the master-of-coin bonus when that person
        // exists, and rounds up. For example, 10×3 plus 4×5 is 50, and with a bonus of 1.5 that
        // becomes 75.
        bool hasMasterOfCoin = ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfCoin);
        int deliveryValue = 0;
        foreach (KeyValuePair<ResourceName, int> kvp in deliveredResources)
        {
            deliveryValue += EconomyManager.instance.GetResourceBasePrice(kvp.Key) * kvp.Value;
        }

        return Mathf.CeilToInt(deliveryValue * (hasMasterOfCoin ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1f));
    }
}
