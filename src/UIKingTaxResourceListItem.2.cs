/*
 * Shows one taxed resource: its icon, name, amount and money value. SetAmount and ToggleVisible
 * both apply the same rule, active only when the category is open and the amount is above zero, so
 * either can be called in any order.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIKingTaxResourceListItem : MonoBehaviour {
    public Image resourceIcon;
    public TMP_Text resourceNameLabel;
    public TMP_Text resourceAmountLabel;
    public MoneyDisplay contributedValue;

    public bool isVisible = true;

    [Header("Public Properties")]
    public ResourceName resName;
    public int resAmount;

    public void Init(ResourceName resName, int taxedAmount) {
        this.resName = resName;
        this.resourceIcon.sprite = EconomyManager.instance.GetResourceIcon(resName);
        this.resourceNameLabel.text = LocalizationManager.GetDisplayName(resName);
        // Money has no separate amount label; its value is shown by contributedValue alone.
        resourceAmountLabel.gameObject.SetActive(resName == ResourceName.Money ? false : true);
        
        SetAmount(taxedAmount);
    }

    public void SetAmount(int taxedAmount) {
        resAmount = taxedAmount;
        resourceAmountLabel.text = resAmount.ToString();

        if (resName == ResourceName.Money) {
            contributedValue.SetMoney(taxedAmount, false);
        } else {
            // Other resources are valued at base price times amount; for example, a base price of
            // 5 and 12 units show 60.
            contributedValue.SetMoney(EconomyManager.instance.GetResourceBasePrice(resName) * taxedAmount, false);
        }

        gameObject.SetActive(isVisible && resAmount > 0);
    }

    public void ToggleVisible(bool val) {
        isVisible = val;
        gameObject.SetActive(isVisible && resAmount > 0);
    }

    public Transform GetTransform() {
        return transform;
    }

}
