/*
 * Shows a loading site's context menu, listing the resources of the delivery reserved at the site
 * and any contents the site reports as invalid. Init subscribes to inventory changes and to the
 * site's delivery changes, and both trigger RefreshContent. Each refresh destroys the previously
 * created rows and rebuilds them from the template items. The cancel button marks the reserved
 * delivery for destruction and refreshes. Close unsubscribes both events before destroying the
 * menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UILoadingSiteContextMenu : MonoBehaviour, IUIDialogue {

	public UIContextMenu UIContextMenuScript;
	public TMP_Text structureNameLabel;

	public GameObject noAssignedDelivery;
    public QuestDeliveryResourceItem deliveryResourceItem;
    public RectTransform deliveryItemsContent;

    public GameObject noExcessContent;
	public ResourceListItem excessContentItem;
	public RectTransform excessItemsContent;

	public Button cancelDeliveryButton;

	private List<QuestDeliveryResourceItem> deliveryItems;
	private List<ResourceListItem> excessItems;

	private IInventoryView inventory;
	private IHasInventory inventoryOwner;
	private StructureBehavior.LoadingSiteBehavior loadingSiteBehavior;
	private ActiveOrganization siteOwner;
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
		return UIDialogueName.LoadingSiteContextMenu;
	}

	public void Init(Vector3 worldPosition, IHasInventory inventoryOwner, StructureBehavior.LoadingSiteBehavior loadingSiteBehavior) {
		SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
		structureNameLabel.text = inventoryOwner.GetInventoryOwnerName();
		UIContextMenuScript.Initialize(worldPosition);
        this.inventoryOwner = inventoryOwner;
		this.loadingSiteBehavior = loadingSiteBehavior;
		inventory = inventoryOwner.GetInventory();

		cancelDeliveryButton.onClick.AddListener(OnCancelDeliveryClick);

		inventory.GetOnInventoryChangeEvent().AddListener(RefreshContent);
		this.loadingSiteBehavior.OnLoadingSiteDeliveryChanged.AddListener(OnLoadingSiteDeliveryChanged);
		
		RefreshContent();
	}

	/// <summary>
	/// The event carries the site that changed, so only changes to this menu's own site trigger a
	/// rebuild.
	/// </summary>
	public void OnLoadingSiteDeliveryChanged(StructureBehavior.LoadingSiteBehavior siteBehavior) {
		if (loadingSiteBehavior == siteBehavior) {
			RefreshContent();
		}
	}

	/// <summary>
	/// Rows are not reused: every call destroys all rows from the previous call and creates new
	/// ones. The lists are null only before the first call.
	/// </summary>
	private void RefreshContent() {
		cancelDeliveryButton.gameObject.SetActive(loadingSiteBehavior != null && loadingSiteBehavior.reservedByDelivery != null);

		if (deliveryItems != null) {
			foreach (var deliveryItem in deliveryItems) {
				Destroy(deliveryItem.gameObject);
			}
		}
		if (excessItems != null) {
			foreach (var item in excessItems) {
				Destroy(item.gameObject);
			}
		}
		deliveryItems = new List<QuestDeliveryResourceItem>();
		excessItems = new List<ResourceListItem>();
		if (loadingSiteBehavior.reservedByDelivery != null) {
			foreach (KeyValuePair<ResourceName, int> deliveredResource in loadingSiteBehavior.reservedByDelivery.deliveredResources) {
                GameObject newObj = GameObject.Instantiate(deliveryResourceItem.gameObject, deliveryItemsContent);
                QuestDeliveryResourceItem item = newObj.GetComponent<QuestDeliveryResourceItem>();

                // Each delivery row receives the delivery's listed amount and the amount of that
                // resource currently in the site's inventory.
                item.SetResource(deliveredResource.Key, deliveredResource.Value, inventory.GetResourceAmount(deliveredResource.Key), true);
                newObj.gameObject.SetActive(true);

                deliveryItems.Add(item);
			}
		}

		foreach (KeyValuePair<ResourceName, int> invalidResource in loadingSiteBehavior.GetInvalidContent()) {
			GameObject newObj = GameObject.Instantiate(excessContentItem.gameObject, excessItemsContent);
			ResourceListItem item = newObj.GetComponent<ResourceListItem>();

			item.SetResourceType(invalidResource.Key, invalidResource.Value, true, true);
			// Copies of the template are activated explicitly, so the templates themselves can
			// stay hidden in the layout.
			newObj.gameObject.SetActive(true);

			excessItems.Add(item);
		}

		noAssignedDelivery.gameObject.SetActive(loadingSiteBehavior.reservedByDelivery == null);
		noExcessContent.gameObject.SetActive(excessItems.Count == 0);
    }

	public void Open() { }

	/// <summary>
	/// Marks the reserved delivery in the delivery database for destruction, then rebuilds the rows
	/// with whatever reservation the site reports afterwards.
	/// </summary>
	public void OnCancelDeliveryClick() {
		EconomyManager.instance.deliveryDB.MarkItemToBeDestroyed(loadingSiteBehavior.reservedByDelivery);
		RefreshContent();
	}

	public bool Close(bool forceClose) {
		inventory.GetOnInventoryChangeEvent().RemoveListener(RefreshContent);
		loadingSiteBehavior.OnLoadingSiteDeliveryChanged.RemoveListener(OnLoadingSiteDeliveryChanged);
		Destroy(this.gameObject);
		return true;
	}
}
