/*
 * Lists blueprints for the construction tab of the accounting report, chosen by a main category
 * toggle (built by owner, to be ordered, built by service) and a tier toggle (default,
 * woodworking, architect). Toggle listeners call SwitchTab or SwitchTierName, which ignore repeats
 * and then Refresh. Refresh picks one AvailableBlueprintsModule from the selected family or from
 * the world's unowned sets and hands it to the item manager. The tab then listens to that module's
 * change event, which only sets a dirty flag, and Update performs the deferred Refresh.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAccountingReportConstructionTab : MonoBehaviour, IUITab {
    public UIAccountingReport accountingReportScript;

    [Header("Main Categories")]
    public Toggle toBeBuiltByOwningFamily;
    public Toggle toBeOrdered;
    public Toggle toBeBuiltByConstructionFamily;

    [Header("Sub Categories")]
    public Toggle anyoneCanBuild;
    public GameObject anyoneCanBuildLabels;
    
    public Toggle requiresCarpenter;
    public GameObject requiresCarpenterLabels;
    
    public Toggle requiresArchitect;
    public GameObject requiresArchitectLabels;
    
    public UIAccountingReportConstructionItemManager itemManager;

    /// <summary>
    /// Init sets this to ConstructionTabSubCategory.Default so that its closing
    /// SwitchTab(BuiltByOwner) call is not seen as a repeat and does run the first Refresh.
    /// </summary>
    private ConstructionTabSubCategory currentTab;
    private BuildableTierName currentTierName;
    
    private Zone selectedZone;
    private ActiveOrganization selectedFamily;
    /// <summary>
    /// Module currently subscribed to; kept so Refresh can remove the listener before choosing a
    /// new module, which stops listeners piling up on the same module.
    /// </summary>
    private AvailableBlueprintsModule displayedModule;

    /// <summary>
    /// Set by module change events and cleared in Update, so several changes within one frame cause
    /// a single Refresh.
    /// </summary>
    private bool isDirty;

    public void SwitchTab(ConstructionTabSubCategory newTab) {
        if (newTab == currentTab) return;
        
        currentTab = newTab;
        Refresh();
    }
    
    public void SwitchTierName(BuildableTierName newTier) {
        if (newTier == currentTierName) return;
        
        currentTierName = newTier;

        // Only the label group matching the chosen tier stays visible; picking Woodworking hides
        // the default and architect groups and shows the carpenter one.
        anyoneCanBuildLabels.gameObject.SetActive(currentTierName == BuildableTierName.Default);
        requiresCarpenterLabels.gameObject.SetActive(currentTierName == BuildableTierName.Woodworking);
        requiresArchitectLabels.gameObject.SetActive(currentTierName == BuildableTierName.Architect);
        Refresh();
    }

    public void Init() {
        // Listeners act only when their toggle turns on; a toggle turning off calls nothing.
        toBeBuiltByOwningFamily.onValueChanged.AddListener(a => {
            if (toBeBuiltByOwningFamily.isOn) SwitchTab(ConstructionTabSubCategory.BuiltByOwner);
        });
        // SetIsOnWithoutNotify sets the starting state without firing the listener that was just
        // added.
        toBeBuiltByOwningFamily.SetIsOnWithoutNotify(true);
        
        toBeOrdered.onValueChanged.AddListener(a => {
            if (toBeOrdered.isOn) SwitchTab(ConstructionTabSubCategory.ToBeOrdered);
        });
        toBeOrdered.SetIsOnWithoutNotify(false);
        
        toBeBuiltByConstructionFamily.onValueChanged.AddListener(a => {
            if (toBeBuiltByConstructionFamily.isOn) SwitchTab(ConstructionTabSubCategory.BuiltByService);
        });
        toBeBuiltByConstructionFamily.SetIsOnWithoutNotify(false);

        currentTab = ConstructionTabSubCategory.Default;
        
        anyoneCanBuild.onValueChanged.AddListener(a => {
            if (anyoneCanBuild.isOn) SwitchTierName(BuildableTierName.Default);
        });
        anyoneCanBuild.SetIsOnWithoutNotify(true);
        
        requiresCarpenter.onValueChanged.AddListener(a => {
            if (requiresCarpenter.isOn) SwitchTierName(BuildableTierName.Woodworking);
        });
        requiresCarpenter.SetIsOnWithoutNotify(false);
        
        requiresArchitect.onValueChanged.AddListener(a => {
            if (requiresArchitect.isOn) SwitchTierName(BuildableTierName.Architect);
        });
        requiresArchitect.SetIsOnWithoutNotify(false);

        // The tier is assigned directly rather than through SwitchTierName, so the tier label
        // groups are not changed here and keep their state from the scene.
        currentTierName = BuildableTierName.Default;
        
        itemManager.Init();
        // Runs after itemManager.Init so the first Refresh fills a manager that is already
        // initialised.
        SwitchTab(ConstructionTabSubCategory.BuiltByOwner);
    }

    public void MarkAsDirty() {
        isDirty = true;
    }
    
    /// <summary>
    /// When no branch below matches, displayedModule stays null, for example the owner tab with the
    /// Woodworking tier for a family whose profession is not carpentry, or the ToBeOrdered tab with
    /// the Default tier.
    /// </summary>
    public void Refresh() {
        if (displayedModule != null) {
            displayedModule.OnBlueprintModuleChanged.RemoveListener(MarkAsDirty);
        }

        displayedModule = null;
        
        selectedZone = accountingReportScript.selectedZone;
        selectedFamily = accountingReportScript.selectedOrganization;
        
        if (currentTab == ConstructionTabSubCategory.BuiltByOwner) { //1st main category: Built by owner
            if (currentTierName == BuildableTierName.Default) { //1st sub-category: Anyone can build, no requirements
                // With no family selected, the world's unowned buildable blueprints are shown
                // instead of a family's.
                if (selectedFamily == null) {
                    displayedModule = WorldManager.instance.unownedBuildableBlueprints;
                }
                else {
                    displayedModule = selectedFamily.buildableBlueprints[BuildableTierName.Default];
                }
            }
            else if (currentTierName == BuildableTierName.Woodworking) { //2nd sub-category: Requires carpenter
                // On the owner tab, woodworking blueprints appear only for a family whose
                // profession is carpentry; any other family gets no module.
                if (selectedFamily != null && selectedFamily.GetFamilyProfession() == NPCProfessionName.Carpenting) {
                    displayedModule = selectedFamily.buildableBlueprints[BuildableTierName.Woodworking];
                }
            }
            else if (currentTierName == BuildableTierName.Architect) { //3rd sub-category: Requires architect
                if (selectedFamily != null && selectedFamily.GetFamilyProfession() == NPCProfessionName.Architecture) {
                    displayedModule = selectedFamily.buildableBlueprints[BuildableTierName.Architect];
                }
            }
        }
        else if (currentTab == ConstructionTabSubCategory.ToBeOrdered) { //2nd main category: To be built by another family
            if (currentTierName == BuildableTierName.Woodworking) { //1st sub-category: Requires carpenter, not yet requested
                if (selectedFamily == null) {
                    displayedModule = WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[BuildableTierName.Woodworking];
                }
                else {
                    displayedModule = selectedFamily.nonBuildableUnrequestedBlueprints[BuildableTierName.Woodworking];
                }
            }
            else if (currentTierName == BuildableTierName.Architect) { //2nd sub-category: Requires architect, not yet requested
                if (selectedFamily == null) {
                    displayedModule = WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[BuildableTierName.Architect];
                }
                else {
                    displayedModule = selectedFamily.nonBuildableUnrequestedBlueprints[BuildableTierName.Architect];
                }
            }
        }
        else if (currentTab == ConstructionTabSubCategory.BuiltByService) { //3rd main category: To be built by a different family
            if (currentTierName == BuildableTierName.Woodworking) { //1st sub-category: Requires carpenter, already requested
                if (selectedFamily == null) {
                    displayedModule = WorldManager.instance.unownedNonBuildableRequestedBlueprints[BuildableTierName.Woodworking];
                }
                else {
                    displayedModule = selectedFamily.nonBuildableRequestedBlueprints[BuildableTierName.Woodworking];
                }
            }
            else if (currentTierName == BuildableTierName.Architect) { //2nd sub-category: Requires architect, already requested
                if (selectedFamily == null) {
                    displayedModule = WorldManager.instance.unownedNonBuildableRequestedBlueprints[BuildableTierName.Architect];
                }
                else {
                    displayedModule = selectedFamily.nonBuildableRequestedBlueprints[BuildableTierName.Architect];
                }
            }
        }

        // The manager is called on every Refresh, including with a null module when no branch
        // matched.
        itemManager.Refresh(currentTab, displayedModule, selectedZone);

        if (displayedModule != null) {
            // Subscribed after the manager refresh, so the next change to this module marks the
            // tab dirty.
            displayedModule.OnBlueprintModuleChanged.AddListener(MarkAsDirty);
        }
    }

    public bool OnTabClose() {
        return OnClose();
    }
    
    public bool OnTabSwitch(IUITabItem toTab) {
        return OnClose();
    }

    /// <summary>
    /// Deactivating the object also stops Unity from calling Update, so a dirty flag set while
    /// hidden waits until the tab is shown again.
    /// </summary>
    private bool OnClose() {
        gameObject.SetActive(false);
        
        return true;
    }

    public void Open() {
        accountingReportScript.SetActiveTab(this, AccountingReportTabName.Construction);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Performs the deferred rebuild at most once per frame for change events collected since the
    /// last frame.
    /// </summary>
    public void Update() {
        if (isDirty) {
            Refresh();
            isDirty = false;
        }
    }
}
