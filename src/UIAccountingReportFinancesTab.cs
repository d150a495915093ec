/*
 * Shows the selected organization's finances for the current season or a chosen past season: money
 * and wealth at the end of the period, their change, construction service fees, and a per-resource
 * table of money spent and made. Open subscribes to day and season ticks and OnTabClose
 * unsubscribes, so the table rebuilds only while the tab is open. Refresh also moves the
 * service-fee listeners from the previously shown organization to the newly selected one. Table
 * rows are reused by resource across refreshes, and the sort switches reorder them through sibling
 * indices without rebuilding them.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.Events;

public class UIAccountingReportFinancesTab : MonoBehaviour, IUITab {

    public TMP_Text changeLabel;
    public TMP_Text amountLabel;
    public MoneyDisplay changeWealth;
    public MoneyDisplay changeMoney;
    public MoneyDisplay amountWealth;
    public MoneyDisplay amountMoney;

    public GameObject mainReportContentParent;
    public GameObject mustSelectOrganization;

    public GameObject constructionCostParent;
    public MoneyDisplay constructionCost;

    public GameObject constructionDebtParent;
    public MoneyDisplay constructionDebt;

    public UIAccountingReport accountingReport;

    public UISwitch resourceSortSwitch;
    public UISwitch spentSortSwitch;
    public UISwitch madeSortSwitch;
    public UISwitch diffSortSwitch;

    public GameObject reportItemPrefab;
    public RectTransform reportItemParent;

    public GameObject reportContent;
    public GameObject nothingToReportLabel;

    /// <summary>
    /// Live rows keyed by resource; Refresh replaces this dictionary with one holding exactly the
    /// rows of the latest data.
    /// </summary>
    private Dictionary<ResourceName, UIAccountingReportCashflowItem> items;

    /// <summary>
    /// Per-resource totals gathered before rows are updated. The difference is made minus spent, so
    /// made 50 and spent 80 gives -30.
    /// </summary>
    private struct SortItem {
        public ResourceName resName;
        public int spent;
        public int made;
        public int difference;

        public SortItem(ResourceName resName, int spent, int made) {
            this.resName = resName;
            this.spent = spent;
            this.made = made;
            this.difference = made - spent;
        }
    }
    private ActiveOrganization currentOrganization;

    private enum SortKey {
        None,
        ResourceName,
        Spent,
        Made,
        Difference
    }
    /// <summary>
    /// Rows start out sorted by resource display name, ascending.
    /// </summary>
    private SortKey sortKey = SortKey.ResourceName;
    private bool sortAsc = true;

    public void Init() {
        resourceSortSwitch.GetOnSwitchChangedEvent().AddListener(ResourceSortSwitchActivated);
        spentSortSwitch.GetOnSwitchChangedEvent().AddListener(SpentSortSwitchActivated);
        madeSortSwitch.GetOnSwitchChangedEvent().AddListener(MadeSortSwitchActivated);
        diffSortSwitch.GetOnSwitchChangedEvent().AddListener(DiffSortSwitchActivated);

        items = new Dictionary<ResourceName, UIAccountingReportCashflowItem>();
    }

    public void Open() {
        accountingReport.SetActiveTab(this, AccountingReportTabName.Finances);
        this.gameObject.SetActive(true);
        // The tick listeners added here are removed in OnTabClose; without that, a hidden tab
        // would keep refreshing on every tick.
        GameManager.instance.onLateDayTick.AddListener(OnLateDayTick);
        GameManager.instance.onSeasonTick.AddListener(OnSeasonTick);
        Refresh();
    }

    public void OnSeasonTick(uint season, uint seasonSpassed) {
        Refresh();
    }
    public void OnLateDayTick(uint day, uint daysPassed) {
        Refresh();
    }

    public void ResourceSortSwitchActivated(int val) {
        SortSwitchActivated(val, SortKey.ResourceName);
    }
    public void SpentSortSwitchActivated(int val) {
        SortSwitchActivated(val, SortKey.Spent);
    }
    public void MadeSortSwitchActivated(int val) {
        SortSwitchActivated(val, SortKey.Made);
    }
    public void DiffSortSwitchActivated(int val) {
        SortSwitchActivated(val, SortKey.Difference);
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        return OnTabClose();
    }

    /// <summary>
    /// Switch value 0 clears the sort key and leaves rows where they are, because TriggerSorting
    /// then matches no key. Value 1 sorts descending and value 2 ascending by the given key. Any
    /// other value keeps the previous key and direction but still reapplies the sort.
    /// </summary>
    private void SortSwitchActivated(int val, SortKey key) {
        if(val == 0) {
            sortKey = SortKey.None;
        }
        else if (val == 1) {
            sortAsc = false;
            sortKey = key;
        }
        else if (val == 2) {
            sortAsc = true;
            sortKey = key;
        }
        TriggerSorting();
    }

    public bool OnTabClose() {

        gameObject.SetActive(false);
        GameManager.instance.onSeasonTick.RemoveListener(OnSeasonTick);
        GameManager.instance.onLateDayTick.RemoveListener(OnLateDayTick);
        return true;
    }

    /// <summary>
    /// Called by the organization's fee event and directly by Refresh; events from any organization
    /// other than the one shown are ignored.
    /// </summary>
    public void OnServiceFeeUpdated(ActiveOrganization organization) {
        if (currentOrganization != null && currentOrganization == organization) {
            constructionCost.SetMoney(currentOrganization.GetTotalServiceFeeDebt());
        }
    }
    /// <summary>
    /// Debt is shown only for construction families, matching the visibility of
    /// constructionDebtParent set in Refresh.
    /// </summary>
    public void OnServiceDebtUpdated(ActiveOrganization organization) {
        if (currentOrganization != null && currentOrganization.IsConstructionFamily() && currentOrganization == organization) {
            constructionDebt.SetMoney(currentOrganization.GetTotalServiceFeeOwed());
        }
    }

    public void Refresh() {

        // The shared report is refreshed before its selection and season are read below.
        accountingReport.Refresh();
        accountingReport.reportTitle.text = LocalizationManager.GetDisplayName(AccountingReportTabName.Finances);

        
        // Listeners must be removed from the old organization before the field changes; otherwise
        // fee updates from it would keep reaching this tab.
        if(currentOrganization != null) {
            currentOrganization.OnServiceFeeUpdated.RemoveListener(OnServiceFeeUpdated);
            currentOrganization.OnServiceDebtUpdated.RemoveListener(OnServiceDebtUpdated);
        }
        currentOrganization = accountingReport.selectedOrganization;
        if(currentOrganization != null) {
            currentOrganization.OnServiceFeeUpdated.AddListener(OnServiceFeeUpdated);
            currentOrganization.OnServiceDebtUpdated.AddListener(OnServiceDebtUpdated);
        }


        bool currentSeasonActive = accountingReport.currentSeasonActive;
        Tuple<uint, SeasonName> selSeason = accountingReport.selectedSeason;

        // Fills the fee and debt displays immediately instead of waiting for the next event; with
        // no organization, both guards skip.
        OnServiceFeeUpdated(currentOrganization);
        OnServiceDebtUpdated(currentOrganization);


        constructionCostParent.gameObject.SetActive(currentOrganization != null);
        constructionDebtParent.gameObject.SetActive(currentOrganization != null && currentOrganization.IsConstructionFamily());

        mustSelectOrganization.SetActive(currentOrganization == null);
        mainReportContentParent.SetActive(currentOrganization != null);

        // Hidden before the early return so the no-organization view shows only the selection
        // prompt.
        nothingToReportLabel.gameObject.SetActive(false);
        if (currentOrganization == null) {
            return;
        }


        List<SortItem> sortItems = new List<SortItem>();

        // The current season shows end-of-last-day values and last-day changes; a past season
        // shows its stored end-of-season values and the change since its start.
        if (currentSeasonActive) {
            SeasonFinanceData seasFinData = currentOrganization.GetCurrentSeasonFinanceData();

            // The union of both key sets ensures a resource that was only bought or only sold
            // still gets a row; TryGetValue leaves the missing side at 0.
            HashSet<ResourceName> seasResNames = new HashSet<ResourceName>();
            seasResNames.UnionWith(seasFinData.moneyMadeOnResources.Keys);
            seasResNames.UnionWith(seasFinData.moneySpentOnResources.Keys);
            foreach (ResourceName resName in seasResNames) {
                seasFinData.moneyMadeOnResources.TryGetValue(resName, out int made);
                seasFinData.moneySpentOnResources.TryGetValue(resName, out int spent);
                sortItems.Add(new SortItem(resName, spent, made));
            }

            amountMoney.SetMoney(currentOrganization.GetTotalLastDayMoney());
            amountWealth.SetMoney(currentOrganization.worldOrganization.GetTotalLastDayWealth());
            changeMoney.SetMoney(currentOrganization.GetMoneyLastDayDifference(), true);
            changeWealth.SetMoney(currentOrganization.worldOrganization.GetWealthLastDayDifference(), true);
            amountLabel.text = LocalizationManager.GetUIText("UI_accountingReport_endOfLastDay");
            changeLabel.text = LocalizationManager.GetUIText("UI_accountingReport_changeDuringLastDay");
        }
        else {
            SeasonFinanceData data = null;
            if (currentOrganization != null) {
                data = currentOrganization.GetSeasonedFinanceData(selSeason.first, selSeason.second);
            }
            // A season with no stored data falls back to a fresh SeasonFinanceData instead of null
            // for the reads below.
            if (data == null) {
                data = new SeasonFinanceData();
            }

            HashSet<ResourceName> resNames = new HashSet<ResourceName>();
            resNames.UnionWith(data.moneyMadeOnResources.Keys);
            resNames.UnionWith(data.moneySpentOnResources.Keys);
            foreach (ResourceName resName in resNames) {
                data.moneyMadeOnResources.TryGetValue(resName, out int made);
                data.moneySpentOnResources.TryGetValue(resName, out int spent);
                sortItems.Add(new SortItem(resName, spent, made));
            }

            amountMoney.SetMoney(data.money);
            amountWealth.SetMoney(data.wealth);
            // The change over the season is the end value minus the start value, so money of 1200
            // at the end and 1000 at the start shows 200.
            changeMoney.SetMoney(data.money - data.moneyAtStart, true);
            changeWealth.SetMoney(data.wealth - data.wealthAtStart, true);
            amountLabel.text = LocalizationManager.GetUIText("UI_accountingReport_endOfSeason");
            changeLabel.text = LocalizationManager.GetUIText("UI_accountingReport_changeDuringSeason");
        }

        // Rows are collected into a new dictionary so that rows absent from this data can be found
        // and destroyed afterwards.
        Dictionary<ResourceName, UIAccountingReportCashflowItem> newItems = new Dictionary<ResourceName, UIAccountingReportCashflowItem>();
        if (sortItems.Count == 0) {
            reportContent.gameObject.SetActive(false);
            nothingToReportLabel.gameObject.SetActive(true);
        }
        else {
            reportContent.gameObject.SetActive(true);
            nothingToReportLabel.gameObject.SetActive(false);
            foreach (SortItem it in sortItems) {
                //If we have this item, simply set it
                if (items.ContainsKey(it.resName)) {
                    items[it.resName].SetMoney(it.resName, it.spent, it.made);
                    newItems.Add(it.resName, items[it.resName]);
                }
                //Else instantiate a new obj and add it.
                else {
                    // New rows are parented under reportItemParent; their on-screen position is
                    // set afterwards by TriggerSorting.
                    UIAccountingReportCashflowItem comp = Object.Instantiate<GameObject>(this.reportItemPrefab, reportItemParent).GetComponent<UIAccountingReportCashflowItem>();
                    comp.SetMoney(it.resName, it.spent, it.made);
                    comp.gameObject.SetActive(true);
                    newItems.Add(it.resName, comp);
                }
            }
        }

        //Kill all currently active UI not needed anymore
        foreach (var dudRes in items) {
            if (!newItems.ContainsKey(dudRes.Key)) {
                Destroy(dudRes.Value.gameObject);
            }
        }

        // The new dictionary becomes the live set before sorting, so only current rows are
        // reordered.
        items = newItems;
        TriggerSorting();
    }

    /// <summary>
    /// OrderBy always sorts ascending, and SortItems applies the direction. Sorting by name uses
    /// the localized display name, so the order follows the current language.
    /// </summary>
    private void TriggerSorting() {
        if (sortKey == SortKey.ResourceName) {
            SortItems(items.OrderBy(x => LocalizationManager.GetDisplayName(x.Value.resource)).ToList(), sortAsc);
        }
        else if (sortKey == SortKey.Made) {
            SortItems(items.OrderBy(x => x.Value.made).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.Spent) {
            SortItems(items.OrderBy(x => x.Value.spent).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.Difference) {
            SortItems(items.OrderBy(x => x.Value.diff).ToList(), sortAsc);
        }
    }

    /// <summary>
    /// Sibling index sets the on-screen order. Descending places the reversed order, starting at
    /// the last position.
    /// </summary>
    private void SortItems(List<KeyValuePair<ResourceName, UIAccountingReportCashflowItem>> order, bool asc) {
        // For example, with three rows ranked A, B, C, ascending gives indices 0, 1, 2; descending
        // gives A 2, B 1 and C 0, so C ends up first.
        if (asc) {
            for (int i = 0; i < order.Count; i++) {
                order[i].Value.gameObject.transform.SetSiblingIndex(i);
            }
        }
        else {
            for (int i = 0; i < order.Count; i++) {
                order[i].Value.gameObject.transform.SetSiblingIndex(order.Count - 1 - i);
            }
        }
    }
}
