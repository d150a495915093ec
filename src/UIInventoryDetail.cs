/*
 * Shows one inventory owner's storage in a desk-screen dialogue: a header icon and name, used
 * weight against capacity, one row per resource, and a separate list of resources set aside as
 * taxes. Init records the owner, caches its inventory, builds the row dictionaries and decides
 * once whether the owner pays taxes, then calls RefreshContent. Init must run before Open, because
 * Open and Close subscribe and unsubscribe RefreshContent on the cached inventory and, for
 * taxpayers, on the owner's taxed-resources event. RefreshContent totals taxes and production,
 * prunes stale rows, rebuilds the taxed rows and updates or creates resource rows through
 * InstantiateOrAddResource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;


public class UIInventoryDetail : MonoBehaviour, IUIDialogue
{
	[SerializeField] public UIDeskScreen UIDeskScreenScript;

	[SerializeField] public Button closeButton;
	[SerializeField] public Image storageIcon;
	[SerializeField] public TMPro.TMP_Text storageNameText;
	[SerializeField] public TMPro.TMP_Text capacityText;

	// Container to show resources
	[SerializeField] public TMPro.TMP_Text resourcesLabel;
	[SerializeField] public RectTransform resourcesItemsContent;
	[SerializeField] public GameObject resourcesItem;

	[SerializeField] public RectTransform taxedItemsContent;

	// Container to show own equipment
	[SerializeField] public GameObject equipmentItemsContent;
	[SerializeField] public GameObject equipmentItem;

	[SerializeField] public GameObject noResourcesLabel;
	[SerializeField] public GameObject noTaxedResourcesLabel;

	[SerializeField] public GameObject noEquipmentLabel;
	[SerializeField] public GameObject noInventoryLabel;
	[SerializeField] public GameObject inventoryContentWrapper;

	/// <summary>
	/// Resource rows keyed by resource. They are kept between refreshes and updated in place, and
	/// RemoveInvalidResources destroys those whose resource is gone or has no free amount.
	/// </summary>
	private Dictionary<ResourceName, UIResourceTupleItem> resourcesItems;
	/// <summary>
	/// Taxed rows, destroyed and recreated on each RefreshContent rather than updated.
	/// </summary>
	private Dictionary<ResourceName, UIResourceTupleItem> taxedResourcesItems;
	/// <summary>
	/// Equipment rows keyed by an integer id; here they are only pruned against the inventory's
	/// equipment content.
	/// </summary>
	private Dictionary<int, EquipmentListItem> equipmentItems;
	private IInventoryView inventory;
	private IHasInventory inventoryOwner;
	/// <summary>
	/// Decided in Init and not reset there. It gates the tax totals in RefreshContent and the tax
	/// event subscriptions in Open and Close.
	/// </summary>
	private bool paysTaxes = false;
	/// <summary>
	/// Set by the as casts in Init, so each is null when the owner is not of that type. An owner of
	/// neither type never pays taxes.
	/// </summary>
	private ActiveOrganization ownerActiveOrganization;
	private Zone ownerZone;


	public GameObject GetParentGameObject()
	{
		return gameObject;
	}

	public bool IsCached()
	{
		return UIDeskScreenScript.isCached;
	}

	public void InitForCache()
	{
	}

	public void Init(IHasInventory inventoryOwner)
	{
		this.inventoryOwner = inventoryOwner;

		// Open replaces this close listener with its own, so the button keeps a single close
		// callback.
		closeButton.onClick.AddListener(delegate { UIManager.instance.CloseUIDialogue(this); });

		storageIcon.sprite = inventoryOwner.GetInventoryIcon();
		// Sizes the icon to the sprite's pixel rectangle, so a 64 by 32 sprite gets a 64 by 32
		// rect instead of the prefab's size.
		storageIcon.rectTransform.sizeDelta = new Vector2(storageIcon.sprite.rect.width, storageIcon.sprite.rect.height);

		storageNameText.text = LocalizationManager.GetUIText("InventoryHeadlineLabel") + " " + inventoryOwner.GetInventoryOwnerName();

		inventory = inventoryOwner.GetInventory();

		resourcesItems = new Dictionary<ResourceName, UIResourceTupleItem>();
		taxedResourcesItems = new Dictionary<ResourceName, UIResourceTupleItem>();
		equipmentItems = new Dictionary<int, EquipmentListItem>();

		ownerActiveOrganization = this.inventoryOwner as ActiveOrganization;
		ownerZone = this.inventoryOwner as Zone;

		if (ownerActiveOrganization != null)
		{
			// A non-ruling organization pays taxes; the ruling organization does not.
			if (ownerActiveOrganization.IsRulingOrganization() == false)
			{
				paysTaxes = true;
			}
		}

		if (ownerZone != null)
		{
			// The null check short-circuits, so a zone with no tenure pays taxes without GetOwner
			// being called. A zone whose tenure owner is not the ruling organization also pays.
			if (ownerZone.GetZoneTenure() == null || ownerZone.GetZoneTenure().GetOwner().IsRulingOrganization() == false)
			{
				paysTaxes = true;
			}
		}

		RefreshContent();
	}

	public void Open()
	{
		closeButton.onClick.RemoveAllListeners();
		closeButton.onClick.AddListener(delegate { UIManager.instance.CloseUIDialogue(this); });

		inventory.GetOnInventoryChangeEvent().AddListener(RefreshContent);	

		if (paysTaxes && ownerActiveOrganization != null)
		{
			ownerActiveOrganization.onTaxedResourcesAdded.AddListener(RefreshContent);
		}
		else if (paysTaxes && ownerZone != null)
		{
			ownerZone.onTaxedResourcesAdded.AddListener(RefreshContent);
		}

		UIDeskScreenScript.Render();
	}

	public bool Close(bool forceClose)
	{
		UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);

		inventory.GetOnInventoryChangeEvent().RemoveListener(RefreshContent);

		if (paysTaxes && ownerActiveOrganization != null)
		{
			ownerActiveOrganization.onTaxedResourcesAdded.RemoveListener(RefreshContent);
		}
		else if (paysTaxes && ownerZone != null)
		{
			ownerZone.onTaxedResourcesAdded.RemoveListener(RefreshContent);
		}

		return true;
	}

	private void RefreshContent()
	{
		// Per-resource totals built fresh on each call: taxAmounts holds what is owed and
		// producedAmounts what the owner's zones produce. Both stay empty when the owner pays no
		// taxes.
		Dictionary<ResourceName, int> taxAmounts = new Dictionary<ResourceName, int>();
		Dictionary<ResourceName, int> producedAmounts = new Dictionary<ResourceName, int>();

		if (paysTaxes)
		{
			// CalculateTaxes
			if (ownerActiveOrganization != null)
			{
				// For an organization the totals are summed over all its owned zones, so two zones
				// each taxing 10 of one resource give 20.
				foreach (Zone zone in (this.inventoryOwner as ActiveOrganization).GetOwnedZones())
				{
					foreach (ResourceCostTuple resTuple in zone.GetZoneLandTaxedResources())
					{
						if (taxAmounts.ContainsKey(resTuple.first) == false)
						{
							taxAmounts.Add(resTuple.first, resTuple.second);
						}
						else
						{
							taxAmounts[resTuple.first] += resTuple.second;
						}
					}

                    foreach (ResourceCostTuple resTuple in zone.GetZoneProducedResources())
                    {
                        if (producedAmounts.ContainsKey(resTuple.first) == false)
                        {
                            producedAmounts.Add(resTuple.first, resTuple.second);
                        }
                        else
                        {
                            producedAmounts[resTuple.first] += resTuple.second;
                        }
                    }

					// Only on day indices 0 to 4 of a season is the unpaid part of the latest
					// season's land tax added on top of the current tax.
					if (WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) < 5)
					{
						SeasonedTaxData sT = zone.GetLatestSeasonedTaxData();

						if (sT != null)
						{
							// add persisting taxes to previous ones
							foreach (KeyValuePair<ResourceName, int> kV in sT.landTaxedAmount)
							{
								// Expects every key of landTaxedAmount to also be in
								// landTaxedReceived, since the indexer throws otherwise. Example:
								// 30 owed and 12 received adds 18, while a resource paid in full
								// or overpaid adds nothing.
								int received = sT.landTaxedReceived[kV.Key];

								int difference = kV.Value - received;

								if (difference > 0)
								{
									if (taxAmounts.ContainsKey(kV.Key) == false)
									{
										taxAmounts.Add(kV.Key, difference);
									}
									else
									{
										taxAmounts[kV.Key] += difference;
									}
								}
							}
						}
					}
				}
			}
			else if (ownerZone != null)
			{
				// A zone owner is totalled the same way as a single zone of an organization.
				foreach (ResourceCostTuple resTuple in ownerZone.GetZoneLandTaxedResources())
				{
					if (taxAmounts.ContainsKey(resTuple.first) == false)
					{
						taxAmounts.Add(resTuple.first, resTuple.second);
					}
					else
					{
						taxAmounts[resTuple.first] += resTuple.second;
					}
				}

                foreach (ResourceCostTuple resTuple in ownerZone.GetZoneProducedResources())
                {
                    if (producedAmounts.ContainsKey(resTuple.first) == false)
                    {
                        producedAmounts.Add(resTuple.first, resTuple.second);
                    }
                    else
                    {
                        producedAmounts[resTuple.first] += resTuple.second;
                    }
                }

				if (WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) < 5)
				{
					SeasonedTaxData sT = ownerZone.GetLatestSeasonedTaxData();

					if (sT != null)
					{
						// add persisting taxes to previous ones
						foreach (KeyValuePair<ResourceName, int> kV in sT.landTaxedAmount)
						{
							int received = sT.landTaxedReceived[kV.Key];

							int difference = kV.Value - received;

							if (difference > 0)
							{
								if (taxAmounts.ContainsKey(kV.Key) == false)
								{
									taxAmounts.Add(kV.Key, difference);
								}
								else
								{
									taxAmounts[kV.Key] += difference;
								}
							}
						}
					}
				}
			}
		}

		// Resources arrive sorted by category, so new rows are created in that order; existing
		// rows keep their place.
		Dictionary<ResourceName, Resource> resInv = Utils.SortInventoryByCategory(inventory.GetAllowedResourceContent());
		Dictionary<int, Equipment> eqInv = inventory.GetEquipmentContent();

		// Pruning runs before rows are updated, so only rows still backed by the inventory remain
		// to be refreshed.
		RemoveInvalidResources(resInv);
		RemoveInvalidEquipmentItems(eqInv);

		// Every taxed row is rebuilt below, so the old ones are destroyed first to avoid
		// duplicates.
		foreach (UIResourceTupleItem taxedItem in taxedResourcesItems.Values)
		{
			Destroy(taxedItem.gameObject);
		}
		taxedResourcesItems.Clear();

		// A zero capacity replaces the content with the no-inventory label and skips the row
		// loops.
		if (inventory.GetCapacity() == 0)
		{
			noInventoryLabel.SetActive(true);
			inventoryContentWrapper.SetActive(false);
		}
		else
		{
			noInventoryLabel.SetActive(false);
			inventoryContentWrapper.SetActive(true);

			// Display total used inventory space
			if (inventory.GetCapacity() >= InventoryDefinition.MAX_INVENTORY_CAPACITY || inventoryOwner is ActiveOrganization)
			{
				capacityText.text = (inventory.GetTotalWeight() / 1000.0f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("KilogramLabel");
			}
			else
			{
				capacityText.text = (inventory.GetTotalWeight() / 1000.0f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " / " + (inventory.GetCapacity() / 1000.0f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("KilogramLabel");
			}

            // Display resources
            {
                bool _hasResources = false;

                bool _hasTaxes = false;

                foreach (KeyValuePair<ResourceName, Resource> kV in resInv)
                {
                    int amount = kV.Value.GetAmount();

                    // A resource with a zero amount gets no row update and does not count toward
                    // hiding the no-resources label.
                    if (amount > 0)
                    {
                        _hasResources = true;

                        // if the resource is money, we want to display it as coins.
                        if (kV.Key == ResourceName.Money)
                        {
                            // Money is split into copper, silver and gold amounts, and each
                            // nonzero part gets its own coin row instead of a Money row.
                            MoneyDistribution moneyDistribution = Utils.GetMoneyDistribution(amount);

                            if (moneyDistribution.copper > 0)
                            {
                                InstantiateOrAddResource(ResourceName.CopperCoins, moneyDistribution.copper, 0, resourcesItems, resourcesItemsContent);
                            }

                            if (moneyDistribution.silver > 0)
                            {
                                InstantiateOrAddResource(ResourceName.SilverCoins, moneyDistribution.silver, 0, resourcesItems, resourcesItemsContent);
                            }

                            if (moneyDistribution.gold > 0)
                            {
                                InstantiateOrAddResource(ResourceName.GoldCoins, moneyDistribution.gold, 0, resourcesItems, resourcesItemsContent);
                            }
                        }
                        else
                        {
							int producedAmount;
							// Stays 0 when none of this resource is produced.
							producedAmounts.TryGetValue(kV.Key, out producedAmount);

                            if (paysTaxes && taxAmounts.ContainsKey(kV.Key))
                            {
                                // The main row shows the stock minus the tax owed, clamped at 0,
                                // and the taxed row shows the full tax. Example: 50 held and 20
                                // owed show 30 and 20; 10 held and 20 owed show 0 and 20.
                                InstantiateOrAddResource(kV.Key, Math.Max((amount) - (taxAmounts[kV.Key]), 0), producedAmount, resourcesItems, resourcesItemsContent);
                                InstantiateOrAddResource(kV.Key, taxAmounts[kV.Key], 0, taxedResourcesItems, taxedItemsContent);
                                _hasTaxes = true;
                            }
                            else
                            {
                                InstantiateOrAddResource(kV.Key, amount, producedAmount, resourcesItems, resourcesItemsContent);
                            }

                        }
                    }                    
                }

                if (_hasResources == false)
                {
                    noResourcesLabel.SetActive(true);						
                }
                else
                {
                    noResourcesLabel.SetActive(false);
                }

                // Tax owed on a resource the inventory does not hold in a positive amount produces
                // no taxed row, so this label can show even when taxAmounts is not empty.
                if (_hasTaxes == false)
                {
                    noTaxedResourcesLabel.SetActive(true);
                }
                else
                {
                    noTaxedResourcesLabel.SetActive(false);
                }
            }
        }
	}

	/// <summary>
	/// Reuses the row already stored for the resource, or instantiates the resourcesItem prefab
	/// under the given list, activates it and registers its component. Either way the row is then
	/// set to the displayed and produced amounts. Serves both the main and the taxed dictionaries.
	/// </summary>
	private void InstantiateOrAddResource(ResourceName resource, int displayedAmount, int producedAmount, Dictionary<ResourceName, UIResourceTupleItem> items, RectTransform list)
	{
		// Instantiate new item for resource
		if (items.ContainsKey(resource) == false)
		{
			GameObject newUIResItem = Instantiate(resourcesItem, list);
			newUIResItem.SetActive(true);
			UIResourceTupleItem newItem = newUIResItem.GetComponent<UIResourceTupleItem>();
			items.Add(resource, newItem);
		}

		items[resource].SetResourceProduced(resource, displayedAmount, producedAmount);
	}

	private void RemoveInvalidResources(Dictionary<ResourceName, Resource> resInv)
	{
        List<ResourceName> listForDeletion = new List<ResourceName>();

		// Keys are collected and removed after the loop because a dictionary cannot be changed
		// while it is being enumerated.
		foreach (KeyValuePair<ResourceName, UIResourceTupleItem> kV in resourcesItems)
		{
			// Whether a row stays depends on the free amount, not on the total amount that
			// RefreshContent displays.
			if (resInv.ContainsKey(kV.Key) == false || resInv[kV.Key].GetFreeAmount() == 0)
			{
				listForDeletion.Add(kV.Key);
				Destroy(kV.Value.gameObject);
			}
		}

		foreach (ResourceName res in listForDeletion)
		{
			resourcesItems.Remove(res);
		}
	}

	private void RemoveInvalidEquipmentItems(Dictionary<int, Equipment> eqInv)
	{
		List<int> listForDeletion = new List<int>();

		// Same collect-then-remove pattern: rows whose id is no longer in the equipment content
		// are destroyed.
		foreach (KeyValuePair<int, EquipmentListItem> kV in equipmentItems)
		{
			if (eqInv.ContainsKey(kV.Key) == false)
			{
				listForDeletion.Add(kV.Key);
				Destroy(kV.Value.gameObject);
			}
		}

		foreach (int eq in listForDeletion)
		{
			equipmentItems.Remove(eq);
		}
	}


	public UIDialogueName GetName()
	{
		return UIDialogueName.InventoryDetail;
	}

}
