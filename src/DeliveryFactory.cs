/// <summary>
/// Makes deliveries between two world organizations, optionally tied to a quest, giving each new
/// one a database ID and registering it; restored deliveries are loaded by advancing their
/// save-data routine once and are not registered here.
/// </summary>
public class DeliveryFactory {

    public DeliveryFactory() {
    }

    public Delivery CreateNewDelivery(WorldOrganization sender, WorldOrganization receiver, Quest linkedQuest = null) {
        Delivery newDelivery = new Delivery();
        newDelivery.id = EconomyManager.instance.deliveryDB.GetNewID();
        newDelivery.deliverySender = sender;
        newDelivery.deliveryReceiver = receiver;
        newDelivery.linkedQuest = linkedQuest;
        EconomyManager.instance.deliveryDB.AddToDB(newDelivery.id, newDelivery);
        return newDelivery;
    }

    public Delivery RestoreDelivery(DeliverySaveData deliveryData) {
        Delivery restoredDelivery = new Delivery();
        restoredDelivery.LoadSaveData(deliveryData).MoveNext();
        return restoredDelivery;
    }
}
