using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using UnityEngine.Serialization;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Implements IUITab so the finances book can open it, switch away from it and close it. The picked
/// list item is held in activeItem, activeResource and activeAnimal, the chosen market kind in
/// selectedSubType, and the rule being edited in editedData.
/// </summary>
public class UIWarehouseSellTab : MonoBehaviour, IUITab
{
    //programmed
    public UIFinancesBook financeBook;
    /// <summary>
    /// SetActiveItem keeps at most one of activeResource and activeAnimal non-null, and most of the
    /// right-page drawing branches on which of the two is set.
    /// </summary>
    public ResourceDefinition activeResource;
    /// <summary>
    /// Set together with activeResource clearing. It switches the page into animal mode, which adds
    /// the butchers kind, the specific-animal list and the corpse counts.
    /// </summary>
    public AnimalAsset activeAnimal;

    [Header("Object Prefabs")]
    public UIWarehouseResourceCategoryOptionsItem resourceCategoryGridItem;
    /// <summary>
    /// Template row for the specific-animal list. Rows are taken from animalForSaleTogglePool
    /// instead of being instantiated one by one.
    /// </summary>
    public UIWarehouseAnimalForSaleToggle animalForSaleToggle;
    /// <summary>
    /// Parent the pool keeps its stored rows under. Rows in use are moved under
    /// specificAnimalsContentTransform.
    /// </summary>
    public RectTransform animalForSaleTogglePoolParent;
    /// <summary>
    /// Built in Init. LoadMarketActionData stores every row of the previous animal list back into
    /// it before taking new rows, so each redraw reuses the same objects.
    /// </summary>
    private ObjectPoolTyped<UIWarehouseAnimalForSaleToggle> animalForSaleTogglePool;

    [Header("Left Page")]
    public RectTransform leftPageOptionsContentTransform;
    /// <summary>
    /// Refresh shows this with an error text when there is no warehouse zone or no warehouse store,
    /// and hides it otherwise.
    /// </summary>
    public TMP_Text actionFeedback;
    /// <summary>
    /// Its onToggleChanged is routed to OnLeftPageCloseAllClicked, which opens or closes every
    /// category to match the toggle's value.
    /// </summary>
    public UICloseAllToggle leftPageCloseAllToggle;
    /// <summary>
    /// Both hide toggles call OnHideInactiveOrUnownedToggle. ValidateDisabledHideToggle decides
    /// whether they can be clicked.
    /// </summary>
    public Toggle hideInactiveToggle;
    public Toggle hideUnownedToggle;

    [Header("SubType List")]
    public GameObject subTypeSideListWrapper;
    /// <summary>
    /// The three kind toggles show the current action of their own record through
    /// SetActiveIndicator. Refresh highlights the selected one.
    /// </summary>
    public MarketActionDataTypeToggle localMarketSubTypeToggle;
    public MarketActionDataTypeToggle caravanMarketSubTypeToggle;
    /// <summary>
    /// Only visible while an animal is selected, because butchers records exist only per animal.
    /// </summary>
    public MarketActionDataTypeToggle localButchersSubTypeToggle;

    [Header("Content Type")]
    public TMP_Text rightPageError;
    public Transform rightPageErrorTransform;
    public Transform rightPageContentTransform;

    [Header("Name and Stock")]
    public Image sellOptionIcon;
    public TMP_Text sellOptionName;
    /// <summary>
    /// Filled by Refresh with the free inventory amount for resources, or with counts of animals
    /// (and corpses for butchers) for animals.
    /// </summary>
    public TMP_Text inStockLabel;

    [Header("Market Actions")]
    public TMP_Text marketActionTypeName;
    /// <summary>
    /// The three action toggles are set without notification when the page is redrawn. Only a
    /// player click reaches MarketActionUpdated.
    /// </summary>
    public Toggle buyMode;
    public Toggle sellMode;
    public Toggle ignoreMode;
    /// <summary>
    /// Only variants[0].key is rewritten, once per market kind, in LoadMarketActionData.
    /// </summary>
    public UIOnHoverTooltip marketTypeTip;
    public Image modeBackground;
    public Image modeIcon;
    /// <summary>
    /// Background and icon sprites come in pairs per market kind and are swapped into
    /// modeBackground and modeIcon.
    /// </summary>
    public Sprite localBackground;
    public Sprite localIcon;
    public Sprite caravanBackground;
    public Sprite caravanIcon;
    public Sprite butchersBackground;
    public Sprite butchersIcon;

    [Header("Market Mode")]
    public GameObject marketModeTransform;
    /// <summary>
    /// The three mode toggles are shared by buy and sell. Whether they show buyMarketMode or
    /// sellMarketMode depends on the record's current action.
    /// </summary>
    public Toggle sellAllToggle;
    public Toggle untilLimitToggle;
    public Toggle sellSpecificToggle;
    /// <summary>
    /// Tooltip keys are rewritten for buy or sell wording on every redraw.
    /// </summary>
    public UIOnHoverTooltip sellAllToggleTip;
    public UIOnHoverTooltip untilLimitToggleTip;
    public UIOnHoverTooltip untilTaxedToggleTip;
    public UIOnHoverTooltip sellSpecificToggleTip;

    [Header("Market Settings")]
    public GameObject marketSettingsTransform;
    public TMP_Text marketSettingsActionLabel;
    /// <summary>
    /// Typed amount applied by marketSettingsSetButton through SpecificAmountSet. It is only shown
    /// for resources in Limited or Specific mode.
    /// </summary>
    public TMP_InputField marketSettingsAmountInput;
    public Button marketSettingsSetButton;
    /// <summary>
    /// Shown only while selling an animal in Limited mode.
    /// </summary>
    public GameObject animalLimitationsTip;
    public TMP_Text marketSettingsCurrentLabel;
    /// <summary>
    /// Lit only when selling a resource in Specific mode and the requested amount is above the free
    /// amount.
    /// </summary>
    public GameObject insufficientStockIndicator;

    [Header("Specific Animals")]
    public GameObject specificAnimalsTransform;
    public TMP_Text noAnimalOfThisTypeText;
    /// <summary>
    /// Parent for the pooled animal and corpse rows while they are listed.
    /// </summary>
    public RectTransform specificAnimalsContentTransform;

    [Header("Pricing Type")]
    public GameObject pricingTypeTransform;
    public Toggle sellForFreeToggle;
    public Toggle sellForCaravanPriceToggle;
    /// <summary>
    /// Only offered on the caravan market.
    /// </summary>
    public Toggle sellForCaravanThresholdPriceToggle;
    public Toggle sellForMarketPriceToggle;
    public Toggle sellForCustomPriceToggle;

    [Header("Price Displays")]
    public GameObject yourPriceTransform;
    public TMP_Text localMarketPriceLabel;
    public TMP_Text caravanMarketPriceLabel;
    public MoneyDisplay localMarketPriceDisplay;
    public MoneyDisplay caravanMarketPriceDisplay;
    /// <summary>
    /// Shows the warehouse price for the current kind. It is reset on every change of item, kind,
    /// action, mode or pricing type, and it reports a new price back through CustomPriceSet.
    /// </summary>
    public MoneyDisplay customPriceDisplay;

    [Header("Discount")]
    public GameObject discountTransform;
    public TMP_Text discountAmount;
    /// <summary>
    /// Holds the discount as a fraction that is shown multiplied by 100. For example 0.333 is
    /// displayed as "33%".
    /// </summary>
    public Slider discountSlider;

    //programmed
    IInventoryView playerInventory;
    /// <summary>
    /// Source of animal, corpse and zone lists for animal stock counts.
    /// </summary>
    ActiveOrganization playerOrganization;

    /// <summary>
    /// One entry per category created in Init, in ResourceType enum order.
    /// </summary>
    List<UIWarehouseResourceCategoryOptionsItem> categoryOptionItems;

