/*
 * One resource row in the king's tax report, showing the resource's icon, localized name and
 * tooltip plus an amount prefixed with "x". The row hides itself whenever the amount is zero or
 * below. resAmount stays readable so the report screen can tell which categories hold delivered
 * resources.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIKingTaxResourceListItem : MonoBehaviour
{
    public ResourceName resName;
    public Image resIcon;
    public TMP_Text resIconText;
    public Image separator;
    public TMP_Text resAmountText;
    public UIOnHoverTooltip tooltip;
    public int resAmount;
    
    
    public void Init(ResourceName res, int amount)
    {
        resName = res;
        resIcon.sprite = EconomyManager.instance.GetResourceIcon(res);
        resIconText.text = $"{LocalizationManager.GetDisplayName(res)}";
        tooltip.SetResourceName(res);
        SetAmount(amount);
    }

    public void SetAmount(int amount)
    {
        resAmount = amount;
        resAmountText.text = $"x{amount}";
        gameObject.SetActive(amount > 0);
    }
}
