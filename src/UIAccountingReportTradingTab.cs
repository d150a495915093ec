/*
 * Shows what the organization selected in the accounting report wants to buy and sell on the
 * market today. In debug mode it also shows what that organization bought and sold the previous
 * day. Refresh detects a change of selected organization, moves the market-update listeners from
 * the old organization to the new one and rebuilds each list. The four Regen methods each destroy
 * their previous rows and instantiate fresh copies of the marketListItem template under their
 * container. A ruling organization gets no rows, only the ruling-family label. Init and OnClose
 * both null activeOrganization, so the next Refresh always counts as a change and rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAccountingReportTradingTab : UnityEngine.MonoBehaviour, IUITab
{
    public UIAccountingReport accountingReportScript;
    public GameObject mainContentWrapper;
    public GameObject unsupportedTabLabel;

    public UIMarketListItem marketListItem;
    public RectTransform buyList;
    public RectTransform sellList;
    public GameObject noPurchaseLabel;
    public GameObject noSellLabel;
    public GameObject rulingFamilyLabel;
    public GameObject lookingToSellLabel;
    public GameObject lookingToBuyLabel;


    public RectTransform previousSellList;
    public RectTransform previousPurchaseList;
    public GameObject previousSellLabel;
    public GameObject previousPurchaseLabel;

    public RectTransform contentLayoutGroup;
    /// <summary>
    /// The organization whose lists are currently shown and whose onMarketUpdated event holds this
    /// tab's listeners; null while none is shown.
    /// </summary>
    private ActiveOrganization activeOrganization;

    private List<UIMarketListItem> purchaseListItems;
    private List<UIMarketListItem> sellListItems;

    /// <summary>
    /// Cached by Refresh for the active organization and read by every Regen method to skip
    /// building rows.
    /// </summary>
    private bool activeFamilyIsRuling;

    public void Init()
    {
        // The tab starts in the unsupported state until Refresh finds a selected organization.
        unsupportedTabLabel.gameObject.SetActive(true);
        mainContentWrapper.gameObject.SetActive(false);
        activeOrganization = null;
    }

    public void RegenPurchaseList()
    {
        // Null before the first build; rows are destroyed rather than pooled, so each regeneration
        // creates new objects.
        if (purchaseListItems != null)
        {
            foreach (UIMarketListItem marketListItem in purchaseListItems)
            {
                Destroy(marketListItem.gameObject);
            }
        }
        purchaseListItems = new List<UIMarketListItem>();
        // A ruling organization gets neither the list nor the empty label.
        if (activeFamilyIsRuling)
        {
            buyList.gameObject.SetActive(false);
            noPurchaseLabel.SetActive(false);
            return;
        }
        foreach (ResourceCostTuple rct in activeOrganization.GetCompletePurchaseList())
        {
            UIMarketListItem listItem = Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
            listItem.Init(rct);
            listItem.gameObject.SetActive(true);
            purchaseListItems.Add(listItem);
        }

        // Animal purchases are kept per species and gender, and each gender with a positive count
        // gets its own row; the bool passed to Init is true in the male branch.
        Dictionary<AnimalName, int> selectedMaleBreeding = activeOrganization.buyNormalAnimalMaleInfo;
        Dictionary<AnimalName, int> selectedFemaleBreeding = activeOrganization.buyNormalAnimalFemaleInfo;

        foreach (KeyValuePair<AnimalName, int> kvp in selectedMaleBreeding)
        {
            if (kvp.Value > 0)
            {
                UIMarketListItem listItem = Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
                listItem.Init(kvp.Key, kvp.Value, true);
                listItem.gameObject.SetActive(true);
                purchaseListItems.Add(listItem);
            }

            // Indexes the female dictionary with each male key, so both dictionaries are expected
            // to share keys; a key missing from the female one throws KeyNotFoundException.
            if (selectedFemaleBreeding[kvp.Key] > 0)
            {
                UIMarketListItem listItem = Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
                listItem.Init(kvp.Key, selectedFemaleBreeding[kvp.Key], false);
                listItem.gameObject.SetActive(true);
                purchaseListItems.Add(listItem);
            }
        }

        // Cooking
        foreach (KeyValuePair<CookingIngredient, int> kvp in activeOrganization.GetCookingPurchaseListSimplified())
        {
            UIMarketListItem listItem = Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
            listItem.Init(kvp.Key, kvp.Value);
            listItem.gameObject.SetActive(true);
            purchaseListItems.Add(listItem);
        }

        // Animal food
        int combinedAnimalFood = 0;
        // The remaining food weight of all species is summed into a single row. Example: 30 for
        // one species and 20 for another give one row of 50, and a sum of 0 gives no row.
        foreach (KeyValuePair<AnimalName, int> kvp in activeOrganization.buyAnimalFoodInfo.animalFoodWeightLeft)
        {
            combinedAnimalFood += kvp.Value;
        }
        if (combinedAnimalFood > 0)
        {
            UIMarketListItem listItem = Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
            listItem.InitAnimalFood(combinedAnimalFood);
            listItem.gameObject.SetActive(true);
            purchaseListItems.Add(listItem);
        }

        // Either the filled list or the no-purchase label is visible, never both.
        buyList.gameObject.SetActive(purchaseListItems.Count > 0);
        noPurchaseLabel.SetActive(purchaseListItems.Count == 0);
    }
    public void RegenSellList()
    {
        if (sellListItems != null)
        {
            foreach (UIMarketListItem marketListItem in sellListItems)
            {
                Destroy(marketListItem.gameObject);
            }
        }
        sellListItems = new List<UIMarketListItem>();
        if (activeFamilyIsRuling)
        {
            noSellLabel.SetActive(false);
            sellList.gameObject.SetActive(false);
            return;
        }
        // Adds one row per resource still to be sold today, whatever its count.
        foreach (KeyValuePair<ResourceName, int> kvp in activeOrganization.remainingCurrentDaySellDict)
        {
            UIMarketListItem listItem = Instantiate(marketListItem.gameObject, sellList).GetComponent<UIMarketListItem>();
            listItem.Init(kvp.Key, kvp.Value);
            listItem.gameObject.SetActive(true);
            sellListItems.Add(listItem);
        }

        // Male and female sales are paired the same way as in the purchase list, so sellFemale is
        // expected to hold every key of sellMale.
        Dictionary<AnimalName, int> sellMale = activeOrganization.GetAnimalsSoldSpecific(Gender.Male);
        Dictionary<AnimalName, int> sellFemale = activeOrganization.GetAnimalsSoldSpecific(Gender.Female);

        foreach (KeyValuePair<AnimalName, int> kvp in sellMale)
        {
            if (kvp.Value > 0)
            {
                UIMarketListItem listItem = Instantiate(marketListItem.gameObject, sellList).GetComponent<UIMarketListItem>();
                listItem.Init(kvp.Key, kvp.Value, true);
                listItem.gameObject.SetActive(true);
                sellListItems.Add(listItem);
            }

            if (sellFemale[kvp.Key] > 0)
            {
                UIMarketListItem listItem = Instantiate(marketListItem.gameObject, sellList).GetComponent<UIMarketListItem>();
                listItem.Init(kvp.Key, sellFemale[kvp.Key], false);
                listItem.gameObject.SetActive(true);
                sellListItems.Add(listItem);
            }
        }

        sellList.gameObject.SetActive(sellListItems.Count > 0);
        noSellLabel.SetActive(sellListItems.Count == 0);
    }

    private List<UIMarketListItem> yesterdayPurchaseListItems;
    private List<UIMarketListItem> yesterdaySellListItems;

    public void RegenYesterdayPurchaseList()
    {
        if (yesterdayPurchaseListItems != null)
        {
            foreach (UIMarketListItem marketListItem in yesterdayPurchaseListItems)
            {
                Destroy(marketListItem.gameObject);
            }
        }
        yesterdayPurchaseListItems = new List<UIMarketListItem>();
        // Unlike the current-day lists, nothing is hidden here; Refresh sets the visibility of the
        // previous-day lists.
        if (activeFamilyIsRuling)
        {
            return;
        }
        // The three previous-day dictionaries may hold different keys, so their union gives one
        // row per resource appearing in any of them.
        HashSet<ResourceName> keys = new HashSet<ResourceName>();
        foreach (KeyValuePair<ResourceName, int> kvp in activeOrganization.lastDayPurchasedDict)
        {
            keys.Add(kvp.Key);
        }
        foreach (KeyValuePair<ResourceName, int> kvp in activeOrganization.lastDayPurchasedAdhocDict)
        {
            keys.Add(kvp.Key);
        }
        foreach (KeyValuePair<ResourceName, int> kvp in activeOrganization.lastDaySpentPerResourceDict)
        {
            keys.Add(kvp.Key);
        }
        foreach (ResourceName resourceName in keys)
        {
            int purchased, purchasedAdhoc, costPaid;
            // TryGetValue leaves 0 when a key is absent. Example: a resource found only in the
            // spent dictionary, with 40, gives a row of 0 purchased, 0 ad hoc and 40 paid.
            activeOrganization.lastDayPurchasedDict.TryGetValue(resourceName, out purchased);
            activeOrganization.lastDayPurchasedAdhocDict.TryGetValue(resourceName, out purchasedAdhoc);
            activeOrganization.lastDaySpentPerResourceDict.TryGetValue(resourceName, out costPaid);

            UIMarketListItem listItem = Instantiate(marketListItem.gameObject, previousPurchaseList).GetComponent<UIMarketListItem>();
            listItem.Init(resourceName, purchased, purchasedAdhoc, costPaid);
            listItem.gameObject.SetActive(true);
            yesterdayPurchaseListItems.Add(listItem);
        }
    }

    public void RegenYesterdaySellList()
    {
        if (yesterdaySellListItems != null)
        {
            foreach (UIMarketListItem marketListItem in yesterdaySellListItems)
            {
                Destroy(marketListItem.gameObject);
            }
        }
        yesterdaySellListItems = new List<UIMarketListItem>();
        if (activeFamilyIsRuling)
        {
            return;
        }
        // Rows come from the fixed amounts offered yesterday, and the remaining dictionary gives
        // how much went unsold.
        foreach (KeyValuePair<ResourceName, int> kvp in activeOrganization.fixedLastDaySellDict)
        {
            int remaining;
            activeOrganization.remainingLastDaySellDict.TryGetValue(kvp.Key, out remaining);
            UIMarketListItem listItem = Instantiate(marketListItem.gameObject, previousSellList).GetComponent<UIMarketListItem>();
            // The sold amount is offered minus unsold: 10 offered with 3 remaining shows 7 of 10.
            // A resource absent from the remaining dictionary counts as fully sold.
            listItem.Init(kvp.Key, kvp.Value - remaining, kvp.Value);
            listItem.gameObject.SetActive(true);
            yesterdaySellListItems.Add(listItem);
        }
    }

    public void Refresh()
    {
        // Everything below runs only when the selected organization differs from the shown one, so
        // repeated refreshes of the same organization keep the existing rows.
        if (activeOrganization != accountingReportScript.selectedOrganization)
        {
            // Listeners must come off the old organization before the field is overwritten, or
            // that organization's market updates would keep regenerating this tab.
            RemoveListenersFromOrganization();
            activeOrganization = accountingReportScript.selectedOrganization;
            unsupportedTabLabel.gameObject.SetActive(activeOrganization == null);
            mainContentWrapper.gameObject.SetActive(activeOrganization != null);
            // With nothing selected, only the unsupported label stays visible and no listeners are
            // attached.
            if (activeOrganization == null)
            {
                return;
            }
            activeFamilyIsRuling = activeOrganization.IsRulingOrganization();
            RegenPurchaseList();
            RegenSellList();
            // Debug mode is read here for building the lists and setting their visibility, and
            // read again below when deciding which listeners to attach.
            bool debug = GameManager.instance.IsDebugMode();
            if(debug)
            {
                RegenYesterdaySellList();
                RegenYesterdayPurchaseList();
            }
            previousSellList.gameObject.SetActive(debug);
            previousPurchaseList.gameObject.SetActive(debug);
            previousSellLabel.SetActive(debug);
            previousPurchaseLabel.SetActive(debug);

            rulingFamilyLabel.gameObject.SetActive(activeFamilyIsRuling);
            lookingToSellLabel.gameObject.SetActive(!activeFamilyIsRuling);
            lookingToBuyLabel.gameObject.SetActive(!activeFamilyIsRuling);

            // Forces the layout to be recomputed right away, so the freshly instantiated rows are
            // sized within this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentLayoutGroup);
            Canvas.ForceUpdateCanvases();
            // A ruling organization gets no listeners, since all of its lists stay empty.
            if (!activeFamilyIsRuling)
            {
                activeOrganization.onMarketUpdated.AddListener(RegenPurchaseList);
                activeOrganization.onMarketUpdated.AddListener(RegenSellList);
                if (GameManager.instance.IsDebugMode())
                {
                    activeOrganization.onMarketUpdated.AddListener(RegenYesterdaySellList);
                    activeOrganization.onMarketUpdated.AddListener(RegenYesterdayPurchaseList);
                }
            }
        }
    }

    public bool OnTabClose()
    {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab)
    {
        return OnClose();
    }

    private bool OnClose()
    {
        // Clearing activeOrganization makes the first Refresh after reopening treat the selection
        // as new and rebuild everything.
        RemoveListenersFromOrganization();
        activeOrganization = null;
        gameObject.SetActive(false);
        return true;
    }

    private void RemoveListenersFromOrganization()
    {
        if (activeOrganization != null)
        {
            // All four listeners are removed without checking debug mode, which covers whichever
            // set Refresh attached.
            activeOrganization.onMarketUpdated.RemoveListener(RegenPurchaseList);
            activeOrganization.onMarketUpdated.RemoveListener(RegenSellList);
            activeOrganization.onMarketUpdated.RemoveListener(RegenYesterdayPurchaseList);
            activeOrganization.onMarketUpdated.RemoveListener(RegenYesterdaySellList);
        }
    }


    public void Open()
    {
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Trading);
        gameObject.SetActive(true);
    }
}
