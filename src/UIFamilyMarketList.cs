/*
 * Shows what one organization currently wants to buy and sell, and rebuilds both lists from its
 * market data whenever its onMarketUpdated event fires. Init subscribes to that event and to
 * manager events about organizations, and Close removes those subscriptions. A ruling organization
 * gets only a label and no lists. In debug mode, two extra lists show the previous day's purchases
 * and sales. Each Regen method destroys the rows it made last time, then instantiates fresh copies
 * of the marketListItem template under the matching container.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;

public class UIFamilyMarketList : MonoBehaviour, IUIDialogue {
    public UIDeskScreen UIDeskScreenScript;
    public UIMarketListItem marketListItem;
    public RectTransform buyList, sellList;
    public Button closeButton;
    public GameObject noPurchaseLabel, noSellLabel;
    public TMP_Text familyNameLabel;
    public GameObject rulingFamilyLabel, lookingToSellLabel, lookingToBuyLabel;

    public RectTransform previousSellList;
    public RectTransform previousPurchaseList;
    public GameObject previousSellLabel;
    public GameObject previousPurchaseLabel;
    public RectTransform contentLayoutGroup;

    private ActiveOrganization activeOrganization;

    /// <summary>
    /// Rows created by the Regen methods, kept so the next regeneration can destroy them. Init
    /// creates these lists only for non-ruling organizations, and creates the yesterday lists only
    /// in debug mode.
    /// </summary>
    private List<UIMarketListItem> purchaseListItems;
    private List<UIMarketListItem> sellListItems;

    private List<UIMarketListItem> yesterdayPurchaseListItems;
    private List<UIMarketListItem> yesterdaySellListItems;

    public GameObject GetParentGameObject() {
        return this.gameObject;
    }

    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache() {

    }

    public UIDialogueName GetName() {
        return UIDialogueName.FamilyMarketPresence;
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public bool Init(ActiveOrganization fam) {
        bool isRulingFamily = fam.IsRulingOrganization();
        rulingFamilyLabel.gameObject.SetActive(isRulingFamily);
        lookingToSellLabel.gameObject.SetActive(!isRulingFamily);
        lookingToBuyLabel.gameObject.SetActive(!isRulingFamily);
        // These manager listeners are added on each Init and removed in Close.
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnNPCFamilyControllerChanged);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnNPCFamilyDiedOrLeft);
        closeButton.onClick.AddListener(() => UIManager.instance.CloseUIDialogue(this, false));
        familyNameLabel.text = LocalizationManager.GetUIText("Family_MarketList_Label") + " " + fam.GetOrganizationName();
        // Must be set before the Regen calls below, which read it, and before any manager event
        // reaches OnNPCFamilyDiedOrLeft, which compares against it.
        activeOrganization = fam;
        if (!isRulingFamily) {
            // Both regenerations are subscribed before the first fill, so later market updates
            // rebuild the lists while the dialogue stays open.
            fam.onMarketUpdated.AddListener(RegenPurchaseList);
            fam.onMarketUpdated.AddListener(RegenSellList);
            sellListItems = new List<UIMarketListItem>();
            purchaseListItems = new List<UIMarketListItem>();
            RegenPurchaseList();
            RegenSellList();
            // The yesterday lists are allocated and subscribed only in debug mode. Otherwise their
            // containers and labels are hidden.
            if (GameManager.instance.IsDebugMode()) {
                previousSellList.gameObject.SetActive(true);
                previousPurchaseList.gameObject.SetActive(true);
                previousSellLabel.SetActive(true);
                previousPurchaseLabel.SetActive(true);
                yesterdayPurchaseListItems = new List<UIMarketListItem>();
                yesterdaySellListItems = new List<UIMarketListItem>();
                fam.onMarketUpdated.AddListener(RegenYesterdaySellList);
                fam.onMarketUpdated.AddListener(RegenYesterdayPurchaseList);
                RegenYesterdaySellList();
                RegenYesterdayPurchaseList();
            } else {
                previousSellList.gameObject.SetActive(false);
                previousPurchaseList.gameObject.SetActive(false);
                previousSellLabel.SetActive(false);
                previousPurchaseLabel.SetActive(false);
            }
        }

        return true;
    }

    /// <summary>
    /// Closes the dialogue when a world organization's owner changes, but only if it still has an
    /// active organization, the new owner is not Settlement, and that active organization is the
    /// one shown here.
    /// </summary>
    public void OnNPCFamilyControllerChanged(WorldOrganization changedActiveOrganization) {
        if (changedActiveOrganization.HasActiveOrganization()) {
            if (changedActiveOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement) {
                OnNPCFamilyDiedOrLeft(changedActiveOrganization.activeOrganization);
            }
        }
    }

    private void OnNPCFamilyDiedOrLeft(ActiveOrganization activeOrganization) {
        // Compares by reference with the organization passed to Init, so events about other
        // organizations are ignored.
        if (activeOrganization == this.activeOrganization) {
            UIManager.instance.CloseUIDialogue(this, false);
        }
    }

    public void RegenPurchaseList() {
        // Removes rows from the front until the list is empty. Unity's Destroy only takes effect
        // at the end of the frame, but the references are dropped immediately, so old rows are
        // never counted again.
        while (purchaseListItems.Count != 0) {
            Destroy(purchaseListItems[0].gameObject);
            purchaseListItems.RemoveAt(0);
        }

        foreach (ResourceCostTuple item in activeOrganization.GetCompletePurchaseList()) {
            UIMarketListItem newPurchaseItem = GameObject.Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
            newPurchaseItem.Init(item);
            newPurchaseItem.gameObject.SetActive(true);
            purchaseListItems.Add(newPurchaseItem);
        }


        Dictionary<AnimalName, int> purchaseMaleAnimals = activeOrganization.buyNormalAnimalMaleInfo;
        Dictionary<AnimalName, int> purchaseFemaleAnimals = activeOrganization.buyNormalAnimalFemaleInfo;

        // Species are read from the male dictionary, and the female count is looked up with the
        // same key. Each gender gets its own row only when its count is above zero, so a species
        // with 2 males and 0 females gives a single row.
        foreach (KeyValuePair<AnimalName, int> item in purchaseMaleAnimals) {

            if (item.Value > 0) {
                UIMarketListItem newPurchaseItem = GameObject.Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
                // On the buy side true means male; the sell list below uses the same convention.
                newPurchaseItem.Init(item.Key, item.Value, true);
                newPurchaseItem.gameObject.SetActive(true);
                purchaseListItems.Add(newPurchaseItem);
            }

            if (purchaseFemaleAnimals[item.Key] > 0) {
                UIMarketListItem newPurchaseItem = GameObject.Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
                newPurchaseItem.Init(item.Key, purchaseFemaleAnimals[item.Key], false);
                newPurchaseItem.gameObject.SetActive(true);
                purchaseListItems.Add(newPurchaseItem);
            }
        }

        //Cooking
        foreach (KeyValuePair<CookingIngredient, int> item in activeOrganization.GetCookingPurchaseListSimplified()) {
            UIMarketListItem newPurchaseItem = GameObject.Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
            newPurchaseItem.Init(item.Key, item.Value);
            newPurchaseItem.gameObject.SetActive(true);
            purchaseListItems.Add(newPurchaseItem);
        }

        //Animal Food
        int animalFoodWeight = 0;
        foreach (KeyValuePair<AnimalName, int> item in activeOrganization.buyAnimalFoodInfo.animalFoodWeightLeft) {
            animalFoodWeight += item.Value;  
        }
        if(animalFoodWeight > 0) {
            UIMarketListItem newPurchaseItem = GameObject.Instantiate(marketListItem.gameObject, buyList).GetComponent<UIMarketListItem>();
            newPurchaseItem.InitAnimalFood(animalFoodWeight);
            newPurchaseItem.gameObject.SetActive(true);
            purchaseListItems.Add(newPurchaseItem);
        }

        // With no rows at all, the whole buy list is hidden and the no-purchase label is shown
        // instead.
        if (purchaseListItems.Count == 0) {
            buyList.gameObject.SetActive(false);
            noPurchaseLabel.SetActive(true);
        } else {
            // Rebuilding the layout immediately lets the content container size itself to the new
            // rows in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentLayoutGroup);
            buyList.gameObject.SetActive(true);
            noPurchaseLabel.SetActive(false);
        }
    }

    public void RegenSellList() {
        while (sellListItems.Count != 0) {
            Destroy(sellListItems[0].gameObject);
            sellListItems.RemoveAt(0);
        }

        // Every entry of the remaining current-day sell dictionary becomes a row, including any
        // whose value is zero.
        foreach (KeyValuePair<ResourceName, int> item in activeOrganization.remainingCurrentDaySellDict) {
            UIMarketListItem newMarketListItem = GameObject.Instantiate(marketListItem.gameObject, sellList).GetComponent<UIMarketListItem>();
            newMarketListItem.Init(item.Key, item.Value);
            newMarketListItem.gameObject.SetActive(true);
            sellListItems.Add(newMarketListItem);
        }

        Dictionary<AnimalName, int> sellMaleAnimals = activeOrganization.GetAnimalsSoldSpecific(Gender.Male);
        Dictionary<AnimalName, int> sellFemaleAnimals = activeOrganization.GetAnimalsSoldSpecific(Gender.Female);

        // Female counts are looked up with the male dictionary's keys, so only species present in
        // the male dictionary are listed.
        foreach (KeyValuePair<AnimalName, int> item in sellMaleAnimals) {

            if (item.Value > 0) {
                UIMarketListItem newMarketItem = GameObject.Instantiate(marketListItem.gameObject, sellList).GetComponent<UIMarketListItem>();
                // As on the buy list, true means male and false means female.
                newMarketItem.Init(item.Key, item.Value, true);
                newMarketItem.gameObject.SetActive(true);
                sellListItems.Add(newMarketItem);
            }

            if (sellFemaleAnimals[item.Key] > 0) {
                UIMarketListItem newMarketItem = GameObject.Instantiate(marketListItem.gameObject, sellList).GetComponent<UIMarketListItem>();
                newMarketItem.Init(item.Key, sellFemaleAnimals[item.Key], false);
                newMarketItem.gameObject.SetActive(true);
                sellListItems.Add(newMarketItem);
            }
        }

        if (sellListItems.Count == 0) {
            sellList.gameObject.SetActive(false);
            noSellLabel.SetActive(true);
        } else {

            LayoutRebuilder.ForceRebuildLayoutImmediate(contentLayoutGroup);
            // On top of the layout rebuild, canvases are updated so the new rows are measured
            // before the list is shown.
            Canvas.ForceUpdateCanvases();
            sellList.gameObject.SetActive(true);
            noSellLabel.SetActive(false);
        }
    }

    public void RegenYesterdayPurchaseList() {
        while (yesterdayPurchaseListItems.Count != 0) {
            Destroy(yesterdayPurchaseListItems[0].gameObject);
            yesterdayPurchaseListItems.RemoveAt(0);
        }
        // Collects the union of keys from the three previous-day dictionaries, so each resource
        // appears once even if only one dictionary has it.
        HashSet<ResourceName> names = new HashSet<ResourceName>();
        foreach (KeyValuePair<ResourceName, int> item in activeOrganization.lastDayPurchasedDict) {
            names.Add(item.Key);
        }
        foreach (KeyValuePair<ResourceName, int> item in activeOrganization.lastDayPurchasedAdhocDict) {
            names.Add(item.Key);
        }
        foreach (KeyValuePair<ResourceName, int> item in activeOrganization.lastDaySpentPerResourceDict) {
            names.Add(item.Key);
        }
        foreach (ResourceName resName in names) {
            // TryGetValue leaves 0 for a missing key. A resource with 5 purchased, no ad hoc entry
            // and 20 spent therefore shows as (5, 0, 20).
            activeOrganization.lastDayPurchasedDict.TryGetValue(resName, out int purchasedDict);
            activeOrganization.lastDayPurchasedAdhocDict.TryGetValue(resName, out int purchasedAdhocDict);
            activeOrganization.lastDaySpentPerResourceDict.TryGetValue(resName, out int spentDict);

            UIMarketListItem newMarketListItem = GameObject.Instantiate(marketListItem.gameObject, previousPurchaseList).GetComponent<UIMarketListItem>();
            newMarketListItem.Init(resName, purchasedDict, purchasedAdhocDict, spentDict);
            newMarketListItem.gameObject.SetActive(true);
            yesterdayPurchaseListItems.Add(newMarketListItem);
        }
    }

    public void RegenYesterdaySellList() {
        while (yesterdaySellListItems.Count != 0) {
            Destroy(yesterdaySellListItems[0].gameObject);
            yesterdaySellListItems.RemoveAt(0);
        }

        // Sold is the fixed offer minus what remained. For example, 10 offered with 3 remaining
        // shows 7/10, and with no remaining entry the default of 0 gives 10/10.
        foreach (KeyValuePair<ResourceName, int> item in activeOrganization.fixedLastDaySellDict) {
            activeOrganization.remainingLastDaySellDict.TryGetValue(item.Key, out int remainingDict);

            UIMarketListItem newMarketListItem = GameObject.Instantiate(marketListItem.gameObject, previousSellList).GetComponent<UIMarketListItem>();
            newMarketListItem.Init(item.Key, item.Value - remainingDict, item.Value);
            newMarketListItem.gameObject.SetActive(true);
            yesterdaySellListItems.Add(newMarketListItem);
        }

    }

    public void Open() {
        UIDeskScreenScript.Render();
    }
    /// <summary>
    /// Removes every listener Init may have added, including the debug-only ones, then starts the
    /// desk screen closing state. It returns true in every case.
    /// </summary>
    public bool Close(bool forceClose) {
        NPCManager.instance.OnWorldOrganizationOwnerChanged.RemoveListener(OnNPCFamilyControllerChanged);
        NPCManager.instance.OnActiveOrganizationRemoved.RemoveListener(OnNPCFamilyDiedOrLeft);
        if (activeOrganization != null) {
            activeOrganization.onMarketUpdated.RemoveListener(RegenPurchaseList);
            activeOrganization.onMarketUpdated.RemoveListener(RegenSellList);

            activeOrganization.onMarketUpdated.RemoveListener(RegenYesterdayPurchaseList);
            activeOrganization.onMarketUpdated.RemoveListener(RegenYesterdaySellList);
        }
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }
}
