/*
 * Shows a price for the warehouse resource row behind the hovering tooltip, recomputed whenever
 * that row's amount input changes. Spawn finds the row through the tooltip's parent info object,
 * subscribes to the input and computes the price once. OnDestroy removes the same delegate so the
 * input stops calling into this panel. UpdateAmount picks a price by row mode and type, and
 * UpdatePrice splits it into gold, silver and copper.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MarketPriceHover : MonoBehaviour, IUIHoverItem
{
	public RectTransform rectTransform;
	public RectTransform priceParent;
	public TMP_Text priceLabel;
	public TMP_Text goldPrice;
	public TMP_Text silverPrice;
	public TMP_Text copperPrice;

	private UIWarehouseResourceListItem resourceListItem;
	private UIOnHoverTooltip tooltip;
	/// <summary>
	/// Kept so the exact delegate added in Spawn can be removed in OnDestroy; a new lambda there
	/// would not match it.
	/// </summary>
	private UnityAction<string> amountChangedListener;

	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		rectTransform.anchoredPosition = offset;

		tooltip = onHoverTooltip;
		if (tooltip != null)
		{
			resourceListItem = tooltip.parentInfoGameObject.GetComponent<UIWarehouseResourceListItem>();

			if (resourceListItem != null)
			{
				amountChangedListener = delegate { UpdateAmount(); };
				resourceListItem.amountInput.onValueChanged.AddListener(amountChangedListener);
				UpdateAmount();
			}
		}

		GetComponent<Canvas>().sortingLayerName = "UI";
		rectTransform.localScale = Vector3.one;
	}

	public void UpdateAmount()
	{
		// Hidden first and shown again only through UpdatePrice, so without a resource row the
		// price block stays hidden.
		priceParent.gameObject.SetActive(false);

		if (resourceListItem != null)
		{
			// Send mode shows the contributed value: the base market price for the amount,
			// multiplied by the masterOfCoinBonus when that important person exists, rounded up;
			// e.g. 101 with a 1.1 bonus gives ceil(111.1) = 112.
			if (resourceListItem.mode == WarehouseResourceMode.Send)
			{
				bool hasMasterMerchant = ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfCoin);
				int tribudeMoneyValue = Mathf.CeilToInt(resourceListItem.GetBaseMarketPriceForAmount() * (hasMasterMerchant ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1f));
				UpdatePrice(LocalizationManager.GetUIText("UI_contributesValue"), tribudeMoneyValue);
			}
			else if (resourceListItem.isAnimalType)
			{
				// Animals show the live sale price only when the active animal is currently sold
				// as offspring; otherwise, including when there is no active animal, the butcher
				// price is shown.
				if (resourceListItem.baseAnimal.activeAnimal != null)
				{
					if (resourceListItem.baseAnimal.activeAnimal.IsCurrentlySoldAsOffspring())
					{
						UpdatePrice(LocalizationManager.GetUIText("UI_priceAlive"), resourceListItem.GetSellPriceAsNormalAnimal());
					}
					else
					{
						UpdatePrice(LocalizationManager.GetUIText("UI_priceButcher"), resourceListItem.GetSellPriceAsButcherable());
					}
				}
				else
				{
					UpdatePrice(LocalizationManager.GetUIText("UI_priceButcher"), resourceListItem.GetSellPriceAsButcherable());
				}
			}
			else
			{
				UpdatePrice(LocalizationManager.GetUIText("UI_Warehouse_MarketPriceLabel"), resourceListItem.GetSellPriceForResourceAmount());
			}
		}
	}

	private void UpdatePrice(string labelText, int value)
	{
		priceParent.gameObject.SetActive(true);
		// A null label hides the label object while still showing the coins.
		priceLabel.gameObject.SetActive(labelText != null);
		priceLabel.text = labelText;

		// A value of -1 shows zero in every coin field; any other value is split by the money
		// distribution.
		if (value != -1)
		{
			var distrib = Utils.GetMoneyDistribution(value);
			goldPrice.text = distrib.gold.ToString();
			silverPrice.text = distrib.silver.ToString();
			copperPrice.text = distrib.copper.ToString();
		}
		else
		{
			goldPrice.text = "0";
			silverPrice.text = "0";
			copperPrice.text = "0";
		}
	}

	public void OnDestroy()
	{
		if (resourceListItem != null && amountChangedListener != null)
		{
			resourceListItem.amountInput.onValueChanged.RemoveListener(amountChangedListener);
		}
	}

	public void Refresh()
	{

	}
}
