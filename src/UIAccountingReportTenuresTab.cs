/*
 * Lists every zone in the zone database with an overview row. It also totals the seasonal fee-farm
 * fees, clergy fees and stewardry salaries of tenures held by organizations that are neither
 * ruling nor clergy. RepopulateList does all the work: it returns the old rows to the report's
 * pool, takes a fresh row per zone and recomputes the three totals. Open subscribes to the zone
 * database and the three tenure events so any change reruns RepopulateList, and OnTabClose
 * unsubscribes them again; Refresh does nothing because updates are event-driven.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAccountingReportTenuresTab : MonoBehaviour, IUITab
{
    public void Init()
    {
        // Builds the list once up front, before Open attaches any event listener.
        RepopulateList();
    }

    public void Refresh()
    {
    }

    /// <summary>
    /// The matching row is reinitialised, then the list is repopulated so the totals are recomputed.
    /// </summary>
    public void OnZoneTenureChanged(Zone zone, ActiveOrganization owner)
    {
        // Find overview entry and diff it;
        foreach(UIAccountingReportZoneOverviewItem i in zoneOverviewItems)
        {
            // Rows are matched to zones by reference, and only the first match is reinitialised.
            if (i.zone == zone)
            {
                i.Init(zone);
                break;
            }
        }
        RepopulateList();
    }

    public void OnZoneDBChanged(Zone zone)
    {
        RepopulateList();
    }

    private void RepopulateList()
    {
        // Null only before the first population; after that every old row goes back to the shared
        // pool instead of being destroyed.
        if (zoneOverviewItems != null)
        {
            for(int i = 0; i < zoneOverviewItems.Count; ++i)
            {
                accountingReport.zoneOverviewItemPool.StorePooledObject(zoneOverviewItems[i], zoneOverviewItems[i].gameObject);
            }
        }
        zoneOverviewItems = new List<UIAccountingReportZoneOverviewItem>();
        int feeFarmTotal = 0;
        int feeFarmClergyTotal = 0;
        int stewardryTotal = 0;
        foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems())
        {
            UIAccountingReportZoneOverviewItem i = accountingReport.zoneOverviewItemPool.GetPooledObject();
            i.Init(zone);
            // Passing false keeps the row's local layout values instead of preserving its world
            // position when it is reparented under the content.
            i.transform.SetParent(zoneOverviewContent, false);
            zoneOverviewItems.Add(i);

            ZoneTenure tenure = zone.GetZoneTenure();
            // Tenures held by the ruling or clergy organization add nothing to the totals.
            // Example: two fee-farm zones with seasonal fees 100 and 50 and clergy fees 10 and 5
            // give totals of 150 and 15, while a stewardry zone adds only its salary to the
            // stewardry total.
            if (tenure != null && !tenure.GetOwner().IsRulingOrganization() && !tenure.GetOwner().IsClergyOrganization())
            {
                if(tenure.GetTenureType() == ZoneTenure.TenureType.feefarm)
                {
                    feeFarmTotal += tenure.GetFeefarmSeasonalFee();
                    feeFarmClergyTotal += tenure.GetFeefarmSeasonalClergyFee();
                }
                else if (tenure.GetTenureType() == ZoneTenure.TenureType.stewardry)
                {
                    stewardryTotal += tenure.GetSewardrySeasonalSalary();
                }
            }
        }
        feeFarmTotalLord.SetMoney(feeFarmTotal);
        feeFarmTotalClergy.SetMoney(feeFarmClergyTotal);
        stewardryTotalLord.SetMoney(stewardryTotal);
        // The no-zones label shows only when the database returned no zones.
        noZones.gameObject.SetActive(zoneOverviewItems.Count == 0);
    }

    public void Open()
    {
        accountingReport.SetActiveTab(this, AccountingReportTabName.Overview);
        gameObject.SetActive(true);
        // Each Open adds these listeners again, so OnTabClose must run before the next Open or
        // events are handled twice.
        BuildManager.instance.zoneDB.OnElementAdded.AddListener(OnZoneDBChanged);
        BuildManager.instance.zoneDB.OnElementRemoved.AddListener(OnZoneDBChanged);
        BuildManager.instance.zoneTenureAssignedEvent.AddListener(OnZoneTenureChanged);
        BuildManager.instance.zoneTenureRemovedEvent.AddListener(OnZoneTenureChanged);
        BuildManager.instance.zoneTenureUpdatedEvent.AddListener(OnZoneTenureChanged);
    }

    public RectTransform zoneOverviewContent;
    public UIAccountingReport accountingReport;
    private List<UIAccountingReportZoneOverviewItem> zoneOverviewItems;

    public MoneyDisplay feeFarmTotalLord;
    public MoneyDisplay feeFarmTotalClergy;
    public MoneyDisplay stewardryTotalLord;

    public GameObject noZones;

    public bool OnTabClose()
    {
        gameObject.SetActive(false);
        BuildManager.instance.zoneDB.OnElementAdded.RemoveListener(OnZoneDBChanged);
        BuildManager.instance.zoneDB.OnElementRemoved.RemoveListener(OnZoneDBChanged);
        BuildManager.instance.zoneTenureAssignedEvent.RemoveListener(OnZoneTenureChanged);
        BuildManager.instance.zoneTenureUpdatedEvent.RemoveListener(OnZoneTenureChanged);
        BuildManager.instance.zoneTenureRemovedEvent.RemoveListener(OnZoneTenureChanged);
        return true;
    }

    public bool OnTabSwitch(IUITabItem toTab)
    {
        // Switching away is handled exactly like closing, so the listeners are removed either way.
        return OnTabClose();
    }
}
