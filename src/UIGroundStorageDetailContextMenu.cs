/*
 * Shows a ground storage's contents and capacity and lets the player pick either automatic storage
 * or a single restricted resource. Init subscribes RefreshResourceContent to the inventory's
 * change event, so the listed rows are rebuilt on every inventory change until Close unsubscribes.
 * The mode is chosen through UIGroundStorageResourceToggle items: one auto toggle, plus one for
 * each viable resource that the game settings make obtainable. Each toggle calls the storage
 * behavior when it is switched on.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIGroundStorageDetailContextMenu : MonoBehaviour, IUIDialogue
{
    public UIContextMenu UIContextMenuScript;
    public RectTransform togglesParent;
    public UIGroundStorageResourceToggle resourceToggle;
    public TMP_Text titleText;
    public TMP_Text capacityText;
    public RectTransform resourceListItemParent;
    public ResourceListItem resourceItem;
    public GameObject containsNoResourcesLabel;

    IInventoryView inventory;
    StructureBehavior.GroundStorageBehavior storageBehavior;
    List<ResourceName> rOptions;
    List<ResourceListItem> resourceItems;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return false;
    }

    public void InitForCache()
    {

    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.GroundStorageContextMenu;
    }

    public void Init(Vector3 worldPosition, Structure structure, StructureBehavior.GroundStorageBehavior storageBehavior)
    {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);

        // Must exist before the first RefreshResourceContent, which destroys the rows it holds.
        resourceItems = new List<ResourceListItem>();

        this.storageBehavior = storageBehavior;

        UIContextMenuScript.Initialize(worldPosition);

        titleText.text = LocalizationManager.GetDisplayName(structure.GetStructureAsset().structureName);
        inventory = structure.GetInventory();
        inventory.GetOnInventoryChangeEvent().AddListener(RefreshResourceContent);

        RefreshResourceContent();

        rOptions = new List<ResourceName>();
        GameObject toInstantiate = Instantiate(resourceToggle.gameObject, togglesParent);
        toInstantiate.gameObject.SetActive(true);
        UIGroundStorageResourceToggle tmpToggle = toInstantiate.GetComponent<UIGroundStorageResourceToggle>();
        tmpToggle.InitAuto(this.storageBehavior);
        ResourceName retrictedResource = ResourceName.Undefined;
        // Here, and for the matching resource toggle below, setting isOn after the toggle's
        // listener was attached calls back into the storage behavior, applying the mode it already
        // has.
        if (storageBehavior.IsAuto())
        {
            tmpToggle.toggle.isOn = true;
        } else
        {
            retrictedResource = storageBehavior.GetRestrictedResource();
        }

        foreach (ResourceName resource in storageBehavior.GetViableResources())
        {
            if (GameManager.instance.gameSettings.IsResourceObtainable(resource))
            {
                toInstantiate = Instantiate(resourceToggle.gameObject, togglesParent);
                toInstantiate.gameObject.SetActive(true);
                UIGroundStorageResourceToggle t = toInstantiate.GetComponent<UIGroundStorageResourceToggle>();
                t.Init(resource, EconomyManager.instance.GetResourceIcon(resource), this.storageBehavior);
                // retrictedResource stays Undefined in auto mode, so no resource toggle is
                // switched on then.
                if (retrictedResource != ResourceName.Undefined && resource == retrictedResource)
                {
                    t.toggle.isOn = true;
                }
            }
        }
    }

    public void RefreshResourceContent()
    {
        // Weights are divided by 1000 and printed with one decimal using en-US formatting, so the
        // separator is always a dot: 12500 and 40000 give 12.5 / 40.0 Kg.
        capacityText.text = LocalizationManager.GetUIText("CapacityLabel") + " " + (inventory.GetTotalWeight() / 1000f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " / " + (inventory.GetCapacity() / 1000f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " Kg";
        // Rows from the previous refresh are destroyed and the list is replaced, so repeated
        // change events never stack rows.
        for (int i = resourceItems.Count - 1; i >= 0; i--)
        {
            Destroy(resourceItems[i].gameObject);
        }
        resourceItems = new List<ResourceListItem>();
        // An empty inventory shows only the no-resources label and no rows.
        if (inventory.GetTotalWeight() == 0)
        {
            containsNoResourcesLabel.SetActive(true);
            return;
        }
        foreach (KeyValuePair<ResourceName, Resource> r in inventory.GetAllowedResourceContent())
        {
            // This sits inside the loop, so the label is cleared only when the allowed content has
            // at least one entry; entries with zero amount get no row.
            containsNoResourcesLabel.SetActive(false);
            if (r.Value.GetAmount() > 0)
            {
                GameObject newInstantiatedObj = Instantiate(resourceItem.gameObject, resourceListItemParent);
                ResourceListItem rli = newInstantiatedObj.GetComponent<ResourceListItem>();
                newInstantiatedObj.SetActive(true);
                rli.SetResourceType(r.Key, r.Value.GetAmount(), true);
                resourceItems.Add(rli);
            }
        }
    }

    public void Open()
    {

    }

    public bool Close(bool forceClose)
    {
        inventory.GetOnInventoryChangeEvent().RemoveListener(RefreshResourceContent);

        Destroy(gameObject);
        return true;
    }
}
