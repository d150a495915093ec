/*
 * Shows one tree-priority row per TreeName and binds all the rows to the tree-planting tracker of
 * the zone selected in the accounting report. Init builds the rows from the priorityPrefab
 * template. Refresh looks up the tracker, passes it to every row only when it has changed, and
 * shows the content only while a tracker exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAccountingReportTreesTab : UnityEngine.MonoBehaviour, IUITab
{
    public UIAccountingReport accountingReportScript;
    public GameObject priorityPrefab;
    public GameObject priorityContent;
    public GameObject mainContentWrapper;
    public GameObject unsupportedTabLabel;

    private Dictionary<TreeName, UIAccountingReportTreePriorityItem> treeItems;
    private ZoneBehaviors.ZoneTreePlantingTracker treePlantingTracker;
    public void Init()
    {
        treeItems = new Dictionary<TreeName, UIAccountingReportTreePriorityItem>();
        foreach (TreeName treeName in Enum.GetValues(typeof(TreeName)))
        {
            if (treeName == TreeName.Undefined)
            {
                continue;
            }
            // Copies are parented to the template's own parent, so they sit beside it in the same
            // container; Undefined gets no row.
            UIAccountingReportTreePriorityItem treePriorityItem = Instantiate(priorityPrefab, priorityPrefab.transform.parent).GetComponent<UIAccountingReportTreePriorityItem>();
            treePriorityItem.Init(treeName);
            treeItems.Add(treeName, treePriorityItem);
        }
    }

    public void Refresh()
    {
        ZoneBehaviors.ZoneTreePlantingTracker newTracker = null;
        if (accountingReportScript.selectedZone != null)
        {
            // A zone whose behaviour is not an ITreePlantingZone yields a null tracker, through
            // the as cast and the null-conditional call.
            newTracker = (accountingReportScript.selectedZone.GetZoneBehaviour() as ZoneBehaviors.ITreePlantingZone)?.GetTreePlantingTracker();
        }
        // Rows are rebound only when the tracker changes, including changes to or from null.
        if (treePlantingTracker != newTracker)
        {
            treePlantingTracker = newTracker;
            foreach (KeyValuePair<TreeName, UIAccountingReportTreePriorityItem> item in treeItems)
            {
                item.Value.SetZoneTreePlantingTracker(newTracker);
            }
        }

        // A null tracker means either no selected zone or a zone without tree planting, and it
        // shows the unsupported label.
        mainContentWrapper.gameObject.SetActive(treePlantingTracker != null);
        unsupportedTabLabel.gameObject.SetActive(treePlantingTracker == null);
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
        gameObject.SetActive(false);
        return true;
    }
    public void Open()
    {
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Trees);
        gameObject.SetActive(true);
    }
}