    /// <summary>
    /// The selected left-page row. It stays unchanged when the hide filters leave nothing visible.
    /// </summary>
    UIWarehouseResourceItemToggle activeItem;
    /// <summary>
    /// Kind of market record being edited. Undefined, or LocalButchers while no animal is selected,
    /// makes Refresh ask the local market toggle to select itself instead of drawing.
    /// </summary>
    MarketActionDataType selectedSubType;
    /// <summary>
    /// Rows currently taken from the pool for the animal list. It is null until the first animal
    /// sell redraw.
    /// </summary>
    List<UIWarehouseAnimalForSaleToggle> currentlySoldAnimals;

    /// <summary>
    /// The MarketActionData record for the current item and kind, as fetched by LoadEditedData. All
    /// right-page handlers write into it.
    /// </summary>
    MarketActionData editedData;

    /// <summary>
    /// Wires every right-page and left-page control to its handler, caches the player's
    /// organization and inventory, creates the row pool and builds the category list. Expected to
    /// run once, since a second call would add listeners and categories again.
    /// </summary>
    public void Init()
    {
        leftPageCloseAllToggle.onToggleChanged.AddListener(OnLeftPageCloseAllClicked);
        // Both caches read PlayerManager's ruling organization, so PlayerManager must already hold
        // it when Init runs.
        playerOrganization = PlayerManager.instance.rulingActiveOrganization;
        playerInventory = PlayerManager.instance.rulingActiveOrganization.inanimateInventoryCollection.GetInventory();
        // Pool built from the animal row template and parented under
        // animalForSaleTogglePoolParent.
        animalForSaleTogglePool = new ObjectPoolTyped<UIWarehouseAnimalForSaleToggle>(10, 5, animalForSaleToggle.gameObject, animalForSaleTogglePoolParent);

        // The handlers registered here stay for the life of the object. Only the event
        // subscriptions made in Open are removed on close.
        buyMode.onValueChanged.AddListener(OnBuyModeToggleChanged);
        sellMode.onValueChanged.AddListener(OnSellModeToggleChanged);
        ignoreMode.onValueChanged.AddListener(OnIgnoreModeToggleChanged);

        sellAllToggle.onValueChanged.AddListener(OnSellAllToggled);
        untilLimitToggle.onValueChanged.AddListener(OnLimitToggled);
        sellSpecificToggle.onValueChanged.AddListener(OnSpecificToggled);

        marketSettingsSetButton.onClick.AddListener(SpecificAmountSet);

        sellForFreeToggle.onValueChanged.AddListener(OnSellForFreeToggled);
        sellForCaravanPriceToggle.onValueChanged.AddListener(OnSellForCaravanPriceToggled);
        sellForMarketPriceToggle.onValueChanged.AddListener(OnSellForMarketPriceToggled);
        sellForCustomPriceToggle.onValueChanged.AddListener(OnSellForCustomPriceToggled);
        sellForCaravanThresholdPriceToggle.onValueChanged.AddListener(OnSellForCaravanThresholdPriceToggled);

        discountSlider.onValueChanged.AddListener(DiscountUpdated);

        // Both hide toggles share one handler, because either change needs the same re-filtering
        // and reselection.
        hideInactiveToggle.onValueChanged.AddListener(OnHideInactiveOrUnownedToggle);
        hideUnownedToggle.onValueChanged.AddListener(OnHideInactiveOrUnownedToggle);

        categoryOptionItems = new List<UIWarehouseResourceCategoryOptionsItem>();
        // A category is created for a resource type only when EconomyManager returns at least one
        // tradeable resource for it, while the Animal type always gets one. For example, a type
        // with zero tradeable resources gets no row.
        foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
        {
            List<ResourceDefinition> tradeableResources = EconomyManager.instance.GetTradeableResourceOfType(type);
            if(tradeableResources.Count > 0 || type == ResourceType.Animal)
            {
                // The clone is switched on explicitly, whatever the active state of the template
                // it was copied from.
                GameObject newItem = GameObject.Instantiate(resourceCategoryGridItem.gameObject, leftPageOptionsContentTransform);
                newItem.SetActive(true);
                UIWarehouseResourceCategoryOptionsItem itemScript = newItem.GetComponent<UIWarehouseResourceCategoryOptionsItem>();
                // Animal categories are set up without a resource list. Every other category is
                // given its type and the tradeable resources found above.
                if(type == ResourceType.Animal)
                {
                    itemScript.InitAnimalMode();
                }
                else
                {
                    itemScript.InitResourceMode(type, tradeableResources);
                }
                categoryOptionItems.Add(itemScript);
            }
        }
    }

    /// <summary>
    /// Scans every row of every category for any item active on the market and any owned item,
    /// stopping as soon as both have been found.
    /// </summary>
    public void ValidateDisabledHideToggle()
    {
        bool activeItemFound = false;
        bool ownedItemFound = false;
        foreach (UIWarehouseResourceCategoryOptionsItem categoryItem in categoryOptionItems)
        {
            foreach (UIWarehouseResourceItemToggle item in categoryItem.items)
            {
                activeItemFound |= item.isActiveOnMarket;
                ownedItemFound |= item.isOwned;
                // The break only leaves the inner loop. The same test below then leaves the outer
                // loop.
                if(activeItemFound & ownedItemFound)
                    break;
            }
            if (activeItemFound & ownedItemFound)
                break;
        }
        // A hide toggle stays clickable while it is on, so it can always be switched back off.
        // When it is off, it is clickable only if at least one row has the matching flag.
        hideInactiveToggle.interactable = hideInactiveToggle.isOn || activeItemFound;
        hideUnownedToggle.interactable = hideUnownedToggle.isOn || ownedItemFound;
    }

