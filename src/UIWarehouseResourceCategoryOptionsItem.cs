/*
 * Builds one collapsible sell-tab category holding a toggle cloned from the resourceItemToggle
 * template for each given resource, or in animal mode for each tradeable animal. Both Init methods
 * end in CommonInit, which sets the label, click listener and open state. EvaluateVisibility
 * combines the sell tab's hide toggles with each item's market and ownership flags, which
 * RefreshItems updates.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIWarehouseResourceCategoryOptionsItem : MonoBehaviour
{
    public UIWarehouseResourceItemToggle resourceItemToggle;
    public bool isOpen;

    ResourceType type;
    public bool isAnimalType;
    private bool isInvisible;
    public GameObject categoryGlow;
    public Image categoryButtonIndicator;
    public Sprite categoryOpenSprite;
    public Sprite categoryClosedSprite;
    public Button categoryButton;
    public TMP_Text categoryNameLabel;
    public UIWarehouseSellTab sellTab;
    public List<UIWarehouseResourceItemToggle> items;

    public void InitResourceMode(ResourceType type, List<ResourceDefinition> resources)
    {
        isAnimalType = false;

        items = new List<UIWarehouseResourceItemToggle>();

        this.type = type;

        foreach (ResourceDefinition resource in resources)
        {
            GameObject itemGO = Instantiate(resourceItemToggle.gameObject, transform);
            itemGO.SetActive(true);
            UIWarehouseResourceItemToggle item = itemGO.GetComponent<UIWarehouseResourceItemToggle>();
            items.Add(item);
            item.InitResource(resource);
        }

        CommonInit();
    }

    public void InitAnimalMode()
    {
        isAnimalType = true;

        items = new List<UIWarehouseResourceItemToggle>();

        type = ResourceType.Animal;

        foreach (AnimalAsset res in AnimalManager.instance.GetAllTradeableAnimals())
        {
            GameObject itemGO = Instantiate(resourceItemToggle.gameObject, transform);
            itemGO.SetActive(true);
            UIWarehouseResourceItemToggle item = itemGO.GetComponent<UIWarehouseResourceItemToggle>();
            items.Add(item);
            item.InitAnimal(res);
        }

        CommonInit();
    }

    private void CommonInit()
    {
        categoryNameLabel.text = LocalizationManager.GetDisplayName(type);
        categoryButton.onClick.AddListener(OnButtonClicked);
        isOpen = true;
        categoryButtonIndicator.sprite = categoryOpenSprite;
    }

    /// <summary>
    /// Items show only while open, so visibility is recomputed before the glow.
    /// </summary>
    public void OnButtonClicked()
    {
        isOpen = !isOpen;

        if (isOpen)
        {
            categoryButtonIndicator.sprite = categoryOpenSprite;
        }
        else
        {
            categoryButtonIndicator.sprite = categoryClosedSprite;
        }

        EvaluateVisibility();
        EvaluateGlow();
    }

    /// <summary>
    /// Glows only when collapsed during a tutorial sequence linked to this type while the
    /// trade-item glow element is active.
    /// </summary>
    public void EvaluateGlow()
    {
        if (categoryGlow != null)
        {
            if (!isOpen && TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithResourceType(type) &&
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.WarehouseTradeItem))
            {
                categoryGlow.SetActive(true);
            }
            else
            {
                categoryGlow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A null set refreshes every item; the isAnimalType check comes first because animal toggles
    /// carry no resource to look up.
    /// </summary>
    public void RefreshItems(HashSet<ResourceName> resources = null)
    {
        foreach (UIWarehouseResourceItemToggle item in items)
        {
            if (isAnimalType || resources == null || resources.Contains(item.resource.resourceName))
            {
                item.Refresh();
            }
        }
    }

    public void EvaluateVisibility()
    {
        bool hasItems = false;
        bool hideUnowned = sellTab.hideUnownedToggle.isOn;
        bool hideInactive = sellTab.hideInactiveToggle.isOn;

        foreach (UIWarehouseResourceItemToggle item in items)
        {
            bool isActiveOnMarket = item.isActiveOnMarket;
            bool isOwned = item.isOwned;
            // With hideUnowned alone an item needs isOwned, with hideInactive alone it needs
            // isActiveOnMarket, with both it needs both, and with neither it always shows.
            bool visible =
                !(hideInactive || hideUnowned)
                    || (isActiveOnMarket && isOwned)
                    || (isActiveOnMarket && !hideUnowned)
                    || (isOwned && !hideInactive);

            // hasItems ignores isOpen, so a collapsed category keeps its header while any item
            // passes the filters, and the category hides when none does.
            hasItems |= visible;

            item.gameObject.SetActive(isOpen && visible);
        }

        gameObject.SetActive(hasItems);
    }
}
