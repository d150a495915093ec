/*
 * Displays one blueprint row with a prioritize switch and, when the project is built for a family,
 * that family's name and a button to jump to it. SetBlueprint stores the blueprint and module,
 * syncs the switch from the module and shows or hides the family widgets. UpdatePriority and
 * UpdateSupplied change the numbers later without rebinding. Toggling the switch marks or unmarks
 * the blueprint in the module and refreshes the tab.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingReportConstructionItemFamily : MonoBehaviour 
{
    public UIAccountingReportConstructionTab constructionTab;
    public Image constructionIcon;
    public TMP_Text constructionLabel;
    public TMP_Text constructionPriority;
    public TMP_Text suppliedPercentage;
    public UIButtonSwitch prioritizeSwitch;
    public Button detail;
    public Button familyDetail;
    public TMP_Text builtForFamilyName; //This will be populated if the construction project is built for a family.
    
    private Blueprint blueprint;
    private AvailableBlueprintsModule module;
    
    public UIOnHoverTooltip supplyHover;
    /// <summary>
    /// Null when the project is not built for a family; the family label and button are then hidden
    /// and OnSelectContext does nothing.
    /// </summary>
    private ActiveOrganization builtForFamilyOrganization;

    private void Awake()
    {
        prioritizeSwitch.onValueChanged.AddListener(OnPrioritizeChanged);

        detail.onClick.AddListener(OnDetailClick);
        
        familyDetail.onClick.AddListener(OnSelectContext);
    }

    public void OnSelectContext()
    {
        if (builtForFamilyOrganization != null)
        {
            constructionTab.accountingReportScript.SelectFamilyViaContext(builtForFamilyOrganization);
            // The family is selected first, so the service sub-category opens with that family
            // already chosen.
            constructionTab.SwitchTab(ConstructionTabSubCategory.BuiltByService);
        }
    }
    public void UpdatePriority(int p)
    {
        prioritizeSwitch.gameObject.SetActive(p > 0);   //Hide prioritise switch if its the first blueprint
                
        if (p == 0)
        {
            constructionPriority.text = LocalizationManager.GetUIText("UI_Started");
        }
        else
        {
            constructionPriority.text = p.ToString();
        }
    }

    public void UpdateSupplied(float p)
    {
        suppliedPercentage.text = Mathf.RoundToInt(p * 100) + "%";
    }
    
    public void SetBlueprint(Blueprint blueprint, AvailableBlueprintsModule module, ActiveOrganization builtForOrganization = null)
    {
        constructionIcon.sprite = blueprint.GetInventoryIcon();

        constructionLabel.text = blueprint.GetBuildableObjectAssetName() + " (" + blueprint.GetPosInGrid().x + ", " + blueprint.GetPosInGrid().y + ")";
        
        this.blueprint = blueprint;
        this.module = module;

        bool isOn = module.IsBlueprintPrioritized(blueprint);
        // Set without notify so binding does not trigger OnPrioritizeChanged and a tab refresh.
        prioritizeSwitch.SetIsOnWithoutNotify(isOn);
        
        if (supplyHover != null)
        {
            supplyHover.blueprint = blueprint;
        }
        
        builtForFamilyOrganization = builtForOrganization;
        // The name is written only when an organization exists; otherwise the label is hidden just
        // below, so stale text from a previous binding never shows.
        if (builtForFamilyOrganization != null)
        {
            builtForFamilyName.text = builtForFamilyOrganization.GetOrganizationName();
        }
        
        builtForFamilyName.gameObject.SetActive(builtForFamilyOrganization != null);
        familyDetail.gameObject.SetActive(builtForFamilyOrganization != null);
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
        
        // The tab refresh lets the rows pick up the new priority order.
        constructionTab.Refresh();
    }
    
    public void OnDetailClick()
    {
        PlayerManager.instance.SetHighlightedObject(blueprint);
        CameraManager.instance.PanToPosition(blueprint.GetPosInGrid());
    }
}
