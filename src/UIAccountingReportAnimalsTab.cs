/*
 * Shows per-animal priority rows for the zone selected in the accounting report, or a placeholder
 * label when that zone has no animal data. Init builds one row per AnimalName except Undefined by
 * cloning the prefab under the prefab's own parent. Refresh turns the selected zone into an
 * AnimalZone and pushes it into every row, but only when it differs from the zone shown last.
 * Closing or switching away hides the tab and always allows the change.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAccountingReportAnimalsTab : MonoBehaviour, IUITab
{
    public UIAccountingReport accountingReportScript;

    public GameObject priorityPrefab;
    public GameObject priorityContent;
    public GameObject mainContentWrapper;
    public GameObject unsupportedTabLabel;

    /// <summary>
    /// Filled by Init; Refresh iterates it without a null check, so Init must run before the first
    /// Refresh.
    /// </summary>
    private Dictionary<AnimalName, UIAccountingReportAnimalPriorityItem> animalItems;

    private ZoneBehaviors.AnimalZone animalZone;

    public void Init() {
        animalItems = new Dictionary<AnimalName, UIAccountingReportAnimalPriorityItem>();
        foreach (AnimalName animal in System.Enum.GetValues(typeof(AnimalName))) {
            if(animal == AnimalName.Undefined) continue;
            GameObject newItem = Instantiate(priorityPrefab, priorityPrefab.transform.parent);
            UIAccountingReportAnimalPriorityItem item = newItem.GetComponent<UIAccountingReportAnimalPriorityItem>();
            item.Init(animal);

            animalItems.Add(animal, item);
        }
    }


    public void Refresh() {
        ZoneBehaviors.AnimalZone zoneToDisplay = null;
        if (accountingReportScript.selectedZone != null) {
            ZoneBehaviors.IAnimalZone iAnimalZone = accountingReportScript.selectedZone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
            // Zones with animal behaviour are still treated as unsupported when they are the
            // Butchery, so zoneToDisplay stays null and the placeholder label shows.
            if (iAnimalZone is not null && accountingReportScript.selectedZone.GetZoneAsset().zoneName != ZoneName.Butchery) {
                zoneToDisplay = iAnimalZone.GetAnimalZone();
            }
        }

        // Rows are rebuilt only when the target zone changes; refreshing twice on the same zone
        // touches no rows, and moving to a non-animal zone passes null to every row once.
        if (animalZone != zoneToDisplay) {
            animalZone = zoneToDisplay;
            foreach (KeyValuePair<AnimalName, UIAccountingReportAnimalPriorityItem> animalItem in animalItems) {
                animalItem.Value.SetZoneAnimalItemData(zoneToDisplay);
            }
        }

        mainContentWrapper.gameObject.SetActive(animalZone is not null);
        unsupportedTabLabel.gameObject.SetActive(animalZone is null);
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
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Animals);
        gameObject.SetActive(true);
    }
}
