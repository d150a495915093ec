/*
 * Fills one cashflow row for a resource: it sets the icon and localized name, then three money
 * displays for spent, made and the net difference.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingReportCashflowItem : MonoBehaviour
{
    public Image icon;
    public TMP_Text resourceName;
    public MoneyDisplay moneySpentDisplay;
    public MoneyDisplay moneyMadeDisplay;
    public MoneyDisplay madeSpentDisplay;

    public ResourceName resource;
    public int spent;
    public int made;
    public int diff;
    
    public void SetMoney(ResourceName res, int spent, int made)
    {
        this.resource = res;
        this.spent = spent;
        this.made = made;
        diff = made - spent;

        icon.sprite = EconomyManager.instance.GetResourceIcon(res);
        resourceName.text = LocalizationManager.GetDisplayName(res);
        
        // Spent is passed in negated, so 30 spent shows as -30. Made 50 with spent 30 gives a net
        // of 20.
        moneySpentDisplay.SetMoney(-1 * spent, true);
        moneyMadeDisplay.SetMoney(made, true);
        madeSpentDisplay.SetMoney(made - spent, true);
    }

}