    /// <summary>
    /// The toggle value is not read. Both hide toggles trigger the same re-filtering, and if the
    /// selected row is now hidden or nothing is selected, the first visible row is selected.
    /// </summary>
    public void OnHideInactiveOrUnownedToggle(bool val)
    {
        foreach(UIWarehouseResourceCategoryOptionsItem categoryItem in categoryOptionItems)
        {
            // Visibility is re-applied first so that the activeSelf checks below see the new
            // filter.
            categoryItem.EvaluateVisibility();
        }

        // True when nothing is selected or the selected row was just hidden by the filter.
        bool doActiveItemEvaluation = activeItem == null || !activeItem.gameObject.activeSelf;

        ValidateDisabledHideToggle();

        // Rows are searched category by category, in list order. If no row is visible, nothing is
        // selected and the old activeItem is kept.
        if(doActiveItemEvaluation || activeItem == null)
        {
            foreach(UIWarehouseResourceCategoryOptionsItem categoryItem in categoryOptionItems)
            {
                foreach(UIWarehouseResourceItemToggle item in categoryItem.items)
                {
                    if(item.gameObject.activeSelf)
                    {
                        // Turning the row's toggle on fires its own listeners, and the return
                        // stops after the first visible row.
                        item.toggle.isOn = true;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the switch to on is handled. Switching a toggle off does not change the action.
    /// </summary>
    public void OnBuyModeToggleChanged(bool val)
    {
        if(val)
            MarketActionUpdated(WarehouseMarketAction.Buy);
    }

    public void OnSellModeToggleChanged(bool val)
    {
        if (val)
            MarketActionUpdated(WarehouseMarketAction.Sell);
    }

    public void OnIgnoreModeToggleChanged(bool val)
    {
        if (val)
            MarketActionUpdated(WarehouseMarketAction.Ignore);
    }

    //called by the left page close all toggle group manager to off all the toggles on the left page at once
    public void OnLeftPageCloseAllClicked(bool val)
    {
        foreach (UIWarehouseResourceCategoryOptionsItem categoryItem in categoryOptionItems)
        {
            if ((categoryItem.isOpen == false && val) || (categoryItem.isOpen && val == false))
            {
                categoryItem.OnButtonClicked();
            }
        }
    }

    //called from the ui resource option category items
    public void SetActiveItem(UIWarehouseResourceItemToggle item)
    {
        activeItem = item;
        // The price editor is cleared on every selection change, including a change to null.
        customPriceDisplay.ResetState();

        if(activeItem == null)
        {
            rightPageContentTransform.gameObject.SetActive(false);
            rightPageError.gameObject.SetActive(true);
            return;
        }

        rightPageContentTransform.gameObject.SetActive(true);
        rightPageError.gameObject.SetActive(false);

        // A row carrying a resource is treated as a resource even if it also has an animal.
        if (item.resource != null)
        {
            this.activeResource = item.resource;
            activeAnimal = null;

            // The market arrays are indexed by the enum value cast to int. Each kind toggle shows
            // the current action of its own record, not only of the one being edited.
            localMarketSubTypeToggle.SetActiveIndicator(MarketManager.instance.warehouseResourceLocalMarketData[(int)activeResource.resourceName].marketAction);
            caravanMarketSubTypeToggle.SetActiveIndicator(MarketManager.instance.warehouseResourceCaravanMarketData[(int)activeResource.resourceName].marketAction);
            // Resources have no butchers record, so the butchers toggle is hidden for them.
            localButchersSubTypeToggle.gameObject.SetActive(false);
        }
        else if (item.animal != null)
        {
            activeResource = null;
            activeAnimal = item.animal;

            localMarketSubTypeToggle.SetActiveIndicator(MarketManager.instance.warehouseOffspringLocalMarketData[(int)activeAnimal.animalName].marketAction);
            caravanMarketSubTypeToggle.SetActiveIndicator(MarketManager.instance.warehouseOffspringCaravanMarketData[(int)activeAnimal.animalName].marketAction);
            // Animals have three records (offspring local, offspring caravan and butcherable
            // local), so all three indicators are set.
            localButchersSubTypeToggle.SetActiveIndicator(MarketManager.instance.warehouseButcherableLocalMarketData[(int)activeAnimal.animalName].marketAction);
            localButchersSubTypeToggle.gameObject.SetActive(true);
        }

        Refresh();
    }

    /// <summary>
    /// Free stock the player can sell from. It returns 0 when the inventory is null or the resource
    /// is not warehouse-tradeable, and otherwise the inventory's free amount.
    /// </summary>
    public int GetFreeAmountToSellByPlayer(ResourceName res, IInventoryView inventory)
    {
        if(inventory == null || !EconomyManager.instance.GetResourceIsWarehouseTradeable(res))
        {
            return 0;
        }
        return inventory.GetFreeResourceAmount(res);
    }

    /// <summary>
    /// Same free amount without the tradeable check, used for the in-stock label. A null inventory
    /// gives 0.
    /// </summary>
    public int GetFreeAmountStandard(ResourceName res, IInventoryView inventory)
    {
        if (inventory == null)
        {
            return 0;
        }
        return inventory.GetFreeResourceAmount(res);
    }

    /// <summary>
    /// Amount organizationFrom has contracted with organizationTo for res. It returns 0 if either
    /// organization is null.
    /// </summary>
    public int GetContractedAmountStandard(ResourceName res, ActiveOrganization organizationFrom, ActiveOrganization organizationTo)
    {
        if(organizationFrom == null || organizationTo == null)
        {
            return 0;
        }
        else
        {
            return organizationFrom.GetAmountOfContractedWithOrganization(organizationTo, res);
        }
    }

    /// <summary>
    /// Redraws the whole right page from data. Toggles and the slider are set without notification,
    /// so a redraw does not re-enter the handlers in this class that call it. The sections run in
    /// order: kind visuals, price lines, then one branch for the action (Buy, Sell or Ignore), and
    /// finally the tutorial guidance.
    /// </summary>
    public void LoadMarketActionData(MarketActionData data)
    {
        marketActionTypeName.text = LocalizationManager.GetDisplayName(data.type);
        // Each known kind sets its tooltip key and sprites. Undefined matches no branch and leaves
        // the previous ones.
        if (data.type == MarketActionDataType.LocalMarket)
        {
            marketTypeTip.variants[0].key = "UI_Warehouse_LocalMarketTip";
            modeBackground.sprite = localBackground;
            modeIcon.sprite = localIcon;
        }
        else if(data.type == MarketActionDataType.CaravanMarket)
        {
            marketTypeTip.variants[0].key = "UI_Warehouse_CaravanMarketTip";
            modeBackground.sprite = caravanBackground;
            modeIcon.sprite = caravanIcon;
        }
        else if(data.type == MarketActionDataType.LocalButchers)
        {
            marketTypeTip.variants[0].key = "UI_Warehouse_LocalButchersMarketTip";
            modeBackground.sprite = butchersBackground;
            modeIcon.sprite = butchersIcon;
        }

        // Shown only when selling an animal in Limited mode, where the keep amount comes from zone
        // capacity rather than from typed input.
        animalLimitationsTip.gameObject.SetActive(data.sellMarketMode == WarehouseMarketMode.Limited && data.marketAction == WarehouseMarketAction.Sell && activeAnimal != null);

        // The bold price label marks the line that applies: the caravan line on the caravan
        // market, and the local line on the other kinds.
        localMarketPriceLabel.fontStyle = data.type == MarketActionDataType.CaravanMarket ? FontStyles.Normal : FontStyles.Bold;
        caravanMarketPriceLabel.fontStyle = data.type == MarketActionDataType.CaravanMarket ? FontStyles.Bold : FontStyles.Normal;

        localMarketPriceLabel.text = LocalizationManager.GetUIText("UI_Warehouse_MarketPrice");
        // When selling to caravans, the caravan line shows the export threshold price, and its
        // value below is filled to match.
        caravanMarketPriceLabel.text = LocalizationManager.GetUIText(data.marketAction == WarehouseMarketAction.Sell && data.type == MarketActionDataType.CaravanMarket ? "UI_Warehouse_CaravanThresholdPrice" : "UI_Warehouse_CaravanMarketPrice");

        if (activeResource != null)
        {
            // For resources the local line always shows the market price. The caravan line shows
            // either the threshold price or the import price.
            localMarketPriceDisplay.SetMoney(MarketManager.instance.GetMarketPrice(activeResource.resourceName));
            if (data.marketAction == WarehouseMarketAction.Sell && data.type == MarketActionDataType.CaravanMarket)
            {
                caravanMarketPriceDisplay.SetMoney(MarketManager.instance.GetCaravanExportThresholdPrice(activeResource.resourceName));
            }
            else
            {
                caravanMarketPriceDisplay.SetMoney(MarketManager.instance.GetResourceImportPrice(activeResource.resourceName));
            }
        }
        else if (activeAnimal != null)
        {
            // For animals the local line is filled only for LocalMarket (offspring price) and
            // LocalButchers (butcherable price). On the caravan market it keeps whatever value it
            // last showed.
            if(data.type == MarketActionDataType.LocalMarket)
            {
                localMarketPriceDisplay.SetMoney(MarketManager.instance.GetOffspringMarketPrice(activeAnimal.animalName));
            }
            else if(data.type == MarketActionDataType.LocalButchers)
            {
                localMarketPriceDisplay.SetMoney(MarketManager.instance.GetButcherableMarketPrice(activeAnimal.animalName));
            }

            // The caravan line shows the threshold price when selling to caravans, the offspring
            // import price on the other caravan or local cases, and the butcherable import price
            // at the butchers.
            if (data.marketAction == WarehouseMarketAction.Sell && data.type == MarketActionDataType.CaravanMarket)
            {
                caravanMarketPriceDisplay.SetMoney(MarketManager.instance.GetCaravanExportThresholdPrice(activeAnimal.animalName));
            }
            else if(data.type == MarketActionDataType.CaravanMarket || data.type == MarketActionDataType.LocalMarket)
            {
                caravanMarketPriceDisplay.SetMoney(MarketManager.instance.GetOffspringImportPrice(activeAnimal.animalName));
            }
            else if (data.type == MarketActionDataType.LocalButchers)
            {
                caravanMarketPriceDisplay.SetMoney(MarketManager.instance.GetButcherableImportPrice(activeAnimal.animalName));
            }
        }

        // Buy mode shows the mode and amount settings but hides pricing, discount and the price
        // display, which only apply to selling.
        if (data.marketAction == WarehouseMarketAction.Buy)
        {
            buyMode.SetIsOnWithoutNotify(true);
            marketModeTransform.gameObject.SetActive(true);
            sellAllToggleTip.variants[0].key = "UI_BuyAllStockTip";
            untilLimitToggleTip.variants[0].key = "UI_Warehouse_BuyUntilLimitTip";
            untilTaxedToggleTip.variants[0].key = "UI_AcquireTaxTip";
            sellSpecificToggleTip.variants[0].key = "UI_Warehouse_BuySpecificTip";

            sellAllToggle.SetIsOnWithoutNotify(data.buyMarketMode == WarehouseMarketMode.All);
            untilLimitToggle.SetIsOnWithoutNotify(data.buyMarketMode == WarehouseMarketMode.Limited);
            sellSpecificToggle.SetIsOnWithoutNotify(data.buyMarketMode == WarehouseMarketMode.Specific);

            // Buying until a limit is not offered at the butchers or for pets.
            untilLimitToggle.gameObject.SetActive(data.type != MarketActionDataType.LocalButchers && (activeAnimal == null || activeAnimal.isPet == false));

            marketSettingsTransform.gameObject.SetActive(true);
            marketSettingsAmountInput.gameObject.SetActive(data.buyMarketMode == WarehouseMarketMode.Limited || data.buyMarketMode == WarehouseMarketMode.Specific);
            // Text is not overwritten while the field has focus, so a redraw caused by an event
            // leaves what the player is typing alone.
            if(!marketSettingsAmountInput.isFocused) marketSettingsAmountInput.text = data.specificAmountToBuy.ToString();
            marketSettingsSetButton.gameObject.SetActive(data.buyMarketMode == WarehouseMarketMode.Limited || data.buyMarketMode == WarehouseMarketMode.Specific);
            insufficientStockIndicator.gameObject.SetActive(false);
            // All means no limit, so only the label is shown. For example, Limited with
            // buyUntilStockLimit 40 reads as the keep label followed by ": 40".
            if (data.buyMarketMode == WarehouseMarketMode.All)
            {
                marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToBuy") + ": " + LocalizationManager.GetUIText("UI_Warehouse_NoLimit");
                marketSettingsCurrentLabel.gameObject.SetActive(false);
            }
            else if (data.buyMarketMode == WarehouseMarketMode.Limited)
            {
                marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToKeep") + ": " + data.buyUntilStockLimit.ToString();
                marketSettingsCurrentLabel.gameObject.SetActive(false);
            }
            else if (data.buyMarketMode == WarehouseMarketMode.Specific)
            {
                marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToBuy") + ": ";
                marketSettingsCurrentLabel.gameObject.SetActive(true);
                // In Specific mode the second label shows how much is still left to buy, as stored
                // in the record.
                marketSettingsCurrentLabel.text = LocalizationManager.GetUIText("UI_Warehouse_CurrentlyLeftToBuy") + ": " + editedData.specificAmountToBuy.ToString();
            }

            specificAnimalsTransform.gameObject.SetActive(false);

            pricingTypeTransform.gameObject.SetActive(false);
            discountTransform.gameObject.SetActive(false);
            yourPriceTransform.gameObject.SetActive(false);
        }
        else if(data.marketAction == WarehouseMarketAction.Sell)
        {
            sellMode.SetIsOnWithoutNotify(true);
            marketModeTransform.gameObject.SetActive(true);
            sellAllToggleTip.variants[0].key = "UI_SellAllStockTip";
            untilLimitToggleTip.variants[0].key = "UI_Warehouse_SellUntilLimitTip";
            untilTaxedToggleTip.variants[0].key = "UI_KeepTaxTip";
            sellSpecificToggleTip.variants[0].key = "UI_Warehouse_SellSpecificTip";

            sellAllToggle.SetIsOnWithoutNotify(data.sellMarketMode == WarehouseMarketMode.All);
            untilLimitToggle.SetIsOnWithoutNotify(data.sellMarketMode == WarehouseMarketMode.Limited);
            sellSpecificToggle.SetIsOnWithoutNotify(data.sellMarketMode == WarehouseMarketMode.Specific);

            // Selling until a limit is hidden for pets, at every kind of market.
            untilLimitToggle.gameObject.SetActive(activeAnimal == null || activeAnimal.isPet == false);

            // The threshold price option is offered only on the caravan market.
            sellForCaravanThresholdPriceToggle.gameObject.SetActive(data.type == MarketActionDataType.CaravanMarket);
            sellForFreeToggle.SetIsOnWithoutNotify(data.pricingType == WarehousePricingType.Free);
            sellForCaravanPriceToggle.SetIsOnWithoutNotify(data.pricingType == WarehousePricingType.Caravans);
            sellForMarketPriceToggle.SetIsOnWithoutNotify(data.pricingType == WarehousePricingType.AsMarket);
            sellForCustomPriceToggle.SetIsOnWithoutNotify(data.pricingType == WarehousePricingType.Custom);
            sellForCaravanThresholdPriceToggle.SetIsOnWithoutNotify(data.pricingType == WarehousePricingType.CaravanThresholdPrice);

            pricingTypeTransform.gameObject.SetActive(true);
            // The caravan price option is hidden at the butchers and on the caravan market itself,
            // so it is left for the local market.
            sellForCaravanPriceToggle.gameObject.SetActive(data.type != MarketActionDataType.LocalButchers && data.type != MarketActionDataType.CaravanMarket);
            // The discount only applies to Free and Caravans pricing.
            discountTransform.gameObject.SetActive(data.pricingType == WarehousePricingType.Free || data.pricingType == WarehousePricingType.Caravans);
            discountSlider.SetValueWithoutNotify(data.discount);
            // The fraction is scaled to a whole percent with Mathf.Round. For example 0.333
            // becomes 33.3 and then "33%".
            discountAmount.text = Mathf.Round(data.discount * 100).ToString() + "%";

            if(activeResource != null)
            {
                marketSettingsTransform.gameObject.SetActive(true);
                // Free tradeable stock, used below for the currently-selling figure.
                int sellAmount = this.GetFreeAmountToSellByPlayer(activeResource.resourceName, playerInventory);
                marketSettingsAmountInput.gameObject.SetActive(data.sellMarketMode == WarehouseMarketMode.Limited || data.sellMarketMode == WarehouseMarketMode.Specific);
                if (!marketSettingsAmountInput.isFocused) marketSettingsAmountInput.text = data.specificAmountToSell.ToString();
                marketSettingsSetButton.gameObject.SetActive(data.sellMarketMode == WarehouseMarketMode.Limited || data.sellMarketMode == WarehouseMarketMode.Specific);
                marketSettingsCurrentLabel.gameObject.SetActive(true);
                if (data.sellMarketMode == WarehouseMarketMode.All)
                {
                    // All keeps nothing, so the whole free amount is listed as selling.
                    marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToKeep") + ": " + 0.ToString();
                    marketSettingsCurrentLabel.text = LocalizationManager.GetUIText("UI_Warehouse_CurrentlySelling") + ": " + sellAmount.ToString();
                    insufficientStockIndicator.gameObject.SetActive(false);
                }
                else if (data.sellMarketMode == WarehouseMarketMode.Limited)
                {
                    marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToKeep") + ": " + data.sellUntilStockLimit.ToString();
                    // Selling is free stock above the limit, never below zero. For example, 80
                    // free with a limit of 50 shows 30, and 30 free shows 0.
                    marketSettingsCurrentLabel.text = LocalizationManager.GetUIText("UI_Warehouse_CurrentlySelling") + ": " + Mathf.Max(0, sellAmount - data.sellUntilStockLimit).ToString();
                    insufficientStockIndicator.gameObject.SetActive(false);
                }
                else if (data.sellMarketMode == WarehouseMarketMode.Specific)
                {
                    marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToSell") + ": ";
                    marketSettingsCurrentLabel.text = LocalizationManager.GetUIText("UI_Warehouse_CurrentlySelling") + ": " + editedData.specificAmountToSell.ToString();
                    // Lit when the requested amount exceeds the free stock. For example, 20
                    // requested with 15 free lights it.
                    insufficientStockIndicator.gameObject.SetActive(editedData.specificAmountToSell > this.GetFreeAmountToSellByPlayer(activeResource.resourceName, playerInventory));
                }

                specificAnimalsTransform.gameObject.SetActive(false);

                // Shows the warehouse price for the current kind. The third argument is true only
                // under Custom pricing, and CustomPriceSet is passed so the display can hand a new
                // price back.
                yourPriceTransform.gameObject.SetActive(true);
                if(data.type == MarketActionDataType.LocalMarket)
                {
                    customPriceDisplay.SetMoney(MarketManager.instance.GetLocalWarehousePrice(activeResource.resourceName), false, data.pricingType == WarehousePricingType.Custom, CustomPriceSet);
                }
                else if(data.type == MarketActionDataType.CaravanMarket)
                {
                    customPriceDisplay.SetMoney(MarketManager.instance.GetCaravanWarehousePrice(activeResource.resourceName), false, data.pricingType == WarehousePricingType.Custom, CustomPriceSet);
                }
            }
            else if(activeAnimal != null)
            {
                // Butchers sell butcherable animals and their corpses. The other kinds sell
                // offspring only, with an empty corpse list.
                List<ActiveAnimal> allAnimalsOfType;
                if (data.type == MarketActionDataType.LocalButchers)
                {
                    allAnimalsOfType = playerOrganization.GetActiveButcherableFamilyAnimals(activeAnimal.animalName);
                }
                else
                {
                    allAnimalsOfType = playerOrganization.GetActiveFamilyAnimalOffsprings(activeAnimal.animalName);
                }

                List<Corpse> allCorpsesOfType = data.type == MarketActionDataType.LocalButchers ? playerOrganization.GetFamilyButcherableAnimalCorpses(activeAnimal.animalName) : new List<Corpse>();

                // Stock is animals plus corpses. For example, 3 butcherable animals and 2 corpses
                // give 5.
                int amountInStock = allAnimalsOfType.Count + allCorpsesOfType.Count;

                // For animals, amounts are never typed: the settings box shows only computed
                // labels, and only in All or Limited mode.
                marketSettingsTransform.gameObject.SetActive(data.sellMarketMode == WarehouseMarketMode.All || data.sellMarketMode == WarehouseMarketMode.Limited);
                marketSettingsAmountInput.gameObject.SetActive(false);
                marketSettingsSetButton.gameObject.SetActive(false);
                insufficientStockIndicator.gameObject.SetActive(false);
                if (data.sellMarketMode == WarehouseMarketMode.All)
                {
                    marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToKeep") + ": " + 0.ToString();
                    marketSettingsCurrentLabel.text = LocalizationManager.GetUIText("UI_Warehouse_CurrentlySelling") + ": " + amountInStock.ToString();
                }
                else if (data.sellMarketMode == WarehouseMarketMode.Limited)
                {
                    // Each animal zone among the owned zones assigns its GetMaxInZone value in
                    // turn, so the figure left is that of the last such zone visited, or 0 when
                    // there is none.
                    int maxFamilyAmount = 0;
                    foreach (Zone zone in playerOrganization.GetOwnedZones())
                    {
                        ZoneBehaviors.IAnimalZone zoneValue = zone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
                        if (zoneValue != null)
                            maxFamilyAmount = zoneValue.GetMaxInZone(activeAnimal.animalName);
                    }
                    marketSettingsActionLabel.text = LocalizationManager.GetUIText("UI_Warehouse_AmountToKeep") + ": " + maxFamilyAmount.ToString();
                    // Selling is stock above the keep amount, never below zero. For example, 7 in
                    // stock with 4 kept shows 3.
                    marketSettingsCurrentLabel.text = LocalizationManager.GetUIText("UI_Warehouse_CurrentlySelling") + ": " + Mathf.Max(0, amountInStock - maxFamilyAmount).ToString();
                }

                // The specific list is visible only in Specific mode, but it is rebuilt on every
                // animal sell redraw.
                specificAnimalsTransform.gameObject.SetActive(data.sellMarketMode == WarehouseMarketMode.Specific);
                noAnimalOfThisTypeText.gameObject.SetActive(amountInStock == 0);
                // Every row from the previous redraw goes back to the pool before new ones are
                // taken, so rows are not duplicated across redraws.
                if (currentlySoldAnimals != null) {
                    for (int i = 0; i < currentlySoldAnimals.Count; i++) {
                        animalForSaleTogglePool.StorePooledObject(currentlySoldAnimals[i], currentlySoldAnimals[i].gameObject);
                    }
                }
                currentlySoldAnimals = new List<UIWarehouseAnimalForSaleToggle>();
                if(allAnimalsOfType != null)
                {
                    foreach(ActiveAnimal offspring in allAnimalsOfType)
                    {
                        // One row per animal, then one per corpse, each moved under the list's
                        // content transform.
                        UIWarehouseAnimalForSaleToggle offspringInstance = animalForSaleTogglePool.GetPooledObject();
                        offspringInstance.transform.SetParent(specificAnimalsContentTransform);
                        offspringInstance.SetAnimal(offspring, playerOrganization, editedData.type);
                        currentlySoldAnimals.Add(offspringInstance);
                    }
                }
                if (allCorpsesOfType != null)
                {
                    foreach(Corpse offspring in allCorpsesOfType)
                    {
                        UIWarehouseAnimalForSaleToggle offspringInstance = animalForSaleTogglePool.GetPooledObject();
                        offspringInstance.transform.SetParent(specificAnimalsContentTransform);
                        offspringInstance.SetCorpse(offspring, activeAnimal.animalName, playerOrganization);
                        currentlySoldAnimals.Add(offspringInstance);
                    }
                }

                // The price display uses the offspring price for the local and caravan markets,
                // and the butcherable price at the butchers.
                yourPriceTransform.gameObject.SetActive(true);
                if (data.type == MarketActionDataType.LocalMarket)
                {
                    customPriceDisplay.SetMoney(MarketManager.instance.GetLocalOffspringWarehousePrice(activeAnimal.animalName), false, data.pricingType == WarehousePricingType.Custom, CustomPriceSet);
                }
                else if (data.type == MarketActionDataType.CaravanMarket)
                {
                    customPriceDisplay.SetMoney(MarketManager.instance.GetCaravanOffspringWarehousePrice(activeAnimal.animalName), false, data.pricingType == WarehousePricingType.Custom, CustomPriceSet);
                }
                else if (data.type == MarketActionDataType.LocalButchers)
                {
                    customPriceDisplay.SetMoney(MarketManager.instance.GetLocalButcherableWarehousePrice(activeAnimal.animalName), false, data.pricingType == WarehousePricingType.Custom, CustomPriceSet);
                }
            }
        }
        else if(data.marketAction == WarehouseMarketAction.Ignore)
        {
            ignoreMode.SetIsOnWithoutNotify(true);

            marketModeTransform.gameObject.SetActive(false);
            marketSettingsTransform.gameObject.SetActive(false);
            specificAnimalsTransform.gameObject.SetActive(false);

            pricingTypeTransform.gameObject.SetActive(false);
            discountTransform.gameObject.SetActive(false);
            yourPriceTransform.gameObject.SetActive(false);
        }

        // While either sell tutorial runs, only the first unmet step glows, in this order: pick
        // the linked resource, choose the local market, choose Sell, then choose Specific mode.
        if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SellForFree) || TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SellOnMarket))
        {
            ResourceName warehouseGoal = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedResource;
            if(activeResource == null || activeResource.resourceName != warehouseGoal)
            {
                // With the wrong item or an animal selected, the trade-item glow is set and only
                // rows whose resource matches the tutorial's linked resource glow.
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseTradeItem, TutorialSequenceManager.instance.GetActiveGlowSequence(), withNotification: false);

                foreach (UIWarehouseResourceCategoryOptionsItem categoryItem in categoryOptionItems)
                {
                    if (!categoryItem.isAnimalType)
                    {
                        foreach (UIWarehouseResourceItemToggle item in categoryItem.items)
                        {
                            // Animal categories are skipped because their rows are read here
                            // through item.resource.
                            item.tutorialGlow.ToggleActivated(item.resource.resourceName == warehouseGoal);
                        }
                    }
                }
            }
            else if(editedData.type != MarketActionDataType.LocalMarket)
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseTradeLocalMarket, TutorialSequenceManager.instance.GetActiveGlowSequence(), withNotification: false);
            }
            else if(editedData.marketAction != WarehouseMarketAction.Sell)
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseTradeSellAction, TutorialSequenceManager.instance.GetActiveGlowSequence(), withNotification: false);
            }
            else if(editedData.sellMarketMode != WarehouseMarketMode.Specific)
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseTradeSellSpecificMode, TutorialSequenceManager.instance.GetActiveGlowSequence(), withNotification: false);
            }
        }

        // The selected row is refreshed last, after the record has been redrawn.
        activeItem.Refresh();
    }

    //from the right page market subtype list controller
    public void SetRightPageSubType(MarketActionDataType subType)
    {
        if (this.selectedSubType != subType)
        {
            this.selectedSubType = subType;
            customPriceDisplay.ResetState();
            Refresh();
        }
    }

    //refresh all the text components on the active page ui
    public void Refresh()
    {
        if (activeAnimal == null && activeResource == null) return;

        // With no valid kind, the local market toggle is asked to select itself and drawing stops
        // here. This also covers LocalButchers left over from an animal after a resource was
        // picked.
        if(selectedSubType == MarketActionDataType.Undefined || (selectedSubType == MarketActionDataType.LocalButchers && activeAnimal == null))
        {
            localMarketSubTypeToggle.ItemSelected();
            return;
        }
        else if(selectedSubType == MarketActionDataType.LocalMarket)
        {
            localMarketSubTypeToggle.HighlightItemOn();
        }
        else
        {
            localMarketSubTypeToggle.HighlightItemOff();
        }

        if(selectedSubType == MarketActionDataType.CaravanMarket)
        {
            caravanMarketSubTypeToggle.HighlightItemOn();
        }
        else
        {
            caravanMarketSubTypeToggle.HighlightItemOff();
        }

        if (selectedSubType == MarketActionDataType.LocalButchers)
        {
            localButchersSubTypeToggle.HighlightItemOn();
        }
        else
        {
            localButchersSubTypeToggle.HighlightItemOff();
        }

        localButchersSubTypeToggle.gameObject.SetActive(activeAnimal != null);

        if (activeItem != null)
        {
            activeItem.Refresh();
        }

        // Messages are checked in priority order: a missing warehouse zone first, then no open or
        // closed warehouse store, and otherwise the message is hidden.
        if(BuildManager.instance.zoneDB.GetZonesByType(ZoneName.Warehouse).Count == 0)
        {
            actionFeedback.gameObject.SetActive(true);
            actionFeedback.text = LocalizationManager.GetUIText("CantSellError_NoWarehouse");
        }
        else if (MarketManager.instance.warehouseOpenOrClosedStores.Count == 0)
        {
            actionFeedback.gameObject.SetActive(true);
            actionFeedback.text = LocalizationManager.GetUIText("CantSellError_NoWarehouseStore");
        }
        else
        {
            actionFeedback.gameObject.SetActive(false);
        }

        // Filters are re-applied on every refresh, and the hide toggles' interactable state is
        // recomputed afterwards.
        foreach(UIWarehouseResourceCategoryOptionsItem item in categoryOptionItems)
        {
            item.EvaluateVisibility();
        }

        ValidateDisabledHideToggle();

        int inStockAmount = 0;
        if (activeResource != null)
        {
            sellOptionIcon.sprite = activeResource.mainIcon;
            sellOptionName.text = LocalizationManager.GetDisplayName(activeResource.resourceName);
            // For resources the label uses the free amount without the tradeable check.
            inStockAmount = GetFreeAmountStandard(activeResource.resourceName, playerInventory);
        }
        else if (activeAnimal != null)
        {
            insufficientStockIndicator.gameObject.SetActive(false);
            sellOptionIcon.sprite = activeAnimal.animalIcon;
            sellOptionName.text = LocalizationManager.GetDisplayName(activeAnimal.animalName);
            if (selectedSubType == MarketActionDataType.LocalButchers)
            {
                // At the butchers, stock is the butcherable animals of the type plus the count
                // returned for corpses. Elsewhere it is all active family animals of the type.
                inStockAmount = playerOrganization.GetActiveButcherableFamilyAnimals(activeAnimal.animalName).Count + playerOrganization.GetFamilyButcherableAnimalCorpses(AnimalName.Undefined).Count;
            }
            else
            {
                inStockAmount = playerOrganization.GetActiveFamilyAnimals(activeAnimal.animalName).Count;
            }
        }
        inStockLabel.text = LocalizationManager.GetUIText("UI_InStock") + ": " + inStockAmount.ToString();

        // LoadEditedData must run before LoadMarketActionData, because the redraw also reads
        // editedData directly for the remaining amounts and the animal rows.
        LoadEditedData();

        LoadMarketActionData(editedData);
    }

    /// <summary>
    /// Picks one of five MarketActionData arrays from the kind and from whether a resource or an
    /// animal is selected, indexing it by the enum value cast to int. When no branch matches,
    /// editedData keeps its previous record.
    /// </summary>
    public void LoadEditedData()
    {
        if (selectedSubType == MarketActionDataType.LocalMarket && activeResource != null)
        {
            editedData = MarketManager.instance.warehouseResourceLocalMarketData[(int)activeResource.resourceName];
        }
        else if (selectedSubType == MarketActionDataType.LocalMarket && activeAnimal != null)
        {
            editedData = MarketManager.instance.warehouseOffspringLocalMarketData[(int)activeAnimal.animalName];
        }
        else if (selectedSubType == MarketActionDataType.CaravanMarket && activeResource != null)
        {
            editedData = MarketManager.instance.warehouseResourceCaravanMarketData[(int)activeResource.resourceName];
        }
        else if (selectedSubType == MarketActionDataType.CaravanMarket && activeAnimal != null)
        {
            editedData = MarketManager.instance.warehouseOffspringCaravanMarketData[(int)activeAnimal.animalName];
        }
        else if (selectedSubType == MarketActionDataType.LocalButchers)
        {
            editedData = MarketManager.instance.warehouseButcherableLocalMarketData[(int)activeAnimal.animalName];
        }
    }

    /// <summary>
    /// Stores the new action on editedData, updates the indicator on the toggle of the kind being
    /// edited, and redraws. Only resource changes raise warehouseResourceChangeEvent.
    /// </summary>
    public void MarketActionUpdated(WarehouseMarketAction marketAction)
    {
        customPriceDisplay.ResetState();
        editedData.marketAction = marketAction;

        if(editedData.type == MarketActionDataType.LocalMarket)
        {
            localMarketSubTypeToggle.SetActiveIndicator(editedData.marketAction);
        }
        else if(editedData.type == MarketActionDataType.CaravanMarket)
        {
            caravanMarketSubTypeToggle.SetActiveIndicator(editedData.marketAction);
        }
        else if(editedData.type == MarketActionDataType.LocalButchers)
        {
            localButchersSubTypeToggle.SetActiveIndicator(editedData.marketAction);
        }

        LoadMarketActionData(editedData);

        if (activeResource != null)
        {
            MarketManager.instance.warehouseResourceChangeEvent.Invoke(activeResource.resourceName);
        }
    }

    /// <summary>
    /// The mode goes to buyMarketMode or sellMarketMode depending on the current action. With
    /// Ignore no field changes, but the page is still redrawn.
    /// </summary>
    public void MarketModeUpdated(WarehouseMarketMode marketMode)
    {
        customPriceDisplay.ResetState();
        if (editedData.marketAction == WarehouseMarketAction.Buy)
        {
            editedData.buyMarketMode = marketMode;
        }
        else if (editedData.marketAction == WarehouseMarketAction.Sell)
        {
            editedData.sellMarketMode = marketMode;
        }

        LoadMarketActionData(editedData);

        if (activeResource != null)
        {
            MarketManager.instance.warehouseResourceChangeEvent.Invoke(activeResource.resourceName);
        }
    }

    /// <summary>
    /// Parses the typed amount and stores it in one of four fields, chosen by action and mode. For
    /// example, Sell with Limited and the text "50" sets sellUntilStockLimit to 50.
    /// </summary>
    public void SpecificAmountSet()
    {
        int result = 0;
        // TryParse fails on empty text, non-digits or values outside the int range. A leading
        // minus sign parses and is stored as typed.
        if (int.TryParse(marketSettingsAmountInput.text, out result))
        {
            // With All or Ignore no field matches, but the page is still redrawn and the event
            // still raised.
            if (editedData.marketAction == WarehouseMarketAction.Buy && editedData.buyMarketMode == WarehouseMarketMode.Specific)
            {
                editedData.specificAmountToBuy = result;
            }
            else if (editedData.marketAction == WarehouseMarketAction.Buy && editedData.buyMarketMode == WarehouseMarketMode.Limited)
            {
                editedData.buyUntilStockLimit = result;
            }
            else if (editedData.marketAction == WarehouseMarketAction.Sell && editedData.sellMarketMode == WarehouseMarketMode.Specific)
            {
                editedData.specificAmountToSell = result;
            }
            else if (editedData.marketAction == WarehouseMarketAction.Sell && editedData.sellMarketMode == WarehouseMarketMode.Limited)
            {
                editedData.sellUntilStockLimit = result;
            }

            LoadMarketActionData(editedData);

            if (activeResource != null)
            {
                MarketManager.instance.warehouseResourceChangeEvent.Invoke(activeResource.resourceName);
            }
        }
        else
        {
            // On a failed parse nothing is stored, and the field is selected again for correction.
            marketSettingsAmountInput.Select();
        }
    }

    /// <summary>
    /// Stores the pricing type, resets the price editor and redraws. On the local market for
    /// resources, it also interrupts NPCs who are coming to buy that resource.
    /// </summary>
    public void PricingTypeUpdated(WarehousePricingType newPricingType)
    {
        editedData.pricingType = newPricingType;
        customPriceDisplay.ResetState();
        LoadMarketActionData(editedData);
        TryInterruptApproachingForResource();
        if (activeResource != null)
        {
            MarketManager.instance.warehouseResourceChangeEvent.Invoke(activeResource.resourceName);
        }
    }

    /// <summary>
    /// Callback given to customPriceDisplay in LoadMarketActionData. Unlike a pricing type change,
    /// it does not reset the price editor.
    /// </summary>
    public void CustomPriceSet(int customPrice)
    {
        editedData.customPrice = customPrice;
        LoadMarketActionData(editedData);
        TryInterruptApproachingForResource();

        if (activeResource != null)
        {
            MarketManager.instance.warehouseResourceChangeEvent.Invoke(activeResource.resourceName);
        }
    }

    /// <summary>
    /// Runs on every slider movement, so each step redraws the page and, for local resources,
    /// interrupts approaching buyers.
    /// </summary>
    public void DiscountUpdated(float newValue)
    {
        editedData.discount = newValue;
        LoadMarketActionData(editedData);
        TryInterruptApproachingForResource();

        if (activeResource != null)
        {
            MarketManager.instance.warehouseResourceChangeEvent.Invoke(activeResource.resourceName);
        }
    }

    /// <summary>
    /// The mode handlers react only when their toggle turns on.
    /// </summary>
    public void OnSellAllToggled(bool val)
    {
        if (val)
        {
            MarketModeUpdated(WarehouseMarketMode.All);
        }
    }

    public void OnLimitToggled(bool val)
    {
        if (val)
        {
            MarketModeUpdated(WarehouseMarketMode.Limited);
        }
    }

    public void OnSpecificToggled(bool val)
    {
        if (val)
        {
            MarketModeUpdated(WarehouseMarketMode.Specific);
        }
    }

    /// <summary>
    /// The pricing handlers likewise react only when their toggle turns on.
    /// </summary>
    public void OnSellForFreeToggled(bool val)
    {
        if (val)
        {
            PricingTypeUpdated(WarehousePricingType.Free);
        }
    }

    public void OnSellForCaravanPriceToggled(bool val)
    {
        if (val)
        {
            PricingTypeUpdated(WarehousePricingType.Caravans);
        }
    }

    public void OnSellForMarketPriceToggled(bool val)
    {
        if (val)
        {
            PricingTypeUpdated(WarehousePricingType.AsMarket);
        }
    }

    public void OnSellForCustomPriceToggled(bool val)
    {
        if (val)
        {
            PricingTypeUpdated(WarehousePricingType.Custom);
        }
    }

    public void OnSellForCaravanThresholdPriceToggled(bool val)
    {
        if (val)
        {
            PricingTypeUpdated(WarehousePricingType.CaravanThresholdPrice);
        }
    }

    /// <summary>
    /// Only local-market resource changes interrupt NPC buyers. Caravan and animal changes leave
    /// them alone.
    /// </summary>
    private void TryInterruptApproachingForResource()
    {
        if(editedData.type == MarketActionDataType.LocalMarket && activeResource != null)
        {
            MarketManager.instance.InterruptNPCPurchasingResourceFromWarehouse(activeResource.resourceName);
        }
    }

    /// <summary>
    /// Shows the tab and registers it with the finances book, then subscribes to the events that
    /// keep it current. Every listener added here is removed in OnTabClose, so the two must stay
    /// paired.
    /// </summary>
    public void Open()
    {
        this.gameObject.SetActive(true);
        financeBook.SetActiveTab(this);
        subTypeSideListWrapper.gameObject.SetActive(true);

        MarketManager.instance.OnResourcesSoldEvent.AddListener(OnResourcesSoldByPlayer);
        MainInputActions.UIActions uiActions = PlayerManager.instance.GetMainInputActions().UI;
        // The UI Next input action triggers a full Refresh while the tab is open.
        uiActions.Next.performed += OnNextActionPerformed;
        playerInventory.GetOnResourcesAddedEvent().AddListener(OnPlayerInventoryResourcesAdded);
        playerInventory.GetOnResourcesReservedEvent().AddListener(OnPlayerInventoryResourcesReserved);
        playerInventory.GetOnResourcesFreedEvent().AddListener(OnPlayerInventoryResourcesFreed);
        playerOrganization.onActiveAnimalAddedToOrganization.AddListener(OnPlayerActiveAnimalAdded);
        playerOrganization.onActiveAnimalRemovedFromOrganization.AddListener(OnPlayerActiveAnimalRemoved);
        playerOrganization.onActiveAnimalHourUpdated.AddListener(OnPlayerActiveAnimalChanged);
        playerOrganization.onAnimalCorpseAddedToOrganization.AddListener(OnPlayerAnimalCorpseAdded);
        playerOrganization.onAnimalCorpseRemovedFromOrganization.AddListener(OnPlayerAnimalCorpseRemoved);

        // Rows are rebuilt first, then visibility is applied to them, and only then are the hide
        // toggles validated.
        foreach(UIWarehouseResourceCategoryOptionsItem item in categoryOptionItems)
        {
            item.RefreshItems();
        }

        foreach (UIWarehouseResourceCategoryOptionsItem item in categoryOptionItems)
        {
            item.EvaluateVisibility();
        }

        ValidateDisabledHideToggle();

        // The item a sell sequence asks for glows from the start, not only once another item is picked.
        bool selling = TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SellForFree) || TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SellOnMarket);
        foreach (UIWarehouseResourceCategoryOptionsItem categoryItem in categoryOptionItems)
        {
            if (!categoryItem.isAnimalType)
            {
                foreach (UIWarehouseResourceItemToggle item in categoryItem.items)
                {
                    // Every non-animal row has its glow set on each open: on only when a sell
                    // sequence is running and the row's resource is the linked one, off otherwise.
                    item.tutorialGlow.ToggleActivated(selling && item.resource.resourceName == TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedResource);
                }
            }
        }

        // At most one finance tab glows, checked in the order donate, seize, buy.
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.DonateResources))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceGrantTab, GlowSequenceID.DonateResources);
        }
        else if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SeizeResources))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceSeizeTab, GlowSequenceID.SeizeResources);
        }
        else if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.BuyResources))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceBuyTab, GlowSequenceID.BuyResources);
        }
    }

    /// <summary>
    /// Switching to any other tab closes this one, whatever the target.
    /// </summary>
    public bool OnTabSwitch(IUITabItem toTabItem)
    {
        return OnTabClose();
    }

    /// <summary>
    /// Hides the tab and its kind list and removes every subscription made in Open. The listeners
    /// added in Init stay. It always reports that closing is allowed.
    /// </summary>
    public bool OnTabClose()
    {
        this.gameObject.SetActive(false);
        subTypeSideListWrapper.gameObject.SetActive(false);

        MarketManager.instance.OnResourcesSoldEvent.RemoveListener(OnResourcesSoldByPlayer);
        playerInventory.GetOnResourcesAddedEvent().RemoveListener(OnPlayerInventoryResourcesAdded);
        playerInventory.GetOnResourcesReservedEvent().RemoveListener(OnPlayerInventoryResourcesReserved);
        playerInventory.GetOnResourcesFreedEvent().RemoveListener(OnPlayerInventoryResourcesFreed);
        playerOrganization.onActiveAnimalAddedToOrganization.RemoveListener(OnPlayerActiveAnimalAdded);
        playerOrganization.onActiveAnimalRemovedFromOrganization.RemoveListener(OnPlayerActiveAnimalRemoved);
        playerOrganization.onActiveAnimalHourUpdated.RemoveListener(OnPlayerActiveAnimalChanged);
        playerOrganization.onAnimalCorpseAddedToOrganization.RemoveListener(OnPlayerAnimalCorpseAdded);
        playerOrganization.onAnimalCorpseRemovedFromOrganization.RemoveListener(OnPlayerAnimalCorpseRemoved);

        PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;

        return true;
    }

    /// <summary>
    /// Collects the distinct added resource names (duplicates collapse in the set), refreshes only
    /// those rows in every category, then redraws the page.
    /// </summary>
    public void OnPlayerInventoryResourcesAdded(List<ResourceCostTuple> resourcesAdded)
    {
        HashSet<ResourceName> changedResources = new HashSet<ResourceName>();
        foreach (ResourceCostTuple item in resourcesAdded)
        {
            changedResources.Add(item.first);
        }
        foreach (UIWarehouseResourceCategoryOptionsItem categoryOptionItem in categoryOptionItems)
        {
            categoryOptionItem.RefreshItems(changedResources);
        }

        Refresh();
    }

    /// <summary>
    /// Freed amounts arrive keyed by resource. Only the keys are used to pick which rows to
    /// refresh.
    /// </summary>
    public void OnPlayerInventoryResourcesFreed(Dictionary<ResourceName, int> resourcesFreed)
    {
        HashSet<ResourceName> changedResources = new HashSet<ResourceName>();
        foreach (KeyValuePair<ResourceName, int> item in resourcesFreed)
        {
            changedResources.Add(item.Key);
        }
        foreach (UIWarehouseResourceCategoryOptionsItem categoryOptionItem in categoryOptionItems)
        {
            categoryOptionItem.RefreshItems(changedResources);
        }

        Refresh();
    }

    /// <summary>
    /// Reserving stock lowers free amounts, so the affected rows and the page are refreshed the
    /// same way as for additions.
    /// </summary>
    public void OnPlayerInventoryResourcesReserved(List<ResourceCostTuple> resourcesReserved)
    {
        HashSet<ResourceName> changedResources = new HashSet<ResourceName>();
        foreach (ResourceCostTuple item in resourcesReserved)
        {
            changedResources.Add(item.first);
        }
        foreach (UIWarehouseResourceCategoryOptionsItem categoryOptionItem in categoryOptionItems)
        {
            categoryOptionItem.RefreshItems(changedResources);
        }

        Refresh();
    }

    /// <summary>
    /// Called from MarketManager's sold event. The affected rows are refreshed by resource name,
    /// then the page is redrawn.
    /// </summary>
    public void OnResourcesSoldByPlayer(Dictionary<ResourceName, int> resourcesAdded)
    {
        HashSet<ResourceName> changedResources = new HashSet<ResourceName>();
        foreach (KeyValuePair<ResourceName, int> item in resourcesAdded)
        {
            changedResources.Add(item.Key);
        }
        foreach (UIWarehouseResourceCategoryOptionsItem categoryOptionItem in categoryOptionItems)
        {
            categoryOptionItem.RefreshItems(changedResources);
        }

        Refresh();
    }

    /// <summary>
    /// The input context is not read. Any performed Next action just redraws.
    /// </summary>
    public void OnNextActionPerformed(InputAction.CallbackContext context)
    {
        Refresh();
    }

    /// <summary>
    /// The animal argument is not read. Every animal category is rebuilt in full and the page
    /// redrawn.
    /// </summary>
    public void OnPlayerActiveAnimalAdded(ActiveAnimal animal)
    {
        foreach(UIWarehouseResourceCategoryOptionsItem item in this.categoryOptionItems)
        {
            if(item.isAnimalType)
            {
                item.RefreshItems();
            }
        }
        Refresh();
    }
    /// <summary>
    /// The same full animal rebuild runs when an animal leaves the organization.
    /// </summary>
    public void OnPlayerActiveAnimalRemoved(ActiveAnimal animal)
    {
        foreach (UIWarehouseResourceCategoryOptionsItem item in this.categoryOptionItems)
        {
            if (item.isAnimalType)
            {
                item.RefreshItems();
            }
        }
        Refresh();
    }
    /// <summary>
    /// Runs on each hourly animal update, so animal rows and counts are redrawn every time one is
    /// raised.
    /// </summary>
    public void OnPlayerActiveAnimalChanged(ActiveAnimal animal)
    {
        foreach (UIWarehouseResourceCategoryOptionsItem item in this.categoryOptionItems)
        {
            if (item.isAnimalType)
            {
                item.RefreshItems();
            }
        }
        Refresh();
    }
    /// <summary>
    /// Corpses count toward butchers stock, so adding one rebuilds the animal categories.
    /// </summary>
    public void OnPlayerAnimalCorpseAdded(Corpse corpse)
    {
        foreach (UIWarehouseResourceCategoryOptionsItem item in this.categoryOptionItems)
        {
            if (item.isAnimalType)
            {
                item.RefreshItems();
            }
        }
        Refresh();
    }
    /// <summary>
    /// Removing a corpse rebuilds the animal categories and the page in the same way.
    /// </summary>
    public void OnPlayerAnimalCorpseRemoved(Corpse corpse)
    {
        foreach (UIWarehouseResourceCategoryOptionsItem item in this.categoryOptionItems)
        {
            if (item.isAnimalType)
            {
                item.RefreshItems();
            }
        }
        Refresh();
    }
}
