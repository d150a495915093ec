/*
 * Represents one selectable resource or animal entry in the sell tab and mirrors its market and
 * ownership state. Refresh asks MarketManager whether the entry is offered or bought through local
 * and caravan channels, shows at most one of three trade icons, and records isActiveOnMarket and
 * isOwned for the category filter. Switching the toggle on reports this entry to the sell tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWarehouseResourceItemToggle : MonoBehaviour
{
    public UIWarehouseSellTab sellTab;
    public Toggle toggle;
    public Image icon;
    public ResourceDefinition resource;
    public AnimalAsset animal;
    public Image sellingAny;
    public Image buyingAny;
    public Image sellingAndBuyingAny;
    public Image ownsIcon;
    public bool isActiveOnMarket;
    public bool isOwned;
    public UITutorialElementGlow tutorialGlow;
    public UIOnHoverTooltip hoverTooltip;

    public void Awake()
    {
        toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    public void InitResource(ResourceDefinition resource)
    {
        this.resource = resource;
        icon.sprite = resource.mainIcon;

        Refresh();
    }

    public void InitAnimal(AnimalAsset animal)
    {
        this.animal = animal;
        icon.sprite = animal.animalIcon;

        Refresh();
    }

    /// <summary>
    /// A set resource takes precedence over an animal; with neither set nothing changes.
    /// </summary>
    public void Refresh()
    {
        if (resource != null)
        {
            var isOffered = MarketManager.instance.IsWarehouseResourceOfferedToLocal(resource.resourceName) ||
                MarketManager.instance.IsWarehouseResourceOfferedToCaravan(resource.resourceName);

            var isBought = MarketManager.instance.IsWarehouseResourceBoughtFromLocal(resource.resourceName) ||
                MarketManager.instance.IsWarehouseResourceBoughtFromCaravan(resource.resourceName);

            // Offered only shows sellingAny, bought only shows buyingAny, both shows
            // sellingAndBuyingAny, and neither hides all three.
            sellingAny.gameObject.SetActive(isOffered && !isBought);
            buyingAny.gameObject.SetActive(isBought && !isOffered);
            sellingAndBuyingAny.gameObject.SetActive(isBought && isOffered);

            isActiveOnMarket = isBought || isOffered;

            // Owned means the ruling organization's inventory has a positive free amount of this
            // resource.
            isOwned = PlayerManager.instance.rulingActiveOrganization.inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(resource.resourceName) > 0;
            ownsIcon.gameObject.SetActive(isOwned);

            hoverTooltip.SetResourceName(resource);
            hoverTooltip.displayType = UIOnHoverTooltipDisplayType.ResourceName;
        }
        else if (animal != null)
        {
            // Animal offers and purchases also count the corpse checks for the local market.
            var isOffered = MarketManager.instance.IsWarehouseAnimalTypeOfferedToLocal(animal.animalName) ||
                MarketManager.instance.IsWarehouseAnimalTypeOfferedToCaravan(animal.animalName) ||
                MarketManager.instance.IsWarehouseAnimalCorpseTypeOfferedToLocal(animal.animalName);

            var isBought = MarketManager.instance.IsWarehouseAnimalTypeBoughtFromLocal(animal.animalName) ||
                MarketManager.instance.IsWarehouseAnimalTypBoughtFromCaravan(animal.animalName) ||
                MarketManager.instance.IsWarehouseAnimalCorpseTypBoughtFromLocal(animal.animalName);

            sellingAny.gameObject.SetActive(isOffered && !isBought);
            buyingAny.gameObject.SetActive(isBought && !isOffered);
            sellingAndBuyingAny.gameObject.SetActive(isBought && isOffered);

            isActiveOnMarket = isBought || isOffered;

            isOwned = PlayerManager.instance.rulingActiveOrganization.FamilyOwnsActiveOrButcherableAnimal(animal.animalName);
            ownsIcon.gameObject.SetActive(isOwned);

            hoverTooltip.SetAnimalName(animal);
            hoverTooltip.displayType = UIOnHoverTooltipDisplayType.AnimalName;
        }
    }

    /// <summary>
    /// Only switching on is reported; switching off calls nothing.
    /// </summary>
    public void OnToggleChanged(bool val)
    {
        if (val)
        {
            sellTab.SetActiveItem(this);
        }
    }
}
