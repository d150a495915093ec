/*
 * Lets the player view and manage the resource production priorities of the zone selected in the
 * accounting report. Init builds one priority row per resource. Refresh hands each row the
 * selected zone's production tracker, or null when the zone has none, and shows the unsupported
 * label in that case.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAccountingReportPrioritiesTab : MonoBehaviour, IUITab {

    public UIAccountingReport accountingReportScript;

    public GameObject priorityPrefab;
    public GameObject priorityContent;

    public GameObject mainContentWrapper;
    public GameObject unsupportedTabLabel;

    /// <summary>
    /// One row per ResourceName except Undefined, created once in Init.
    /// </summary>
    private Dictionary<ResourceName, UIAccountingReportResourcePriorityItem> resourceItems;

    private ZoneBehaviors.ZoneResourceProductionTracker resourceTracker;

    public void Init() {
        resourceItems = new Dictionary<ResourceName, UIAccountingReportResourcePriorityItem>();

        foreach (ResourceName res in System.Enum.GetValues(typeof(ResourceName))) {
            if(res == ResourceName.Undefined) {
                continue;
            }
            // Rows are cloned under the prefab's own parent, so they sit beside the template.
            UIAccountingReportResourcePriorityItem item = Object.Instantiate<GameObject>(this.priorityPrefab, this.priorityPrefab.transform.parent).GetComponent<UIAccountingReportResourcePriorityItem>();
            item.Init(this, res);
            resourceItems.Add(res, item);
        }
    }

    public void Refresh() {
        ZoneBehaviors.ZoneResourceProductionTracker tracker = null;
        if (accountingReportScript.selectedZone != null) {
            // A tracker exists only for a zone whose behaviour is a resource production zone and
            // that reports manageable priorities; otherwise tracker stays null.
            if (accountingReportScript.selectedZone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone resourceProdZone && accountingReportScript.selectedZone.GetZoneBehaviour().HasManagableProductionPriority()) {
                tracker = resourceProdZone.GetProductionTracker();
            }
        }

        // Rows are updated only when the tracker changes, so repeated refreshes on the same zone
        // leave them untouched.
        if(resourceTracker != tracker) {
            resourceTracker = tracker;
            foreach(var item in resourceItems) {
                item.Value.SetZoneResourceProductionTracker(tracker);
            }
        }

        if(resourceTracker != null) {
            mainContentWrapper.gameObject.SetActive(true);
            unsupportedTabLabel.gameObject.SetActive(false);
        }
        else {
            mainContentWrapper.gameObject.SetActive(false);
            unsupportedTabLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Needs a non-null tracker from Refresh and a row for each priority key; only resources the
    /// player manages are refreshed.
    /// </summary>
    public void RefreshActivePriorityItems() {
        foreach (var tup in resourceTracker.GetResourcePriorities()) {
            if (resourceTracker.IsManagedByPlayer(tup.Key)) {
                resourceItems[tup.Key].Refresh();
            }
        }
    }

    public bool OnTabClose() {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        return OnClose();
    }

    private bool OnClose() {
        gameObject.SetActive(false);
        return true;
    }

    public void Open() {
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Priorities);
        this.gameObject.SetActive(true);

    }
}
