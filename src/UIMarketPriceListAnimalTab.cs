/*
 * Shows one market price row per active animal type inside a tab of the price list. Init
 * subscribes to the game's day tick, which refreshes the rows while the tab is shown, and
 * OnDestroy unsubscribes. Rows are created lazily and kept in a dictionary keyed by animal, so
 * each type gets exactly one row for the tab's lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMarketPriceListAnimalTab : MonoBehaviour, IUITab {
    public UIMarketPriceList priceListScript;
    public GameObject contentParent;
    public IUITabItem toTab;
    public UIMarketPriceListAnimalItem listItemGO;
    private Dictionary<AnimalName, UIMarketPriceListAnimalItem> priceListItems;

    public void Init() {
        GameManager.instance.onDayTick.AddListener(OnDayTick);
        Refresh();
    }

    private void OnDestroy() {
        GameManager.instance.onDayTick.RemoveListener(OnDayTick);
    }

    /// <summary>
    /// Tabs hidden by OnClose skip the work. Open does not refresh by itself, so a reopened tab
    /// shows data from the last refresh until the next tick.
    /// </summary>
    private void OnDayTick(uint day, uint deltaDays) {
        if (!gameObject.activeSelf) {
            return;
        }
        Refresh();
    }

    public void Refresh() {
        // Refresh also claims the price list's active-tab slot, so the Refresh call in Init does
        // this too.
        priceListScript.SetActiveTab(this);
        List<AnimalName> activeAnimalTypes = AnimalManager.instance.GetAllActiveAnimalTypes();
        // Rows are built on first refresh, and a row is added for any animal type that becomes
        // active later.
        if (priceListItems == null) {
            priceListItems = new Dictionary<AnimalName, UIMarketPriceListAnimalItem>();
        }
        {
            foreach (AnimalName animalName in activeAnimalTypes) {
                if (priceListItems.ContainsKey(animalName)) {
                    continue;
                }
                UIMarketPriceListAnimalItem priceListItem = Object.Instantiate(listItemGO, contentParent.transform);
                priceListItems.Add(animalName, priceListItem);
                priceListItem.gameObject.SetActive(true);
            }
        }
        // Every active type has a row by now, so this lookup cannot miss. Rows for types that are
        // no longer returned are neither removed nor updated.
        foreach (AnimalName animalType in activeAnimalTypes) {
            priceListItems[animalType].SetItem(animalType);
        }
    }

    /// <summary>
    /// Closing clears the recorded target tab, while a switch records it.
    /// </summary>
    public bool OnTabClose() {
        toTab = null;
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        this.toTab = toTab;
        return OnClose();
    }

    private bool OnClose() {
        gameObject.SetActive(value: false);
        return true;
    }

    public void Open() {
        gameObject.SetActive(value: true);
        // Hides the column titles, which the resource tabs show.
        priceListScript.titles.gameObject.SetActive(false);
    }
}
