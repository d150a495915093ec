/*
 * Lists a blueprint's supplied resources as rows cloned from a template item, or shows a no-cost
 * label when there are none. Every refresh, whether from Spawn, Refresh or a per-frame Update
 * while refreshWithUpdate is set, destroys the previous rows and builds fresh ones. As a result,
 * currentItems holds only the rows from the latest refresh.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIBlueprintSupplyHover : MonoBehaviour, IUIHoverItem
{
	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		this.rectTransform.anchoredPosition = offset;
		this.tooltip = onHoverTooltip;
		this.RefreshContent();
		base.GetComponent<Canvas>().sortingLayerName = "UI";
		this.rectTransform.localScale = Vector3.one;
	}

	public void Refresh()
	{
		this.RefreshContent();
	}

	public void Update()
	{
		if (this.tooltip != null && this.tooltip.refreshWithUpdate)
		{
			this.RefreshContent();
		}
	}

	public void RefreshContent()
	{
		if (this.tooltip != null && this.tooltip.blueprint != null)
		{
			// Removes the previous rows first so repeated refreshes do not stack duplicates.
			// Unity's Destroy takes effect at the end of the frame.
			if (this.currentItems != null)
			{
				foreach (GameObject item in this.currentItems)
				{
					UnityEngine.Object.Destroy(item);
				}
			}
			this.currentItems = new List<GameObject>();
			List<ResourceSupplyTuple> suppliedResources = this.tooltip.blueprint.GetSuppliedResources();
			this.noCostLabel.SetActive(suppliedResources == null || suppliedResources.Count == 0);
			if (suppliedResources != null && suppliedResources.Count > 0)
			{
				foreach (ResourceSupplyTuple resourceSupplyTuple in this.tooltip.blueprint.GetSuppliedResources())
				{
					// Each clone is parented under content and then activated, so it shows even if
					// the template object is inactive.
					UIResourceTupleItem resourceItem = UnityEngine.Object.Instantiate<GameObject>(this.tupleItem.gameObject, this.content).GetComponent<UIResourceTupleItem>();
					resourceItem.SetResourceOutOfAmount(resourceSupplyTuple.first, resourceSupplyTuple.second.first, resourceSupplyTuple.second.second);
					resourceItem.gameObject.SetActive(true);
					this.currentItems.Add(resourceItem.gameObject);
				}
			}
		}
	}

	public RectTransform rectTransform;

	public UIResourceTupleItem tupleItem;

	public RectTransform content;

	public GameObject noCostLabel;

	private UIOnHoverTooltip tooltip;

	private List<GameObject> currentItems;
}
