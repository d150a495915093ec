/*
 * A toggle for one warehouse animal or animal corpse that marks it for sale. SetAnimal or
 * SetCorpse binds the toggle to one of the two and clears the other. Both read the current sale
 * status from MarketManager without raising the change event. Changes made by the user go through
 * OnValueChanged, which adds the base animal to, or removes it from, the MarketManager sale list
 * for the stored market type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIWarehouseAnimalForSaleToggle : MonoBehaviour
{
    public Toggle toggle;
    public Image icon;
    public ActiveAnimal animal;
    public AnimalName corpseAnimalName;
    public Corpse corpse;
    public ActiveOrganization owner;
    /// <summary>
    /// Set only by SetAnimal; SetCorpse leaves it unchanged, and it decides which MarketManager
    /// lists OnValueChanged updates.
    /// </summary>
    MarketActionDataType marketActionDataType;

    public UIOnHoverTooltip onHoverTooltip;

    public void Awake()
    {
        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    public void SetAnimal(ActiveAnimal animal, ActiveOrganization owner, MarketActionDataType marketActionDataType)
    {
        corpse = null;
        this.animal = animal;
        this.owner = owner;
        this.marketActionDataType = marketActionDataType;

        // animal must be non-null, since the icon, the tooltip gender and the tooltip animal are
        // all read from it.
        icon.sprite = animal.animalAsset.animalIcon;
        
        bool valueToSet = false;
        // The initial checked state is whether this animal is already in the sale list for its
        // species and market type; any other type leaves it unchecked.
        switch (marketActionDataType)
        {
            case MarketActionDataType.LocalMarket:
                valueToSet = MarketManager.instance.GetWarehouseLocalSellNormalAnimals(animal.animalName).Contains(animal);
                break;
            case MarketActionDataType.CaravanMarket:
                valueToSet = MarketManager.instance.GetWarehouseCaravanSellNormalAnimals(animal.animalName).Contains(animal);
                break;
            case MarketActionDataType.LocalButchers:
                valueToSet = MarketManager.instance.GetWarehouseLocalSellButcherableAnimals(animal.animalName).Contains(animal);
                break;
            default:
                break;
        }

        // Setting without notify keeps OnValueChanged from firing and sending the same sale state
        // back to MarketManager.
        toggle.SetIsOnWithoutNotify(valueToSet);

        onHoverTooltip.SetGender(animal.baseAnimal.gender);
        onHoverTooltip.SetActiveAnimal(animal);
    }

    public void SetCorpse(Corpse animalCorpse, AnimalName corpseAnimalName, ActiveOrganization owner)
    {
        animal = null;
        this.corpse = animalCorpse;
        this.owner = owner;
        this.corpseAnimalName = corpseAnimalName;

        // The icon comes from the species passed in, while the checked state below uses the name
        // taken from the corpse's own base animal.
        icon.sprite = AnimalManager.instance.GetAnimalAsset(corpseAnimalName).animalIcon;

        // Only the local corpse sale list is checked, whatever market type is stored.
        bool valueToSet = MarketManager.instance.GetWarehouseLocalSellAnimalCorpses(((BaseAnimal)corpse.mortalBase).animalName).Contains(corpse);
        toggle.SetIsOnWithoutNotify(valueToSet);

        onHoverTooltip.SetGender((corpse.mortalBase as BaseAnimal).gender);
    }

    public void OnValueChanged(bool val)
    {
        switch (marketActionDataType)
        {
            default:
                break;
            // The local and caravan markets handle only live animals; with a corpse bound, these
            // cases do nothing.
            case MarketActionDataType.LocalMarket:
                if (animal != null)
                {
                    if (val == true)
                        MarketManager.instance.SetNormalAnimalWarehouseLocallySold(animal.baseAnimal);
                    else
                        MarketManager.instance.RemoveNormalAnimalWarehouseLocallySold(animal.baseAnimal);
                }
                break;
            case MarketActionDataType.CaravanMarket:
                if (animal != null)
                {
                    if (val == true)
                        MarketManager.instance.SetNormalAnimalWarehouseCaravanSold(animal.baseAnimal);
                    else
                        MarketManager.instance.RemoveNormalAnimalWarehouseCaravanSold(animal.baseAnimal);
                }
                break;
            case MarketActionDataType.LocalButchers:
                // Butchers accept either kind: the live animal's base is preferred, then the
                // corpse's base; if neither resolves, nothing is sent.
                BaseAnimal ba = animal != null ? animal.baseAnimal : corpse != null ? (corpse.mortalBase as BaseAnimal) : null;
                if (ba != null)
                {
                    if (val == true)
                        MarketManager.instance.SetButcherableAnimalOrCorpseWarehouseLocallySold(ba);
                    else
                        MarketManager.instance.RemoveButcherableAnimalOrCorpseWarehouseLocallySold(ba);
                }
                break;
        }
    }


}
