/*
 * Saved delivery quest: order IDs and amounts, variant, active delivery, reward.
 */
using UnityEngine;

public class QuestTypeDeliverySaveData : ISerializableItem
{
    public int[] deliverOrderID;
    public int[] deliveryOrderAmount;
    public int difficultyVariant;
    public int activeDeliveryID;
    public int moneyReward;
}
