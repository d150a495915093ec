/*
 * Builds the per-resource accounting table of an accounting report, one row per resource with
 * consumed, produced, land-tax and clergy-tax figures, plus either the current stock or, for a
 * past season, what was actually paid. Init wires the sort switches and creates the row map, so it
 * must run before Open or Refresh. Open subscribes Refresh to the selected organization's or
 * zone's inventory and tracker events and to the season tick, and OnTabClose removes those same
 * listeners. Refresh gathers figures into SortItem values, then reuses, creates or destroys row
 * objects keyed by resource. It reorders the rows through TriggerSorting and fills the tenancy
 * panel when a zone is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIAccountingReportProductsTab : MonoBehaviour, IUITab
{
    /// <summary>
    /// Column the rows are ordered by. None leaves the rows in whatever sibling order they already
    /// have, because TriggerSorting matches no branch for it.
    /// </summary>
    private enum SortKey
    {
        None,
        ResourceName,
        Consumed,
        Produced,
        LandTaxed,
        ClergyTaxed,
        CurrentOrPaid
    }

    public UIAccountingReport accountingReport;
    public RectTransform tabParentRectTransform;
    public GameObject tenancyInfo;
    public GameObject taxedLabelGO;
    public GameObject clergyTaxedLabelGO;
    public GameObject currentPaidGO;
    public TMP_Text landTaxLabel;
    public TMP_Text clergyTaxLabel;

    public UISwitch resourceSortSwitch;
    public UISwitch consumedSortSwitch;
    public UISwitch producedSortSwitch;
    public UISwitch landTaxedSortSwitch;
    public UISwitch clergyTaxedSortSwitch;
    public UISwitch currentOrPaidSwitch;

    public GameObject                           reportItemPrefab;
    public RectTransform                        reportItemParent;
    public GameObject                           reportContent;
    public GameObject                           nothingToReportLabel;
    /// <summary>
    /// Row objects keyed by resource and rebuilt by each Refresh. A row is reused while its
    /// resource is still reported and destroyed otherwise, so each resource has at most one row.
    /// </summary>
    private Dictionary<ResourceName, UIAccountingResourcesReportItem> items;

    public TMP_Text zoneTenureType;
    public MoneyDisplay salaryOrFee;
    public Button openTenureButton;

    /// <summary>
    /// Starts as ascending by localized resource name, so a fresh tab lists rows alphabetically
    /// until a sort switch changes it.
    /// </summary>
    private SortKey                 sortKey = SortKey.ResourceName;
    private bool                                        sortAsc = true;

    

    /// <summary>
    /// Must run once before Open or Refresh, since Refresh reads and replaces the items map created
    /// here.
    /// </summary>
    public void Init()
    {
        resourceSortSwitch.GetOnSwitchChangedEvent().AddListener(ResourceSortSwitchActivated);
        consumedSortSwitch.GetOnSwitchChangedEvent().AddListener(ConsumedSortSwitchActivated);
        producedSortSwitch.GetOnSwitchChangedEvent().AddListener(ProducedSortSwitchActivated);
        landTaxedSortSwitch.GetOnSwitchChangedEvent().AddListener(LandTaxedSortSwitchActivated);
        clergyTaxedSortSwitch.GetOnSwitchChangedEvent().AddListener(ClergyTaxedSortSwitchActivated);
        currentOrPaidSwitch.GetOnSwitchChangedEvent().AddListener(CurrentOrPaidSortSwitchActivated);

        openTenureButton.onClick.AddListener(OnOpenTenureClicked);

        items = new Dictionary<ResourceName, UIAccountingResourcesReportItem>();
    }

    public void Open()
    {
        this.gameObject.SetActive(true);
        accountingReport.SetActiveTab(this, AccountingReportTabName.Products);
        // The tenancy panel only applies to a zone, so it stays hidden whenever no zone is
        // selected.
        tenancyInfo.gameObject.SetActive(accountingReport.selectedZone != null);
        tabParentRectTransform.gameObject.SetActive(true);

        // An organization takes precedence over a zone here. OnTabClose repeats this exact branch
        // to remove the listeners, so the selection must be the same at close as at open for the
        // right events to be unsubscribed.
        if(accountingReport.selectedOrganization != null)
        {
            accountingReport.selectedOrganization.GetInventory().GetOnInventoryChangeEvent().AddListener(Refresh);
            accountingReport.selectedOrganization.OnTrackerChangedEvent.AddListener(Refresh);
        }
        else if(accountingReport.selectedZone != null)
        {
            accountingReport.selectedZone.GetInventory().GetOnInventoryChangeEvent().AddListener(Refresh);
            accountingReport.selectedZone.OnTrackerChangedEvent.AddListener(Refresh);
        }

        GameManager.instance.onSeasonTick.AddListener(this.OnSeasonTick);
        // Fills the table at once instead of waiting for the first inventory, tracker or season
        // event.
        this.Refresh();
    }

    public void OnOpenTenureClicked()
    {
        // Opens the tenure dialogue for the selected zone, initialising it with that zone before
        // opening it.
        UIZoneTenure zoneTenure = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ZoneTenure, false) as UIZoneTenure;

        zoneTenure.Init(accountingReport.selectedZone);
        zoneTenure.Open();
    }

    /// <summary>
    /// Taxes are hidden when the viewed organization is the ruling or a clergy organization, or
    /// when the zone's tenure owner is one. For example, a zone held by a clergy organization hides
    /// both tax columns, while having nothing selected, or a zone without tenure, shows them.
    /// </summary>
    private bool ShouldDisplayTaxes()
    {
        return (accountingReport.selectedOrganization == null || (!accountingReport.selectedOrganization.IsRulingOrganization() &&
            !accountingReport.selectedOrganization.worldOrganization.IsClergyOrganization())) &&
            (accountingReport.selectedZone == null || accountingReport.selectedZone.GetZoneTenure() == null ||
            (!accountingReport.selectedZone.GetZoneTenure().GetOwner().IsRulingOrganization() &&
            !accountingReport.selectedZone.GetZoneTenure().GetOwner().worldOrganization.IsClergyOrganization()));
    }

    /// <summary>
    /// Both arguments are ignored; every season tick simply rebuilds the table.
    /// </summary>
    public void OnSeasonTick(uint season, uint seasonSpassed)
    {
        this.Refresh();
    }

    public void ResourceSortSwitchActivated(int val)
    {
        SortSwitchActivated(val, SortKey.ResourceName);
    }

    public void ConsumedSortSwitchActivated(int val)
    {
        SortSwitchActivated(val, SortKey.Consumed);
    }

    public void ProducedSortSwitchActivated(int val)
    {
        SortSwitchActivated(val, SortKey.Produced);
    }

    public void LandTaxedSortSwitchActivated(int val)
    {
        SortSwitchActivated(val, SortKey.LandTaxed);
    }

    public void ClergyTaxedSortSwitchActivated(int val)
    {
        SortSwitchActivated(val, SortKey.ClergyTaxed);
    }

    public void CurrentOrPaidSortSwitchActivated(int val)
    {
        SortSwitchActivated(val, SortKey.CurrentOrPaid);
    }

    /// <summary>
    /// Switch values map to states: 0 clears the sort key and keeps the direction, 1 sorts by the
    /// key descending, and 2 sorts by it ascending. Any other value changes nothing but still
    /// re-applies the current sort.
    /// </summary>
    private void SortSwitchActivated(int val, SortKey key)
    {
        if(val == 0)
        {
            this.sortKey = SortKey.None;
        }
        else if(val == 1)
        {
            this.sortAsc = false;
            this.sortKey = key;
        }
        else if(val == 2)
        {
            this.sortAsc = true;
            this.sortKey = key;
        }

        TriggerSorting();
    }

    /// <summary>
    /// Switching to another tab does the same teardown as closing, and the switch is always
    /// allowed.
    /// </summary>
    public bool OnTabSwitch(IUITabItem toTab)
    {
        return this.OnTabClose();
    }

    public bool OnTabClose()
    {
        // Listeners are removed with the same organization-first branch as Open, so they target
        // the events that were subscribed.
        this.tabParentRectTransform.gameObject.SetActive(false);
        GameManager.instance.onSeasonTick.RemoveListener(this.OnSeasonTick);

        if(accountingReport.selectedOrganization != null)
        {
            accountingReport.selectedOrganization.GetInventory().GetOnInventoryChangeEvent().RemoveListener(Refresh);
            accountingReport.selectedOrganization.OnTrackerChangedEvent.RemoveListener(Refresh);
        }
        else if(accountingReport.selectedZone != null)
        {
            accountingReport.selectedZone.GetInventory().GetOnInventoryChangeEvent().RemoveListener(Refresh);
            accountingReport.selectedZone.OnTrackerChangedEvent.RemoveListener(Refresh);
        }

        this.gameObject.SetActive(false);
        return true;
    }

    public void Refresh()
    {
        // Refreshes the parent report first, so the zone, organization and season read below are
        // current.
        this.accountingReport.Refresh();
        Zone                zone = this.accountingReport.selectedZone;
        ActiveOrganization  organization = this.accountingReport.selectedOrganization;
        bool                currentSeasonActive = this.accountingReport.currentSeasonActive;
        Tuple<uint, SeasonName> selectedSeason = this.accountingReport.selectedSeason;

        bool displayTaxes = ShouldDisplayTaxes();

        this.taxedLabelGO.gameObject.SetActive(displayTaxes);
        this.clergyTaxedLabelGO.gameObject.SetActive(displayTaxes);

        // For past seasons the tax headers read paid/taxed, matching the paid and taxed figures
        // passed to each row in that mode.
        if(currentSeasonActive)
        {
            this.landTaxLabel.text = LocalizationManager.GetUIText("UI_accountingReport_taxed");
            this.clergyTaxLabel.text = LocalizationManager.GetUIText("UI_accountingReport_clergyTaxed");
        }
        else
        {
            this.landTaxLabel.text = LocalizationManager.GetUIText("UI_accountingReport_paid") + "/" + 
                LocalizationManager.GetUIText("UI_accountingReport_taxed");
            this.clergyTaxLabel.text = LocalizationManager.GetUIText("UI_accountingReport_paid") + "/" + 
                LocalizationManager.GetUIText("UI_accountingReport_clergyTaxed");
        }
        
        // The current-stock column header exists only for the live season; past-season rows get a
        // current value of 0.
        this.currentPaidGO.SetActive(currentSeasonActive);

        //Compute the resources' taxes
        List<SortItem> sortItems = new List<SortItem>();
        // Live season: figures come from the running trackers and the stock comes from the
        // inventory. Paid amounts stay 0 because paid amounts are only recorded once a season has
        // ended.
        if(currentSeasonActive)
        {
            IInventoryView inventory = null;
            Dictionary<ResourceName, int> landTaxedResources = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> clergyTaxedResources = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> consumedResources = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> producedResources = new Dictionary<ResourceName, int>();

            // An organization counts only when no zone is selected; with a zone selected, the
            // zone's figures win. With neither selected the dictionaries stay empty, so the loop
            // below never runs and the null inventory is never read.
            if (organization != null && zone == null)
            {
                inventory = organization.GetInventory();
                Utils.AccumulateResourcesToDict(landTaxedResources, organization.GetZoneLandTaxes());
                Utils.AccumulateResourcesToDict(clergyTaxedResources, organization.GetZoneClergyTaxes());
                Utils.AccumulateResourcesToDict(producedResources, organization.GetZoneAndFamilyProducedResources());
                Utils.AccumulateResourcesToDict(consumedResources, organization.GetZoneAndFamilyConsumedResources());
            }
            else if (zone != null)
            {
                inventory = zone.GetInventory();
                Utils.AccumulateResourcesToDict(landTaxedResources, zone.GetZoneLandTaxedResources());
                Utils.AccumulateResourcesToDict(clergyTaxedResources, zone.GetZoneClergyTaxedResources());
                Utils.AccumulateResourcesToDict(producedResources, zone.GetZoneProducedResources());
                Utils.AccumulateResourcesToDict(consumedResources, zone.GetZoneConsumedResources());
            }

            //Generate one SortItem per resource
            HashSet<ResourceName> resourcesToShowSet = new HashSet<ResourceName>();
            // Taking the union of all four key sets lists each resource once, even one that is
            // only consumed or only taxed.
            resourcesToShowSet.UnionWith(landTaxedResources.Keys);
            resourcesToShowSet.UnionWith(clergyTaxedResources.Keys);
            resourcesToShowSet.UnionWith(consumedResources.Keys);
            resourcesToShowSet.UnionWith(producedResources.Keys);

            foreach (ResourceName res in resourcesToShowSet)
            {
                int       consumed;
                // TryGetValue leaves 0 when a dictionary lacks the resource. For example, a
                // resource only produced, 5 units, yields consumed 0, produced 5, landTaxed 0 and
                // clergyTaxed 0.
                consumedResources.TryGetValue(res, out consumed);
                int       produced;
                producedResources.TryGetValue(res, out produced);
                int       landTaxed;
                landTaxedResources.TryGetValue(res, out landTaxed);
                int       clergyTaxed;
                clergyTaxedResources.TryGetValue(res, out clergyTaxed);

                int landPaid = 0;
                int clergyPaid = 0;

                // Stock on hand in the selected inventory right now; it is the only live figure
                // not taken from the trackers.
                int current = inventory.GetResourceAmount(res);

                sortItems.Add(new SortItem(res, consumed, produced, landPaid, landTaxed, clergyPaid, clergyTaxed, current));
            }
        }
        else
        {
            // Past season: every figure comes from the stored SeasonedTaxData for the selected
            // season tuple, including the amounts received for each tax.
            SeasonedTaxData data = null;

            if (organization != null && zone == null)
            {
                data = organization.GetSeasonedTaxData(selectedSeason.first, selectedSeason.second);
            }
            else if (zone != null)
            {
                data = zone.GetSeasonedTaxData(selectedSeason.first, selectedSeason.second);
            }

            // Without stored data, a new SeasonedTaxData for the selected season is used, so the
            // code below reads from an object instead of null.
            if(data == null)
            {
                data = new SeasonedTaxData(selectedSeason);
            }

            //Generate one SortItem per resource
            HashSet<ResourceName> resourcesToShowSet = new HashSet<ResourceName>();
            resourcesToShowSet.UnionWith(data.resourcesConsumed.Keys);
            resourcesToShowSet.UnionWith(data.resourcesProduced.Keys);
            resourcesToShowSet.UnionWith(data.landTaxedAmount.Keys);
            resourcesToShowSet.UnionWith(data.clergyTaxedAmount.Keys);
            foreach (ResourceName res in resourcesToShowSet)
            {
                int       consumed;
                int       produced;
                int       landTaxed;
                int       clergyTaxed;
                
                int       landPaid;
                int       clergyPaid;

                data.resourcesConsumed.TryGetValue(res, out consumed);
                data.resourcesProduced.TryGetValue(res, out produced);
                data.landTaxedAmount.TryGetValue(res, out landTaxed);
                data.clergyTaxedAmount.TryGetValue(res, out clergyTaxed);

                // Received amounts are read only in this branch; the live branch always passes 0
                // for them.
                data.landTaxedReceived.TryGetValue(res, out landPaid);
                data.clergyTaxedReceived.TryGetValue(res, out clergyPaid);

                int current = 0;

                sortItems.Add(new SortItem(res, consumed, produced, landPaid, landTaxed, clergyPaid, clergyTaxed, current));
            }
        }

        //Display the items
        Dictionary<ResourceName, UIAccountingResourcesReportItem> newItems = new Dictionary<ResourceName, UIAccountingResourcesReportItem>();
        // An empty list hides the table and shows the nothing-to-report label. newItems then stays
        // empty, so the loop below destroys every previous row.
        if (sortItems.Count == 0)
        {
            this.reportContent.gameObject.SetActive(false);
            this.nothingToReportLabel.gameObject.SetActive(true);
        }
        else
        {
            this.reportContent.gameObject.SetActive(true);
            this.nothingToReportLabel.gameObject.SetActive(false);

            foreach(SortItem sortItem in sortItems)
            {
                // Existing rows are updated in place and carried into newItems. The last argument
                // passes whether a past season is being shown.
                if(this.items.ContainsKey(sortItem.resName))
                {
                    items[sortItem.resName].SetResources(sortItem.resName, sortItem.consumed, sortItem.produced,
                        sortItem.landPaid, sortItem.landTaxed, sortItem.clergyPaid, sortItem.clergyTaxed, sortItem.current, displayTaxes, !currentSeasonActive);
                    newItems.Add(sortItem.resName, items[sortItem.resName]);
                }
                else
                {
                    // New rows are cloned from the prefab under reportItemParent, filled,
                    // activated and recorded under their resource.
                    UIAccountingResourcesReportItem resourcesReportItem = GameObject.Instantiate(reportItemPrefab, reportItemParent)
                        .GetComponent<UIAccountingResourcesReportItem>();
                    resourcesReportItem.SetResources(sortItem.resName, sortItem.consumed, sortItem.produced,
                        sortItem.landPaid, sortItem.landTaxed, sortItem.clergyPaid, sortItem.clergyTaxed, sortItem.current, displayTaxes, !currentSeasonActive);
                    resourcesReportItem.gameObject.SetActive(true);
                    newItems.Add(sortItem.resName, resourcesReportItem);
                }
            }
        }
        
        // Rows whose resource is absent from this refresh are destroyed before the map is
        // replaced, so no leftover rows remain under reportItemParent.
        foreach(KeyValuePair<ResourceName, UIAccountingResourcesReportItem> kvp in this.items)
        {
            if(newItems.ContainsKey(kvp.Key) == false)
            {
                GameObject.Destroy(kvp.Value.gameObject);
            }
        }
        this.items = newItems;

        // Sorting runs after reconciliation so newly created rows are placed too.
        TriggerSorting();

        //Update tenancy info
        this.tenancyInfo.gameObject.SetActive(accountingReport.selectedZone != null);
        // Tenure details are filled only for a selected zone. An owned zone shows its tenure type,
        // plus a fee or salary amount for fee farm and stewardry; an unowned zone shows the
        // no-owner text.
        if(zone != null)
        {
            if(zone.IsOwned())
            {
                // A tenure type not listed below leaves the previous text and money display
                // unchanged.
                switch(zone.GetZoneTenure().GetTenureType())
                {
                    case ZoneTenure.TenureType.feefarm:
                        this.zoneTenureType.text = LocalizationManager.GetUIText("Tenancy_FF");
                        this.salaryOrFee.gameObject.SetActive(true);
                        this.salaryOrFee.SetMoney(zone.GetZoneTenure().GetFeefarmSeasonalFee(), false, false, null);
                        break;
                    case ZoneTenure.TenureType.frankalmoinage:
                        this.zoneTenureType.text = LocalizationManager.GetUIText("Tenancy_FR");
                        this.salaryOrFee.gameObject.SetActive(false);
                        break;
                    case ZoneTenure.TenureType.socage:
                        // The socage share is a fraction: 0.25 is rounded to 25 and shown after
                        // the label as 25%.
                        this.zoneTenureType.text = LocalizationManager.GetUIText("Tenancy_SC") + " " + Mathf.RoundToInt(zone.GetZoneTenure().GetSocagePercentage()*100f).ToString() + "%";
                        this.salaryOrFee.gameObject.SetActive(false);
                        break;
                    case ZoneTenure.TenureType.stewardry:
                        this.zoneTenureType.text = LocalizationManager.GetUIText("Tenancy_ST");
                        this.salaryOrFee.gameObject.SetActive(true);
                        this.salaryOrFee.SetMoney(zone.GetZoneTenure().GetSewardrySeasonalSalary(), false, false, null);
                        break;
                }
            }
            else
            {
                this.zoneTenureType.text = LocalizationManager.GetUIText("UIZoneNoOwner");
                this.salaryOrFee.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// OrderBy always sorts ascending; SortItems reverses the result when sortAsc is false. Sort
    /// values are read from the row components, not from the SortItem list.
    /// </summary>
    private void TriggerSorting()
    {
        if(sortKey == SortKey.ResourceName)
        {
            // Name order uses the localized display name, so it follows the displayed language
            // rather than the enum order.
            this.SortItems(items.OrderBy((KeyValuePair<ResourceName, UIAccountingResourcesReportItem> x) => LocalizationManager.GetDisplayName(x.Value.resource)).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.Consumed)
        {
            this.SortItems(items.OrderBy((KeyValuePair<ResourceName, UIAccountingResourcesReportItem> x) => x.Value.consumed).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.Produced)
        {
            this.SortItems(items.OrderBy((KeyValuePair<ResourceName, UIAccountingResourcesReportItem> x) => x.Value.produced).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.LandTaxed)
        {
            // Rows are ordered by the paid-to-taxed ratio. Paid 3 of taxed 4 gives 0.75, while an
            // untaxed row gets -1 and comes before every taxed row when ascending. In the live
            // season paid is 0, so all taxed rows tie at 0.
            this.SortItems(items.OrderBy((KeyValuePair<ResourceName, UIAccountingResourcesReportItem> x) => (x.Value.landTaxed != 0) ? ((float)x.Value.landPaid / x.Value.landTaxed) : (-1f)).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.ClergyTaxed)
        {
            // Same ratio rule as the land tax column, applied to clergy paid and clergy taxed.
            this.SortItems(items.OrderBy((KeyValuePair<ResourceName, UIAccountingResourcesReportItem> x) => (x.Value.clergyTaxed != 0) ? ((float)x.Value.clergyPaid / x.Value.clergyTaxed) : (-1f)).ToList(), sortAsc);
        }
        else if(sortKey == SortKey.CurrentOrPaid)
        {
            this.SortItems(items.OrderBy((KeyValuePair<ResourceName, UIAccountingResourcesReportItem> x) => x.Value.current).ToList(), sortAsc);
        }
    }

    /// <summary>
    /// Writes the order as sibling indices under reportItemParent. Descending uses Count - 1 - i, so
    /// the first item goes to the highest row index.
    /// </summary>
    private void SortItems(List<KeyValuePair<ResourceName, UIAccountingResourcesReportItem>> order, bool asc)
    {
        if(asc)
        {
            if(order != null)
            {
                // Setting each row to index i in turn leaves row i at position i once the loop
                // ends, with rows filling positions 0 to Count-1.
                for(int i = 0; i<order.Count; i++)
                {
                    order[i].Value.gameObject.transform.SetSiblingIndex(i);
                }
            }
        }
        else
        {
            if(order != null)
            {
                for(int i = 0; i<order.Count; i++)
                {
                    // With 3 rows, row 0 goes to index 2, row 1 to index 1 and row 2 to index 0,
                    // which reverses the ascending order.
                    order[i].Value.gameObject.transform.SetSiblingIndex(order.Count-1-i);
                }
            }       
        }
    }

    /// <summary>
    /// Snapshot of one resource's figures that Refresh gathers before rows are created or updated.
    /// The constructor takes paid before taxed for each tax, the same order in which SetResources
    /// receives them.
    /// </summary>
    private struct SortItem
    {
        public ResourceName resName;

        //Amount of resources used by people of the zone/organization
        public int consumed;
        public int produced;

        /// <summary>
        /// Amounts assessed for each tax: from the running trackers in the live season, or from the
        /// stored record for a past season.
        /// </summary>
        public int landTaxed;
        public int clergyTaxed;

        //Current amount in the inventory of the zone/organization
        public int current;

        //Amount of resources exported outside of the zone/organization, when the season ended
        public int landPaid;
        public int clergyPaid;
    

        public SortItem(ResourceName resName, int consumed, int produced, int landPaid, int landTaxed, int clergyPaid, int clergyTaxed, int current)
        {
            this.resName = resName;
            this.consumed = consumed;
            this.produced = produced;
            this.landPaid = landPaid;
            this.landTaxed = landTaxed;
            this.clergyPaid = clergyPaid;
            this.clergyTaxed = clergyTaxed;
            this.current = current;
        }
    }
}
