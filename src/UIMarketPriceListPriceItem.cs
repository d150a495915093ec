/*
 * Displays an integer price as gold, silver and copper amounts, using the split from
 * Utils.GetMoneyDistribution. Gold is hidden when it is zero. Silver is hidden only when gold is
 * also zero, so a price with gold but no silver still shows 0 silver. Copper text is always
 * written, and its visibility is never changed here.
 */
using UnityEngine;

public class UIMarketPriceListPriceItem : MonoBehaviour {
    public TMPro.TMP_Text goldPrice;
    public UnityEngine.UI.Image goldPriceIcon;
    public TMPro.TMP_Text silverPrice;
    public UnityEngine.UI.Image silverPriceIcon;
    public TMPro.TMP_Text copperPrice;
    public UnityEngine.UI.Image copperPriceIcon;

    public void SetItem(int priceInt) {
        MoneyDistribution moneyDistribution = Utils.GetMoneyDistribution(priceInt);
        if (moneyDistribution.gold == 0) {
            goldPriceIcon.gameObject.SetActive(value: false);
            goldPrice.gameObject.SetActive(value: false);
        } else {
            goldPrice.text = moneyDistribution.gold.ToString();
            goldPriceIcon.gameObject.SetActive(value: true);
            goldPrice.gameObject.SetActive(value: true);
        }

        if (((moneyDistribution.gold == 0) ? true : false) && moneyDistribution.silver == 0) {
            silverPriceIcon.gameObject.SetActive(value: false);
            silverPrice.gameObject.SetActive(value: false);
        } else {
            silverPrice.text = moneyDistribution.silver.ToString();
            silverPriceIcon.gameObject.SetActive(value: true);
            silverPrice.gameObject.SetActive(value: true);
        }

        copperPrice.text = moneyDistribution.copper.ToString();
    }
}
