/*
 * Shows a blueprint's construction fee and net material cost in a hover tooltip. Spawn positions
 * it and fills it once, Refresh redraws it on demand, and Update redraws it every frame only while
 * the tooltip's refreshWithUpdate flag is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBlueprintCostHover : MonoBehaviour, IUIHoverItem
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
			int fee = 0;
			int cost = 0;
			int discount = 0;
			this.tooltip.blueprint.GetConstructionFeeParts(out fee, out cost, out discount);
			this.feeDisplay.SetMoney(fee, false, false, null);
			// The material line is shown net of the discount: cost 500 with discount 120 shows
			// 380. The fee is shown without any reduction.
			this.materialCostDisplay.SetMoney(cost - discount, false, false, null);
		}
	}

	public RectTransform rectTransform;

	public MoneyDisplay feeDisplay;

	public MoneyDisplay materialCostDisplay;

	public RectTransform content;

	private UIOnHoverTooltip tooltip;
}
