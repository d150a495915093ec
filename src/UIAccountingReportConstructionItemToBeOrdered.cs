/*
 * Displays one blueprint that still has to be ordered: icon, grid-position label, priority, full
 * cost and a prioritize switch. SetBlueprint stores the blueprint and module and syncs the switch
 * from the module. UpdatePriority and UpdateFullCost refresh the numbers later without rebinding.
 * Toggling the switch marks or unmarks the blueprint in the module and refreshes the tab, and the
 * detail button highlights the blueprint.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// This script was split off from UIAccountingReportConstructionItem with the intention to make organized code to represent different types of Construction Item
/// Specifically structured to display choices for this section.
/// </summary>
public class UIAccountingReportConstructionItemToBeOrdered : MonoBehaviour
{
    public UIAccountingReportConstructionTab constructionTab;
    
    public Image constructionIcon;
    public TMP_Text constructionLabel;
    public TMP_Text constructionPriority;
    public MoneyDisplay fullCost;
    public UIButtonSwitch prioritizeSwitch;
    public Button detail;
    public UIOnHoverTooltip moneyDisplayHover;

    private Blueprint blueprint;
    private AvailableBlueprintsModule module;
    
    private ActiveOrganization suppliedByOrg;

    private void Awake()
    {
        prioritizeSwitch.onValueChanged.AddListener(OnPrioritizeChanged);

        detail.onClick.AddListener(OnDetailClick);
    }

    /// <summary>
    /// Priority 0 shows the localized started label; other values are shown as numbers.
    /// </summary>
    public void UpdatePriority(int p)
    {
        if (p == 0)
        {
            constructionPriority.text = LocalizationManager.GetUIText("UI_Started");
        }
        else
        {
            constructionPriority.text = p.ToString();
        }
    }

    public void UpdateFullCost(int money)
    {
        fullCost.SetMoney(money);
    }

    public void SetBlueprint(Blueprint blueprint, AvailableBlueprintsModule module)
    {
        constructionIcon.sprite = blueprint.GetInventoryIcon();

        constructionLabel.text = blueprint.GetBuildableObjectAssetName() + " (" + blueprint.GetPosInGrid().x + ", " + blueprint.GetPosInGrid().y + ")";
        
        this.blueprint = blueprint;
        this.module = module;

        bool isOn = module.IsBlueprintPrioritized(blueprint);
        // Set without notify so binding does not call OnPrioritizeChanged and refresh the tab
        // again.
        prioritizeSwitch.SetIsOnWithoutNotify(isOn);
        
        if (moneyDisplayHover != null)
        {
            moneyDisplayHover.blueprint = blueprint;
        }
    }

    public void OnPrioritizeChanged(bool val)
    {
        if (val)
        {
            module.MarkBlueprintAsPrioritized(blueprint);
        }
        else
        {
            module.UnmarkBlueprintAsPrioritized(blueprint);                
        }
        
        // Refreshing the tab lets the rows reflect the changed priority order.
        constructionTab.Refresh();
    }
    
    public void OnDetailClick()
    {
        // Highlights only; no camera pan happens here.
        PlayerManager.instance.SetHighlightedObject(blueprint);
    }
}
