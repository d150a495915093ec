/*
 * Compares the active organization's free money with the tooltip's required amount. It shows the
 * available funds, a sufficient or insufficient message and icon, and the shortfall when funds are
 * short. Spawn positions it and fills it once, Refresh redraws it on demand, and Update redraws it
 * every frame while the tooltip's refreshWithUpdate flag is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBlueprintFundsHover : MonoBehaviour, IUIHoverItem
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
		if (this.tooltip != null && this.tooltip.activeOrganization != null)
		{
			int freeResourceAmount = this.tooltip.activeOrganization.inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);
			this.availableFunds.SetMoney(freeResourceAmount, false, false, null);
			int amountValue = this.tooltip.amountValue;
			// Equal amounts count as sufficient: 500 free against 500 required hides the
			// missing-funds row.
			bool fundsSufficient = freeResourceAmount >= amountValue;
			this.fundsSufficientText.text = (fundsSufficient ? LocalizationManager.GetUIText("UI_ContextMenu_SufficientFundsInfo") : LocalizationManager.GetUIText("UI_ContextMenu_InsufficientFundsInfo"));
			this.fundsSufficientIcon.sprite = (fundsSufficient ? this.sufficientIcon : this.insufficientIcon);
			this.missingFundsParent.SetActive(!fundsSufficient);
			// The shortfall is the required amount minus free funds, so 500 required with 320 free
			// shows 180. When funds are sufficient the row is hidden and keeps its old value.
			if (!fundsSufficient)
			{
				this.missingFunds.SetMoney(amountValue - freeResourceAmount, false, false, null);
			}
		}
	}

	public RectTransform rectTransform;

	public MoneyDisplay availableFunds;

	public MoneyDisplay missingFunds;

	public GameObject missingFundsParent;

	public TMP_Text fundsSufficientText;

	public Image fundsSufficientIcon;

	public Sprite sufficientIcon;

	public Sprite insufficientIcon;

	private UIOnHoverTooltip tooltip;
}
