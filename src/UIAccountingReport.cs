/*
 * Drives the accounting report dialog. A family dropdown and a zone list choose what the active
 * report tab shows, and a season stepper chooses which season it covers. Init wires the buttons,
 * builds the family options, spawns pooled zone items and maps the tab items by name, then applies
 * the requested family, zone and tab. Choosing a family rebuilds the zone list through
 * SelectFamily, and choosing a zone through SelectZone greys out tabs that do not fit and
 * refreshes the active tab. Refresh also runs on organization changes from NPCManager; it updates
 * the season controls and rebuilds the family options, keeping the selection while that family
 * still exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using ZoneBehaviors;

public class UIAccountingReport : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;

    public Button closeButton;

    // Days/Seasons selector
    public TMP_Text seasonNameLabel;
    public Button prevSeasonButton; // < (Previous Day/Season)
    public Button nextSeasonButton; // > (Next Day/Season)
    public Button currentSeasonButton; // >| (Latest Day/Season)
    public Image prevSeasonsBGResources;
    public Image prevSeasonsBGFinances;

    /*
     * Context indicates which context the report is in. By default no owner is selected, but it can be changed
     * to a particular family and to a particular zone.
     * 
     * If a zone is selected, then a zone view is shown, containing the Zone icon and name, and
     * all relevant Accounting Report information for that zone.
     * 
     * The options for the left panel are:
     * 1. All Zones owned by the family in question. When this is selected, a list of all zones owned by the family in
     *    the district are displayed on the left panel.
     * 2. The list of all zones owned in the family that are listed in the left panel, and when a zone is clicked
     *    it's information is listed in the right panel.
     */
    public Image selectedZoneIcon;
    public TMP_Text selectedZoneName;
    public Button familyDLeft; // <
    public Button familyDRight; // >
    public TMP_Dropdown familyDropdown;
    public UIAccountingReportZoneContextItem zoneContextItem;
    public RectTransform zoneContextItemContent;
    public RectTransform zoneContextItemPoolTransform;
    public ObjectPoolTyped<UIAccountingReportZoneContextItem> zoneContextItemPool;
    /// <summary>
    /// Zone items now shown. Index 0 is the null "all zones" item spawned in Init, which
    /// ClearAllZoneItems keeps and ToggleZoneItemsInteractable never touches, so the rest hold the
    /// selected family's zones.
    /// </summary>
    private List<UIAccountingReportZoneContextItem> currentZoneContextItems;

    public TMP_Text reportTitle;

    public UIOnHoverTooltip tabTooltip;

    public ActiveOrganization selectedOrganization;
    public Zone selectedZone; // Null if all zones are selected
    public bool currentSeasonActive; // If the selected season is the current season, this is true
    /// <summary>
    /// Selected season as (year, season). The stepper buttons replace it through Utils, and the
    /// tabs read it when refreshed.
    /// </summary>
    public Tuple<uint, SeasonName> selectedSeason;

    // The left panel button to select the zone
    public UITabController tabController;

    // Left half
    public Sprite noOwnerIcon;

    public RectTransform familyDropdownWrapper;

    /// <summary>
    /// Families in dropdown order, shifted one from the dropdown indices because option 0 is the
    /// unowned-zones view: option 1 is the ruling family, 2 the clergy family, 3 onward the
    /// settlement family businesses.
    /// </summary>
    private List<ActiveOrganization> familiesInDropdown;
    private List<Zone> zonesInDropdown;

    private IUITab activeTabScript;
    private AccountingReportTabName activeTabName;

    /// <summary>
    /// Stays false until the end of Init, which makes the first SelectFamily call build the zone
    /// list even when the family passed is null and so equal to the current one.
    /// </summary>
    private bool initDone = false;

    private List<Zone> zonesWithoutOwner;

    public GameObject zoneAndFamilySelectionWrapper;
    public GameObject yearSelection;

    // Overview
    public UIAccountingReportZoneOverviewItem zoneOverviewItem;
    public RectTransform zoneOverviewItemPoolTransform;
    public ObjectPoolTyped<UIAccountingReportZoneOverviewItem> zoneOverviewItemPool;

    // Map of all of the different account report tabs
    private Dictionary<AccountingReportTabName, UIAccountingReportTabItem> accountingReportTabs;

    /*
     * Implementing IUIDialogue
     */
    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {

    }

    /// <summary>
    /// The close button is wired here rather than in Init, and it closes without forcing.
    /// </summary>
    public void Awake()
    {
        // Always active, set listeners on Awake
        closeButton.onClick.AddListener(delegate () {
            UIManager.instance.CloseUIDialogue(this, false);
        });
    }

    /// <summary>
    /// Order matters here. The zone item list and its null first item must exist before any family
    /// is selected, because ClearAllZoneItems keeps index 0. The tab dictionary must be filled
    /// before SelectFamilyViaContext, which ends in SelectZone looking tabs up by name. The tab
    /// switch comes last so the tab renders with the chosen family and zone.
    /// </summary>
    public void Init(AccountingReportTabName tabToOpen, ActiveOrganization selectedOrganization = null, Zone selectedZone = null)
    {
        // Selection starts empty; the requested family and zone are applied further down, once the
        // dropdown and the tab map exist.
        this.selectedOrganization = null;
        this.selectedZone = null;

        prevSeasonButton.onClick.AddListener(delegate () { OnPrevSeasonClick(); });
        nextSeasonButton.onClick.AddListener(delegate () { OnNextSeasonClick(); });
        currentSeasonButton.onClick.AddListener(delegate () { OnCurrentSeasonClick(); });

        familyDLeft.onClick.AddListener(delegate () { OnFamilyDLeftClicked(); });
        familyDRight.onClick.AddListener(delegate () { OnFamilyDRightClicked(); });

        // Current season: the year number from world time paired with the current season name.
        selectedSeason = new Tuple<uint, SeasonName>(WorldTime.GetWorldYearNumber(GameManager.instance.GetWorldTime()), GameManager.instance.GetCurrentSeasonName());

        currentSeasonActive = true;

        zonesWithoutOwner = BuildManager.instance.zoneDB.GetZonesWithoutOwner();

        zoneContextItemPool = new ObjectPoolTyped<UIAccountingReportZoneContextItem>(5, 5, zoneContextItem.gameObject, zoneContextItemPoolTransform);

        zoneOverviewItemPool = new ObjectPoolTyped<UIAccountingReportZoneOverviewItem>(5, 5, zoneOverviewItem.gameObject, zoneOverviewItemPoolTransform);

        // Fills familiesInDropdown, which SelectFamilyViaContext needs to find the requested
        // family's dropdown index.
        RefreshContextSelector();

        // The first item is the "all zones" entry
        currentZoneContextItems = new List<UIAccountingReportZoneContextItem>();
        SpawnZoneItem(null);

        tabController.Init();

        accountingReportTabs = new Dictionary<AccountingReportTabName, UIAccountingReportTabItem>();

        foreach (IUITabItem item in tabController.tabItems)
        {
            UIAccountingReportTabItem itemAsReport = item as UIAccountingReportTabItem;

            // Keyed by tab name, so each name may appear on one tab item only; Dictionary.Add
            // throws on a duplicate key.
            accountingReportTabs.Add(itemAsReport.tabName, itemAsReport);
        }

        // The zone is applied afterwards because SelectFamily resets selectedZone, and a zone can
        // only be matched once its family's items exist.
        SelectFamilyViaContext(selectedOrganization, null);
        SelectZoneViaContext(selectedZone);

        // Added after the initial selection, which uses SetValueWithoutNotify anyway, so setting
        // up the start state does not re-enter OnFamilyDropdownSelected.
        familyDropdown.onValueChanged.AddListener((value) => OnFamilyDropdownSelected(value));

        foreach (IUITabItem item in tabController.tabItems)
        {
            // If no tab item has the requested name, no tab is switched here.
            if ((item as UIAccountingReportTabItem).tabName == tabToOpen)
            {
                tabController.SwitchTab(item, false);

                break;
            }
        }

        UIDeskScreenScript.onDialogueOpen.AddListener(DeskScreenOpened);

        // Both events end in Refresh, so the dropdown drops families that changed owner or were
        // removed.
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnNPCFamilyControllerChanged);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnNPCFamilyDiedOrLeft);

        initDone = true;
    }

    /// <summary>
    /// Rebuilds the options and familiesInDropdown side by side: option 0 is unowned zones with no
    /// family entry, then the ruling family, the clergy family and each settlement family business,
    /// each with its profession icon. With two settlement families, for example, there are five
    /// options and four list entries.
    /// </summary>
    private void RefreshContextSelector()
    {
        familiesInDropdown = new List<ActiveOrganization>();

        List<ActiveOrganization> settlementFamilies = NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness);
        ActiveOrganization clergyFamily = ClergyManager.instance.GetActiveClergyFamily();
        ActiveOrganization rulingFamily = PlayerManager.instance.GetActiveRulingOrganization();

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        // Left Dropdown is Family based
        options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UnownedZonesView"), noOwnerIcon));
        options.Add(new TMP_Dropdown.OptionData(rulingFamily.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(NPCProfessionName.Politics)));
        familiesInDropdown.Add(rulingFamily);
        options.Add(new TMP_Dropdown.OptionData(clergyFamily.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(NPCProfessionName.Teology)));
        familiesInDropdown.Add(clergyFamily);

        foreach (ActiveOrganization family in settlementFamilies)
        {
            options.Add(new TMP_Dropdown.OptionData(family.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(family.baseOrganization.GetAssociatedProfession())));
            familiesInDropdown.Add(family);
        }

        familyDropdown.options = options;
    }

    public void OnNPCFamilyControllerChanged(WorldOrganization changedActiveOrganization)
    {
        // This only concerns worker families
        if (changedActiveOrganization.HasActiveOrganization() && changedActiveOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            // The organization passed on is ignored there; any qualifying change triggers a full
            // Refresh.
            OnNPCFamilyDiedOrLeft(changedActiveOrganization.activeOrganization);
        }
    }

    private void OnNPCFamilyDiedOrLeft(ActiveOrganization activeOrganization)
    {
        Refresh();
    }

    /// <summary>
    /// Takes an item from the pool, parents it under the list content and appends it, so the first
    /// call from Init, with null, becomes the all-zones entry at index 0. Its toggle is clickable
    /// only when the active tab allows zone selection.
    /// </summary>
    private UIAccountingReportZoneContextItem SpawnZoneItem(Zone zone)
    {
        UIAccountingReportZoneContextItem newItem = zoneContextItemPool.GetPooledObject();
        newItem.gameObject.transform.SetParent(zoneContextItemContent.transform, false);

        newItem.SetZone(zone);
        newItem.toggle.interactable = ZoneItemsAreActive();

        newItem.gameObject.SetActive(true);

        currentZoneContextItems.Add(newItem);

        return newItem;
    }

    private void ToggleZoneItemsInteractable(bool val)
    {
        // Starts at 1 so the all-zones item stays clickable on every tab.
        for (int i = 1; i < currentZoneContextItems.Count; i++)
        {
            currentZoneContextItems[i].toggle.interactable = val;
        }
    }

    private void ClearAllZoneItems()
    {
        // Start at 1 to clear all zones but the "All zones in family" item
        for (int i = 1; i < currentZoneContextItems.Count; i++)
        {
            zoneContextItemPool.StorePooledObject(currentZoneContextItems[i], currentZoneContextItems[i].gameObject);
        }

        // Relies on index 0 existing; that item carries over into the new list while the rest
        // return to the pool.
        currentZoneContextItems = new List<UIAccountingReportZoneContextItem>() { currentZoneContextItems[0] };
    }

    private bool ZoneItemsAreActive()
    {
        // Finances, Trading and Cooking report across all zones only, so on these tabs the zone
        // items are locked.
        return activeTabName != AccountingReportTabName.Finances && activeTabName != AccountingReportTabName.Trading && activeTabName != AccountingReportTabName.Cooking;
    }

    /*
     * Tabs
     */
    public void SetActiveTab(IUITab newTab, AccountingReportTabName tabName)
    {
        activeTabScript = newTab;
        activeTabName = tabName;

        reportTitle.text = LocalizationManager.GetDisplayName(tabName);
        tabTooltip.accountingTabName = tabName;

        zoneAndFamilySelectionWrapper.gameObject.SetActive(tabName != AccountingReportTabName.Overview);
        yearSelection.gameObject.SetActive(tabName == AccountingReportTabName.Products || tabName == AccountingReportTabName.Finances);

        // Disable initially to enable later if the zone items are active
        bool zoneAreActive = ZoneItemsAreActive();

        if (!zoneAreActive)
        {
            // Resets to all zones so such a tab never reports on a zone the user can no longer
            // change.
            SelectZoneViaContext(null);
        }

        ToggleZoneItemsInteractable(zoneAreActive);

        // Tutorial glows
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustPriority) && tabName != AccountingReportTabName.Priorities)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.PriorityProductionTab, GlowSequenceID.AdjustPriority, false);
        }
        else if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustPlanting) && tabName != AccountingReportTabName.Soil)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.PlantingTab, GlowSequenceID.AdjustPlanting, false);
        }
        else if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustSoilPercentage) && tabName != AccountingReportTabName.Soil)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.PlantingTab, GlowSequenceID.AdjustSoilPercentage, false);
        }
        else if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustAnimalLimits) && tabName != AccountingReportTabName.Animals)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.AnimalsTab, GlowSequenceID.AdjustAnimalLimits, false);
        }
    }

    /*
    * Context
    */
    public void OnFamilyDLeftClicked()
    {
        // SetValueWithoutNotify keeps onValueChanged from firing, so OnFamilyDropdownSelected runs
        // once, from the next line. The arrows are made non-interactable at either end of the
        // list, which keeps the value in range.
        familyDropdown.SetValueWithoutNotify(familyDropdown.value - 1);

        OnFamilyDropdownSelected(familyDropdown.value);
    }

    public void OnFamilyDRightClicked()
    {
        familyDropdown.SetValueWithoutNotify(familyDropdown.value + 1);

        OnFamilyDropdownSelected(familyDropdown.value);
    }

    /// <summary>
    /// Maps a dropdown index to a family: 0 means unowned zones (null), otherwise
    /// familiesInDropdown[value - 1]; value 2, for example, selects the clergy family. The zone
    /// always resets to all zones.
    /// </summary>
    public void OnFamilyDropdownSelected(int value)
    {
        if (value == 0)
        {
            SelectFamily(null);
        }
        else
        {
            SelectFamily(familiesInDropdown[value - 1]);
        }

        SelectZoneViaContext(null);
    }

    /// <summary>
    /// A null family, or one not in the dropdown, falls back to the unowned-zones view, but the
    /// requested zone is still looked up among that view's items.
    /// </summary>
    public void SelectFamilyViaContext(ActiveOrganization organizationToSelect, Zone zoneToSelect = null)
    {
        if (organizationToSelect == null || !familiesInDropdown.Contains(organizationToSelect))
        {
            familyDropdown.SetValueWithoutNotify(0);
            familyDropdown.RefreshShownValue();

            SelectFamily(null);
            SelectZoneViaContext(zoneToSelect);
        }
        else
        {
            // + 1 because there is a "No Owner" item at position 0
            int indexInDropdown = familiesInDropdown.IndexOf(organizationToSelect) + 1;
            // The dropdown value is set before SelectFamily, which reads it to enable the arrows.
            // The ruling family sits at list index 0, so it lands on dropdown index 1.
            familyDropdown.SetValueWithoutNotify(indexInDropdown);
            familyDropdown.RefreshShownValue();

            SelectFamily(organizationToSelect);
            SelectZoneViaContext(zoneToSelect);
        }
    }

    private void SelectFamily(ActiveOrganization organizationToSelect)
    {
        // NOOP if the family has not been switched, but we need to build this if we do not have any zones yet
        if (selectedOrganization != organizationToSelect || !initDone)
        {
            selectedOrganization = organizationToSelect;

            // Get the zones to display
            zonesInDropdown = new List<Zone>();
            List<Zone> zones;

            if (selectedOrganization == null)
            {
                // No owner
                zones = BuildManager.instance.zoneDB.GetZonesWithoutOwner();
            }
            else
            {
                zones = selectedOrganization.GetOwnedZones(false);
            }

            // Null is the first item (i.e. "all zones")
            ClearAllZoneItems();

            foreach (Zone zone in zones)
            {
                SpawnZoneItem(zone);
            }

            // These read the dropdown value, so callers set it first; with five options the right
            // arrow is disabled at index 4.
            familyDLeft.interactable = (familyDropdown.value > 0);
            familyDRight.interactable = (familyDropdown.value < familyDropdown.options.Count - 1);

            // Callers follow with SelectZoneViaContext to pick a zone among the new items.
            selectedZone = null;
        }
    }

    /// <summary>
    /// Null matches the all-zones item at index 0. A zone not among the items leaves the toggles as
    /// they are and falls back to all zones.
    /// </summary>
    public void SelectZoneViaContext(Zone zoneToSelect)
    {
        // Find the matching zone item
        foreach (UIAccountingReportZoneContextItem itemElement in currentZoneContextItems)
        {
            if (itemElement.zone == zoneToSelect)
            {
                // Sets the toggle without invoking its onValueChanged; SelectZone is called
                // directly instead.
                itemElement.toggle.SetIsOnWithoutNotify(true);
                SelectZone(zoneToSelect);

                return;
            }
        }

        SelectZone(null);
    }

    /// <summary>
    /// Sets the header, then greys out tabs that do not apply. Storage needs any zone, Priorities a
    /// resource production zone with manageable priority, Animals an animal zone other than the
    /// Butchery, and Soil and Trees the matching planting behaviour. The active tab refreshes last
    /// so it reads the new selectedZone.
    /// </summary>
    public void SelectZone(Zone zoneToSelect)
    {
        selectedZone = zoneToSelect;

        if (selectedZone == null)
        {
            selectedZoneIcon.sprite = noOwnerIcon;
            selectedZoneName.text = LocalizationManager.GetUIText("AllZonesView");
        }
        else
        {
            selectedZoneIcon.sprite = zoneToSelect.GetZoneAsset().menuIcon;
            selectedZoneName.text = zoneToSelect.GetZoneName();
        }

        // Set tabs as unimplemented if we shouldn't see them
        bool productionTabIsSupported = selectedZone != null && (selectedZone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone) && selectedZone.GetZoneBehaviour().HasManagableProductionPriority();
        bool animalTabIsSupported = selectedZone != null && (selectedZone.GetZoneBehaviour() is ZoneBehaviors.IAnimalZone) && selectedZone.GetZoneAsset().zoneName != ZoneName.Butchery;
        bool soilTabIsSupported = selectedZone != null && (selectedZone.GetZoneBehaviour() is ZoneBehaviors.ISoilPlantingZone);
        bool treeTabIsSupported = selectedZone != null && (selectedZone.GetZoneBehaviour() is ZoneBehaviors.ITreePlantingZone);

        // STORAGE
        accountingReportTabs[AccountingReportTabName.Storage].MarkUnsupported(selectedZone == null);

        // PRIORITIES
        accountingReportTabs[AccountingReportTabName.Priorities].MarkUnsupported(!productionTabIsSupported);

        // ANIMALS
        accountingReportTabs[AccountingReportTabName.Animals].MarkUnsupported(!animalTabIsSupported);

        // SOIL
        accountingReportTabs[AccountingReportTabName.Soil].MarkUnsupported(!soilTabIsSupported);

        // TREES
        accountingReportTabs[AccountingReportTabName.Trees].MarkUnsupported(!treeTabIsSupported);

        // Refresh as cache tab open is subsequent (because we have to wait for the tabscript to render itself first)
        if (activeTabScript != null)
        {
            activeTabScript.Refresh();
        }
    }

    /// <summary>
    /// Acts on the first onDialogueOpen only: it removes every listener on that event, itself
    /// included, so later openings do not reopen the tab controller.
    /// </summary>
    public void DeskScreenOpened()
    {
        tabController.Open();

        UIDeskScreenScript.onDialogueOpen.RemoveAllListeners();
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Only starts the closing animation, and reports a close whatever forceClose is.
    /// </summary>
    public bool Close(bool forceClose)
    {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);

        return true;
    }

    public void Refresh()
    {
        // Check whether the selected season is the current one
        currentSeasonActive = GameManager.instance.IsSeasonCurrent(selectedSeason);

        seasonNameLabel.text = LocalizationManager.GetDisplayName(selectedSeason.second) + " " + selectedSeason.first.ToString();

        prevSeasonsBGResources.gameObject.SetActive(!currentSeasonActive);
        prevSeasonsBGFinances.gameObject.SetActive(!currentSeasonActive);

        // The previous button hides only at Spring of year bigBangYear + startingYearsPassed, so
        // stepping back stops there. The next and latest buttons hide while the current season is
        // shown.
        prevSeasonButton.gameObject.SetActive(selectedSeason.first != WorldTime.bigBangYear + WorldTime.startingYearsPassed || selectedSeason.second != SeasonName.Spring);
        nextSeasonButton.gameObject.SetActive(!currentSeasonActive);
        currentSeasonButton.gameObject.SetActive(!currentSeasonActive);

        // This rebuilds the family list so that families that died, left or changed owner
        // disappear. The dropdown value is then set again to the selected family, or to the
        // unowned-zones entry if that family is gone.
        ActiveOrganization previousOrganization = selectedOrganization;
        RefreshContextSelector();

        // IndexOf gives -1 for a family no longer listed, and -1 + 1 lands on 0, the unowned-zones
        // entry.
        int indexInDropdown = previousOrganization == null ? 0 : familiesInDropdown.IndexOf(previousOrganization) + 1;
        familyDropdown.SetValueWithoutNotify(indexInDropdown);
        familyDropdown.RefreshShownValue();

        familyDLeft.interactable = (familyDropdown.value > 0);
        familyDRight.interactable = (familyDropdown.value < familyDropdown.options.Count - 1);

        // Only a vanished family forces a new selection; a family that still exists keeps its zone
        // list and zone as they were.
        if (indexInDropdown == 0 && previousOrganization != null)
        {
            SelectFamily(null);
            SelectZoneViaContext(null);
        }
    }

    public void OnPrevSeasonClick()
    {
        // The steppers only change selectedSeason and refresh the tab; the season label and
        // buttons are updated by Refresh.
        selectedSeason = Utils.GetPreviousSeasonTuple(selectedSeason);

        if (activeTabScript != null)
        {
            activeTabScript.Refresh();
        }
    }

    public void OnNextSeasonClick()
    {
        selectedSeason = Utils.GetNextSeasonTuple(selectedSeason);

        if (activeTabScript != null)
        {
            activeTabScript.Refresh();
        }
    }

    public void OnCurrentSeasonClick()
    {
        // Same current-season tuple as built in Init.
        selectedSeason = new Tuple<uint, SeasonName>(WorldTime.GetWorldYearNumber(GameManager.instance.GetWorldTime()), GameManager.instance.GetCurrentSeasonName());

        if (activeTabScript != null)
        {
            activeTabScript.Refresh();
        }
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.AccountingReport;
    }
}
