/*
 * Holds one resource's toggle in the storage tab and mirrors it into the current zone's
 * storagePrioritizedResources. SetResource fills the icon and tooltip, and SetZone loads the
 * zone's value without firing the listener. User clicks write the value back and clear the
 * recommended, everything and category toggle-all toggles when those no longer hold.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Represents the single image item in resources tab. Contains resource definition in it.
/// </summary>
public class UIZoneStorageResourceItem : MonoBehaviour 
{
    public Image image;
    public Toggle toggle;
    public ResourceDefinition resource;
    public UIAccountingReportStorageTab storageTab;
    public UIZoneStorageResourceCategory categoryScript;
    public UIOnHoverTooltip hoverTooltip;

    Zone zone;

    public void Awake() {
        toggle.onValueChanged.AddListener(OnToggleClicked);
    }

    public void SetZone(Zone zone) {
        if (this.zone != zone && zone != null) {
            this.zone = zone;

            bool prioritized = zone.storagePrioritizedResources[resource.resourceName];
            bool recommended = zone.GetZoneAsset().IsResourceStorageRecommended(resource);

            // This is an exclusive-or of prioritised and recommended: any mismatch means the zone
            // no longer follows the recommended settings, so that toggle is cleared, while a match
            // leaves it unchanged.
            if ((prioritized && !recommended) || (!prioritized && recommended)) {
                storageTab.recommendedSettings.SetIsOnWithoutNotify(false);
            }

            toggle.SetIsOnWithoutNotify(prioritized);
        }
    }

    public void SetResource(ResourceDefinition resource, UIZoneStorageResourceCategory categoryScript) {
        hoverTooltip.SetResourceName(resource);
        this.categoryScript = categoryScript;
        this.resource = resource;
        image.sprite = resource.mainIcon;
    }

    public void OnToggleClicked(bool val) {
        // Needs SetZone to have run, since zone is null until then.
        zone.storagePrioritizedResources[resource.resourceName] = val;
        bool recommended = zone.GetZoneAsset().IsResourceStorageRecommended(resource);
        if ((val && !recommended) || (!val && recommended)) {
            storageTab.recommendedSettings.SetIsOnWithoutNotify(false);
        }
        // Unchecking one resource means not all are on, so the tab-wide and category "all" toggles
        // turn off without notifying; checking a resource never turns them back on.
        if (!val) {
            storageTab.everything.SetIsOnWithoutNotify(false);
            categoryScript.toggleAll.SetIsOnWithoutNotify(false);
        }
    }
}
