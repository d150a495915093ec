/*
 * Tabbed market price dialogue. InitForCache sets up the item pool, the button and switch
 * listeners and the tab controller once, then hides the object. Init then picks the tab to show
 * and opens the tabs once the desk screen reports it is open. SetActiveTab records the current
 * tab, and the three bulk switches act on that tab's resource type. Closing goes through the tab
 * controller, and the desk screen closes only after all tabs report closed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UIMarketPriceList : MonoBehaviour, IUIDialogue {

    public UIDeskScreen UIDeskScreenScript;
    public Button closeButton;

    public UITabController tabController;
    public UIMarketPriceListTabItem startingTab;

    private IUITab activeTabScript;

    public ObjectPool itemPool;
    public Transform itemPoolParent;
    public UIMarketPriceListItem marketPriceListItemPrefab;

    public GameObject titles;

    public UIButtonSwitch toggleForceProduceOnAll;
    public UIButtonSwitch toggleCaravanSellOnAll;
    public UIButtonSwitch toggleCaravanBuyOnAll;

    public GameObject GetParentGameObject() {
        return this.gameObject;
    }

    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache() {
        itemPool = new ObjectPool(30, 5, marketPriceListItemPrefab.gameObject, itemPoolParent);
        // Listeners are added here, once per cached instance, rather than on every Init.
        closeButton.onClick.AddListener(() => UIManager.instance.CloseUIDialogue(this, false));

        toggleForceProduceOnAll.onValueChanged.AddListener(OnToggleForceProduceOnAll);
        toggleCaravanSellOnAll.onValueChanged.AddListener(OnToggleCaravanSellOnAll);
        toggleCaravanBuyOnAll.onValueChanged.AddListener(OnToggleCaravanBuyOnAll);

        tabController.Init();

        this.gameObject.SetActive(false);
    }

    public void OnToggleForceProduceOnAll(bool val) {
        // Acts only when the active tab is a market tab. It sets forceTrade to the switch value on
        // the policy of every resource name of that tab's resource type, then refreshes the tab so
        // its rows show the new policies.
        if(activeTabScript as UIMarketPriceListTab != null) {
            UIMarketPriceListTab tab = activeTabScript as UIMarketPriceListTab;
            var resourceNames = EconomyManager.instance.GetResourceNamesOfResourceType(tab.resourceTypeContent, true);
            foreach(ResourceName resourceName in resourceNames) {
                EconomyManager.instance.resourceMarketPolicies[resourceName].forceTrade = val;
            }
            tab.Refresh();
        }
    }

    public void OnToggleCaravanSellOnAll(bool val) {
        // Same flow as the force-produce switch, but writes caravansAllowedToSell.
        if (activeTabScript as UIMarketPriceListTab != null) {
            UIMarketPriceListTab tab = activeTabScript as UIMarketPriceListTab;
            var resourceNames = EconomyManager.instance.GetResourceNamesOfResourceType(tab.resourceTypeContent, true);
            foreach (ResourceName resourceName in resourceNames) {
                EconomyManager.instance.resourceMarketPolicies[resourceName].caravansAllowedToSell = val;
            }
            tab.Refresh();
        }
    }

    public void OnToggleCaravanBuyOnAll(bool val) {
        // Same flow again, but writes caravansAllowedToBuy.
        if (activeTabScript as UIMarketPriceListTab != null) {
            UIMarketPriceListTab tab = activeTabScript as UIMarketPriceListTab;
            var resourceNames = EconomyManager.instance.GetResourceNamesOfResourceType(tab.resourceTypeContent, true);
            foreach (ResourceName resourceName in resourceNames) {
                EconomyManager.instance.resourceMarketPolicies[resourceName].caravansAllowedToBuy = val;
            }
            tab.Refresh();
        }
    }

    public void Init() {
        Init(ResourceType.Undefined);
    }

    /// <summary>
    /// With Undefined, the starting tab is used. Otherwise the first tab item whose tabType equals
    /// the requested type replaces it; if none matches, the starting tab stays. Always returns
    /// true.
    /// </summary>
    public bool Init(ResourceType openTab = ResourceType.Undefined) {

        IUITabItem tab = startingTab;
        if (openTab != ResourceType.Undefined) {
            //figure out which tab it is...
            foreach (IUITabItem tabItem in tabController.tabItems) {
                UIMarketPriceListTabItem marketTab = tabItem as UIMarketPriceListTabItem;
                if (marketTab.tabType == openTab) {
                    tab = tabItem;
                    break;
                }
            }
        }
        tabController.SwitchTab(tab, false);
        // DeskScreenOpened clears this subscription, so the tabs open once per Init.
        UIDeskScreenScript.onDialogueOpen.AddListener(DeskScreenOpened);
        return true;
    }

    public void SetActiveTab(IUITab newTab) {
        activeTabScript = newTab;
        UIMarketPriceListTab asMarket = activeTabScript as UIMarketPriceListTab;

        // The bulk switches are shown only for market tabs, the only tabs their handlers act on.
        toggleForceProduceOnAll.gameObject.SetActive(asMarket != null);
        toggleCaravanSellOnAll.gameObject.SetActive(asMarket != null);
        toggleCaravanBuyOnAll.gameObject.SetActive(asMarket != null);
    }


    public void Open() {
        UIDeskScreenScript.Render();
    }

    public void DeskScreenOpened() {
        tabController.Open();
        UIDeskScreenScript.onDialogueOpen.RemoveAllListeners();
    }

    public bool Close(bool forceClose) {
        // Closing is refused, returning false, when no tab is active or the active tab declines in
        // OnTabClose.
        if (activeTabScript != null && activeTabScript.OnTabClose()) {
            tabController.Close();
            // The desk screen's closed state is set only from OnAllTabsClosedAction, once the tab
            // controller signals that every tab has closed.
            tabController.OnallTabsClosed.AddListener(OnAllTabsClosedAction);
            return true;
        }
        return false;
    }

    public void OnAllTabsClosedAction() {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
    }

    public UIDialogueName GetName() {
        return UIDialogueName.MarketPriceList;
    }
}
