/*
 * Feeds a LoopScrollRect with pooled rows for the royal family's delivery quests. Init must run
 * first: it builds both pools and registers this component as the scroll's prefab and data source.
 * Refresh rebuilds the filtered list, sets the row count and refills the cells. The scroll then
 * calls GetObject, ProvideData and ReturnObject as rows enter and leave view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(LoopScrollRect))]

public class UIKingTaxQuestsLoopItemManager : MonoBehaviour, LoopScrollPrefabSource, LoopScrollDataSource
{
    private ObjectPool questDeliveryItemsPool;
    public QuestDeliveryItem questDeliveryItem;
    public Transform questDeliveryItemsPoolHolder;
    public LoopScrollRect loopScrollRect;


    public RectTransform noQuestsAvailable;

    private List<UIKingTaxQuestItemData> itemsInView; // This is the filtered list of quests to display in UI

    public QuestDeliveryResourceItem questDeliveryResourceItemPrefab;
    public RectTransform questDeliveryResourceItemPoolHolder;
    private ObjectPoolTyped<QuestDeliveryResourceItem> questDeliveryResourceItemsPool;

    #region Loop
    public GameObject GetObject(int index)
    {
        // The index is ignored; any pooled row serves, and ProvideData fills it afterwards.
        return questDeliveryItemsPool.GetPooledObject();
    }

    public void ReturnObject(Transform trans)
    {
        // Lets the row clean up before it is pooled; DontRequireReceiver keeps rows without a
        // ScrollCellReturn handler from raising an error.
        trans.SendMessage("ScrollCellReturn", SendMessageOptions.DontRequireReceiver);
        questDeliveryItemsPool.StorePooledObject(trans.gameObject);
    }

    public void ProvideData(Transform transform, int idx)
    {
        // An index past the end of the list leaves that row unfilled.
        if (itemsInView.Count > idx) {
            // Each row gets the shared resource-item pool and RemoveQuest as its callback.
            transform.GetComponent<QuestDeliveryItem>().Init(itemsInView[idx].deliveryQuest, RemoveQuest, questDeliveryResourceItemsPool);
        }
    }
    #endregion

    #region Refresh
    public void Init()
    {
        questDeliveryResourceItemsPool = new ObjectPoolTyped<QuestDeliveryResourceItem>(30, 1, questDeliveryResourceItemPrefab.gameObject, questDeliveryResourceItemPoolHolder);
        questDeliveryItemsPool = new ObjectPool(15, 5, questDeliveryItem.gameObject, questDeliveryItemsPoolHolder);

        loopScrollRect.prefabSource = this;
        loopScrollRect.dataSource = this;
    }

    public void Refresh()
    {
        itemsInView = new List<UIKingTaxQuestItemData>();
        
        foreach (Quest x in RoyaltyManager.instance.royalFamily.availableQuests) {
            // The as cast yields null for non-delivery quest types, which are skipped.
            QuestTypeDelivery dq = x.questType as QuestTypeDelivery;
            if (dq != null) {
                UIKingTaxQuestItemData viewData = new UIKingTaxQuestItemData();
                viewData.deliveryQuest = dq;
                itemsInView.Add(viewData);
            }
        }

        loopScrollRect.totalCount = itemsInView.Count;

        if (itemsInView.Count > 0) {
            loopScrollRect.RefillCells(0, false, 0);
        } 

        // Show message if there are no quests and make all quests list disappear
        gameObject.SetActive(itemsInView.Count > 0);
        noQuestsAvailable.gameObject.SetActive(itemsInView.Count == 0);
    }

    public void RemoveQuest(QuestDeliveryItem deliveryItem)
    {
        // The item argument is ignored and the whole list is rebuilt from availableQuests, so the
        // quest must already be gone from there for its row to disappear.
        Refresh();
    }
    #endregion
}
