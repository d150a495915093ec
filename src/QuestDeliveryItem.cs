/*
 * Lists one open delivery quest with its reward, the resources it asks for, its time left, and
 * buttons to start or cancel a delivery. Init binds it to a quest, fills resource rows taken from
 * a shared pool and listens for the quest's removal. When the quest is removed, the rows go back
 * to the pool and the owner's callback removes the item. Update refreshes the expiry text and the
 * cancel button every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;

public class QuestDeliveryItem : MonoBehaviour
{
    public TMP_Text relationshipReward;
    public GameObject deliveringLabel;
    public Button deliverButton;
    public Button cancelDeliveryButton;
    public RectTransform resourceItemsContent;
    public TMP_Text expiryNotice;

    /// <summary>
    /// Rows currently taken from questResourceItemPool; they are stored back in the pool on
    /// rebinding and teardown.
    /// </summary>
    List<QuestDeliveryResourceItem> resourceItems;
    QuestTypeDelivery linkedQuest;

    ObjectPoolTyped<QuestDeliveryResourceItem> questResourceItemPool;
    /// <summary>
    /// Called with this item once its quest is removed.
    /// </summary>
    RemoveQuestDeliveryItem removeCallback;

    public MoneyDisplay moneyReward;

    public void Awake()
    {
        deliverButton.onClick.AddListener(OnDeliverButtonClick);
        cancelDeliveryButton.onClick.AddListener(OnCancelDeliveryButtonClick);
    }

    public void Init(QuestTypeDelivery deliveryQuest, RemoveQuestDeliveryItem removeCallback, ObjectPoolTyped<QuestDeliveryResourceItem> pool)
    {
        // The pool is replaced before the old rows are stored, so rows from a previous binding go
        // back into the pool passed now.
        this.questResourceItemPool = pool;

        if(resourceItems != null)
        {
            if (questResourceItemPool != null)
            {
                foreach (QuestDeliveryResourceItem item in resourceItems)
                {
                    questResourceItemPool.StorePooledObject(item, item.gameObject);
                }
            }
        }

        resourceItems = new List<QuestDeliveryResourceItem>();
        // Detaches from the previously bound quest so that its removal no longer tears this item
        // down.
        if (linkedQuest != null)
        {
            linkedQuest.parent.onQuestRemoved.RemoveListener(OnQuestRemoved);
        }
        linkedQuest = deliveryQuest;
        this.removeCallback = removeCallback;

        bool hasMasterOfCoins = ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfCoin);

        if (deliveryQuest.parent.questGiver.IsRoyalFamily())
        {
            // Royal quest givers pay the delivery value and others pay the quest's money reward.
            // Either amount is scaled by the master of coin bonus when a master of coin exists and
            // then rounded up, so 95 with a 1.1 bonus shows 105.
            moneyReward.SetMoney(Mathf.CeilToInt(linkedQuest.deliveryValue * (hasMasterOfCoins ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1f)));
            float relBonus = Mathf.RoundToInt((deliveryQuest.GetRelationshipBonus() / 2) * 100.0f);
            relationshipReward.text = LocalizationManager.GetUIText("UI_BonusFavorPoints") + " " + (linkedQuest.GetFavorBonus());
        }
        else
        {
            moneyReward.SetMoney(Mathf.CeilToInt(linkedQuest.moneyReward * (hasMasterOfCoins ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1f)));
            // Half the relationship bonus as a rounded percentage, so a bonus of 0.3 reads
            // "15.0%".
            float relBonus = Mathf.RoundToInt((deliveryQuest.GetRelationshipBonus() / 2) * 100.0f);
            relationshipReward.text = LocalizationManager.GetUIText("UI_RelationshipWillImproveBy") + " " + relBonus.ToString("F1") + "%";
        }

        bool isDelivery = linkedQuest.activeDelivery != null;

        IInventoryView relevantInv = null;
        if(isDelivery && deliveryQuest.activeDelivery.reservedSite != null)
        {
            relevantInv = deliveryQuest.activeDelivery.reservedSite.GetStructure().GetInventory();
        }

        foreach (KeyValuePair<ResourceName, int> kp in deliveryQuest.deliveryOrder)
        {
            QuestDeliveryResourceItem questItemResourceView = questResourceItemPool.GetPooledObject();
            questItemResourceView.transform.SetParent(resourceItemsContent, false);

            // The available amount counts what already sits at the active delivery's reserved site
            // plus the player's free stock; with no delivery or no reserved site, only the free
            // stock counts.
            int hasRes = relevantInv == null ? 0 : relevantInv.GetResourceAmount(kp.Key);
            questItemResourceView.SetResource(kp.Key, kp.Value, hasRes + PlayerManager.instance.playerInventory.GetInventory().GetFreeResourceAmount(kp.Key));

            resourceItems.Add(questItemResourceView);
        }

        UpdateExpiry();

        if (deliveringLabel != null)
        {
            deliveringLabel.gameObject.SetActive(isDelivery);
        }

        deliverButton.gameObject.SetActive(!isDelivery);
        cancelDeliveryButton.gameObject.SetActive(isDelivery);
        linkedQuest.parent.onQuestRemoved.AddListener(OnQuestRemoved);
    }

    private void UpdateExpiry()
    {
        // Remaining time of a cooldown of questLastsForDays days that started when the quest was
        // created; 129600 seconds left shows "1.5" days.
        float expirySeconds = WorldTime.GetRemainingTimeOnCooldown(GameManager.instance.GetWorldTime(), linkedQuest.parent.createdTimestamp, (uint)(NPCManager.instance.npcData.questLastsForDays * 24 * 60 * 60));
        float expiryDays = expirySeconds / 24 / 60 / 60;

        // When time has run out but a delivery is under way, a withheld-expiry notice replaces the
        // day count.
        if(expiryDays == 0 && linkedQuest.activeDelivery != null)
        {
            expiryNotice.text = LocalizationManager.GetUIText("UI_ExpirationWitheldDueActiveDelivery");
        }
        else
        {
            expiryNotice.text = LocalizationManager.GetUIText("UI_ExpiresInDays") + " " + expiryDays.ToString("F1") + " " + LocalizationManager.GetUIText("UI_Days");
        }
    }

    public void Update()
    {
        UpdateExpiry();

        // Cancelling is only possible while a delivery exists and its holder is either unset or
        // not away delivering.
        cancelDeliveryButton.interactable = linkedQuest.activeDelivery != null && (linkedQuest.activeDelivery.deliveryHolder == null || !linkedQuest.activeDelivery.deliveryHolder.IsAwayForDelivery());
    }

    public void OnDeliverButtonClick()
    {
        if(linkedQuest != null)
        {
            // Ignored while a delivery is already active, so repeated clicks do not create a
            // second one.
            if(linkedQuest.activeDelivery == null)
            {
                WorldOrganization playerOrg = PlayerManager.instance.GetWorldRulingOrganization();
                // The delivery runs from the player's ruling organization to the quest giver, and
                // it is linked back to the quest before it is registered as active.
                Delivery delivery = EconomyManager.instance.deliveryFactory.CreateNewDelivery(playerOrg, linkedQuest.parent.questGiver, linkedQuest.parent);
                delivery.LinkDeliveryQuest(linkedQuest);
                playerOrg.AddActiveDelivery(delivery);
                if (deliveringLabel != null)
                {
                    deliveringLabel.gameObject.SetActive(true);
                }


                deliverButton.gameObject.SetActive(false);
                cancelDeliveryButton.gameObject.SetActive(true);
            }
        }
    }

    public void OnCancelDeliveryButtonClick()
    {
        if (linkedQuest != null)
        {
            if (linkedQuest.activeDelivery != null)
            {
                EconomyManager.instance.deliveryDB.MarkItemToBeDestroyed(linkedQuest.activeDelivery);

                if (deliveringLabel != null)
                {
                    deliveringLabel.gameObject.SetActive(false);
                }

                deliverButton.gameObject.SetActive(true);
                cancelDeliveryButton.gameObject.SetActive(false);
            }
        }
    }

    public void Refresh()
    {
        foreach (QuestDeliveryResourceItem questItemResourceView in resourceItems)
        {
            // Only the player's free stock is counted here, without the reserved site's amount
            // that Init adds.
            questItemResourceView.Refresh(PlayerManager.instance.playerInventory.GetInventory().GetFreeResourceAmount(questItemResourceView.res));
        }
    }

    public void OnDestroy()
    {
        if(questResourceItemPool != null)
        {
            foreach (QuestDeliveryResourceItem item in resourceItems)
            {
                questResourceItemPool.StorePooledObject(item, item.gameObject);
            }
        }
        resourceItems = new List<QuestDeliveryResourceItem>();
        linkedQuest?.parent.onQuestRemoved.RemoveListener(OnQuestRemoved);
    }

    public void OnQuestRemoved(Quest quest)
    {
        // Returns the rows and unsubscribes first, then lets the owner remove this item.
        OnDestroy();
        removeCallback(this);
    }
}
