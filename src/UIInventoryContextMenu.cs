/*
 * Builds the context menu for any object that holds an inventory, listing its resources, coins and
 * equipment. If the object is an open storefront it also lists what the owning organization is
 * selling, and for a mineshaft it shows a prioritize switch. Init wires every listener, calls
 * InitContent once to create all resource and animal rows, then calls RefreshContent, which only
 * updates amounts and visibility on those rows. RefreshContent runs again on inventory changes, on
 * store owner changes and on the owner's animal and corpse sell changes. Close removes those
 * listeners before destroying the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Globalization;

public class UIInventoryContextMenu : MonoBehaviour, IUIDialogue {

	public UIContextMenu
		UIContextMenuScript;

	public TMP_Text
		structureNameLabel;

    public GameObject
        resourcesItem,
        equipmentItem,
        animalItem,
        resourcesItemsContent,
        equipmentItemsContent;

	public TMP_Text
		capacityText;

	public TMP_Text
		inventoryOwnerTitle;

	public GameObject
		inventoryEmptyLabel;

	public Button
		inventoryButton;

    public TMP_Text
        trashpileOwnerLabel;

    public GameObject
        soldGroundResourceLabel,
        noSoldGroundResourceLabel,
        soldAnimalsLabel,
        sellingCorpsesLabel;

    public Button
        buyButton;

    public GameObject
        prioritizeToggleObject;

    public UIButtonSwitch
        prioritizeToggle;

    /// <summary>
    /// Rows created once in InitContent and reused by every refresh. RefreshContent reads these
    /// with the indexer, so a key missing here throws KeyNotFoundException.
    /// </summary>
    private Dictionary<ResourceName, ResourceListItem>
        inventoryResourcesItems,
        externallySoldResourcesItems;

    private Dictionary<AnimalName, AnimalListItem>
        animalitems;

    /// <summary>
    /// Equipment rows keyed by the inventory's equipment id. Unlike the resource rows, these are
    /// added and destroyed during refreshes to match the inventory.
    /// </summary>
    private Dictionary<int, EquipmentListItem>
        equipmentItems;

    private IInventoryView
		inventory;

	private IHasInventory
		inventoryOwner;

    private StructureBehavior.StoreBehavior
        storefrontBehavior;

    /// <summary>
    /// Organization whose sell lists are shown and whose sell events are subscribed. It stays null
    /// when the store is not opened or has no owner, and then the whole sold section is skipped.
    /// </summary>
    private ActiveOrganization
        storefrontOwner;

	private GameObject
        externallySoldResourceLabelInstance,
        externallyNoSoldResourceLabelInstance,
        soldAnimalsInstance;

    private TMP_Text
        sellingCorpsesLabelInstance;

    public GameObject GetParentGameObject() {
		return this.gameObject;
	}

	public bool IsCached() {
		return false;
	}

	public void InitForCache() {
		return;
	}

	public UIDialogueName GetName() {
		return UIDialogueName.StructureContextMenu;
	}

	/// <summary>
	/// Must run before any refresh, because RefreshContent reads inventory and the row dictionaries
	/// that this method and InitContent fill.
	/// </summary>
	public void Init(Vector3 worldPosition, IHasInventory inventoryOwner, StructureBehavior.StoreBehavior storefrontBehavior = null) {
		SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
		structureNameLabel.text = inventoryOwner.GetInventoryOwnerName();
		UIContextMenuScript.Initialize(worldPosition);
        this.inventoryOwner = inventoryOwner;
        this.storefrontBehavior = storefrontBehavior;
		inventory = inventoryOwner.GetInventory();

		inventoryButton.onClick.AddListener(InstantiateInventoryDialogue);
        inventory.GetOnInventoryChangeEvent().AddListener(RefreshContent);

        // Buy is offered only for a store that exists, is open, has an owning organization, and
        // whose owner is not the ruling organization.
        buyButton.gameObject.SetActive(
            storefrontBehavior != null &&
            storefrontBehavior.IsOpen() &&
            storefrontBehavior.GetOwningOrganization() != null &&
            !storefrontBehavior.GetOwningOrganization().IsRulingOrganization());
        buyButton.onClick.AddListener(OnBuyButtonClick);

        if (storefrontBehavior != null) {

			storefrontBehavior.OnOwnerChanged.AddListener(OnOwnerChanged);
            // The store owner's sell events are subscribed only when the market reports the store
            // as opened. Otherwise storefrontOwner stays null and no sold items are listed.
            if (MarketManager.instance.IsStoreOpened(storefrontBehavior)) {
				storefrontOwner = storefrontBehavior.GetOwningOrganization();
				if (storefrontOwner != null) {
					storefrontOwner.OnAnimalSellDictChanged.AddListener(RefreshContent);
					storefrontOwner.OnAnimalCorpseSellDictChanged.AddListener(RefreshContent);
				}
			}
		}

        inventoryOwnerTitle.text = inventoryOwner.GetInventoryOwnerName();
        if (inventoryOwner is Trashpile) {
            trashpileOwnerLabel.text = LocalizationManager.GetUIText("UI_BelongsToLabel") + " " + (inventoryOwner as Trashpile).GetOwningFamily().GetOrganizationName();
			trashpileOwnerLabel.gameObject.SetActive(true);
		} else {
			trashpileOwnerLabel.gameObject.SetActive(false);
		}

        if (inventoryOwner is Structure structure && structure.GetStructureBehavior() is StructureBehavior.MineshaftBehavior mineshaft) {
            prioritizeToggleObject.gameObject.SetActive(true);
            // The stored value is set without notify, so opening the menu does not call
            // SetPrioritized. The listener is added only afterwards.
            prioritizeToggle.SetIsOnWithoutNotify(mineshaft.IsPrioritized());
            prioritizeToggle.onValueChanged.AddListener(OnPrioritizeToggledChanged);
        } else {
            prioritizeToggleObject.gameObject.SetActive(false);
        }

        InitContent();
		RefreshContent();
        // Moves the buy button to the end of its parent, after the rows and labels created during
        // InitContent.
        buyButton.gameObject.transform.SetAsLastSibling();
	}

    private void OnPrioritizeToggledChanged(bool value) {
        if (inventoryOwner is Structure structure && structure.GetStructureBehavior() is StructureBehavior.MineshaftBehavior mineshaft) {
            mineshaft.SetPrioritized(value);
        }
    }

    /// <summary>
    /// Moves the sell-event subscriptions from the previous owner to the new one, but only while
    /// the store still reports an owning organization. Content is refreshed in every case.
    /// </summary>
    public void OnOwnerChanged(ActiveOrganization newOwner) {
		if (storefrontBehavior != null && storefrontBehavior.GetOwningOrganization() != null) {
			if (storefrontOwner != null && newOwner != storefrontOwner) {
				storefrontOwner.GetActiveOrganization().OnAnimalSellDictChanged.RemoveListener(RefreshContent);
                storefrontOwner.GetActiveOrganization().OnAnimalCorpseSellDictChanged.RemoveListener(RefreshContent);
                storefrontOwner = null;
			}

			storefrontOwner = newOwner;
			if (storefrontOwner != null) {
				storefrontOwner.GetActiveOrganization().OnAnimalSellDictChanged.AddListener(RefreshContent);
                storefrontOwner.GetActiveOrganization().OnAnimalCorpseSellDictChanged.AddListener(RefreshContent);
            }
		}
        RefreshContent();
	}

	/// <summary>
	/// Row order in resourcesItemsContent follows the order of creation: owned resource rows, the
	/// sold and nothing-sold labels, the sold resource rows, the animals label, the animal rows and
	/// finally the corpse label. All extra labels start hidden and are shown by RefreshContent as
	/// needed.
	/// </summary>
	private void InitContent() {
        inventoryResourcesItems = new Dictionary<ResourceName, ResourceListItem>();
        equipmentItems = new Dictionary<int, EquipmentListItem>();
        var trackableResourceList = EconomyManager.instance.GetCountableResourcesWithMoneyAsCoins();
        // populate resource items
        foreach (var resource in trackableResourceList) {
            var item = Instantiate(resourcesItem, resourcesItemsContent.transform).GetComponent<ResourceListItem>();
            item.SetResourceType(resource, 0);
            inventoryResourcesItems.Add(resource, item);
        }
        externallySoldResourceLabelInstance = Instantiate(soldGroundResourceLabel, resourcesItemsContent.transform);
        externallySoldResourceLabelInstance.gameObject.SetActive(false);

        externallyNoSoldResourceLabelInstance = Instantiate(noSoldGroundResourceLabel, resourcesItemsContent.transform);
        externallyNoSoldResourceLabelInstance.gameObject.SetActive(false);
        externallySoldResourcesItems = new Dictionary<ResourceName, ResourceListItem>();
        // Money gets no row in the sold section. Every other countable resource gets a second row
        // here, separate from the owned row above.
        foreach (var resource in trackableResourceList) {
            if (resource != ResourceName.Money) {
                var item = Instantiate(resourcesItem, resourcesItemsContent.transform)
                    .GetComponent<ResourceListItem>();
                item.SetResourceType(resource, 0);
                externallySoldResourcesItems.Add(resource, item);
            }
        }

        soldAnimalsInstance = Instantiate(soldAnimalsLabel, resourcesItemsContent.transform);
        soldAnimalsInstance.gameObject.SetActive(false);
        animalitems = new Dictionary<AnimalName, AnimalListItem>();
        foreach (var animal in Enum.GetValues(typeof(AnimalName))) {
            // The enum member with value 0 gets no row. RefreshContent applies the same test, so
            // animalitems lookups there only use keys that exist.
            if ((AnimalName) animal != 0) {
                var item = Instantiate(animalItem, resourcesItemsContent.transform)
                    .GetComponent<AnimalListItem>();
                item.SetAnimal((AnimalName) animal);
                animalitems.Add((AnimalName) animal, item);
            }
        }
        sellingCorpsesLabelInstance = Instantiate(sellingCorpsesLabel, resourcesItemsContent.transform)
            .GetComponent<TMP_Text>();
        sellingCorpsesLabelInstance.gameObject.SetActive(false);
	}

	private void RefreshContent() {
		// At or above the maximum capacity, only the contained weight is shown, with no limit.
		// Weights are divided by 1000 and printed with one decimal in en-US format, so 2500 shows
		// as "2.5".
		if (inventory.GetCapacity() >= InventoryDefinition.MAX_INVENTORY_CAPACITY) {
			capacityText.text = LocalizationManager.GetUIText("ContainsLabel") + " " + (inventory.GetTotalWeight() / 1000f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("KilogramLabel");
		} else {
			capacityText.text = LocalizationManager.GetUIText("CapacityLabel") + " " + (inventory.GetTotalWeight() / 1000f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " / " + (inventory.GetCapacity() / 1000f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("KilogramLabel");
		}

		bool thereAreResources = false;
		var existingResource = inventory.GetExistingResourceContent();

        // first do money range
        MoneyDistribution moneyDistribution = default;
        // The single Money amount is split by GetMoneyDistribution into copper, silver and gold
        // counts shown on the three coin rows. A positive total counts as content for the empty
        // label.
        if (existingResource.ContainsKey(ResourceName.Money)) {
            int moneyAmount = existingResource[ResourceName.Money].GetAmount();
            moneyDistribution = Utils.GetMoneyDistribution(moneyAmount);

            if (moneyAmount > 0) {
                thereAreResources = true;
            }

            inventoryResourcesItems[ResourceName.CopperCoins].SetResourceAmount(moneyDistribution.copper);
            inventoryResourcesItems[ResourceName.SilverCoins].SetResourceAmount(moneyDistribution.silver);
            inventoryResourcesItems[ResourceName.GoldCoins].SetResourceAmount(moneyDistribution.gold);
        } else {
            inventoryResourcesItems[ResourceName.CopperCoins].SetResourceAmount(0);
            inventoryResourcesItems[ResourceName.SilverCoins].SetResourceAmount(0);
            inventoryResourcesItems[ResourceName.GoldCoins].SetResourceAmount(0);
        }

        foreach (var resourceItem in inventoryResourcesItems) {
            // Money and coin rows were set just above, so they are skipped here to keep the split
            // values.
            if (resourceItem.Key == ResourceName.Money ||
                resourceItem.Key == ResourceName.CopperCoins ||
                resourceItem.Key == ResourceName.SilverCoins ||
                resourceItem.Key == ResourceName.GoldCoins) {
                continue;
            }
            if (existingResource.ContainsKey(resourceItem.Key)) {
                int amount = existingResource[resourceItem.Key].GetAmount();
                resourceItem.Value.SetResourceAmount(amount);

                if (amount > 0) {
                    thereAreResources = true;
                }
            } else {
                resourceItem.Value.SetResourceAmount(0);
            }
        }
        
        // All sold rows, animal amounts and sold labels are reset first, so a store without an
        // owner shows none of them.
        foreach (var resourceItem in externallySoldResourcesItems) {
            resourceItem.Value.SetResourceAmount(0);
        }
		foreach (var animalItem in animalitems) {
			animalItem.Value.SetAnimalAmount(0);
		}
		soldAnimalsInstance.SetActive(false);
		externallySoldResourceLabelInstance.SetActive(false);
        externallyNoSoldResourceLabelInstance.SetActive(false);

        sellingCorpsesLabelInstance.gameObject.SetActive(false);

        if (storefrontOwner != null) {
            externallySoldResourceLabelInstance.SetActive(true);
            IInventoryView org = storefrontOwner.GetActiveOrganization().inanimateInventoryCollection.GetInventory();
            var hasResourcesForSale = false;
            foreach (var resourceToSell in storefrontOwner.GetActiveOrganization().remainingSellDict)
            {
                var personalInventoryAmount = inventoryResourcesItems[resourceToSell.Key].GetResourceAmount();
                var organizationInventoryAmount = org.GetFreeResourceAmount(resourceToSell.Key);
                // The display amount is the remaining sell quantity minus what this inventory
                // already holds, capped between 0 and the organization's free stock. Example:
                // remaining 10, held 3, free 5 gives Clamp(7, 0, 5) = 5; held 12 gives Clamp(-2,
                // 0, 5) = 0.
                var displayValue = Mathf.Clamp(resourceToSell.Value - personalInventoryAmount, 0, organizationInventoryAmount);
                externallySoldResourcesItems[resourceToSell.Key].SetResourceAmount(displayValue);
                if (displayValue > 0)
                {
                    hasResourcesForSale = true;
                }
            }
            
            // The nothing-for-sale label appears when every listed sell entry clamps to 0,
            // including when the sell dictionary is empty.
            externallyNoSoldResourceLabelInstance.SetActive(!hasResourcesForSale);

			bool hasAnimals = false;
			foreach (var animalSold in storefrontOwner.GetActiveOrganization().GetAnimalsSold()) {
				if (animalSold.Key != 0) { // check does not cover null type animals
					animalitems[animalSold.Key].SetAnimalAmount(animalSold.Value);
					animalitems[animalSold.Key].UpdateAnimal();
					if (animalSold.Value > 0) {
						hasAnimals = true;
					}
				}
			}
			soldAnimalsInstance.SetActive(hasAnimals);

            int amountOfSoldCorpses = storefrontOwner.GetActiveOrganization().GetAmountOfCorpsesSold();
            if (amountOfSoldCorpses > 0) {
                sellingCorpsesLabelInstance.gameObject.SetActive(true);
                sellingCorpsesLabelInstance.text = LocalizationManager.GetUIText("UI_SellingAnimalCorpses") + ": " + amountOfSoldCorpses.ToString();
            }
        }

        // Equipment rows are kept in step by id: rows whose id left the inventory are destroyed,
        // and new ids get a row. A row whose id is still present is kept without calling SetItem
        // again.
        var existingEquipments = inventory.GetEquipmentContent();
        RemoveInvalidEquipmentItems(existingEquipments);
        foreach (var existingEq in existingEquipments) {
			if (!equipmentItems.ContainsKey(existingEq.Key)) {
                var item = Instantiate(equipmentItem, equipmentItemsContent.transform)
                    .GetComponent<EquipmentListItem>();
                item.SetItem(existingEq.Value);
                equipmentItems.Add(existingEq.Key, item);
			}
		}

        // Sold items and animals do not count here. Only the owned equipment and positive owned
        // resource amounts decide whether the empty label shows.
        if (equipmentItems.Count == 0 && !thereAreResources) {
			inventoryEmptyLabel.gameObject.SetActive(true);
		} else {
			inventoryEmptyLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Collects ids first and removes them after the loop, because removing entries from the
    /// dictionary while enumerating it would throw.
    /// </summary>
    private void RemoveInvalidEquipmentItems(Dictionary<int,Equipment> eqInv) {
        var toRemove = new List<int>();
        foreach(var ei in equipmentItems) {
            if (!eqInv.ContainsKey(ei.Key)) {
                toRemove.Add(ei.Key);
                Destroy(ei.Value.gameObject);
            }
        }
        foreach(var id in toRemove) {
            equipmentItems.Remove(id);
        }
    }

	public void Open() { }

	public void InstantiateInventoryDialogue() {
		UIInventoryDetail inventoryDetailInstance = UIManager.instance.InstantiateUIDialogue(UIDialogueName.InventoryDetail, false) as UIInventoryDetail;
		inventoryDetailInstance.Init(inventoryOwner);
		inventoryDetailInstance.Open();
		// The new inventory detail dialogue is opened before this context menu is closed.
		UIManager.instance.CloseUIContextMenu(true);
	}

	/// <summary>
	/// Unsubscribes from everything Init or OnOwnerChanged subscribed to, then destroys the menu.
	/// It returns true whatever forceClose is.
	/// </summary>
	public bool Close(bool forceClose) {
		inventory.GetOnInventoryChangeEvent().RemoveListener(RefreshContent);
		if (storefrontBehavior != null) {
			storefrontBehavior.OnOwnerChanged.RemoveListener(OnOwnerChanged);
        }
        if (storefrontOwner != null) {
			storefrontOwner.GetActiveOrganization().OnAnimalSellDictChanged.RemoveListener(RefreshContent);
            storefrontOwner.GetActiveOrganization().OnAnimalCorpseSellDictChanged.RemoveListener(RefreshContent);
        }
        prioritizeToggle.onValueChanged.RemoveListener(OnPrioritizeToggledChanged);
        Destroy(this.gameObject);
		return true;
	}

    public void OnBuyButtonClick() {

        UIFinancesBook uIFinancesBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FinancesBook, false) as UIFinancesBook;
        uIFinancesBook.Init(FinancesTabName.Purchase, storefrontBehavior.GetOwningOrganization().worldOrganization);
        uIFinancesBook.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }
}
