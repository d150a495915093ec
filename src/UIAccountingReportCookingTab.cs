/*
 * Shows and edits the cooking settings of the organization selected in the accounting report:
 * whether meal targets are automated, whether meals may be supplemented, the four meal-quality
 * targets, and the average meals eaten per member per day. Init connects the switches and input
 * fields to handlers that write straight into the cached organization, so Refresh must have cached
 * a non-null organization before the user edits anything. Refresh reads the selection, recomputes
 * the targets when automation is on, then fills the inputs, labels and averages from the
 * organization and its tax data. Toggling automation calls Refresh again so the visible controls
 * match the new mode.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIAccountingReportCookingTab : MonoBehaviour, IUITab {

    /// <summary>
    /// Source of the selected organization; Refresh reads selectedOrganization from it on every
    /// call.
    /// </summary>
    public UIAccountingReport accountingReportScript;

    public GameObject mainContentWrapper;
    public GameObject unsupportedTabLabel;

    public UIButtonSwitch automate;
    public UIButtonSwitch supplement;
    /// <summary>
    /// Indicator shown only when the organization has an inn, the same flag that is passed to the
    /// automated target calculation.
    /// </summary>
    public GameObject hasInn;

    public TMP_Text orgSize;

    /// <summary>
    /// Editable targets, visible only when targets are not automated; the matching TMP_Text fields
    /// below show the same values when they are.
    /// </summary>
    public TMP_InputField excellentTargetInput;
    public TMP_InputField goodTargetInput;
    public TMP_InputField normalTargetInput;
    public TMP_InputField simpleTargetInput;

    public TMP_Text excellentMealTarget;
    public TMP_Text goodMealTarget;
    public TMP_Text normalMealTarget;
    public TMP_Text simpleMealTarget;

    /// <summary>
    /// Average meals of each quality eaten per member per day, formatted to one decimal place.
    /// </summary>
    public TMP_Text excellentMealTargetAVG;
    public TMP_Text goodMealTargetAVG;
    public TMP_Text normalMealTargetAVG;
    public TMP_Text simpleMealTargetAVG;

    /// <summary>
    /// Organization cached by Refresh; null until a selection exists, and every change handler
    /// writes into it.
    /// </summary>
    private ActiveOrganization activeOrganization;


    /// <summary>
    /// The tab starts with the unsupported label showing until Refresh finds a selected
    /// organization.
    /// </summary>
    public void Init() {
        unsupportedTabLabel.gameObject.SetActive(true);
        mainContentWrapper.gameObject.SetActive(false);


        automate.onValueChanged.AddListener(OnAutomateClick);
        supplement.onValueChanged.AddListener(OnSupplementClick);

        excellentTargetInput.onValueChanged.AddListener(OnExcellentMealChanged);
        goodTargetInput.onValueChanged.AddListener(OnGoodMealChanged);
        normalTargetInput.onValueChanged.AddListener(OnNormalMealChanged);
        simpleTargetInput.onValueChanged.AddListener(OnSimpleMealChanged);

        activeOrganization = null;
    }

    public void OnExcellentMealChanged(string s) {
        int mealsTarget = 0;
        // Text that does not parse as an int, such as an empty field mid-edit, leaves the stored
        // target unchanged; any value that parses, negative ones included, is stored. The other
        // three handlers follow the same rule.
        if(int.TryParse(s, out mealsTarget)) {
            activeOrganization.excellentMealsTarget = mealsTarget;
        }
    }
    public void OnGoodMealChanged(string s) {
        int mealsTarget = 0;
        if(int.TryParse(s, out mealsTarget)) {
            activeOrganization.goodMealsTarget = mealsTarget;
        }
    }
    public void OnNormalMealChanged(string s) {
        int mealsTarget = 0;
        if(int.TryParse(s, out mealsTarget)) {
            activeOrganization.normalMealsTarget = mealsTarget;
        }
    }
    public void OnSimpleMealChanged(string s) {
        int mealsTarget = 0;
        if(int.TryParse(s, out mealsTarget)) {
            activeOrganization.simpleMealsTarget = mealsTarget;
        }
    }

    public void Refresh() {

        // The selection is re-read on every call so the tab follows changes made elsewhere in the
        // report.
        activeOrganization = accountingReportScript.selectedOrganization;


        if(activeOrganization == null) {
            unsupportedTabLabel.gameObject.SetActive(true);
            mainContentWrapper.gameObject.SetActive(false);
            return;
        }
        else {
            unsupportedTabLabel.gameObject.SetActive(false);
            mainContentWrapper.gameObject.SetActive(true);
        }

        

        // The without-notify setters keep OnAutomateClick from firing here, since that handler
        // would call Refresh again.
        automate.SetIsOnWithoutNotify(activeOrganization.mealTargetsAreAutomated);
        supplement.SetIsOnWithoutNotify(activeOrganization.allowSupplementingMeals);

        bool automated = activeOrganization.mealTargetsAreAutomated;
        if (automated) {
            // Automated targets are written into the organization rather than only displayed, so
            // they replace any targets entered by hand.
            MealTargets mealTargets = GPrepareMeals.CalculateAutomatedMealTargets(activeOrganization, activeOrganization.HasInn());
            activeOrganization.excellentMealsTarget = mealTargets.excellentMeals;
            activeOrganization.goodMealsTarget = mealTargets.goodMeals;
            activeOrganization.normalMealsTarget = mealTargets.normalMeals;
            activeOrganization.simpleMealsTarget = mealTargets.simpleMeals;
        }
        // For each quality, exactly one of the input field or the label is visible; both receive
        // the same text below, so switching modes needs no further update.
        excellentTargetInput.gameObject.SetActive(!automated);
        goodTargetInput.gameObject.SetActive(!automated);
        normalTargetInput.gameObject.SetActive(!automated);
        simpleTargetInput.gameObject.SetActive(!automated);

        excellentMealTarget.gameObject.SetActive(automated);
        goodMealTarget.gameObject.SetActive(automated);
        normalMealTarget.gameObject.SetActive(automated);
        simpleMealTarget.gameObject.SetActive(automated);

        excellentTargetInput.text = activeOrganization.excellentMealsTarget.ToString();
        goodTargetInput.text = activeOrganization.goodMealsTarget.ToString();
        normalTargetInput.text = activeOrganization.normalMealsTarget.ToString();
        simpleTargetInput.text = activeOrganization.simpleMealsTarget.ToString();

        excellentMealTarget.text = activeOrganization.excellentMealsTarget.ToString();
        goodMealTarget.text = activeOrganization.goodMealsTarget.ToString();
        normalMealTarget.text = activeOrganization.normalMealsTarget.ToString();
        simpleMealTarget.text = activeOrganization.simpleMealsTarget.ToString();

        hasInn.gameObject.SetActive(activeOrganization.HasInn());

        List<ActiveNPC> activeMembers = activeOrganization.GetActiveMembers();
        orgSize.text = LocalizationManager.GetUIText("OrganizationSizeLabel") + ": " + activeMembers.Count;


        // Averages use the latest completed season's consumption when it exists; otherwise they
        // use the current season so far.
        SeasonedTaxData lastSeasonData = activeOrganization.GetLatestSeasonedTaxData();

        int excellentMeals = 0;
        int goodMeals = 0;
        int normalMeals = 0;
        int simpleMeals = 0;
        // Divisor for a full season; it is replaced by the number of days elapsed so far when no
        // past season data exists.
        uint totalSeasonTime = WorldTime.daysInSeason;
        if(lastSeasonData != null) {
            if(lastSeasonData.resourcesConsumed.ContainsKey(ResourceName.ExcellentMeal)) {
                excellentMeals = lastSeasonData.resourcesConsumed[ResourceName.ExcellentMeal];
            }
            if (lastSeasonData.resourcesConsumed.ContainsKey(ResourceName.GoodMeal)) {
                goodMeals = lastSeasonData.resourcesConsumed[ResourceName.GoodMeal];
            }
            if (lastSeasonData.resourcesConsumed.ContainsKey(ResourceName.NormalMeal)) {
                normalMeals = lastSeasonData.resourcesConsumed[ResourceName.NormalMeal];
            }
            if (lastSeasonData.resourcesConsumed.ContainsKey(ResourceName.SimpleMeal)) {
                simpleMeals = lastSeasonData.resourcesConsumed[ResourceName.SimpleMeal];
            }
        }
        else {
            // The day index is zero-based, so on the fifth day of the season (index 4) the divisor
            // is 5.
            totalSeasonTime = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) + 1;
            // Amounts are summed rather than assigned, so several entries for the same meal type
            // add up.
            List<ResourceCostTuple> zoningAndFamilyConsumed = activeOrganization.GetZoneAndFamilyConsumedResources();
            foreach (ResourceCostTuple tup in zoningAndFamilyConsumed) {
                if (tup.first == ResourceName.ExcellentMeal) {
                    excellentMeals += tup.second;
                }
                if (tup.first == ResourceName.GoodMeal) {
                    goodMeals += tup.second;
                }
                if (tup.first == ResourceName.NormalMeal) {
                    normalMeals += tup.second;
                }
                if (tup.first == ResourceName.SimpleMeal) {
                    simpleMeals += tup.second;
                }
            }
        }

        //We should always have at least one person in the org, so this should not divide by 0
        if (activeMembers.Count > 0) {
            // The result is per member per day. For example, 90 excellent meals over a 30-day
            // season shared by 3 members gives 90 / 30 / 3 = 1.0, shown as "1.0". The float cast
            // prevents integer division.
            excellentMealTargetAVG.text = ((excellentMeals / (float)totalSeasonTime) / activeMembers.Count).ToString("F1");
            goodMealTargetAVG.text = ((goodMeals / (float)totalSeasonTime) / activeMembers.Count).ToString("F1");
            normalMealTargetAVG.text = ((normalMeals / (float)totalSeasonTime) / activeMembers.Count).ToString("F1");
            simpleMealTargetAVG.text = ((simpleMeals / (float)totalSeasonTime) / activeMembers.Count).ToString("F1");
        }
    }

    /// <summary>
    /// Stores the new mode and refreshes, so the inputs and labels swap and automated targets are
    /// computed at once.
    /// </summary>
    public void OnAutomateClick(bool val) {
        activeOrganization.mealTargetsAreAutomated = val;
        Refresh();
    }

    /// <summary>
    /// The value is only stored; nothing else on this tab reads it besides the switch itself.
    /// </summary>
    public void OnSupplementClick(bool val) {
        activeOrganization.allowSupplementingMeals = val;
    }

    public bool OnTabClose() {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        return OnClose();
    }

    /// <summary>
    /// Both close paths only hide the tab and report success.
    /// </summary>
    private bool OnClose() {
        gameObject.SetActive(false);
        return true;
    }

    /// <summary>
    /// Registers this tab as the report's active cooking tab before becoming visible.
    /// </summary>
    public void Open() {
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Cooking);
        this.gameObject.SetActive(true);

    }
}
