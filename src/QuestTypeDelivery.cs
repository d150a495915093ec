/*
 * Builds and tracks a quest that asks for a delivery of several resources. After SetParent
 * supplies the definition, Init rolls a target value and an item count from the chosen difficulty
 * category, and GenerateOrder turns them into resource amounts. The reward and the value are then
 * summed from import and base prices. A set of resources passed by reference lets several quests
 * spread their requests over different resources. Saving writes the order, difficulty, reward and
 * active delivery ID; LoadSaveData restores the order, and BindSaveData must follow it because it
 * links the delivery and recomputes the unsaved delivery value from that order.
 */
using System;
using System.Collections.Generic;
using static Logger;
using UnityEngine;

public class QuestTypeDelivery : IQuestType
{
    public Quest parent;
    public Dictionary<ResourceName, int> deliveryOrder;
    /// <summary>
    /// Index into the definition's difficulty categories, also used by the bonus getters below.
    /// </summary>
    int difficultyVariant;
    public Delivery activeDelivery;
    QuestTypeDeliveryDefinition deliveryDefinition;
    public int moneyReward;
    public int deliveryValue;

    /// <summary>
    /// Picks eligible resources and gives each an amount worth about an equal share of maxValue.
    /// resourceFilter holds resources already requested elsewhere; those are drawn only when the
    /// unused ones cannot reach maxVariety, and every resource chosen here is added to it.
    /// </summary>
    public Dictionary<ResourceName, int> GenerateOrder(int maxValue, int maxVariety, ResourceType allowedTypes, SeasonName allowedSeasons, ref HashSet<ResourceName> resourceFilter)
    {
        var order = new Dictionary<ResourceName, int>();

        List<ResourceName> filteredResources = new List<ResourceName>();
        List<ResourceName> allResources = new List<ResourceName>();

        var allResourceNames = Enum.GetValues(typeof(ResourceName));
        foreach (ResourceName resourceName in allResourceNames)
        {
            var resourceDefinition = EconomyManager.instance.GetResourceDefinition(resourceName);

            // A resource qualifies only if its definition allows donations, warehouse trade and
            // quest requests, and its type and primary seasons each share a bit with the allowed
            // masks.
            if (!resourceDefinition.forbiddenFromDonations && resourceDefinition.isWarehouseTradeable && resourceDefinition.canBeRequestedInQuests &&
                (allowedTypes & EconomyManager.instance.GetResourceType(resourceName)) != 0 && (EconomyManager.instance.GetResourcePrimarySeasons(resourceName) & allowedSeasons) != 0)
            {
                if (resourceFilter.Contains(resourceName))
                {
                    filteredResources.Add(resourceName);
                }
                else
                {
                    allResources.Add(resourceName);
                }
            }
        }

        // Variety cannot exceed the number of eligible resources; zero or negative variety yields
        // an empty order through the guard below.
        maxVariety = Mathf.Min(filteredResources.Count + allResources.Count, maxVariety);

        if (maxVariety > allResources.Count)
        {
            // Shuffling the previously used resources makes the choice of which ones to reuse
            // random rather than in enum order.
            Utils.RandomizeList(filteredResources);
        }

        while (maxVariety > allResources.Count && filteredResources.Count > 0)
        {
            var used = filteredResources[0];
            filteredResources.RemoveAt(0);
            allResources.Add(used);
        }

        Utils.RandomizeList(allResources);

        if (maxVariety > 0)
        {
            // Integer division happens before the float conversion: maxValue 100 and maxVariety 3
            // give 33, not 33.33.
            float valuePerItem = maxValue / maxVariety;
            for (int itemCounter = 0; itemCounter < maxVariety; ++itemCounter)
            {
                var resourceName = allResources[itemCounter];
                resourceFilter.Add(resourceName);
                // Rounds the share to whole units: a share of 33 at base price 10 gives 3.3, which
                // rounds to 3.
                int amount = Mathf.RoundToInt(valuePerItem / EconomyManager.instance.GetResourceBasePrice(resourceName));
                order.Add(resourceName, amount);
            }
        }

        return order;
    }

    public void SetParent(Quest parent)
    {
        this.parent = parent;
        // Must run before Init or the bonus getters, which read the definition through this field.
        deliveryDefinition = parent.questTypeDefinition as QuestTypeDeliveryDefinition;
    }

