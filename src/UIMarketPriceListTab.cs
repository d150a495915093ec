/*
 * Lists one resource type's resources in a recycling scroll view. Init makes this component both
 * the prefab source and the data source of the LoopScrollRect, builds the item list, sets the row
 * count and refills. The scroll rect then calls GetObject and ReturnObject for pooled rows, and
 * ProvideData to fill a row by index. A day-tick listener refreshes the cells, and Open sets the
 * price list's apply-to-all toggles from the listed resources' policies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(LoopScrollRect))]
public class UIMarketPriceListTab : MonoBehaviour, IUITab, LoopScrollPrefabSource, LoopScrollDataSource {
    public LoopScrollRect loopScrollRect;
    public List<UIMarketPriceListScrollviewItemData> itemsInView;
    public UIMarketPriceList priceListScript;
    public ResourceType resourceTypeContent;

    private void OnDestroy() {
        GameManager.instance.onDayTick.RemoveListener(OnDayTick);
    }

    /// <summary>
    /// Unlike the animal tab, this refreshes even while the tab is hidden.
    /// </summary>
    private void OnDayTick(uint day, uint deltaDays) {
        Refresh();
    }

    public GameObject GetObject(int index) {
        return priceListScript.itemPool.GetPooledObject();
    }

    /// <summary>
    /// Tells the row's components that it left the view before returning it to the shared pool; no
    /// receiver is required.
    /// </summary>
    public void ReturnObject(Transform trans) {
        trans.SendMessage("ScrollCellReturn", SendMessageOptions.DontRequireReceiver);
        priceListScript.itemPool.StorePooledObject(trans.gameObject);
    }

    /// <summary>
    /// An index past the end of the list is ignored, and the row is left unchanged.
    /// </summary>
    public void ProvideData(Transform transform, int idx) {
        if (itemsInView.Count > idx) {
            transform.GetComponent<UIMarketPriceListItem>().SetItem(itemsInView[idx].resource);
        }
    }

    public void Init() {
        GameManager.instance.onDayTick.AddListener(OnDayTick);
        loopScrollRect.prefabSource = this;
        loopScrollRect.dataSource   = this;
        // The list is built only on the first Init, so later calls keep the same resources.
        if (itemsInView == null) {
            itemsInView = new List<UIMarketPriceListScrollviewItemData>();
            List<ResourceName> resourceNamesOfResourceType =
              EconomyManager.instance.GetResourceNamesOfResourceType(resourceTypeContent, true);
            foreach (ResourceName item in resourceNamesOfResourceType) {
                // A resource is listed when the game settings make it obtainable and it is market
                // tradeable, a meal or an alcohol stack resource. The last two are the cases the
                // row treats specially when computing price change.
                if (GameManager.instance.gameSettings.IsResourceObtainable(item) && (EconomyManager.instance
                      .GetResourceIsMarketTradeable(item) || EconomyManager.instance.IsResourceMeal(item) ||
                    EconomyManager.instance.IsAlcoholStackResource(item))) {
                    UIMarketPriceListScrollviewItemData uIMarketPriceListScrollviewItemData =
                      new UIMarketPriceListScrollviewItemData();
                    uIMarketPriceListScrollviewItemData.resource = item;
                    itemsInView.Add(uIMarketPriceListScrollviewItemData);
                }
            }
        }

        loopScrollRect.totalCount = itemsInView.Count;
        Refresh();
    }

    public void Refresh() {
        // An empty list skips RefillCells.
        if (itemsInView.Count > 0) {
            loopScrollRect.RefillCells();
        }
    }

    public bool OnTabClose() {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        return OnClose();
    }

    private bool OnClose() {
        gameObject.SetActive(value: false);
        return true;
    }

    /// <summary>
    /// Each apply-to-all toggle is on if at least one listed resource has that policy on; for
    /// example, one resource that lets caravans sell turns the sell-all toggle on. With no listed
    /// resources, all three toggles stay off.
    /// </summary>
    public void Open() {
        var sell = false;
        var buy = false;
        var forceProduce = false;
        foreach (UIMarketPriceListScrollviewItemData uIMarketPriceListScrollviewItemData in itemsInView) {
            var resourceMarketPolicies =
              EconomyManager.instance.resourceMarketPolicies[uIMarketPriceListScrollviewItemData.resource];
            if (resourceMarketPolicies.caravansAllowedToSell) {
                sell = true;
            }

            if (resourceMarketPolicies.caravansAllowedToBuy) {
                buy = true;
            }

            if (resourceMarketPolicies.forceTrade) {
                forceProduce = true;
            }
        }

        priceListScript.toggleForceProduceOnAll.SetIsOnWithoutNotify(forceProduce);
        priceListScript.toggleCaravanBuyOnAll.SetIsOnWithoutNotify(buy);
        priceListScript.toggleCaravanSellOnAll.SetIsOnWithoutNotify(sell);
        priceListScript.titles.gameObject.SetActive(value: true);
        priceListScript.SetActiveTab(this);
        gameObject.SetActive(value: true);
        Refresh();
    }
}
