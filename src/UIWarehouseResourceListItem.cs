/*
 * A warehouse list row that shows either a stackable resource with an amount or a single animal,
 * and turns the player's confirm into a call on the owning generic tab. One of the two Init
 * overloads fills the row and resets market presence, and SetResourceItemMode then chooses which
 * labels, inputs and tooltip show; it must follow Init because it reads baseAnimal to set
 * isAnimalType. OnConfirmButtonClicked parses and checks the typed amount, turns coin resources
 * into Money counted in copper, and dispatches by mode to donate, seize, send, remove or buy. The
 * price helpers value the same typed amount, and game over disables input and the action button.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIWarehouseResourceListItem : MonoBehaviour
{
	[Header("Public Properties")]
	public ResourceName resName;

	public BaseAnimal baseAnimal;

	public int resAmount;

	public int contractedAmount;

	public WarehouseResourceMode mode;

	public bool isAnimalType;

	[Header("Accessed Components")]
	public UIWarehouseGenericTab genericTab;

	public Image resourceIcon;

	public TMP_Text resourceNameLabel;

	public TMP_Text resourceAmountLabel;

	public TMP_InputField amountInput;

	public GameObject resourceSpentItem;

	public Button actionButton;

	public TMP_Text actionButtonLabel;

	public UIOnHoverTooltip actionButtonTooltip;

	public UITutorialElementGlow amountInputGlow;

	public UITutorialElementGlow actionButtonGlow;

	[Header("Animal Properties")]
	public TMP_Text animalNameLabel;

	public TMP_Text animalAge;

	public TMP_Text animalGender;

	public GameObject UITooltipContentHoverPrefab;

	public GameObject MarketPriceHoverPrefab;

	[Header("Sell Mode Properties")]
	public Button confirmButton;

	public Image isPregnant;

	public Image wantsToSellOrBuy;

	/// <summary>
	/// The sign picks the icon: positive shows wantsToBuy, negative shows wantsToSell, and zero
	/// hides it.
	/// </summary>
	public int marketPresence;

	public Sprite wantsToSell;

	public Sprite wantsToBuy;

	public TMP_Text contractedAmountText;

	/// <summary>
	/// Taken from the player's UI input map in Awake and checked in OnEndEdit, so pressing confirm
	/// while typing submits the row.
	/// </summary>
	[HideInInspector]
	public InputAction confirmAction;

	/// <summary>
	/// The category row that supplies the total money used to check coin amounts; set only by Init,
	/// so a confirm on a coin row needs Init first.
	/// </summary>
	private UIWarehouseResourceCategoryItem parent;

	private void Awake()
	{
		actionButton.onClick.AddListener(OnConfirmButtonClicked);
		amountInput.onEndEdit.AddListener(OnEndEdit);
		// Needs the PlayerManager and GameManager instances to exist before this row wakes.
		confirmAction = PlayerManager.instance.GetMainInputActions().UI.Confirm;
		GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
	}

	public void Init(Sprite resIcon, ResourceName resName, int amount, UIWarehouseResourceCategoryItem parent)
	{
		baseAnimal = null;
		this.resName = resName;
		this.parent = parent;
		resAmount = amount;
		resourceIcon.sprite = resIcon;
		resourceNameLabel.text = LocalizationManager.GetDisplayName(resName);
		resourceAmountLabel.text = resAmount.ToString();
		isPregnant.gameObject.SetActive(value: false);
		SetMarketPresence(0);
		// The game-over event only reaches rows already listening, so a row filled after game over
		// is disabled here directly.
		if (GameManager.instance.IsGameOver())
		{
			OnGameOver();
		}
	}

	/// <summary>
	/// Animal rows always count as one unit, so resAmount is fixed at 1.
	/// </summary>
	public void Init(BaseAnimal animal, UIWarehouseResourceCategoryItem parent)
	{
		baseAnimal = animal;
		this.parent = parent;
		resAmount = 1;
		resourceIcon.sprite = animal.animalAsset.animalIcon;
		isPregnant.gameObject.SetActive(value: false);
		animalNameLabel.text = LocalizationManager.GetDisplayName(animal.animalName);
		if (animal.activeCorpse == null)
		{
			// Age is days over year length, floored at 0.1 so a newborn never shows 0.0; for
			// example 730 days in a 365-day year gives 2.0.
			float ageInYears = Mathf.Max(0.1f, animal.activeAnimal.GetAgeInDays() / (float)WorldTime.GetYearLengthInDays());
			// The en-US culture keeps a dot as the decimal separator whatever the system locale
			// is.
			animalAge.text = ageInYears.ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_AgeYears");
			isPregnant.gameObject.SetActive(animal.activeAnimal.IsPregnant());
		}
		else
		{
			animalAge.text = LocalizationManager.GetUIText("UI_AnimalDead");
		}
		// A gender other than female or male leaves the label's previous text in place.
		if(baseAnimal.gender == Gender.Female)
		{
			animalGender.text = LocalizationManager.GetUIText("UI_Gender_FemaleAnimal");
        }
		else if (baseAnimal.gender == Gender.Male)
		{
            animalGender.text = LocalizationManager.GetUIText("UI_Gender_MaleAnimal");
        }
		
        SetMarketPresence(0);
		if (GameManager.instance.IsGameOver())
		{
			OnGameOver();
		}
	}

	public void SetMarketPresence(int presence)
	{
		// Rows without the icon skip everything, including storing the presence value.
		if (!(wantsToSellOrBuy == null))
		{
			marketPresence = presence;
			if (presence > 0)
			{
				wantsToSellOrBuy.sprite = wantsToBuy;
			}
			else if (presence < 0)
			{
				wantsToSellOrBuy.sprite = wantsToSell;
			}
			// At zero the old sprite stays but is hidden; Send and Remove modes also hide the
			// icon.
			wantsToSellOrBuy.gameObject.SetActive(presence != 0 && mode != WarehouseResourceMode.Send && mode != WarehouseResourceMode.Remove);
		}
	}

	public void ToggleTutorialGlow(bool val)
	{
		amountInputGlow.ToggleActivated(val);
		actionButtonGlow.ToggleActivated(val);
	}

	private void OnEndEdit(string value)
	{
		// onEndEdit also fires when focus is lost, so the row only submits when the confirm action
		// fired this frame.
		if (confirmAction.triggered)
		{
			confirmButton.onClick.Invoke();
		}
	}

	private void OnGameOver()
	{
		amountInput.interactable = false;
		actionButton.interactable = false;
	}

	private void OnDestroy()
	{
		GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
		amountInput.onEndEdit.RemoveListener(OnEndEdit);
	}

	/// <summary>
	/// The amount helpers do not clamp, so resAmount can drop below zero.
	/// </summary>
	public void AddAmount(int toAdd)
	{
		resAmount += toAdd;
		resourceAmountLabel.text = resAmount.ToString();
	}

	public void RemoveAmount(int toRemove)
	{
		resAmount -= toRemove;
		resourceAmountLabel.text = resAmount.ToString();
	}

	public void SetAmount(int newAmount)
	{
		resAmount = newAmount;
		resourceAmountLabel.text = resAmount.ToString();
	}

	public void SetContractedAmount(int newAmount, bool positive)
	{
		contractedAmount = newAmount;
		// Shown only for resource rows outside Nothing mode with a positive amount; isAnimalType
		// comes from the last SetResourceItemMode call.
		contractedAmountText.gameObject.SetActive(!isAnimalType && mode != WarehouseResourceMode.Nothing && contractedAmount > 0);
		contractedAmountText.text = newAmount.ToString();
		// Dark green marks a positive contract, dark red any other.
		contractedAmountText.color = (positive ? new Color(0f, 0.25f, 0f, 1f) : new Color(0.25f, 0f, 0f, 1f));
	}

	public void SetResourceItemMode(WarehouseResourceMode mode)
	{
		this.mode = mode;
		// Derived here rather than in Init, so each Init must be followed by this call before the
		// row is used.
		isAnimalType = baseAnimal != null;
		actionButton.gameObject.SetActive(mode != WarehouseResourceMode.Nothing);
		actionButtonLabel.text = LocalizationManager.GetDisplayName(mode);
		actionButtonTooltip.warehouseResourceMode = mode;
		// Buy and Send show the market price prefab on hover; every other mode shows the mode tip.
		if (mode == WarehouseResourceMode.Buy || mode == WarehouseResourceMode.Send)
		{
			actionButtonTooltip.hoverItem = MarketPriceHoverPrefab;
			actionButtonTooltip.displayType = UIOnHoverTooltipDisplayType.CustomPrefab;
		}
		else
		{
			actionButtonTooltip.hoverItem = UITooltipContentHoverPrefab;
			actionButtonTooltip.displayType = UIOnHoverTooltipDisplayType.WarehouseResourceModeTip;
		}
		contractedAmountText.gameObject.SetActive(!isAnimalType && mode != WarehouseResourceMode.Nothing && mode != WarehouseResourceMode.Remove && contractedAmount > 0);
		resourceNameLabel.gameObject.SetActive(!isAnimalType);
		// The whole input container is hidden for animal rows and in Nothing mode.
		amountInput.transform.parent.gameObject.SetActive(mode != WarehouseResourceMode.Nothing && !isAnimalType);
		resourceAmountLabel.gameObject.SetActive(!isAnimalType);
		animalNameLabel.gameObject.SetActive(isAnimalType);
		animalGender.gameObject.SetActive(isAnimalType);
		animalAge.gameObject.SetActive(isAnimalType);
		if (wantsToSellOrBuy != null)
		{
			wantsToSellOrBuy.gameObject.SetActive(mode != WarehouseResourceMode.Send && marketPresence != 0);
		}
	}

	public int GetAmountInputValue()
	{
		// Empty or non-numeric text gives -1, while a typed negative number passes through
		// unchanged; callers treat any negative value as invalid.
		if (!int.TryParse(amountInput.text, out var result))
		{
			return -1;
		}
		return result;
	}

	public int GetSellPriceAsButcherable()
	{
		// Prefers the corpse, then the living animal, and falls back to the species price by name.
		if (baseAnimal.activeCorpse != null)
		{
			return MarketManager.instance.GetButcherableMarketPrice(baseAnimal.activeCorpse);
		}
		if (baseAnimal.activeAnimal != null)
		{
			return MarketManager.instance.GetButcherableMarketPrice(baseAnimal.activeAnimal);
		}
		return MarketManager.instance.GetButcherableMarketPrice(baseAnimal.animalName);
	}

	public int GetSellPriceAsNormalAnimal()
	{
		if (baseAnimal.activeAnimal != null)
		{
			return MarketManager.instance.GetOffspringMarketPrice(baseAnimal.activeAnimal);
		}
		return MarketManager.instance.GetOffspringMarketPrice(baseAnimal.animalName);
	}

	public int GetSellPriceForResourceAmount()
	{
		int amountInputValue = GetAmountInputValue();
		if (amountInputValue >= 0)
		{
			// The Caravans filter uses the import price; a price of 4 with 10 typed returns 40.
			if (genericTab.selectedOrganizationTypeFilter == FinanceBookFamilyType.Caravans)
			{
				return MarketManager.instance.GetResourceImportPrice(resName) * amountInputValue;
			}
			return MarketManager.instance.GetMarketPrice(resName) * amountInputValue;
		}
		return -1;
	}

	public int GetBaseMarketPriceForAmount()
	{
		// Returns the value in copper: coins convert directly through Utils, and other resources
		// use base price times amount.
		int amountInputValue = GetAmountInputValue();
		if (amountInputValue >= 0)
		{
			if (resName == ResourceName.CopperCoins)
			{
				return amountInputValue;
			}
			if (resName == ResourceName.SilverCoins)
			{
				return Utils.GetSilverAsCopper(amountInputValue);
			}
			if (resName == ResourceName.GoldCoins)
			{
				return Utils.GetGoldAsCopper(amountInputValue);
			}
			return EconomyManager.instance.GetResourceBasePrice(resName) * amountInputValue;
		}
		return -1;
	}

	public void OnConfirmButtonClicked()
	{
		// Starts at 1 so animal rows act on a single animal without reading the input.
		int result = 1;
		bool invalidAmount = false;
		ResourceName resourceName = resName;
		if (!isAnimalType)
		{
			invalidAmount = !int.TryParse(amountInput.text, out result);
			if (!invalidAmount)
			{
				// Coin amounts are checked by their copper value against the parent's total money;
				// other resources must lie between 1 and resAmount, so with 5 in stock typing 0 or
				// 6 is rejected.
				if (resName == ResourceName.GoldCoins)
				{
					invalidAmount = Utils.GetGoldAsCopper(result) > parent.GetTotalMoneyAmount() || result < 1;
				}
				else if (resName == ResourceName.SilverCoins)
				{
					invalidAmount = Utils.GetSilverAsCopper(result) > parent.GetTotalMoneyAmount() || result < 1;
				}
				else if (resName == ResourceName.CopperCoins)
				{
					invalidAmount = result > parent.GetTotalMoneyAmount() || result < 1;
				}
				else
				{
					invalidAmount = result > resAmount || result < 1;
				}
			}
		}
		if (invalidAmount)
		{
			// On a bad amount the tutorial glow moves from the button to the input, the input is
			// refocused, and nothing else happens.
			if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.WarehouseResourceItemActionButton))
			{
				TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseResourceItemAmountInput, TutorialSequenceManager.instance.GetActiveGlowSequence(), withNotification: false);
			}
			amountInput.Select();
			return;
		}
		// The spent label is spawned only for resource rows and shows the typed amount before any
		// coin conversion.
		if (baseAnimal == null && resourceSpentItem != null)
		{
			GameObject spentLabel = Object.Instantiate(resourceSpentItem, confirmButton.transform);
			spentLabel.gameObject.SetActive(value: true);
			spentLabel.GetComponent<UISpendingLabel>().SetItem(resourceIcon.sprite, result, new Vector3(1f, 2f, 0f), false);
		}
		// Clears the input without raising change events.
		amountInput.SetTextWithoutNotify(null);
		// All coin types become Money in copper, so the tab receives a single currency.
		if (resourceName == ResourceName.GoldCoins)
		{
			resourceName = ResourceName.Money;
			result = Utils.GetGoldAsCopper(result);
		}
		else if (resourceName == ResourceName.SilverCoins)
		{
			resourceName = ResourceName.Money;
			result = Utils.GetSilverAsCopper(result);
		}
		else if (resourceName == ResourceName.CopperCoins)
		{
			resourceName = ResourceName.Money;
		}
		switch (mode)
		{
		case WarehouseResourceMode.Donate:
			// Donate and Seize pass the animal itself on animal rows; Send and Remove always pass
			// the resource and amount.
			if (baseAnimal != null)
			{
				genericTab.DonateAnimal(baseAnimal);
			}
			else
			{
				genericTab.DonateResources(resourceName, result);
			}
			break;
		case WarehouseResourceMode.Seize:
			if (baseAnimal != null)
			{
				genericTab.SeizeAnimal(baseAnimal);
			}
			else
			{
				genericTab.SeizeResources(resourceName, result);
			}
			break;
		case WarehouseResourceMode.Send:
			genericTab.SendResources(resourceName, result);
			break;
		case WarehouseResourceMode.Remove:
			genericTab.RemoveResourceFromDelivery(resourceName, result);
			break;
		case WarehouseResourceMode.Buy:
		{
			ActiveOrganization activeRulingOrganization = PlayerManager.instance.GetActiveRulingOrganization();
			if (activeRulingOrganization != null)
			{
				// Buying is checked against the ruling organization's free money.
				int freeResourceAmount = activeRulingOrganization.inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);
				if (baseAnimal != null)
				{
					int animalPrice = 0;
					// A living animal currently sold as offspring is priced as offspring; every
					// other animal, corpses included, is priced as butcherable, and result is 1
					// here.
					animalPrice = ((!(baseAnimal.activeAnimal != null) || !baseAnimal.activeAnimal.IsCurrentlySoldAsOffspring()) ? GetSellPriceAsButcherable() : GetSellPriceAsNormalAnimal());
					if (freeResourceAmount >= animalPrice * result)
					{
						genericTab.BuyAnimal(baseAnimal);
					}
					else if (resourceSpentItem != null)
					{
						GameObject messageLabel = Object.Instantiate(resourceSpentItem, confirmButton.transform);
						messageLabel.gameObject.SetActive(value: true);
						messageLabel.GetComponent<UISpendingLabel>().SetMessage(LocalizationManager.GetUIText("UI_WarehouseNotEnoughMoney"), new Vector3(1f, 2f, 0f), UISpendingLabelMessageType.Error);
					}
				}
				else
				{
					// For coin rows this prices Money, since the name was already replaced; a
					// price of 3 with 20 typed needs 60 free money.
					int marketPrice = MarketManager.instance.GetMarketPrice(resourceName);
					if (freeResourceAmount >= marketPrice * result)
					{
						genericTab.BuyResources(resourceName, result);
					}
					else
					{
						amountInput.Select();
						if (resourceSpentItem != null)
						{
							GameObject messageLabel = Object.Instantiate(resourceSpentItem, confirmButton.transform);
							messageLabel.gameObject.SetActive(value: true);
							messageLabel.GetComponent<UISpendingLabel>().SetMessage(LocalizationManager.GetUIText("UI_WarehouseNotEnoughMoney"), new Vector3(1f, 2f, 0f), UISpendingLabelMessageType.Error);
						}
					}
				}
			}
			else
			{
				// Without a ruling organization nothing is bought and the input is simply
				// refocused.
				amountInput.Select();
			}
			break;
		}
		}
	}
}
