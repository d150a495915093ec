/*
 * Fills one resource row of the market price list and binds its three policy switches to that
 * resource's shared market policy. SetItem stores the resource, then sets the icon, name, price, a
 * caravan indicator, and profitability and price-trend icons with tooltips. Finally it shows the
 * policy values without triggering the switch callbacks. The handlers wired once in Awake write
 * straight into EconomyManager's policy entry for the stored resource, so SetItem must run before
 * the player can use the switches.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMarketPriceListItem : MonoBehaviour {
    public Image icon;
    public TMPro.TMP_Text itemName;
    public UIMarketPriceListPriceItem priceItem;
    public Sprite priceIncreases;
    public Sprite priceDecreases;
    public Sprite priceStays;
    public Sprite profitable;
    public Sprite notProfitable;

    /// <summary>
    /// Tooltips
    /// </summary>
    public GameObject profitableTooltip;
    public GameObject priceDifferenceTooltip;
    public UIMarketPriceListPriceItem priceDiffItem;
    public GameObject caravanTooltip;
    public Sprite caravanBuys;
    public Sprite caravanSells;
    public Sprite caravanKeeps;
    public Sprite caravanCantBuy;

    public UIButtonSwitch forceTrade;
    public UIButtonSwitch caravanSellAllowed;
    public UIButtonSwitch caravanBuyAllowed;
    /// <summary>
    /// The resource shown by this row. SetItem sets it, and the switch handlers use it as the key
    /// into the policy dictionary.
    /// </summary>
    private ResourceName res;

    public void Awake() {
        forceTrade.onValueChanged.AddListener(OnForceTradeClick);
        caravanSellAllowed.onValueChanged.AddListener(OnSellEmbargoClick);
        caravanBuyAllowed.onValueChanged.AddListener(OnBuyEmbargoClick);
    }

    public void OnForceTradeClick(bool val) {
        EconomyManager.instance.resourceMarketPolicies[res].forceTrade = val;
    }

    public void OnSellEmbargoClick(bool val) {
        EconomyManager.instance.resourceMarketPolicies[res].caravansAllowedToSell = val;
    }

    public void OnBuyEmbargoClick(bool val) {
        EconomyManager.instance.resourceMarketPolicies[res].caravansAllowedToBuy = val;
    }

    public void SetItem(ResourceName res) {
        this.res = res;
        ResourceDefinition resourceDefinition = EconomyManager.instance.GetResourceDefinition(res);
        icon.sprite = resourceDefinition.mainIcon;
        itemName.text = LocalizationManager.GetDisplayName(res);
        int currentPrice = MarketManager.instance.GetMarketPrice(res);
        float currentPriceDiffPercent = MarketManager.instance.GetBasePricePercentageDifference(res);
        // The caravan icon is re-enabled first because rows are pooled and a previous SetItem may
        // have hidden it.
        caravanTooltip.gameObject.SetActive(true);
        // There are three cases. A resource that isn't market tradeable shows the cannot-buy icon.
        // A price whose percentage difference from base is below the caravan threshold shows the
        // buys icon. Otherwise the icon is hidden. Only the first tooltip variant's key is
        // changed.
        if (!EconomyManager.instance.GetResourceIsMarketTradeable(res)) {
            caravanTooltip.GetComponent<Image>().sprite = caravanCantBuy;
            caravanTooltip.GetComponent<UIOnHoverTooltip>().variants[0].key = "UI_caravanCantBuy";
        } else if (currentPriceDiffPercent < MarketManager.instance.GetCaravanPricePercentageDifferenceThreshold()) {
            caravanTooltip.GetComponent<Image>().sprite = caravanBuys;
            caravanTooltip.GetComponent<UIOnHoverTooltip>().variants[0].key = "UI_caravanBuys";
        } else {
            caravanTooltip.gameObject.SetActive(false);
        }
        priceItem.SetItem(currentPrice);
        // Meals always report a change of 0. Alcohol stack resources use the glass price change,
        // and every other resource uses the plain price change. The sign then picks the trend icon
        // below.
        int priceChange = ((!EconomyManager.instance.IsResourceMeal(res))
      ? ((!EconomyManager.instance.IsAlcoholStackResource( res))
        ? MarketManager.instance.GetPriceChange( res)
        : MarketManager.instance.GetAlcoholGlassPriceChange( res)) : 0);
        string variantValue = "";
        string variantValue2 = "";
        // Counts as profitable if production pays either directly or through a warehouse.
        if (resourceDefinition.IsProductionProfitable() ||
            resourceDefinition.IsProductionProfitableViaWarehouse()) {
            profitableTooltip.GetComponent<Image>().sprite = profitable;
            variantValue2 += LocalizationManager.GetUIText("UI_profitable");
        } else {
            profitableTooltip.GetComponent<Image>().sprite = notProfitable;
            variantValue2 += LocalizationManager.GetUIText("UI_notProfitable");
        }
        // Each branch sets both the trend icon and its tooltip text. The text starts from an empty
        // string on every call, so values from earlier calls never accumulate.
        if (priceChange == 0) {
            priceDifferenceTooltip.GetComponent<Image>().sprite = priceStays;
            variantValue += LocalizationManager.GetUIText("UI_priceStayed");
        } else if (priceChange > 0) {
            priceDifferenceTooltip.GetComponent<Image>().sprite = priceIncreases;
            variantValue += LocalizationManager.GetUIText("UI_priceIncreased");
        } else {
            priceDifferenceTooltip.GetComponent<Image>().sprite = priceDecreases;
            variantValue += LocalizationManager.GetUIText("UI_priceDecreased");
        }

        priceDifferenceTooltip.GetComponent<UIOnHoverTooltip>().variants[0].value = variantValue;
        profitableTooltip.GetComponent<UIOnHoverTooltip>().variants[0].value = variantValue2;

        // The icon already shows the direction, so only the magnitude is displayed; for example, a
        // change of -12 shows as 12.
        priceChange = Mathf.Abs(priceChange);
        priceDiffItem.SetItem(priceChange);

        var marketPolicy = EconomyManager.instance.resourceMarketPolicies[res];
        // SetIsOnWithoutNotify keeps a refresh from sending the same values back through the
        // handlers into the policy.
        forceTrade.SetIsOnWithoutNotify(marketPolicy.forceTrade);
        caravanSellAllowed.SetIsOnWithoutNotify(marketPolicy.caravansAllowedToSell);
        caravanBuyAllowed.SetIsOnWithoutNotify(marketPolicy.caravansAllowedToBuy);
    }
}
