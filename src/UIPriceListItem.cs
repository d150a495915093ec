/*
 * Fills one price list row for a resource; the price label shows the market price followed by the
 * change in parentheses, so a price of 12 with a change of 2 reads "12(2)".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPriceListItem : MonoBehaviour
{
    public Image resourceIcon;
    public TMP_Text resourceNameLabel;
    public TMP_Text resourcePriceLabel;

    public void Init(ResourceName res)
    {
        resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(res);
        resourceNameLabel.text = LocalizationManager.GetDisplayName(res);
        resourcePriceLabel.text = MarketManager.instance.GetMarketPrice(res).ToString() + "(" + MarketManager.instance.GetPriceChange(res).ToString() + ")";
    }
}