    public void Init(int difficulty, ResourceType allowedTypes, SeasonName allowedSeasons, ref HashSet<ResourceName> usedResources)
    {
        difficultyVariant = difficulty;
        deliveryOrder = GenerateOrder(MathUtils.RollFromMinMaxVector(deliveryDefinition.difficultyCategories[difficulty].minMaxRequestedValue),
                                      MathUtils.RollFromMinMaxVector(deliveryDefinition.difficultyCategories[difficulty].minMaxRequestedItems), allowedTypes, allowedSeasons, ref usedResources);
        // Reward is what the ordered items would cost at import prices, e.g. 3 units at import
        // price 12 add 36.
        moneyReward = 0;
        foreach (var deliverOrderModule in deliveryOrder)
        {
            moneyReward += MarketManager.instance.GetResourceImportPrice(deliverOrderModule.Key) * deliverOrderModule.Value;
        }
        // Value uses base prices instead; it is not saved, so BindSaveData rebuilds it the same
        // way.
        deliveryValue = 0;
        foreach (var deliverOrderModule in deliveryOrder)
        {
            deliveryValue += EconomyManager.instance.GetResourceBasePrice(deliverOrderModule.Key) * deliverOrderModule.Value;
        }
    }

    public bool CanBeRemoved()
    {
        // Removable when no delivery is in progress, or once that delivery no longer has a holder.
        return activeDelivery == null || activeDelivery.deliveryHolder == null;
    }

    public bool CanExpire()
    {
        // Unlike removal, expiry is blocked by any active delivery, even one without a holder.
        return activeDelivery == null;
    }

    public float GetRelationshipBonus()
    {
        return deliveryDefinition.difficultyCategories[difficultyVariant].completionRelationshipBonus;
    }

    public int GetFavorBonus()
    {
        return deliveryDefinition.difficultyCategories[difficultyVariant].favorBonus;
    }

    public string Serialize()
    {
        var saveData = new QuestTypeDeliverySaveData();

        // The order is stored as two parallel arrays with matching indexes, since JsonUtility does
        // not serialize dictionaries.
        saveData.deliverOrderID = new int[deliveryOrder.Count];
        saveData.deliveryOrderAmount = new int[deliveryOrder.Count];

        int i = 0;
        foreach (var deliverOrderModule in deliveryOrder)
        {
            saveData.deliverOrderID[i] = (int)deliverOrderModule.Key;
            saveData.deliveryOrderAmount[i] = deliverOrderModule.Value;
            i++;
        }

        saveData.difficultyVariant = difficultyVariant;
        // -1 marks that no delivery is active; BindSaveData checks for it.
        saveData.activeDeliveryID = activeDelivery?.GetNumID() ?? -1;
        saveData.moneyReward = moneyReward;

        return JsonUtility.ToJson(saveData);
    }

    public void LoadSaveData(string json)
    {
        var saveData = JsonUtility.FromJson<QuestTypeDeliverySaveData>(json);
        // A fresh dictionary, so loading replaces any existing order rather than merging into it.
        deliveryOrder = new Dictionary<ResourceName, int>();
        difficultyVariant = saveData.difficultyVariant;

        for (int i = 0; i < saveData.deliverOrderID.Length; i++)
        {
            var deliverOrderModule = (ResourceName)saveData.deliverOrderID[i];
            deliveryOrder.Add(deliverOrderModule, saveData.deliveryOrderAmount[i]);
        }
        moneyReward = saveData.moneyReward;
    }

    public void BindSaveData(string json)
    {
        var saveData = JsonUtility.FromJson<QuestTypeDeliverySaveData>(json);
        if (saveData.activeDeliveryID != -1)
        {
            // Resolves the saved numeric ID through the economy's delivery database.
            activeDelivery = EconomyManager.instance.deliveryDB.GetItemByID(saveData.activeDeliveryID);
        }
        deliveryValue = 0;
        foreach (var deliverOrderModule in deliveryOrder)
        {
            deliveryValue += EconomyManager.instance.GetResourceBasePrice(deliverOrderModule.Key) * deliverOrderModule.Value;
        }
    }
}
