/*
 * Displays one externally built blueprint row: icon, grid-position label, builder organization and
 * supplied percentage. SetBlueprint stores the blueprint and module that the click handlers later
 * use. UpdatePriority and UpdateSupplied change the numbers without rebinding. The context button
 * selects the builder organization and switches to the owner sub-category.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingReportConstructionItemBuilders : MonoBehaviour 
{
    public UIAccountingReportConstructionTab constructionTab;
    public Image constructionIcon;
    public TMP_Text constructionLabel;
    public TMP_Text constructionPriority;
    public TMP_Text suppliedPercentage;
    public TMP_Text suppliedBy;
    public Button selectContext;

    public Button detail;
    public UIOnHoverTooltip supplyHover;

    private Blueprint blueprint;
    private AvailableBlueprintsModule module;
    
    private ActiveOrganization suppliedByOrg;

    private void Awake()
    {
        detail.onClick.AddListener(OnDetailClick);

        selectContext.onClick.AddListener(OnSelectContext);
    }

    /// <summary>
    /// Priority 0 means the blueprint is already started and shows the localized started label; any
    /// other value is shown as its number.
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

    /// <summary>
    /// Takes a ratio from 0 to 1; 0.5 becomes "50%".
    /// </summary>
    public void UpdateSupplied(float p)
    {
        suppliedPercentage.text = Mathf.RoundToInt(p * 100) + "%";
    }


    public void SetBlueprint(Blueprint blueprint, AvailableBlueprintsModule module)
    {
        constructionIcon.sprite = blueprint.GetInventoryIcon();

        constructionLabel.text = blueprint.GetBuildableObjectAssetName() + " (" + blueprint.GetPosInGrid().x + ", " + blueprint.GetPosInGrid().y + ")";
        
        this.blueprint = blueprint;
        this.module = module;

        suppliedByOrg = blueprint.GetExternalBuilderOrganization();
        suppliedBy.text = suppliedByOrg.GetOrganizationName();
        
        if (supplyHover != null)
        {
            supplyHover.blueprint = blueprint;
        }
    }

    /// <summary>
    /// Only highlights the blueprint; unlike the construction and family rows, this does not pan
    /// the camera.
    /// </summary>
    public void OnDetailClick()
    {
        PlayerManager.instance.SetHighlightedObject(blueprint);
    }

    public void OnSelectContext()
    {
        constructionTab.accountingReportScript.SelectFamilyViaContext(blueprint.GetExternalBuilderOrganization());
        constructionTab.SwitchTab(ConstructionTabSubCategory.BuiltByOwner);
    }
}
