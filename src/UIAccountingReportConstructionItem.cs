/*
 * Renders one row of the construction tab from a UIAccountingReportConstructionItemData and routes
 * its buttons back into the game. SetBlueprint picks which widgets appear by sub-category. Owner
 * and service rows show a linked organization, every row except to-be-ordered shows the supplied
 * percentage, and only to-be-ordered rows show the full cost. The prioritize switch writes into
 * the shared AvailableBlueprintsModule and then asks the owning tab to refresh. The context button
 * selects the linked organization and jumps to the opposite owner/service sub-category, and a row
 * is rebound simply by calling SetBlueprint again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Item for all construction tab
/// Supports the display of all types. Can be called as pre-fab to appear on over-priority section or the To be ordered section
/// </summary>
public class UIAccountingReportConstructionItem : MonoBehaviour
{
    /// <summary>
    /// Sub-category of the last bound data; it decides widget visibility in SetBlueprint and the
    /// target sub-category in OnSelectContext.
    /// </summary>
    public ConstructionTabSubCategory itemType;

    [Header("Generic")]
    public UIAccountingReportConstructionTab constructionTab;

    public Image constructionIcon;
    public TMP_Text constructionLabel;
    public TMP_Text constructionPriority;
    public UIButtonSwitch prioritizeSwitch;
    public Button detail;
    public TMP_Text suppliedPercentage;
    public UIOnHoverTooltip supplyHover;

    public TMP_Text contextOrganizationName;
    public Button selectContext;

    private Blueprint blueprint;
    private AvailableBlueprintsModule module;

    /// <summary>
    /// Null for rows whose sub-category has no linked organization, which hides the context label
    /// and button and makes OnSelectContext do nothing.
    /// </summary>
    private ActiveOrganization contextOrganization;
    
    [Header("To Be Ordered")]
    public MoneyDisplay fullCost;
    public UIOnHoverTooltip moneyDisplayHover;
    
    /// <summary>
    /// Can be called again on the same instance; each field it reads is overwritten, so a reused
    /// row shows only the new data.
    /// </summary>
    public void SetBlueprint(UIAccountingReportConstructionItemData data)
    {
        itemType = data.type;
        blueprint = data.blueprint;
        module = data.blueprintModule;

        constructionIcon.sprite = blueprint.GetInventoryIcon();

        constructionLabel.text = blueprint.GetBuildableObjectAssetName() + " (" + blueprint.GetPosInGrid().x + ", " + blueprint.GetPosInGrid().y + ")";

        prioritizeSwitch.gameObject.SetActive(itemType != ConstructionTabSubCategory.BuiltByService && data.priority > 0);
        
        // Priority 0 marks a blueprint that is already started, so it shows the localized started
        // label instead of a number.
        if (data.priority == 0)
        {
            constructionPriority.text = LocalizationManager.GetUIText("UI_Started");
        }
        else
        {
            constructionPriority.text = data.priority.ToString();
        }

        //Set the blueprint responsible organization text and label visibility
        if (itemType == ConstructionTabSubCategory.BuiltByOwner)
        {
            contextOrganization = blueprint.GetBlueprintResponsibleOrganization();
        }
        else if (itemType == ConstructionTabSubCategory.BuiltByService)
        {
            contextOrganization = blueprint.GetExternalBuilderOrganization();
        }
        else
        {
            contextOrganization = null;
        }
        
        
        selectContext.gameObject.SetActive(contextOrganization != null);
        contextOrganizationName.gameObject.SetActive(contextOrganization != null);

        if (contextOrganization != null)
        {
            contextOrganizationName.text = contextOrganization.GetOrganizationName();
        }

        prioritizeSwitch.gameObject.SetActive(itemType != ConstructionTabSubCategory.BuiltByService);

        if (itemType != ConstructionTabSubCategory.BuiltByService)
        {
            bool isOn = module.IsBlueprintPrioritized(blueprint);
            // Set without notify so binding does not fire OnPrioritizeChanged, which would re-mark
            // the blueprint and refresh the tab again.
            prioritizeSwitch.SetIsOnWithoutNotify(isOn);
        }

        suppliedPercentage.gameObject.SetActive(itemType != ConstructionTabSubCategory.ToBeOrdered);;
        if (itemType != ConstructionTabSubCategory.ToBeOrdered)
        {
            // A ratio of 0.456 becomes 45.6, is rounded to 46 and shown as "46%".
            suppliedPercentage.text = Mathf.RoundToInt(blueprint.GetSuppliedRatio() * 100) + "%";
            if (supplyHover != null)
            {
                supplyHover.blueprint = blueprint;
            }
        }

        fullCost.gameObject.SetActive(itemType == ConstructionTabSubCategory.ToBeOrdered);
        if (itemType == ConstructionTabSubCategory.ToBeOrdered)
        {
            fullCost.SetMoney(blueprint.GetConstructionFee());
            if (moneyDisplayHover != null)
            {
                moneyDisplayHover.blueprint = blueprint;
            }
        }
    }

    #region Initialization, Callback

    /// <summary>
    /// The listeners read the blueprint and module fields at click time, so they keep working after
    /// SetBlueprint rebinds the row.
    /// </summary>
    private void Awake()
    {
        prioritizeSwitch.onValueChanged.AddListener(OnPrioritizeChanged);

        detail.onClick.AddListener(OnDetailClick);

        selectContext.onClick.AddListener(OnSelectContext);
    }

    /// <summary>
    /// Writes the new state into the shared module, then asks the tab to refresh so the rows can
    /// reflect the changed order.
    /// </summary>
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
        
        constructionTab.Refresh();
    }
    
    public void OnDetailClick()
    {
        PlayerManager.instance.SetHighlightedObject(blueprint);
        CameraManager.instance.PanToPosition(blueprint.GetPosInGrid());
    }

    public void OnSelectContext()
    {
        // Only owner and service rows have a context organization, so the ternary below swaps
        // between those two sub-categories.
        if (contextOrganization != null)
        {
            constructionTab.accountingReportScript.SelectFamilyViaContext(contextOrganization);
            constructionTab.SwitchTab(itemType == ConstructionTabSubCategory.BuiltByOwner ? ConstructionTabSubCategory.BuiltByService : ConstructionTabSubCategory.BuiltByOwner); //Providing a seamless transition from the buildings for service to the Active buildings page
        }
    }

    #endregion
}
