/*
 * Holds deliveries in an ObjectDB, restored through the EconomyManager delivery factory, and adds
 * lookups by sender, receiver and linked quest. Each lookup scans a snapshot of all items, so its
 * cost grows with the database size. It returns a new list that is empty when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeliveryDB : ObjectDB<Delivery, DeliverySaveData>
{
    protected override Delivery RestoreObject(DeliverySaveData saveData)
    {
        return EconomyManager.instance.deliveryFactory.RestoreDelivery(saveData);
    }


    /// <summary>
    /// Collects every delivery whose deliverySender equals the given organization. A null argument
    /// matches deliveries with no sender set.
    /// </summary>
    public List<Delivery> GetDeliveriesOfSender(WorldOrganization organization)
    {
        List<Delivery> result = new List<Delivery>();

        foreach(var delivery in GetAllItems())
        {
            // The comparison uses == on the organization, so the result depends on how
            // WorldOrganization defines equality.
            if(delivery.deliverySender== organization)
            {
                result.Add(delivery);
            }
        }

        return result;
    }

    /// <summary>
    /// Mirrors GetDeliveriesOfSender but matches on deliveryReceiver.
    /// </summary>
    public List<Delivery> GetDeliveriesOfReceiver(WorldOrganization organization)
    {
        List<Delivery> result = new List<Delivery>();

        foreach (var delivery in GetAllItems())
        {
            if (delivery.deliveryReceiver == organization)
            {
                result.Add(delivery);
            }
        }

        return result;
    }

    /// <summary>
    /// A quest can link several deliveries, so the result is a list rather than a single delivery.
    /// </summary>
    public List<Delivery> GetDeliveryForQuest(Quest quest)
    {
        List<Delivery> result = new List<Delivery>();

        foreach (var delivery in GetAllItems())
        {
            // Deliveries whose linkedQuest is null match a null quest argument.
            if (delivery.linkedQuest == quest)
            {
                result.Add(delivery);
            }
        }

        return result;
    }

}
