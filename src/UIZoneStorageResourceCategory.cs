/*
 * Builds and drives one collapsible category of storage priority toggles in the storage tab.
 * SetCategory creates an item per countable resource of the type, skipping those flagged
 * specialStorageResourceWithRemoveOnTrashpile, and wires the header and toggle-all listeners.
 * UpdateZone then points every item at a zone and syncs the toggle-all state. Bulk actions set
 * each item toggle's isOn, which fires that item's own listener and writes the value into the
 * zone's storage priorities.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Represents a category of resources inside accounting report storage tab. E.g. In food category resource items have meats, fruits, and vegetables.
/// </summary>
public class UIZoneStorageResourceCategory : MonoBehaviour
{
    public UIAccountingReportStorageTab storageTab;
    public UIZoneStorageResourceItem resourceItemPrefab;
    public List<UIZoneStorageResourceItem> resourceItems;
    public RectTransform contentParent;

    public Toggle toggleAll;

    public Sprite categoryOpenSprite;
    public Sprite categoryClosedSprite;
    public Button categoryButton;
    public Image categoryButtonIndicator;
    public TMP_Text categoryLabel;

    private bool isOpen = true;
    private Zone zone;

    //this is used as a parameter to identify a zone and disply relevant filteres on the newly open zone
    public void UpdateZone(Zone zone) {
        // Items are re-pointed only when the zone changes and is non-null; a null zone still
        // clears the stored field, so the next non-null zone passes this check.
        if (this.zone != zone && zone != null) {
            bool wasAllTrue = true;
            foreach (UIZoneStorageResourceItem resource in resourceItems) {
                resource.SetZone(zone);
                if (!zone.storagePrioritizedResources[resource.resource.resourceName]) {
                    wasAllTrue = false;
                }
            }

            // Toggle-all is on only when every resource in this category is prioritised in the
            // zone; one unchecked resource leaves it off. It is set without notify so it does not
            // push its value into the items.
            toggleAll.SetIsOnWithoutNotify(wasAllTrue);
        }
        this.zone = zone;
    }

    public void SetCategory(ResourceType type) {
        categoryLabel.text = LocalizationManager.GetDisplayName(type);
        categoryButton.onClick.AddListener(OnButtonClicked);

        toggleAll.onValueChanged.AddListener(OnToggleAllClicked);

        resourceItems = new List<UIZoneStorageResourceItem>();
        foreach (ResourceDefinition resDef in EconomyManager.instance.GetCountableResourceOfType(type)) {
            if (!resDef.specialStorageResourceWithRemoveOnTrashpile) {
                GameObject newItem = Instantiate(resourceItemPrefab.gameObject, contentParent);
                UIZoneStorageResourceItem resourceScript = newItem.GetComponent<UIZoneStorageResourceItem>();
                newItem.gameObject.SetActive(true);
                resourceScript.SetResource(resDef, this);
                resourceItems.Add(resourceScript);
            }
        }
    }

    public void OnClearAllClicked() {
        // Toggle-all is cleared silently first; setting each item's isOn then notifies the item,
        // which updates the zone and, for false, clears toggle-all and the tab's everything
        // toggle.
        toggleAll.SetIsOnWithoutNotify(false);
        foreach (UIZoneStorageResourceItem resource in resourceItems) {
            resource.toggle.isOn = false;
        }
    }

    public void OnPasteClipboard() {
        toggleAll.SetIsOnWithoutNotify(false);
        foreach (UIZoneStorageResourceItem resource in resourceItems) {
            // Reads the player's clipboard by resource name, so the clipboard must hold an entry
            // for every resource in this category.
            resource.toggle.isOn = PlayerManager.instance.storagePrioritizedResourcesClipboard[resource.resource.resourceName];
        }
    }

    public void OnRecommendedSettings() {
        toggleAll.SetIsOnWithoutNotify(false);
        foreach (UIZoneStorageResourceItem resource in resourceItems) {
            // Needs UpdateZone to have set a zone first; until then zone is null.
            resource.toggle.isOn = zone.GetZoneAsset().IsResourceStorageRecommended(resource.resource);
        }
    }

    /// <summary>
    /// Setting isOn on each item runs that item's toggle listener, so the zone is updated one
    /// resource at a time.
    /// </summary>
    public void OnToggleAllClicked(bool val) {
        foreach (UIZoneStorageResourceItem resource in resourceItems) {
            resource.toggle.isOn = val;
        }
    }

    public void OnButtonClicked() {
        isOpen = !isOpen;

        if (isOpen) {
            categoryButtonIndicator.sprite = categoryOpenSprite;
        }
        else {
            categoryButtonIndicator.sprite = categoryClosedSprite;
        }

        foreach (UIZoneStorageResourceItem resource in resourceItems) {
            // Collapsing only hides the items, so their toggles keep their state.
            resource.gameObject.SetActive(isOpen);
        }
    }
}
