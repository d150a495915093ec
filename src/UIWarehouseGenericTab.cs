/*
 * Drives the finance book's warehouse pages for the Donate, Send, Seize and Purchase tabs with one
 * component, and activeTab decides how it behaves. Init builds a fixed set of category items for
 * the left and right pages. Each Refresh then points categoryItemsPlayer and
 * categoryItemsOrganization at those pages for the current tab and fills them through
 * RefreshInventory and RefreshAnimals, each given a per-tab free-amount delegate. Open and
 * SelectOrganization subscribe to inventory, animal, delivery and market events. Their handlers
 * patch single rows and fall back to a full Refresh when a page empties or refills. Init must run
 * before Open, and OnTabClose removes what Open and SelectOrganization added.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One instance serves all four warehouse tabs. Every Refresh starts by reading the active tab from
/// tabController, and the event handlers below branch on that cached value.
/// </summary>
public class UIWarehouseGenericTab : MonoBehaviour, IUITab
{
    /// <summary>
    /// Holds the tab as of the last Refresh. Handlers such as OnDeliveryChanged and
    /// UpdateResourceMarketPresence compare against it instead of asking the tab controller again.
    /// </summary>
    public FinancesTabName activeTab;
    public UITabController tabController;
    /// <summary>
    /// Open shows this object only when the book reports itself opened, and then registers this tab
    /// as the book's active tab.
    /// </summary>
    public UIFinancesBook financeBook;

    [Header("Object Prefabs")]
    public UIWarehouseResourceCategoryItem resourceCategoryVerticalItem;

    [Header("Left Page")]
    public TMP_Text leftPageTitle;
    public VerticalLayoutGroup leftPageLayoutGroup;
    /// <summary>
    /// Shown only when the organization dropdown ends up with no options. Its text is chosen per
    /// filter in RefreshSelectOrganizationSection.
    /// </summary>
    public TMP_Text organizationSelectionError;
    /// <summary>
    /// Shows clergy donation feedback on the Donate tab. When it is hidden, its height plus the
    /// layout spacing is added to the left content area so the freed space is used.
    /// </summary>
    public TMP_Text actionFeedback;
    public RectTransform actionFeedbackTransform;
    public TMP_Dropdown organizationSelectionDropdown;
    public TMP_Text leftPageContentError;
    public TMP_Text leftPageAmountLabel;
    public RectTransform leftPageContentParentTransform;
    public RectTransform leftPageContentTransform;
    public Toggle peasantsToggle;
    public Toggle artisansToggle;
    public Toggle clergyToggle;
    public Toggle caravansToggle;
    public Toggle noblesToggle;
    public Toggle royaltyToggle;
    public Button whatTheyNeedButton;
    /// <summary>
    /// Refresh swaps the localization key of variant 0 per tab, so the tooltip explains the current
    /// action.
    /// </summary>
    public UIOnHoverTooltip mainActionTooltip;
    /// <summary>
    /// Opens or closes every category on the left page at once through OnLeftPageCloseAllClicked.
    /// </summary>
    public UICloseAllToggle leftPageCloseAllToggle;

    [Header("Right Page")]
    public TMP_Text rightPageTitle;
    public TMP_Text rightPageContentError;
    public TMP_Text freeLoadingSitesLabel;
    public TMP_Text deliverDeliveredLabel;
    public GameObject deliveryStatusParent;
    public GameObject deliveredValueParent;
    /// <summary>
    /// Displays CalculateDeliveryValue of the custom delivery. RefreshDeliveryContent updates it,
    /// and only on the Send tab.
    /// </summary>
    public MoneyDisplay currentlyDeliveredValue;
    public RectTransform rightPageContentParentTransform;
    public RectTransform rightPageContentTransform;
    public RectTransform rightPageContentScrollviewTransform;
    public UICloseAllToggle rightPageCloseAllToggle;
    public RectTransform rightCloseAllToggleRectTransform;

    /// <summary>
    /// Cached once in Init from the ruling organization's inanimate inventory collection. Open
    /// subscribes to its added, reserved and freed events.
    /// </summary>
    private IInventoryView playerInventory;
    private ActiveOrganization playerOrganization;

    /// <summary>
    /// Always assigned together with selectedWorldOrganization. It is null whenever no organization
    /// is selected or that organization has no active organization.
    /// </summary>
    public IInventoryView selectedOrganizationInventory;
    /// <summary>
    /// The selected organization's own storefront. GetFreeAmountToBuyByPlayer needs it, and
    /// Purchase shows "not selling" while it is null or closed.
    /// </summary>
    public StructureBehavior.StoreBehavior selectedOrganizationStorefront;

    /// <summary>
    /// Left and right page dictionaries are built once in Init. Each holds one category item per
    /// ResourceType except Undefined, so lookups by Animal, AnimalCorpse or Money always find a
    /// key.
    /// </summary>
    private Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItemsLeft;
    private Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItemsRight;
    /// <summary>
    /// These two alias the left and right dictionaries, and the pairing depends on the tab. Donate
    /// and Send put the player on the left and the organization on the right. Seize and Purchase
    /// put the organization on the left and the player on the right. Both stay null until the first
    /// Refresh, which is why the inventory handlers return early on null.
    /// </summary>
    public Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItemsPlayer;
    public Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItemsOrganization;
    public List<UIWarehouseResourceCategoryOptionsItem> categoryOptionItems;

    /// <summary>
    /// Kept parallel to the dropdown's options, so dropdown index i refers to
    /// organizationsInDropdown[i]. OnStoreOpenedOrClosed and OnCaravanStateChanged rely on this
    /// when they rewrite option texts.
    /// </summary>
    private List<WorldOrganization> organizationsInDropdown;
    public WorldOrganization selectedWorldOrganization;
    /// <summary>
    /// The player's pending delivery to the selected organization on the Send tab. SendResources
    /// creates it on first use, and RemoveResourceFromDelivery clears it once no resources remain
    /// in it.
    /// </summary>
    public Delivery selectedCustomDelivery;
    /// <summary>
    /// Decides which family list fills the dropdown. It is also kept in step with the type of the
    /// selected organization at the start of Refresh.
    /// </summary>
    public FinanceBookFamilyType selectedOrganizationTypeFilter;

    /// <summary>
    /// Stays false until the first Refresh that finds the preselected organization in the dropdown.
    /// That Refresh reselects it through SelectOrganization so listeners and tutorial glow are set
    /// up; later refreshes only sync the dropdown index.
    /// </summary>
    public bool defaultFamilyLoaded;

    /// <summary>
    /// Left content height as laid out before any change, captured in Init. Refresh always sets the
    /// height from this base plus the adjustment, so repeated refreshes never add up.
    /// </summary>
    private float minLeftPageContentHeight;
    /// <summary>
    /// Guards Init so the category structures are instantiated only once, even though Init may be
    /// called many times.
    /// </summary>
    private bool initDone;


    /// <summary>
    /// Wires the UI controls a single time, since Awake runs once per component. Each filter toggle
    /// gets its own handler because onValueChanged passes only the bool, not which family type it
    /// stands for.
    /// </summary>
    public void Awake()
    {
        peasantsToggle.onValueChanged.AddListener(OnOrganizationTypeFilterToggledPeasants);
        artisansToggle.onValueChanged.AddListener(OnOrganizationTypeFilterToggledArtisans);
        clergyToggle.onValueChanged.AddListener(OnOrganizationTypeFilterToggledClergy);
        caravansToggle.onValueChanged.AddListener(OnOrganizationTypeFilterToggledCaravans);
        noblesToggle.onValueChanged.AddListener(OnOrganizationTypeFilterToggledNobles);
        royaltyToggle.onValueChanged.AddListener(OnOrganizationTypeFilterToggledRoyalty);
        whatTheyNeedButton.onClick.AddListener(OnWhatTheyNeedClick);
        organizationSelectionDropdown.onValueChanged.AddListener(SelectOrganizationDropdown);
        leftPageCloseAllToggle.onToggleChanged.AddListener(OnLeftPageCloseAllClicked);
        rightPageCloseAllToggle.onToggleChanged.AddListener(OnRightPageCloseAllClicked);
    }
    /// <summary>
    /// Builds both page structures, caches the player's inventory and organization and records the
    /// base left-page height. Open subscribes to playerInventory, so this must run before Open.
    /// </summary>
    public void Init()
    {
        if (initDone)
        {
            return;
        }

        initDone = true;
        categoryItemsLeft = GenerateContentStructure(leftPageContentTransform);
        categoryItemsRight = GenerateContentStructure(rightPageContentTransform);

        playerInventory = PlayerManager.instance.rulingActiveOrganization.inanimateInventoryCollection.GetInventory();
        playerOrganization = PlayerManager.instance.rulingActiveOrganization;
        // Read before any Refresh changes the size, so this is the editor-authored height.
        minLeftPageContentHeight = leftPageContentParentTransform.sizeDelta.y;

        selectedOrganizationTypeFilter = FinanceBookFamilyType.Peasants;
        // Sets the Peasants toggle without notifying, so no filter handler fires and no Refresh
        // runs during Init.
        SwitchFamilyTypeToggle(FinanceBookFamilyType.Peasants);
    }

    /// <summary>
    /// Assigns the selection directly without adding organization listeners. The first Refresh that
    /// finds this organization in the dropdown, while defaultFamilyLoaded is false, nulls the
    /// selection and reselects it through SelectOrganization, which attaches the listeners.
    /// </summary>
    public void InitDefaultSelectedOrganization(WorldOrganization defaultWorldOrganization)
    {
        selectedWorldOrganization = defaultWorldOrganization;

        // An organization without an active organization has no inventory or storefront, so both
        // stay null, as they do in SelectOrganization.
        if (defaultWorldOrganization != null && defaultWorldOrganization.activeOrganization != null)
        {
            selectedOrganizationInventory = defaultWorldOrganization.activeOrganization.inanimateWithStoreInventoryCollection.GetInventory();
            selectedOrganizationStorefront = defaultWorldOrganization.activeOrganization.GetOwnedStorefront();
        }
        else
        {
            selectedOrganizationInventory = null;
            selectedOrganizationStorefront = null;
        }
    }

    /// <summary>
    /// Calls OnButtonClicked only on categories whose isOpen differs from val. For example, with
    /// val true and three categories of which one is already open, two calls are made.
    /// </summary>
    public void OnLeftPageCloseAllClicked(bool val)
    {
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsLeft)
        {
            // True when the category is closed and should open, or open and should close.
            // Categories already in the requested state are left alone.
            if ((!keyValuePair.Value.isOpen && val) || (keyValuePair.Value.isOpen && !val))
                keyValuePair.Value.OnButtonClicked();
        }
    }

    /// <summary>
    /// Same as the left page version, applied to the right page's categories.
    /// </summary>
    public void OnRightPageCloseAllClicked(bool val)
    {
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsRight)
        {
            if ((!keyValuePair.Value.isOpen && val) || (keyValuePair.Value.isOpen && !val))
                keyValuePair.Value.OnButtonClicked();
        }
    }

    /// <summary>
    /// Each filter handler acts only when its toggle turns on; a false value is ignored.
    /// </summary>
    public void OnOrganizationTypeFilterToggledPeasants(bool val)
    {
        if (val)
            OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType.Peasants);
    }

    public void OnOrganizationTypeFilterToggledArtisans(bool val)
    {
        if (val)
            OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType.Artisans);
    }

    public void OnOrganizationTypeFilterToggledClergy(bool val)
    {
        if (val)
            OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType.Clergy);
    }

    public void OnOrganizationTypeFilterToggledCaravans(bool val)
    {
        if (val)
            OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType.Caravans);
    }

    public void OnOrganizationTypeFilterToggledNobles(bool val)
    {
        if (val)
            OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType.Nobles);
    }

    public void OnOrganizationTypeFilterToggledRoyalty(bool val)
    {
        if (val)
            OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType.Royalty);
    }

    /// <summary>
    /// Clears the selection first, so Refresh does not re-sync the filter to the old organization's
    /// type. Instead it picks the fixed clergy or royal organization, or the first entry of the new
    /// list.
    /// </summary>
    public void OnOrganizationTypeFilterToggledOn(FinanceBookFamilyType type)
    {
        SelectOrganization(null);

        if (selectedOrganizationTypeFilter != type)
        {
            selectedOrganizationTypeFilter = type;
        }

        Refresh();
    }

    /// <summary>
    /// Opens an accounting report on its Trading tab for the selected organization. Nothing happens
    /// when no organization with an active organization is selected.
    /// </summary>
    public void OnWhatTheyNeedClick()
    {
        if(selectedWorldOrganization != null && selectedWorldOrganization.activeOrganization != null)
        {
            UIAccountingReport reportWindow = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport) as UIAccountingReport;
            reportWindow.Init(AccountingReportTabName.Trading, selectedWorldOrganization.activeOrganization);
            reportWindow.Open();
        }
    }

    /// <summary>
    /// The index from the dropdown maps directly into organizationsInDropdown. Setting the value
    /// without notify keeps the dropdown in sync without calling this handler again.
    /// </summary>
    public void SelectOrganizationDropdown(int dropdownID)
    {
        SelectOrganization(organizationsInDropdown[dropdownID]);
        organizationSelectionDropdown.SetValueWithoutNotify(dropdownID);
        Refresh();
    }
    /// <summary>
    /// Does nothing when the same organization is passed again. Otherwise it moves the organization
    /// listeners from the old selection to the new one and resolves the new inventory and
    /// storefront. It does not refresh the pages; callers call Refresh themselves.
    /// </summary>
    public void SelectOrganization(WorldOrganization worldOrganization)
    {
        if (selectedWorldOrganization != worldOrganization)
        {
            // Must run before the fields change, because RemoveListenersOrganization reads
            // selectedWorldOrganization and selectedOrganizationInventory to find what to
            // unsubscribe from.
            RemoveListenersOrganization();
            selectedWorldOrganization = worldOrganization;

            if (selectedWorldOrganization != null && selectedWorldOrganization.activeOrganization != null)
            {
                selectedOrganizationInventory = selectedWorldOrganization.activeOrganization.inanimateWithStoreInventoryCollection.GetInventory();
                selectedOrganizationStorefront = selectedWorldOrganization.activeOrganization.GetOwnedStorefront();
            }
            else
            {
                selectedOrganizationInventory = null;
                selectedOrganizationStorefront = null;
            }

            // Runs after the inventory field is set, so the new inventory's events are the ones
            // subscribed.
            AddListenersOrganization();
            if (selectedWorldOrganization != null)
            {
                //Tutorial glow
                if ((activeTab == FinancesTabName.Donate && TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.DonateResources)) || (activeTab == FinancesTabName.Seize && TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SeizeResources)))
                {
                    GlowSequenceID activeGlowSequence = TutorialSequenceManager.instance.GetActiveGlowSequence();
                    OrganizationType orgType = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedOrganizationType;
                    NPCProfessionName profession = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedProfession;
                    // Undefined profession counts as not artisan, so the artisan group is
                    // consulted only for a real profession.
                    bool isArtisan = profession != NPCProfessionName.Undefined && NPCManager.instance.artisanProfessionGroup.ContainsProfession(profession);
                    NPCProfessionName selectedProfession = selectedWorldOrganization.GetFamilyProfession();
                    OrganizationType selectedOrgType = selectedWorldOrganization.GetOrganizationType();

                    // Organization types are checked first: clergy, then caravan, then noble
                    // house, then royal family. The profession check runs only when none of those
                    // applies.
                    if (orgType == OrganizationType.Clergy && selectedOrgType != OrganizationType.Clergy)
                    {
                        TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBookClergyTab, activeGlowSequence);
                    }
                    else if (orgType == OrganizationType.Caravan && selectedOrgType != OrganizationType.Caravan)
                    {
                        TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBookCaravanTab, activeGlowSequence);
                    }
                    else if (orgType == OrganizationType.NobleHouse && selectedOrgType != OrganizationType.NobleHouse)
                    {
                        TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBookNoblesTab, activeGlowSequence);
                    }
                    else if (orgType == OrganizationType.RoyalFamily && selectedOrgType != OrganizationType.RoyalFamily)
                    {
                        TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBookRoyaltyTab, activeGlowSequence);
                    }
                    else if (profession != NPCProfessionName.Undefined && selectedProfession != profession)
                    {
                        if (isArtisan && !artisansToggle.isOn)
                        {
                            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBookArtisanTab, activeGlowSequence);
                        }
                        else if (!isArtisan && !peasantsToggle.isOn)
                        {
                            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseBookPeasantTab, activeGlowSequence);
                        }
                        else
                        {
                            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WarehouseFamilyDropdown, activeGlowSequence);
                        }
                    }
                }
            }
        }
    }

    //Delegates used for determining the amount of available resource for trade. They are necessary because the selection of amounts available depends on a few factors. They also differ depending on tab type and organization.
    public int GetFreeAmountToSellByPlayer(ResourceName res, IInventoryView inventory)
    {
        if (inventory == null || !EconomyManager.instance.GetResourceIsWarehouseTradeable(res))
        {
            return 0;
        }
        else
        {
            return inventory.GetFreeResourceAmount(res);
        }
    }
    /// <summary>
    /// Amount of a resource buyable from the selected organization. It is min(free in the passed
    /// inventory plus free in the storefront structure's inventory, remaining sell limit). For
    /// example, 10 and 5 with a limit of 12 gives 12. When remainingSellDict has no entry,
    /// TryGetValue leaves the limit at 0, so the result is 0.
    /// </summary>
    public int GetFreeAmountToBuyByPlayer(ResourceName res, IInventoryView inventory)
    {
        // Money and special storage resources removed on trash piles are never buyable, and
        // nothing is buyable without a storefront or a selected organization.
        if (inventory == null || selectedOrganizationStorefront == null || selectedWorldOrganization == null || res == ResourceName.Money || EconomyManager.instance.resourceFactory.IsSpecialStorageResourceWithRemoveOnTrashpile(res))
        {
            return 0;
        }
        else
        {
            int playerTotal = inventory.GetFreeResourceAmount(res);
            int shopOwnerTotal = selectedOrganizationStorefront.GetStructure().GetInventory().GetFreeResourceAmount(res);
            selectedWorldOrganization.activeOrganization.remainingSellDict.TryGetValue(res, out int shopLimit);

            return Mathf.Min(playerTotal + shopOwnerTotal, shopLimit);
        }
    }
    /// <summary>
    /// Amount the player can put into a custom delivery. It excludes special storage resources and
    /// any resource forbidden from donations.
    /// </summary>
    public int GetFreeAmountToSend(ResourceName res, IInventoryView inventory)
    {
        if (inventory == null || EconomyManager.instance.resourceFactory.IsSpecialStorageResourceWithRemoveOnTrashpile(res) || EconomyManager.instance.resourceFactory.IsForbiddenFromDonations(res))
        {
            return 0;
        }
        else
        {
            return inventory.GetFreeResourceAmount(res);
        }
    }
    /// <summary>
    /// Free amount in the inventory, or 0 for a null inventory or a special storage resource. Both
    /// the player and organization pages use it on the Donate and Seize tabs.
    /// </summary>
    public int GetFreeAmountStandard(ResourceName res, IInventoryView inventory)
    {
        if (inventory == null || EconomyManager.instance.resourceFactory.IsSpecialStorageResourceWithRemoveOnTrashpile(res))
        {
            return 0;
        }
        else
        {
            return inventory.GetFreeResourceAmount(res);
        }
    }
    /// <summary>
    /// Amount already contracted from organizationFrom to organizationTo for the resource. It is 0
    /// when either organization is missing.
    /// </summary>
    public int GetContractedAmountStandard(ResourceName res, ActiveOrganization organizationFrom, ActiveOrganization organizationTo)
    {
        if (organizationFrom == null || organizationTo == null)
        {
            return 0;
        }
        else
        {
            return organizationFrom.GetAmountOfContractedWithOrganization(organizationTo, res);
        }
    }
    /// <summary>
    /// Subscribes to the selected organization's market and animal events and to its inventory's
    /// events. Caravan state changes are subscribed only for caravan families.
    /// </summary>
    private void AddListenersOrganization()
    {
        if (selectedWorldOrganization != null && selectedWorldOrganization.baseOrganization != null && selectedWorldOrganization.activeOrganization != null)
        {
            selectedWorldOrganization.activeOrganization.onMarketUpdated.AddListener(OnOrganizationMarketUpdated);
            // RemoveListenersOrganization checks the same conditions, so what is removed matches
            // what was added here.
            if (selectedWorldOrganization.baseOrganization.IsCaravanFamily())
            {
                selectedWorldOrganization.activeOrganization.OnCaravanStateChanged.AddListener(OnCaravanStateChanged);
            }

            selectedWorldOrganization.activeOrganization.onActiveAnimalAddedToOrganization.AddListener(OnOrganizationActiveAnimalAdded);
            selectedWorldOrganization.activeOrganization.onActiveAnimalRemovedFromOrganization.AddListener(OnOrganizationActiveAnimalRemoved);
            selectedWorldOrganization.activeOrganization.onAnimalCorpseAddedToOrganization.AddListener(OnOrganizationAnimalCorpseAdded);
            selectedWorldOrganization.activeOrganization.onAnimalCorpseRemovedFromOrganization.AddListener(OnOrganizationAnimalCorpseRemoved);
        }

        if (selectedOrganizationInventory != null)
        {
            selectedOrganizationInventory.GetOnResourcesAddedEvent().AddListener(OnOrganizationInventoryResourcesAdded);
            selectedOrganizationInventory.GetOnResourcesReservedEvent().AddListener(OnOrganizationInventoryResourcesReserved);
            selectedOrganizationInventory.GetOnResourcesFreedEvent().AddListener(OnOrganizationInventoryResourcesFreed);
        }
    }

    /// <summary>
    /// Mirror of AddListenersOrganization. It checks the same conditions and removes the same
    /// handlers from the currently selected organization and inventory.
    /// </summary>
    private void RemoveListenersOrganization()
    {
        if (selectedWorldOrganization != null && selectedWorldOrganization.baseOrganization != null && selectedWorldOrganization.activeOrganization != null)
        {
            selectedWorldOrganization.activeOrganization.onMarketUpdated.RemoveListener(OnOrganizationMarketUpdated);
            if (selectedWorldOrganization.baseOrganization.IsCaravanFamily())
            {
                selectedWorldOrganization.activeOrganization.OnCaravanStateChanged.RemoveListener(OnCaravanStateChanged);
            }

            selectedWorldOrganization.activeOrganization.onActiveAnimalAddedToOrganization.RemoveListener(OnOrganizationActiveAnimalAdded);
            selectedWorldOrganization.activeOrganization.onActiveAnimalRemovedFromOrganization.RemoveListener(OnOrganizationActiveAnimalRemoved);
            selectedWorldOrganization.activeOrganization.onAnimalCorpseAddedToOrganization.RemoveListener(OnOrganizationAnimalCorpseAdded);
            selectedWorldOrganization.activeOrganization.onAnimalCorpseRemovedFromOrganization.RemoveListener(OnOrganizationAnimalCorpseRemoved);
        }

        if (selectedOrganizationInventory != null)
        {
            selectedOrganizationInventory.GetOnResourcesAddedEvent().RemoveListener(OnOrganizationInventoryResourcesAdded);
            selectedOrganizationInventory.GetOnResourcesReservedEvent().RemoveListener(OnOrganizationInventoryResourcesReserved);
            selectedOrganizationInventory.GetOnResourcesFreedEvent().RemoveListener(OnOrganizationInventoryResourcesFreed);
        }
    }
    /// <summary>
    /// Rebuilds both pages for the active tab. It first keeps the filter toggles valid for the tab,
    /// then rebuilds the dropdown and settles the selection. Next it fills each page and sets
    /// titles, errors, tooltip and left-page height, and finally updates market presence for the
    /// selected organization.
    /// </summary>
    public void Refresh()
    {
        // Every later step branches on activeTab, so it is refreshed from the tab controller
        // before anything else.
        activeTab = (tabController.activeTabItem as UIFinancesBookTabItem).tabName;
        // Delivery widgets are hidden by default. On the Send tab, RefreshDeliveryContent turns
        // them back on when a delivery exists.
        deliveredValueParent.gameObject.SetActive(false);
        deliveryStatusParent.gameObject.SetActive(false);

        // Makes the filter toggles follow the selected organization's type. The checks run in this
        // order, so an organization that is a peasant family business is shown as Peasants even if
        // a later check would also match. When none matches, the filter stays as it was.
        if (selectedWorldOrganization != null)
        {
            if (selectedWorldOrganization.IsPeasantFamilyBusiness())
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Peasants);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Peasants;
            }
            else if (selectedWorldOrganization.IsArtisanFamilyBusiness())
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Artisans);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Artisans;
            }
            else if (selectedWorldOrganization.IsClergyOrganization())
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Clergy);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Clergy;
            }
            else if (selectedWorldOrganization.baseOrganization.IsCaravanFamily())
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Caravans);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Caravans;
            }
            else if (selectedWorldOrganization.IsRoyalFamily())
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Royalty);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Royalty;
            }
            else if (selectedWorldOrganization.IsNobleFamily())
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Nobles);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Nobles;
            }
        }

        // Send only offers nobles and royalty. Royalty is usable only while the current year's
        // king tax data exists, and otherwise the filter falls back to Nobles and the selection is
        // dropped.
        if (activeTab == FinancesTabName.Send)
        {
            KingsYearlyTaxData taxData = RoyaltyManager.instance.GetCurrentYearKingTaxData();
            royaltyToggle.interactable = taxData != null;

            if ((royaltyToggle.isOn && taxData == null) || (!noblesToggle.isOn && !royaltyToggle.isOn))
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Nobles);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Nobles;
                SelectOrganization(null);
            }
        }
        else
        {
            // Other tabs cannot use nobles or royalty, and caravans are allowed only on Purchase.
            // Any of these falls back to Peasants with no selection.
            if (noblesToggle.isOn || royaltyToggle.isOn || (activeTab != FinancesTabName.Purchase && caravansToggle.isOn))
            {
                SwitchFamilyTypeToggle(FinanceBookFamilyType.Peasants);
                selectedOrganizationTypeFilter = FinanceBookFamilyType.Peasants;
                SelectOrganization(null);
            }
        }

        // Must run before the lookup below, because it rebuilds organizationsInDropdown for the
        // current filter.
        RefreshSelectOrganizationSection();

        // The selection is settled in this order: keep it if it is in the new list; for Clergy use
        // the world clergy family; for Royalty use the royal family; otherwise take the first list
        // entry; otherwise select nothing. Clergy and royalty never reach the dropdown list, so
        // they always arrive through the next two branches.
        if (selectedWorldOrganization != null && organizationsInDropdown.Contains(selectedWorldOrganization))
        {
            for(int i = 0; i < organizationsInDropdown.Count; i++)
            {
                if(organizationsInDropdown[i] == selectedWorldOrganization)
                {
                    if (defaultFamilyLoaded)
                    {
                        organizationSelectionDropdown.SetValueWithoutNotify(i);
                    }
                    else
                    {
                        // First load of the preselected organization: it is nulled so
                        // SelectOrganization sees a change and attaches listeners and tutorial
                        // glow.
                        defaultFamilyLoaded = true;
                        WorldOrganization worldOrganization = selectedWorldOrganization;
                        selectedWorldOrganization = null;
                        SelectOrganization(worldOrganization);
                        organizationSelectionDropdown.SetValueWithoutNotify(i);
                    }
                    break;
                }
            }
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Clergy)
        {
            SelectOrganization(ClergyManager.instance.GetWorldClergyFamily());
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Royalty)
        {
            SelectOrganization(RoyaltyManager.instance.royalFamily);
        }
        else if(organizationsInDropdown.Count > 0)
        {
            SelectOrganization(organizationsInDropdown[0]);
            organizationSelectionDropdown.SetValueWithoutNotify(0);
        }
        else
        {
            SelectOrganization(null);
        }

        // Makes every right-page category visible again. RefreshDeliveryContent hides the animal
        // categories on this page for the Send tab.
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsRight)
        {
            keyValuePair.Value.ToggleVisibility(true);
        }
        rightPageCloseAllToggle.gameObject.SetActive(true);

        // Extra height for the left content, added when the action feedback label is hidden. The
        // feedback label is shown only for a Clergy selection on the Donate tab.
        float leftPageItemsAdjustment = 0;
        // Donate tab: the player's resources are on the left with contracted amounts toward the
        // selected organization. The organization's holdings are on the right in Nothing mode,
        // which only displays them.
        if (activeTab == FinancesTabName.Donate)
        {
            categoryItemsPlayer = categoryItemsLeft;

            // The contract columns show what the player has already contracted to the selected
            // organization: the owner is playerOrganization and the target is the selected active
            // organization.
            bool contentActivePlayer = RefreshInventory(playerInventory, playerOrganization, selectedWorldOrganization?.activeOrganization, GetFreeAmountStandard, GetContractedAmountStandard, WarehouseResourceMode.Donate, categoryItemsPlayer);

            bool contentActiveAnimalPlayer = RefreshAnimals(playerOrganization, WarehouseResourceMode.Donate, categoryItemsPlayer, true, true);

            bool contentActiveLeftPage = contentActivePlayer || contentActiveAnimalPlayer;

            categoryItemsOrganization = categoryItemsRight;

            bool contentActiveOrganization = RefreshInventory(selectedOrganizationInventory, null, null, GetFreeAmountStandard, null, WarehouseResourceMode.Nothing, categoryItemsOrganization);

            bool contentActiveOrganizationAnimal = RefreshAnimals(selectedWorldOrganization?.activeOrganization, WarehouseResourceMode.Nothing, categoryItemsOrganization, true, true);

            bool contentActiveRightPage = contentActiveOrganization || contentActiveOrganizationAnimal;

            // Only a Clergy selection shows the donation feedback label, and its text comes from
            // the player's donation rating.
            if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Clergy)
            {
                actionFeedback.gameObject.SetActive((GameManager.instance.activeGameModules & GameModuleName.ClergyDonations) != 0);
                UpdateClergyStatusLabel();
                actionFeedback.gameObject.SetActive(true);
            }
            else
            {
                actionFeedback.gameObject.SetActive(false);
                leftPageItemsAdjustment += actionFeedbackTransform.sizeDelta.y + leftPageLayoutGroup.spacing;
            }
            mainActionTooltip.gameObject.SetActive(true);
            mainActionTooltip.variants[0].key = "UI_HowToDonate";

            leftPageTitle.text = LocalizationManager.GetUIText("UI_warehouseGrantResources");
            // Left content also needs a selected organization, because grants have no receiver
            // without one.
            leftPageContentParentTransform.gameObject.SetActive(contentActiveLeftPage && selectedWorldOrganization != null);
            leftPageContentError.gameObject.SetActive(!contentActiveLeftPage);
            leftPageContentError.text = LocalizationManager.GetUIText("UI_warehouseNoResourcesForGrantingLabel");

            leftPageAmountLabel.text = LocalizationManager.GetUIText("UI_AvailableForGranting");

            rightPageTitle.text = LocalizationManager.GetUIText("UI_warehouseTheirResources");
            rightPageContentParentTransform.gameObject.SetActive(contentActiveRightPage);
            rightPageContentError.gameObject.SetActive(!contentActiveRightPage);
            rightPageContentError.text = LocalizationManager.GetUIText("UI_warehouseNoResourcesOwnedByOrganization");
        }
        else if(activeTab == FinancesTabName.Send)
        {
            categoryItemsPlayer = categoryItemsLeft;

            bool contentActivePlayer = RefreshInventory(playerInventory, null, null, GetFreeAmountToSend, GetContractedAmountStandard, WarehouseResourceMode.Send, categoryItemsPlayer);
            // Animals are cleared from the player's page because this tab fills only inventory
            // resources; RefreshAnimals is not called here.
            categoryItemsPlayer[ResourceType.Animal].ResetCategoryContent();
            categoryItemsPlayer[ResourceType.AnimalCorpse].ResetCategoryContent();

            categoryItemsOrganization = categoryItemsRight;

            categoryItemsOrganization = categoryItemsRight;

            actionFeedback.gameObject.SetActive(false);
            leftPageItemsAdjustment += actionFeedbackTransform.sizeDelta.y + leftPageLayoutGroup.spacing;

            mainActionTooltip.gameObject.SetActive(true);
            mainActionTooltip.variants[0].key = "UI_HowToSend";

            // Looks up an existing custom delivery from the player to this receiver, so returning
            // to the tab shows a delivery already in progress.
            selectedCustomDelivery = playerOrganization.worldOrganization.GetCustomDeliveryOfReceiver(selectedWorldOrganization);
            // Returns true only if some resource in the delivery has an amount above zero, and
            // that decides whether the right content or its error shows.
            bool hasDelivery = RefreshDeliveryContent();

            leftPageTitle.text = LocalizationManager.GetUIText("UI_warehouseGrantResources");
            leftPageContentParentTransform.gameObject.SetActive(contentActivePlayer && selectedWorldOrganization != null);
            leftPageContentError.gameObject.SetActive(!contentActivePlayer);
            leftPageContentError.text = LocalizationManager.GetUIText("UI_warehouseNoResourcesOwnedByOrganization");

            leftPageAmountLabel.text = LocalizationManager.GetUIText("UI_AvailableForGranting");

            rightPageTitle.text = LocalizationManager.GetUIText("UI_warehouseCustomDelivery");
            rightPageContentParentTransform.gameObject.SetActive(hasDelivery);
            rightPageContentError.gameObject.SetActive(!hasDelivery);
            rightPageContentError.text = LocalizationManager.GetUIText("UI_warehouseCustomDeliveryForOrganization");
        }
        else if(activeTab == FinancesTabName.Seize)
        {
            categoryItemsOrganization = categoryItemsLeft;
            // Here the contract owner is the player and the target is the selected organization,
            // so the contract column shows what the player has already arranged to collect from
            // it.
            bool contentActiveOrganization = RefreshInventory(selectedOrganizationInventory, playerOrganization, selectedWorldOrganization?.activeOrganization, GetFreeAmountStandard, GetContractedAmountStandard, WarehouseResourceMode.Seize, categoryItemsOrganization);

            bool contentActiveOrganizationAnimal = RefreshAnimals(selectedWorldOrganization?.activeOrganization, WarehouseResourceMode.Seize, categoryItemsOrganization, true, true);

            bool contentActiveLeftPage = contentActiveOrganization || contentActiveOrganizationAnimal;

            categoryItemsPlayer = categoryItemsRight;

            bool contentActivePlayer = RefreshInventory(playerInventory, null, null, GetFreeAmountStandard, null, WarehouseResourceMode.Nothing, categoryItemsPlayer);

            bool contentActivePlayerAnimal = RefreshAnimals(playerOrganization, WarehouseResourceMode.Nothing, categoryItemsPlayer, true, true);

            bool contentActiveRightPage = contentActivePlayer || contentActivePlayerAnimal;

            mainActionTooltip.variants[0].key = "UI_HowToSeize";

            actionFeedback.gameObject.SetActive(false);
            leftPageItemsAdjustment += actionFeedbackTransform.sizeDelta.y + leftPageLayoutGroup.spacing;

            leftPageTitle.text = LocalizationManager.GetUIText("UI_warehouseSeizeResources");
            leftPageContentParentTransform.gameObject.SetActive(contentActiveLeftPage);
            leftPageContentError.gameObject.SetActive(!contentActiveLeftPage);
            leftPageContentError.text = LocalizationManager.GetUIText("UI_warehouseFamilyNoResourcesForSeizing");

            leftPageAmountLabel.text = LocalizationManager.GetUIText("UI_AvailableForSeizing");

            rightPageTitle.text = LocalizationManager.GetUIText("UI_warehouseYourResources");
            rightPageContentParentTransform.gameObject.SetActive(contentActiveRightPage);
            rightPageContentError.gameObject.SetActive(!contentActiveRightPage);
            rightPageContentError.text = LocalizationManager.GetUIText("UI_warehouseNoResourcesOwnedByOrganization");
        }
        else if(activeTab == FinancesTabName.Purchase)
        {
            categoryItemsOrganization = categoryItemsLeft;
            bool contentActiveOrganization = RefreshInventory(selectedOrganizationInventory, null, null, GetFreeAmountToBuyByPlayer, null, WarehouseResourceMode.Buy, categoryItemsOrganization);

            // Passes false for non-sold animals, so only animals and corpses that are currently
            // for sale are listed.
            bool contentActiveOrganizationAnimal = RefreshAnimals(selectedWorldOrganization?.activeOrganization, WarehouseResourceMode.Buy, categoryItemsOrganization, false, true);

            bool contentActiveLeftPage = contentActiveOrganization || contentActiveOrganizationAnimal;

            categoryItemsPlayer = categoryItemsRight;

            bool contentActivePlayer = RefreshInventory(playerInventory, null, null, GetFreeAmountStandard, null, WarehouseResourceMode.Nothing, categoryItemsPlayer);

            bool contentActivePlayerAnimal = RefreshAnimals(playerOrganization, WarehouseResourceMode.Nothing, categoryItemsPlayer, true, true);

            bool contentActiveRightPage = contentActivePlayer || contentActivePlayerAnimal;

            mainActionTooltip.variants[0].key = "UI_howToBuy";

            actionFeedback.gameObject.SetActive(false);
            leftPageItemsAdjustment += actionFeedbackTransform.sizeDelta.y + leftPageLayoutGroup.spacing;

            leftPageTitle.text = LocalizationManager.GetUIText("UI_warehouseBuy");

            leftPageAmountLabel.text = LocalizationManager.GetUIText("UI_AvailableForPurchase");

            // The error text is cleared, and each failing condition below sets it. Content
            // visibility then follows whether any error was set.
            leftPageContentError.text = "";

            if(selectedWorldOrganization != null)
            {
                // Caravan arrival and departure states are checked before the storefront, so a
                // caravan in those states reports that state instead of "not selling".
                if (selectedWorldOrganization.baseOrganization.IsCaravanFamily() && selectedWorldOrganization?.activeOrganization.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Arrival)
                {
                    leftPageContentError.text = LocalizationManager.GetUIText("UI_warehouseCaravanArriving");
                }
                else if(selectedWorldOrganization.baseOrganization.IsCaravanFamily() && selectedWorldOrganization?.activeOrganization.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Leaving)
                {
                    leftPageContentError.text = LocalizationManager.GetUIText("UI_warehouseCaravanLeaving");
                }
                else if(selectedOrganizationStorefront == null || !selectedOrganizationStorefront.IsOpen())
                {
                    leftPageContentError.text = LocalizationManager.GetUIText("UI_warehouseFamilyNotSelling");
                }
                else if (!contentActiveLeftPage)
                {
                    leftPageContentError.text = LocalizationManager.GetUIText("UI_noResourcesToSell");
                }
            }


            // With no organization selected no error is set, but the content still stays hidden.
            leftPageContentParentTransform.gameObject.SetActive(selectedWorldOrganization != null && leftPageContentError.text == "");
            leftPageContentError.gameObject.SetActive(leftPageContentError.text != "");

            rightPageTitle.text = LocalizationManager.GetUIText("UI_warehouseYourResources");
            rightPageContentParentTransform.gameObject.SetActive(contentActiveRightPage);
            rightPageContentError.gameObject.SetActive(!contentActiveRightPage);
            rightPageContentError.text = LocalizationManager.GetUIText("UI_warehouseNoResourcesPlayer");
        }

        // On Send, RefreshDeliveryContent sets interactivity from the delivery's progress, so this
        // blanket enable would override it.
        if (activeTab != FinancesTabName.Send)
        {
            foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsPlayer)
            {
                keyValuePair.Value.ToggleInteractibility(true);
            }
        }

        // Height is rebuilt from the stored base each time. For example, a base of 400 plus a
        // hidden 40-high label and 10 spacing gives 450, no matter how many refreshes have run.
        leftPageContentParentTransform.sizeDelta = new Vector2(leftPageContentParentTransform.sizeDelta.x, minLeftPageContentHeight + leftPageItemsAdjustment);

        // Market presence depends on the rows created above, so it runs last.
        if (selectedWorldOrganization != null)
        {
            OnOrganizationMarketUpdated();
        }
    }

    /// <summary>
    /// Sets which filter toggles exist for the tab and rebuilds the dropdown and its parallel list
    /// from the world organization database for the current filter. It also decides whether the
    /// dropdown and the report button can be used.
    /// </summary>
    private void RefreshSelectOrganizationSection()
    {
        // Send shows only the nobles and royalty toggles, Purchase also shows caravans, and the
        // remaining tabs show peasants, artisans and clergy.
        peasantsToggle.gameObject.SetActive(activeTab != FinancesTabName.Send);
        artisansToggle.gameObject.SetActive(activeTab != FinancesTabName.Send);
        caravansToggle.gameObject.SetActive(activeTab == FinancesTabName.Purchase);
        clergyToggle.gameObject.SetActive(activeTab != FinancesTabName.Send);
        noblesToggle.gameObject.SetActive(activeTab == FinancesTabName.Send);
        royaltyToggle.gameObject.SetActive(activeTab == FinancesTabName.Send);

        // The clergy filter is usable only while the world clergy family has members.
        // OnWorldNPCDeathWithoutFamily also turns it off when the last member dies.
        clergyToggle.interactable = ClergyManager.instance.GetWorldClergyFamily().GetMembers().Count > 0;

        // A new list is created and the options are cleared together, so the dropdown indices and
        // the list indices start aligned.
        organizationsInDropdown = new List<WorldOrganization>();
        organizationSelectionDropdown.ClearOptions();
        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
        List<WorldOrganization> allWorldOrganizations = null;
        if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Nobles)
        {
            allWorldOrganizations = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse, false);
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Caravans)
        {
            allWorldOrganizations = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.Caravan, true);
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Artisans)
        {
            allWorldOrganizations = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessofType(SocialClassType.Artisan, true);
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Peasants)
        {
            allWorldOrganizations = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessofType(SocialClassType.Peasant, true);
        }

        // Clergy and Royalty set no source list, so their dropdown stays empty and Refresh selects
        // their fixed organizations instead.
        if(allWorldOrganizations != null)
        {
            foreach(WorldOrganization wo in allWorldOrganizations)
            {
                dropdownOptions.Add(new TMP_Dropdown.OptionData(GetFamilyDropdownText(wo), NPCManager.instance.GetProfessionIcon(wo.GetFamilyProfession())));
                organizationsInDropdown.Add(wo);
            }
        }

        organizationSelectionDropdown.AddOptions(dropdownOptions);
        bool dropdownActive = dropdownOptions.Count > 0;

        // Nobles and Royalty get no error text, so an empty noble list shows an empty label.
        organizationSelectionError.text = "";
        if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Caravans)
        {
            organizationSelectionError.text = LocalizationManager.GetUIText("UI_warehouseNoCaravans");
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Peasants)
        {
            organizationSelectionError.text = LocalizationManager.GetUIText("UI_warehouseNoPeasantFamilies");
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Artisans)
        {
            organizationSelectionError.text = LocalizationManager.GetUIText("UI_warehouseNoArtisanFamilies");
        }
        else if (selectedOrganizationTypeFilter == FinanceBookFamilyType.Clergy)
        {
            organizationSelectionError.text = LocalizationManager.GetUIText("UI_clergyDoesNotOperateWithFamilies");
        }

        organizationSelectionError.gameObject.SetActive(!dropdownActive);
        // The dropdown needs options and is never usable for Clergy or Royalty. The report button
        // also needs options and is turned off for caravans, royalty and nobles.
        organizationSelectionDropdown.interactable = dropdownActive && selectedOrganizationTypeFilter != FinanceBookFamilyType.Clergy && selectedOrganizationTypeFilter != FinanceBookFamilyType.Royalty;
        whatTheyNeedButton.interactable = dropdownActive && selectedOrganizationTypeFilter != FinanceBookFamilyType.Caravans && selectedOrganizationTypeFilter != FinanceBookFamilyType.Royalty && selectedOrganizationTypeFilter != FinanceBookFamilyType.Nobles;
    }

    /// <summary>
    /// Dropdown label for an organization. Only on the Purchase tab a suffix is added: caravans get
    /// their localized caravan state in brackets, and other families get a localized selling or not
    /// selling note based on their storefront.
    /// </summary>
    private string GetFamilyDropdownText(WorldOrganization worldOrganization)
    {
        string default_text = worldOrganization.GetOrganizationName();

        if (activeTab == FinancesTabName.Purchase)
        {
            if (worldOrganization.baseOrganization.IsCaravanFamily())
            {
                return default_text + " (" + LocalizationManager.GetDisplayName(worldOrganization.activeOrganization.caravanFamilyState) + ")";
            }
            else
            {
                StructureBehavior.StoreBehavior store = worldOrganization.activeOrganization.GetOwnedStorefront();
                if (store != null && store.IsOpen())
                {
                    return default_text + " (" + LocalizationManager.GetUIText("UI_familySelling") + ")";
                }
                else
                {
                    return default_text + " (" + LocalizationManager.GetUIText("UI_familyNotSelling") + ")";
                }
            }
        }
        else
        {
            return default_text;
        }
    }

    /// <summary>
    /// Builds one category item per ResourceType except Undefined. Money is created first so it is
    /// the first child, and the other types follow in enum declaration order.
    /// </summary>
    private Dictionary<ResourceType, UIWarehouseResourceCategoryItem> GenerateContentStructure(RectTransform content)
    {
        Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems = new Dictionary<ResourceType, UIWarehouseResourceCategoryItem>();
        CreateContentStructureResourceCategory(categoryItems, content, ResourceType.Money);
        foreach (ResourceType type in System.Enum.GetValues(typeof(ResourceType)))
        {
            if (type == ResourceType.Money || type == ResourceType.Undefined)
            {
                continue;
            }
            else
            {
                CreateContentStructureResourceCategory(categoryItems, content, type);
            }
        }

        return categoryItems;
    }

    //Create a single element of the resource structure!
    private void CreateContentStructureResourceCategory(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, RectTransform content, ResourceType type)
    {
        GameObject newObject = Instantiate(resourceCategoryVerticalItem.gameObject, content);
        UIWarehouseResourceCategoryItem resourceCategoryItem = newObject.GetComponent<UIWarehouseResourceCategoryItem>();
        resourceCategoryItem.Init(type);

        switch (type)
        {
            case ResourceType.Animal:
            case ResourceType.AnimalCorpse:
                break;
            default:
                List<ResourceName> resourceNames = null;
                if(type == ResourceType.Money)
                {
                    resourceNames = EconomyManager.instance.GetCurrencyResourceNames();
                }
                else
                {
                    resourceNames = EconomyManager.instance.GetResourceNamesOfResourceType(type, true);
                }

                foreach (ResourceName resName in resourceNames)
                {
                    // Special storage resources removed on trash piles never get a row. This
                    // matches the zero that the free-amount delegates return for them.
                    if(resName != ResourceName.Undefined && !EconomyManager.instance.GetResourceDefinition(resName).specialStorageResourceWithRemoveOnTrashpile)
                    {
                        resourceCategoryItem.CreateResource(resName);
                    }
                }
                break;
        }

        // Dictionary.Add throws on a duplicate key, so each type may be created only once per
        // page; the loop above skips Money for this reason.
        categoryItems.Add(type, resourceCategoryItem);
    }
    /// <summary>
    /// Sets the toggles without notify so no filter handler runs. The callers are Init and Refresh,
    /// and a handler here would start another Refresh.
    /// </summary>
    private void SwitchFamilyTypeToggle(FinanceBookFamilyType type)
    {
        peasantsToggle.SetIsOnWithoutNotify(type == FinanceBookFamilyType.Peasants);
        artisansToggle.SetIsOnWithoutNotify(type == FinanceBookFamilyType.Artisans);
        clergyToggle.SetIsOnWithoutNotify(type == FinanceBookFamilyType.Clergy);
        caravansToggle.SetIsOnWithoutNotify(type == FinanceBookFamilyType.Caravans);
        noblesToggle.SetIsOnWithoutNotify(type == FinanceBookFamilyType.Nobles);
        royaltyToggle.SetIsOnWithoutNotify(type == FinanceBookFamilyType.Royalty);
    }

    /// <summary>
    /// Adds a row for an animal that appeared in an inventory while the pages are shown. A living
    /// animal goes to the Animal category and a corpse to AnimalCorpse. Send ignores animals,
    /// matching Refresh.
    /// </summary>
    private void AddBaseAnimalToOrganizationInventory(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, BaseAnimal animal)
    {
        if (activeTab == FinancesTabName.Send)
        {
            return;
        }

        if (categoryItems != null)
        {
            if (animal.activeAnimal != null)
            {
                categoryItems[ResourceType.Animal].CreateAnimal(animal);
            }
            else
            {
                categoryItems[ResourceType.AnimalCorpse].CreateAnimal(animal);
            }

            // The dictionary is matched by reference to the left or right page, so the right
            // page's error hides and its content shows once a row exists.
            if (categoryItemsLeft == categoryItems)
            {
                leftPageContentError.gameObject.SetActive(false);
                leftPageContentParentTransform.gameObject.SetActive(true);
            }
            else if (categoryItemsRight == categoryItems)
            {
                rightPageContentError.gameObject.SetActive(false);
                rightPageContentParentTransform.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Removes the animal from both categories, since the caller does not say whether it was alive.
    /// When no category has active items left, the page's error shows instead of its content.
    /// </summary>
    private void RemoveBaseAnimalFromOrganizationInventory(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, BaseAnimal animal)
    {
        if (activeTab == FinancesTabName.Send)
        {
            return;
        }

        if (categoryItems != null)
        {
            categoryItems[ResourceType.Animal].RemoveAnimal(animal);
            categoryItems[ResourceType.AnimalCorpse].RemoveAnimal(animal);

            bool contentActive = false;
            foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItems)
            {
                if (keyValuePair.Value.HasActiveItems())
                {
                    contentActive = true;
                    break;
                }
            }

            if (!contentActive)
            {
                if (categoryItemsLeft == categoryItems)
                {
                    leftPageContentError.gameObject.SetActive(true);
                    leftPageContentParentTransform.gameObject.SetActive(false);
                }
                else if (categoryItemsRight == categoryItems)
                {
                    rightPageContentError.gameObject.SetActive(true);
                    rightPageContentParentTransform.gameObject.SetActive(false);
                }
            }
        }
    }

    //This is a generic refresh function that is called whenever tab or selected organization changes. It creates all the UI elements that have to be used in the current context.
    private bool RefreshAnimals(ActiveOrganization activeOrganization, WarehouseResourceMode mode, Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, bool includeNonSoldAnimals, bool includeSoldAnimals)
    {
        if (activeOrganization == null)
        {
            return false;
        }
        categoryItems[ResourceType.Animal].SetResourceMode(mode);
        categoryItems[ResourceType.AnimalCorpse].SetResourceMode(mode);
        bool contentActive = false;

        categoryItems[ResourceType.Animal].ResetCategoryContent();
        categoryItems[ResourceType.AnimalCorpse].ResetCategoryContent();
        List<ActiveAnimal> activeAnimals = activeOrganization.GetActiveFamilyAnimals(AnimalName.Undefined);
        foreach (ActiveAnimal activeAnimal in activeAnimals)
        {
            if (AddAnimalToOrganization(categoryItems, activeAnimal, includeSoldAnimals, includeNonSoldAnimals))
            {
                contentActive = true;
            }
        }

        // Moves the corpse category to the end of its page so corpses are listed below the other
        // categories.
        categoryItems[ResourceType.AnimalCorpse].gameObject.transform.SetAsLastSibling();
        foreach (KeyValuePair<AnimalName, List<Corpse>> keyvalue in activeOrganization.animalCorpsesDict)
        {
            foreach (Corpse corpse in keyvalue.Value)
            {
                if (AddAnimalCorpseToOrganization(categoryItems, corpse, includeSoldAnimals, includeNonSoldAnimals))
                {
                    contentActive = true;
                }
            }
        }

        return contentActive;
    }

    /// <summary>
    /// Shows the custom delivery's status and contents on the Send tab and locks editing once the
    /// delivery is in progress. It returns true when any delivered amount is above zero.
    /// </summary>
    private bool RefreshDeliveryContent()
    {
        // With no delivery, every player category becomes editable again and the caller shows the
        // empty delivery message.
        if(selectedCustomDelivery == null)
        {
            foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsPlayer)
            {
                keyValuePair.Value.ToggleInteractibility(true);
            }

            return false;
        }

        bool isFull = false;
        bool isAssigned = selectedCustomDelivery.reservedSite != null;
        bool isInProgress = selectedCustomDelivery.deliveryHolder != null;

        deliveredValueParent.gameObject.SetActive(true);
        deliveryStatusParent.gameObject.SetActive(true);

        // In progress takes priority over assigned to a loading site. With neither, the label is
        // hidden.
        deliverDeliveredLabel.gameObject.SetActive(isInProgress || isAssigned);
        if (isInProgress)
        {
            deliverDeliveredLabel.text = LocalizationManager.GetUIText("UI_DeliveryInProgress");
        }
        else if (isAssigned)
        {
            deliverDeliveredLabel.text = LocalizationManager.GetUIText("UI_AssignedToLoadingSite");
        }

        freeLoadingSitesLabel.gameObject.SetActive(true);
        // Shown as free over total loading sites of the ruling organization, for example 2/5.
        freeLoadingSitesLabel.text = LocalizationManager.GetUIText("UI_FreeLoadingSites") + " " + PlayerManager.instance.GetActiveRulingOrganization().GetAmountOfFreeLoadingSites().ToString() + "/" + PlayerManager.instance.GetActiveRulingOrganization().loadingSites.Count.ToString();

        currentlyDeliveredValue.SetMoney(selectedCustomDelivery.CalculateDeliveryValue());

        // On the player side, animal categories are hidden and the other categories are locked
        // while the delivery is in progress.
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsPlayer)
        {
            if (keyValuePair.Key == ResourceType.Animal || keyValuePair.Key == ResourceType.AnimalCorpse)
            {
                keyValuePair.Value.ToggleVisibility(false);
            }
            else
            {
                keyValuePair.Value.ToggleInteractibility(!isInProgress);
            }
        }
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsOrganization)
        {
            keyValuePair.Value.ToggleVisibility(true);
            // Delivery rows are in Remove mode so resources can be taken back out, and they become
            // display only once the delivery is in progress.
            keyValuePair.Value.SetResourceMode(isInProgress ? WarehouseResourceMode.Nothing : WarehouseResourceMode.Remove);

            if (keyValuePair.Key == ResourceType.Money)
            {
                int deliveredAmount = 0;
                if (selectedCustomDelivery.deliveredResources.ContainsKey(ResourceName.Money))
                {
                    deliveredAmount = selectedCustomDelivery.deliveredResources[ResourceName.Money];
                }

                keyValuePair.Value.SetResourceAmount(ResourceName.Money, deliveredAmount, false);
                if(deliveredAmount > 0)
                {
                    isFull = true;
                }
            }
            else if(keyValuePair.Key == ResourceType.Animal || keyValuePair.Key == ResourceType.AnimalCorpse)
            {
                keyValuePair.Value.ToggleVisibility(false);
                foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> keyvalue in keyValuePair.Value.GetAnimalItems())
                {
                    keyvalue.Value.ToggleTutorialGlow(false);
                }
            }
            else
            {
                // Every row gets the delivery's amount for it or 0, which also clears amounts of
                // resources removed from the delivery.
                foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> resourceEntry in keyValuePair.Value.GetCategoryResourceItems())
                {
                    int deliveredAmount = 0;
                    if (selectedCustomDelivery.deliveredResources.ContainsKey(resourceEntry.Key))
                    {
                        deliveredAmount = selectedCustomDelivery.deliveredResources[resourceEntry.Key];
                    }
                    keyValuePair.Value.SetResourceAmount(resourceEntry.Key, deliveredAmount, false);

                    if(deliveredAmount > 0)
                    {
                        isFull = true;
                    }

                    resourceEntry.Value.ToggleTutorialGlow(false);
                }
            }
        }

        return isFull;
    }

    /// <summary>
    /// Fills each category row with a free amount from the FreeAmount delegate and a contracted
    /// amount from the ContractedAmount delegate. It then sets the mode and tutorial glow and
    /// returns whether any row has a free or contracted amount above zero. A null inventory returns
    /// false and leaves the rows untouched.
    /// </summary>
    private bool RefreshInventory(IInventoryView inventory, ActiveOrganization contractOwner, ActiveOrganization contractTarget, GetFreeAmountForResource FreeAmount, GetContractedAmountForResource ContractedAmount, WarehouseResourceMode mode, Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems)
    {
        if (inventory == null)
        {
            return false;
        }

        bool contentActive = false;
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItems)
        {
            keyValuePair.Value.ToggleVisibility(true);
            keyValuePair.Value.SetResourceMode(mode);

            if (keyValuePair.Key == ResourceType.Money)
            {
                // Only ResourceName.Money is filled in the Money category, and money rows never
                // get tutorial glow.
                int originalAmount = FreeAmount(ResourceName.Money, inventory);
                keyValuePair.Value.SetResourceAmount(ResourceName.Money, originalAmount);

                int contractAmount;
                // A contracted amount needs the delegate and both organizations. Callers pass null
                // for display-only pages, which gives 0 there.
                if (ContractedAmount != null && contractOwner != null && contractTarget != null)
                {
                    contractAmount = ContractedAmount(ResourceName.Money, contractOwner, contractTarget);
                }
                else
                {
                    contractAmount = 0;
                }
                keyValuePair.Value.SetResourceAmount(ResourceName.Money, contractAmount, true);

                if (originalAmount > 0 || contractAmount > 0)
                {
                    contentActive = true;
                }
            }
            else
            {
                foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> resourceEntry in keyValuePair.Value.GetCategoryResourceItems())
                {
                    int resourceAmount = FreeAmount(resourceEntry.Key, inventory);
                    keyValuePair.Value.SetResourceAmount(resourceEntry.Key, resourceAmount);

                    int contractAmount;
                    if (ContractedAmount != null && contractOwner != null && contractTarget != null)
                    {
                        contractAmount = ContractedAmount(resourceEntry.Key, contractOwner, contractTarget);
                    }
                    else
                    {
                        contractAmount = 0;
                    }
                    keyValuePair.Value.SetResourceAmount(resourceEntry.Key, contractAmount, true);

                    if (resourceAmount > 0 || contractAmount > 0)
                    {
                        contentActive = true;
                    }

                    // A resource linked to the current tutorial glows only while the tutorial's
                    // action matches this page's mode: donate, seize or buy. All other rows have
                    // their glow cleared.
                    if(TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithResource(resourceEntry.Key))
                    {
                        resourceEntry.Value.ToggleTutorialGlow((mode == WarehouseResourceMode.Donate && TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.DonateResources)) || (mode == WarehouseResourceMode.Seize && TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SeizeResources)) ||(mode == WarehouseResourceMode.Buy && TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.BuyResources)));
                    }
                    else
                    {
                        resourceEntry.Value.ToggleTutorialGlow(false);
                    }
                }
            }
        }

        return contentActive;
    }

    /// <summary>
    /// Adds a delta to a row found through the resource's type. Resources whose type has no
    /// category are ignored.
    /// </summary>
    private void AccumulateResource(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, ResourceName resName, int amount)
    {
        if (categoryItems == null)
        {
            return;
        }
        ResourceType resType = EconomyManager.instance.GetResourceType(resName);
        if (categoryItems.ContainsKey(resType))
        {
            categoryItems[resType].AddResourceAmount(resName, amount);
        }
    }

    /// <summary>
    /// Subtracts a delta from a row found through the resource's type, the counterpart of
    /// AccumulateResource.
    /// </summary>
    private void DecreaseResource(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, ResourceName resName, int amount)
    {
        if (categoryItems == null)
        {
            return;
        }
        ResourceType resType = EconomyManager.instance.GetResourceType(resName);
        if (categoryItems.ContainsKey(resType))
        {
            categoryItems[resType].RemoveResourceAmount(resName, amount);
        }
    }

    /// <summary>
    /// Sets an absolute free or contracted amount. Purchase uses it because buyable amounts are
    /// recomputed instead of adjusted by deltas.
    /// </summary>
    private void SetResource(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, ResourceName resName, int amount, bool isContracted)
    {
        if (categoryItems == null)
        {
            return;
        }
        ResourceType resType = EconomyManager.instance.GetResourceType(resName);
        if (categoryItems.ContainsKey(resType))
        {
            categoryItems[resType].SetResourceAmount(resName, amount, isContracted);
        }
    }

    /// <summary>
    /// Adds a corpse row when its sold status is included. For example, Purchase passes
    /// includeNonSoldAnimals false, so only corpses sold as animal corpses appear.
    /// </summary>
    public bool AddAnimalCorpseToOrganization(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, Corpse item, bool includeSoldAnimals, bool includeNonSoldAnimals)
    {
        bool isSold = item.IsSoldAsAnimalCorpse();
        if ((isSold && includeSoldAnimals) || (!isSold && includeNonSoldAnimals))
        {
            categoryItems[ResourceType.AnimalCorpse].CreateAnimal(item.mortalBase as BaseAnimal);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same filter for living animals, using whether the animal is currently sold for any purpose.
    /// </summary>
    public bool AddAnimalToOrganization(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, ActiveAnimal item, bool includeSoldAnimals, bool includeNonSoldAnimals)
    {
        bool isSold = item.IsCurrentlySoldForAnyPurpose();
        if ((isSold && includeSoldAnimals) || (!isSold && includeNonSoldAnimals))
        {
            categoryItems[ResourceType.Animal].CreateAnimal(item.baseAnimal);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Subscribes to world, market, player inventory, delivery-contract, delivery and player animal
    /// events, which OnTabClose removes in the same set. It then shows the tab and hints with
    /// tutorial glow at the tab the running tutorial needs.
    /// </summary>
    public void Open()
    {
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(OnWorldNPCDeathWithoutFamily);
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnNPCFamilyControllerChange);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnActiveOrganizationOwnerChangedOrRemoved);
        MarketManager.instance.OnStoreHasBeenOpenedEvent.AddListener(OnStoreOpenedOrClosed);
        MarketManager.instance.OnStoreHasBeenClosedEvent.AddListener(OnStoreOpenedOrClosed);

        playerInventory.GetOnResourcesAddedEvent().AddListener(OnPlayerInventoryResourcesAdded);
        playerInventory.GetOnResourcesReservedEvent().AddListener(OnPlayerInventoryResourcesReserved);
        playerInventory.GetOnResourcesFreedEvent().AddListener(OnPlayerInventoryResourcesFreed);

        playerOrganization.organizationDeliveryContractsCreated.AddListener(OnOrganizationDeliveryContractsCreated);
        playerOrganization.organizationDeliveryContractsRemoved.AddListener(OnOrganizationDeliveryContractsRemoved);

        playerOrganization.worldOrganization.onActiveDeliveryChange.AddListener(OnDeliveryChanged);

        ActiveOrganization playerOrg = PlayerManager.instance.GetActiveRulingOrganization();
        playerOrg.onActiveAnimalAddedToOrganization.AddListener(OnPlayerActiveAnimalAdded);
        playerOrg.onActiveAnimalRemovedFromOrganization.AddListener(OnPlayerActiveAnimalRemoved);
        playerOrg.onActiveAnimalHourUpdated.AddListener(OnPlayerActiveAnimalChanged);
        playerOrg.onAnimalCorpseAddedToOrganization.AddListener(OnPlayerAnimalCorpseAdded);
        playerOrg.onAnimalCorpseRemovedFromOrganization.AddListener(OnPlayerAnimalCorpseRemoved);

        // Activates the object only while the book is open. The book's active tab is set in either
        // case.
        if (financeBook.bookopened)
        {
            gameObject.SetActive(true);
        }
        financeBook.SetActiveTab(this);

        // Only the first matching tutorial glows. Donate, seize and buy skip the glow when their
        // own tab is already active.
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.DonateResources) && activeTab != FinancesTabName.Donate)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceGrantTab, GlowSequenceID.DonateResources);
        }
        else if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SeizeResources) && activeTab != FinancesTabName.Seize)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceSeizeTab, GlowSequenceID.SeizeResources);
        }
        else if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.BuyResources) && activeTab != FinancesTabName.Purchase)
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceBuyTab, GlowSequenceID.BuyResources);
        }
        else if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SellForFree))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceTradeTab, GlowSequenceID.SellForFree);
        }
        else if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SellOnMarket))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FinanceTradeTab, GlowSequenceID.SellOnMarket);
        }
    }

    /// <summary>
    /// Only leaving for the Trade tab closes this tab and drops its subscriptions; switching
    /// between the warehouse tabs keeps them. It always returns true.
    /// </summary>
    public bool OnTabSwitch(IUITabItem toTabItem)
    {
        if((toTabItem as UIFinancesBookTabItem).tabName == FinancesTabName.Trade)
        {
            return OnTabClose();
        }
        return true;
    }

    /// <summary>
    /// Hides the tab and deselects the organization, which removes the organization listeners
    /// through SelectOrganization. It then removes the listeners Open added.
    /// </summary>
    public bool OnTabClose()
    {
        gameObject.SetActive(false);

        SelectOrganization(null);

        NPCManager.instance.OnWorldNPCDeathWithoutFamily.RemoveListener(OnWorldNPCDeathWithoutFamily);
        NPCManager.instance.OnWorldOrganizationOwnerChanged.RemoveListener(OnNPCFamilyControllerChange);
        NPCManager.instance.OnActiveOrganizationRemoved.RemoveListener(OnActiveOrganizationOwnerChangedOrRemoved);
        MarketManager.instance.OnStoreHasBeenOpenedEvent.RemoveListener(OnStoreOpenedOrClosed);
        MarketManager.instance.OnStoreHasBeenClosedEvent.RemoveListener(OnStoreOpenedOrClosed);

        playerInventory.GetOnResourcesAddedEvent().RemoveListener(OnPlayerInventoryResourcesAdded);
        playerInventory.GetOnResourcesReservedEvent().RemoveListener(OnPlayerInventoryResourcesReserved);
        playerInventory.GetOnResourcesFreedEvent().RemoveListener(OnPlayerInventoryResourcesFreed);

        playerOrganization.organizationDeliveryContractsCreated.RemoveListener(OnOrganizationDeliveryContractsCreated);
        playerOrganization.organizationDeliveryContractsRemoved.RemoveListener(OnOrganizationDeliveryContractsRemoved);

        playerOrganization.worldOrganization.onActiveDeliveryChange.RemoveListener(OnDeliveryChanged);

        ActiveOrganization playerOrg = PlayerManager.instance.GetActiveRulingOrganization();
        playerOrg.onActiveAnimalAddedToOrganization.RemoveListener(OnPlayerActiveAnimalAdded);
        playerOrg.onActiveAnimalRemovedFromOrganization.RemoveListener(OnPlayerActiveAnimalRemoved);
        playerOrg.onActiveAnimalHourUpdated.RemoveListener(OnPlayerActiveAnimalChanged);
        playerOrg.onAnimalCorpseAddedToOrganization.RemoveListener(OnPlayerAnimalCorpseAdded);
        playerOrg.onAnimalCorpseRemovedFromOrganization.RemoveListener(OnPlayerAnimalCorpseRemoved);

        return true;
    }

    /// <summary>
    /// Chooses the clergy feedback by donation rating: below 0.25 is below threshold, from 0.25 up
    /// to but not including 1 means others give more, and 1 or more is above. For example, 0.5
    /// shows the others-better text. For a non-clergy selection the text is left unchanged.
    /// </summary>
    public void UpdateClergyStatusLabel()
    {
        if (selectedWorldOrganization != null && selectedWorldOrganization.IsClergyOrganization())
        {
            float playerDonationWeight = ClergyManager.instance.GetPlayerDonationRating();
            if (playerDonationWeight < 0.25f)
            {
                actionFeedback.text = LocalizationManager.GetUIText("UI_clergyDonationFeedback_belowThresholdShort");
            }
            else if (playerDonationWeight < 1)
            {
                actionFeedback.text = LocalizationManager.GetUIText("UI_clergyDonationFeedback_othersBetterShort");
            }
            else
            {
                actionFeedback.text = LocalizationManager.GetUIText("UI_clergyDonationFeedback_aboveThresholdShort");
            }
        }
    }

    /// <summary>
    /// Donates through the ruling organization and uses the amount actually donated. It adds that
    /// amount to the receiver's donation totals, fires the donation event, adds a buff and deducts
    /// the amount from the receiver's purchase list.
    /// </summary>
    public void DonateResources(ResourceName resName, int amount)
    {
        if (selectedWorldOrganization != null)
        {
            int amountDonated = PlayerManager.instance.GetActiveRulingOrganization().DonateToOtherFamily(resName, amount, selectedWorldOrganization.activeOrganization, true, true);

            // A donation of 0 stops here, so totals, events and buffs are never recorded for
            // nothing.
            if (amountDonated == 0)
            {
                return;
            }

            NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.GrantingResources);

            if (selectedWorldOrganization.activeOrganization.totalyReceivedDonations.ContainsKey(resName))
            {
                selectedWorldOrganization.activeOrganization.totalyReceivedDonations[resName] += amountDonated;
            }
            else
            {
                selectedWorldOrganization.activeOrganization.totalyReceivedDonations.Add(resName, amountDonated);
            }

            EconomyManager.instance.resourceDonatedEvent.Invoke(resName, amountDonated, selectedWorldOrganization.activeOrganization);

            selectedWorldOrganization.activeOrganization.AddDonationBuff(resName, amountDonated);

            ActiveOrganization activeOrganization = selectedWorldOrganization.activeOrganization;
            List<ResourceCostTuple> donationResources = new List<ResourceCostTuple>();
            donationResources.Add(new ResourceCostTuple(resName, amountDonated));
            activeOrganization.DeductResourcesFromPurchaseListByDonation(donationResources);

            if (selectedWorldOrganization.IsClergyOrganization())
            {
                UpdateClergyStatusLabel();
            }
        }
    }

    /// <summary>
    /// Adds an amount to the custom delivery, creating the delivery on first use and registering it
    /// with the player's world organization. Sending 5 of a resource twice leaves 10 in the
    /// delivery.
    /// </summary>
    public void SendResources(ResourceName resName, int amount)
    {
        if(selectedCustomDelivery == null)
        {
            selectedCustomDelivery = EconomyManager.instance.deliveryFactory.CreateNewDelivery(playerOrganization.worldOrganization, selectedWorldOrganization);
            playerOrganization.worldOrganization.AddActiveDelivery(selectedCustomDelivery);
        }

        if (selectedCustomDelivery.deliveredResources.ContainsKey(resName))
        {
            selectedCustomDelivery.deliveredResources[resName] += amount;
        }
        else
        {
            selectedCustomDelivery.deliveredResources.Add(resName, amount);
        }

        // The delivery now has content, so the right page shows it before RefreshDeliveryContent
        // fills in the amounts.
        rightPageContentParentTransform.gameObject.SetActive(true);
        rightPageContentError.gameObject.SetActive(false);
        RefreshDeliveryContent();
    }
    

    /// <summary>
    /// Takes an amount back out of the delivery. The result never goes below zero: with 3 stored
    /// and 5 requested, 3 are removed and the entry is deleted.
    /// </summary>
    public void RemoveResourceFromDelivery(ResourceName resName, int amount)
    {
        if(selectedCustomDelivery != null && selectedCustomDelivery.deliveredResources.ContainsKey(resName))
        {
            selectedCustomDelivery.deliveredResources[resName] -= Mathf.Min(selectedCustomDelivery.deliveredResources[resName], amount);
            if(selectedCustomDelivery.deliveredResources[resName] == 0)
            {
                selectedCustomDelivery.deliveredResources.Remove(resName);
            }

            // An emptied delivery is marked for destruction and forgotten, and the right page
            // falls back to its empty message.
            if(selectedCustomDelivery.deliveredResources.Count == 0)
            {
                EconomyManager.instance.deliveryDB.MarkItemToBeDestroyed(selectedCustomDelivery);
                selectedCustomDelivery = null;
                rightPageContentParentTransform.gameObject.SetActive(false);
                rightPageContentError.gameObject.SetActive(true);
                return;
            }

            RefreshDeliveryContent();
        }
    }

    /// <summary>
    /// Reacts only on the Send tab to the selected delivery. A destroyed delivery triggers a full
    /// Refresh, which looks up the receiver's delivery again. Any other change only redraws the
    /// delivery pages.
    /// </summary>
    public void OnDeliveryChanged(Delivery delivery)
    {
        if(activeTab == FinancesTabName.Send && delivery == selectedCustomDelivery)
        {
            if (delivery.markedForDestruction)
            {
                Refresh();
            }
            else
            {
                RefreshDeliveryContent();
            }
        }
    }

    /// <summary>
    /// Seizes at most what remains after earlier collection: min(free amount minus amount already
    /// in the player's collection contract with the organization, requested amount). For example,
    /// free 20, collected 15 and requested 10 seizes 5. A result of 0 or less does nothing.
    /// </summary>
    public void SeizeResources(ResourceName resName, int amount)
    {
        if (selectedWorldOrganization != null)
        {
            int available = selectedWorldOrganization.activeOrganization.inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(resName);

            PlayerManager.instance.GetActiveRulingOrganization().collectionContracts.TryGetValue(selectedWorldOrganization.activeOrganization, out CollectionContract collectionContract);
            int alreadyCollected = 0;
            if (collectionContract != null)
            {
                collectionContract.collectionResources.TryGetValue(resName, out alreadyCollected);
            }

            int amountSeized = Mathf.Min(available - alreadyCollected, amount);
            if (amountSeized > 0)
            {
                Dictionary<ResourceName, int> newResources = new Dictionary<ResourceName, int>();
                newResources.Add(resName, amountSeized);

                PlayerManager.instance.GetActiveRulingOrganization().CreateCollectionContract(selectedWorldOrganization.activeOrganization, newResources);
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.SeizingResources);

                if (selectedWorldOrganization.activeOrganization.totalyReceivedSeizures.ContainsKey(resName))
                {
                    selectedWorldOrganization.activeOrganization.totalyReceivedSeizures[resName] += amountSeized;
                }
                else
                {
                    selectedWorldOrganization.activeOrganization.totalyReceivedSeizures.Add(resName, amountSeized);
                }

                EconomyManager.instance.resourceSeizedEvent.Invoke(resName, amountSeized, selectedWorldOrganization.activeOrganization);

                selectedWorldOrganization.activeOrganization.AddSeizureBuff(resName, amountSeized);
            }
        }
    }
    /// <summary>
    /// Caravan purchases are flagged by the current filter rather than by the organization's own
    /// type.
    /// </summary>
    public void BuyResources(ResourceName resName, int amount)
    {
        if (selectedWorldOrganization != null)
        {
            MarketManager.instance.RulerBuyResources(selectedWorldOrganization.activeOrganization, selectedOrganizationStorefront, resName, amount, selectedOrganizationTypeFilter == FinanceBookFamilyType.Caravans, false);
        }
    }

    public void BuyAnimal(BaseAnimal baseAnimal)
    {
        if(selectedWorldOrganization != null)
        {
            MarketManager.instance.RulerBuyAnimal(selectedWorldOrganization.activeOrganization, baseAnimal, selectedOrganizationTypeFilter == FinanceBookFamilyType.Caravans);
        }
    }
    /// <summary>
    /// Moves the animal from the ruling organization to the selected one, then records a donation
    /// buff for it.
    /// </summary>
    public void DonateAnimal(BaseAnimal baseAnimal)
    {
        if (selectedWorldOrganization != null)
        {
            MarketManager.instance.TransferAnimalBetweenFamilies(baseAnimal, PlayerManager.instance.GetActiveRulingOrganization(), selectedWorldOrganization.activeOrganization, false);
            selectedWorldOrganization.activeOrganization.AddDonationBuff(baseAnimal);
        }
    }
    /// <summary>
    /// Moves the animal from the selected organization to the ruling one, then records a seizure
    /// buff for it.
    /// </summary>
    public void SeizeAnimal(BaseAnimal baseAnimal)
    {
        if (selectedWorldOrganization != null)
        {
            MarketManager.instance.TransferAnimalBetweenFamilies(baseAnimal, selectedWorldOrganization.activeOrganization, PlayerManager.instance.GetActiveRulingOrganization(), false);
            selectedWorldOrganization.activeOrganization.AddSeizureBuff(baseAnimal);
        }
    }

    /// <summary>
    /// Recomputes the buy and sell indicators for both resource rows and animal rows.
    /// </summary>
    public void UpdateMarketPresence()
    {
        UpdateResourceMarketPresence();
        UpdateAnimalMarketPresence();
    }
    /// <summary>
    /// With an organization selected, both pages show its purchase, cooking and current-day sell
    /// demand. Without one, every resource row is set to 0. Send shows no market presence.
    /// </summary>
    public void UpdateResourceMarketPresence()
    {
        if(activeTab == FinancesTabName.Send)
        {
            return;
        }

        if (selectedWorldOrganization != null)
        {
            Dictionary<ResourceName, int> completePurchaseList = selectedWorldOrganization.activeOrganization.GetCompletePurchaseListAsDictionary();
            Dictionary<CookingIngredient, int> completeCookingList = selectedWorldOrganization.activeOrganization.GetCookingPurchaseListMaximized();
            Dictionary<ResourceName, int> sellList = selectedWorldOrganization.activeOrganization.remainingCurrentDaySellDict;

            if (categoryItemsPlayer != null)
            {
                UpdateMarketPresenceOnResourceItems(categoryItemsPlayer, completePurchaseList, completeCookingList, sellList);
            }

            if (categoryItemsOrganization != null)
            {
                UpdateMarketPresenceOnResourceItems(categoryItemsOrganization, completePurchaseList, completeCookingList, sellList);
            }
        }
        else
        {
            if (categoryItemsPlayer != null)
            {
                foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsPlayer)
                {
                    foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> resourceEntry in keyValuePair.Value.categoryResourceItems)
                    {
                        resourceEntry.Value.SetMarketPresence(0);
                    }
                }
            }

            if (categoryItemsOrganization != null)
            {
                foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItemsOrganization)
                {
                    foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> resourceEntry in keyValuePair.Value.categoryResourceItems)
                    {
                        resourceEntry.Value.SetMarketPresence(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Animal counterpart: uses the selected organization's male and female buy lists and its sold
    /// animals, or sets every animal and corpse row to 0 without a selection.
    /// </summary>
    public void UpdateAnimalMarketPresence()
    {
        if (activeTab == FinancesTabName.Send)
        {
            return;
        }

        if (selectedWorldOrganization != null)
        {
            Dictionary<AnimalName, int> animalPurchaseMaleList = selectedWorldOrganization.activeOrganization.buyNormalAnimalMaleInfo;
            Dictionary<AnimalName, int> animalPurchaseFemaleList = selectedWorldOrganization.activeOrganization.buyNormalAnimalFemaleInfo;
            Dictionary<AnimalName, int> animalSellList = selectedWorldOrganization.activeOrganization.GetAnimalsSold();

            if (categoryItemsPlayer != null)
            {
                UpdateMarketPresenceOnAnimals(categoryItemsPlayer, animalPurchaseMaleList, animalPurchaseFemaleList, animalSellList);
            }

            if (categoryItemsOrganization != null)
            {
                UpdateMarketPresenceOnAnimals(categoryItemsOrganization, animalPurchaseMaleList, animalPurchaseFemaleList, animalSellList);
            }
        }
        else
        {
            if (categoryItemsPlayer != null)
            {
                foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> animalEntry in categoryItemsPlayer[ResourceType.Animal].categoryAnimalItems)
                {
                    animalEntry.Value.SetMarketPresence(0);
                }
                foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> animalEntry in categoryItemsPlayer[ResourceType.AnimalCorpse].categoryAnimalItems)
                {
                    animalEntry.Value.SetMarketPresence(0);
                }
            }
            if (categoryItemsOrganization != null)
            {
                foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> animalEntry in categoryItemsOrganization[ResourceType.Animal].categoryAnimalItems)
                {
                    animalEntry.Value.SetMarketPresence(0);
                }
                foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> animalEntry in categoryItemsOrganization[ResourceType.AnimalCorpse].categoryAnimalItems)
                {
                    animalEntry.Value.SetMarketPresence(0);
                }
            }
        }
    }

    /// <summary>
    /// Market value of a row is the purchase demand in units, or the negated sell amount when
    /// anything is sold. Cooking demand is a weight, turned into units with a ceiling over
    /// weightPerUnit; the larger of the ingredient-specific and general amounts counts. For
    /// example, specific 6 and general 4 at weightPerUnit 2 give 3, plus 1 from the purchase list
    /// makes 4. A sell amount of 2 would show -2 instead.
    /// </summary>
    public void UpdateMarketPresenceOnResourceItems(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, Dictionary<ResourceName, int> completePurchaseList, Dictionary<CookingIngredient, int> completeCookingList, Dictionary<ResourceName, int> sellList)
    {
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItems)
        {
            foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> resourceEntry in keyValuePair.Value.categoryResourceItems)
            {
                int sellValue = 0;
                int purchaseValue = 0;

                CookingIngredient ci = EconomyManager.instance.GetResourceIngredient(resourceEntry.Key);
                if (ci != CookingIngredient.Undefined)
                {
                    // A general cooking entry under Undefined applies to every ingredient
                    // resource, even without a specific entry for it.
                    if (completeCookingList.ContainsKey(ci) || completeCookingList.ContainsKey(CookingIngredient.Undefined))
                    {
                        int cookingSpecific = 0;
                        if (completeCookingList.ContainsKey(ci))
                        {
                            cookingSpecific = Mathf.CeilToInt(completeCookingList[ci] / EconomyManager.instance.GetResourceDefinition(resourceEntry.Key).weightPerUnit);
                        }
                        int generalAmount = 0;
                        if (completeCookingList.ContainsKey(CookingIngredient.Undefined))
                        {
                            generalAmount = Mathf.CeilToInt(completeCookingList[CookingIngredient.Undefined] / EconomyManager.instance.GetResourceDefinition(resourceEntry.Key).weightPerUnit);
                        }

                        purchaseValue += Mathf.Max(cookingSpecific, generalAmount);
                    }
                }

                if (completePurchaseList.ContainsKey(resourceEntry.Key))
                {
                    purchaseValue += completePurchaseList[resourceEntry.Key];
                }
                if (sellList.ContainsKey(resourceEntry.Key))
                {
                    sellValue += sellList[resourceEntry.Key];
                }

                resourceEntry.Value.SetMarketPresence(sellValue > 0 ? -sellValue : purchaseValue);
            }
        }
    }

    /// <summary>
    /// Uses the male or female buy list by each animal's gender. A sell amount overrides as a
    /// negative value, as it does for resources. Only living animal rows are updated; corpse rows
    /// are not.
    /// </summary>
    public void UpdateMarketPresenceOnAnimals(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems, Dictionary<AnimalName, int> animalPurchaseMaleList, Dictionary<AnimalName, int> animalPurchaseFemaleList, Dictionary<AnimalName, int> animalSellList)
    {
        foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> animalEntry in categoryItems[ResourceType.Animal].categoryAnimalItems)
        {
            int sellValue = 0;
            int purchaseValue = 0;

            if (animalEntry.Value.baseAnimal.gender == Gender.Male)
            {
                if (animalPurchaseMaleList.ContainsKey(animalEntry.Key.animalName))
                {
                    purchaseValue += animalPurchaseMaleList[animalEntry.Key.animalName];
                }
            }
            else
            {
                if (animalPurchaseFemaleList.ContainsKey(animalEntry.Key.animalName))
                {
                    purchaseValue += animalPurchaseFemaleList[animalEntry.Key.animalName];
                }
            }
            if (animalSellList.ContainsKey(animalEntry.Key.animalName))
            {
                sellValue += animalSellList[animalEntry.Key.animalName];
            }

            animalEntry.Value.SetMarketPresence(sellValue > 0 ? -sellValue : purchaseValue);
        }
    }

    /// <summary>
    /// When the world clergy family has no members left, a selected clergy organization is dropped
    /// and the pages refresh, and the clergy filter becomes unusable.
    /// </summary>
    public void OnWorldNPCDeathWithoutFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType)
    {
        if(ClergyManager.instance.GetWorldClergyFamily().GetMembers().Count == 0)
        {
            if(selectedOrganizationTypeFilter == FinanceBookFamilyType.Clergy && selectedWorldOrganization != null && selectedWorldOrganization.IsClergyOrganization())
            {
                SelectOrganization(null);
                Refresh();
            }
            clergyToggle.interactable = false;
        }
    }

    /// <summary>
    /// When a family comes under Settlement ownership, is controlled by the player and fits the
    /// current filter, it is appended to the dropdown and its list together so the indices stay
    /// aligned. Any other owner change is handled like a removal.
    /// </summary>
    public void OnNPCFamilyControllerChange(WorldOrganization worldOrganization)
    {
        if(worldOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement)
        {
            if(organizationsInDropdown != null && worldOrganization.HasActiveOrganization() && !organizationsInDropdown.Contains(worldOrganization) && worldOrganization.IsControlledByPlayer()
                && ((worldOrganization.IsPeasantFamilyBusiness() && selectedOrganizationTypeFilter == FinanceBookFamilyType.Peasants)
                || (worldOrganization.IsArtisanFamilyBusiness() && selectedOrganizationTypeFilter == FinanceBookFamilyType.Artisans)
                 || (worldOrganization.baseOrganization.IsCaravanFamily() && selectedOrganizationTypeFilter == FinanceBookFamilyType.Caravans)))
            {
                // This label is the plain organization name, without the Purchase-tab selling
                // suffix that GetFamilyDropdownText adds.
                organizationSelectionDropdown.AddOptions(new List<TMP_Dropdown.OptionData>() { new TMP_Dropdown.OptionData(worldOrganization.baseOrganization.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(worldOrganization.baseOrganization.GetAssociatedProfession())) });
                organizationsInDropdown.Add(worldOrganization);
            }
        }
        else
        {
            if(worldOrganization.HasActiveOrganization())
            {
                OnActiveOrganizationOwnerChangedOrRemoved(worldOrganization.activeOrganization);
            }
        }
    }

    /// <summary>
    /// Drops the selection when its active organization is the affected one, then always refreshes
    /// so the dropdown no longer lists stale entries.
    /// </summary>
    public void OnActiveOrganizationOwnerChangedOrRemoved(ActiveOrganization activeOrganization)
    {
        if (selectedWorldOrganization != null && selectedWorldOrganization.activeOrganization == activeOrganization)
        {
            SelectOrganization(null);
        }

        Refresh();
    }
    public void OnOrganizationMarketUpdated()
    {
        UpdateMarketPresence();
    }
    /// <summary>
    /// On Purchase, rewrites the dropdown label of the store's owner to show the new selling state.
    /// If the owner is selected, it fetches the storefront again and refreshes, because buyable
    /// amounts depend on it.
    /// </summary>
    public void OnStoreOpenedOrClosed(StructureBehavior.StoreBehavior store)
    {
        if(activeTab == FinancesTabName.Purchase)
        {
            ActiveOrganization organization = store.GetOwningOrganization();

            int i = 0;
            foreach(WorldOrganization wo in organizationsInDropdown)
            {
                if(wo == organization.worldOrganization)
                {
                    organizationSelectionDropdown.options[i].text = GetFamilyDropdownText(organization.worldOrganization);
                    break;
                }
                i++;
            }

            if (selectedWorldOrganization != null && organization == selectedWorldOrganization.activeOrganization)
            {
                selectedOrganizationStorefront = selectedWorldOrganization.activeOrganization.GetOwnedStorefront();
                Refresh();
            }
        }
    }

    /// <summary>
    /// On Purchase, a state change of the selected caravan refreshes the pages; for any other
    /// caravan only its dropdown label is rewritten.
    /// </summary>
    public void OnCaravanStateChanged(ActiveOrganization activeOrganization)
    {
        if(activeTab == FinancesTabName.Purchase && selectedWorldOrganization != null)
        {
            if (selectedWorldOrganization.activeOrganization == activeOrganization)
            {
                Refresh();
            }
            else
            {
                for (int i = 0; i < organizationsInDropdown.Count; i++)
                {
                    if (organizationsInDropdown[i].activeOrganization == activeOrganization)
                    {
                        organizationSelectionDropdown.options[i].text = GetFamilyDropdownText(activeOrganization.worldOrganization);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True as soon as any category reports active items, and false for an empty dictionary.
    /// </summary>
    private bool IsAnyCategoryActive(Dictionary<ResourceType, UIWarehouseResourceCategoryItem> categoryItems)
    {
        foreach (KeyValuePair<ResourceType, UIWarehouseResourceCategoryItem> keyValuePair in categoryItems)
        {
            if (keyValuePair.Value.HasActiveItems())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The emptiness check runs before any update, so a page going from empty to filled can be
    /// rebuilt by Refresh. Purchase recomputes absolute buyable amounts; the other tabs add the
    /// reported deltas.
    /// </summary>
    public void OnOrganizationInventoryResourcesAdded(List<ResourceCostTuple> resourcesAdded)
    {
        if (categoryItemsOrganization == null)
        {
            return;
        }

        bool wasEmpty = !IsAnyCategoryActive(categoryItemsOrganization);

        if (activeTab == FinancesTabName.Purchase)
        {
            foreach (ResourceCostTuple tuple in resourcesAdded)
            {
                int sizeToBuy = GetFreeAmountToBuyByPlayer(tuple.first, selectedOrganizationInventory);
                // Refresh rebuilds every row, so the loop stops rather than overwriting the new
                // values.
                if (wasEmpty && sizeToBuy > 0)
                {
                    //If previously there were no resources and now there are - refresh;
                    Refresh();
                    break;
                }
                SetResource(categoryItemsOrganization, tuple.first, sizeToBuy, false);
            }
        }
        else
        {
            if (wasEmpty)
            {
                Refresh();
                return;
            }

            foreach (ResourceCostTuple tuple in resourcesAdded)
            {
                AccumulateResource(categoryItemsOrganization, tuple.first, tuple.second);
            }
        }
    }
    /// <summary>
    /// Freed resources become available again. They are handled the same way as added ones:
    /// absolute recomputation on Purchase and deltas elsewhere, with a full refresh when the page
    /// was empty.
    /// </summary>
    public void OnOrganizationInventoryResourcesFreed(Dictionary<ResourceName, int> resourcesFreed)
    {
        if (categoryItemsOrganization == null)
        {
            return;
        }

        bool wasEmpty = !IsAnyCategoryActive(categoryItemsOrganization);

        if (activeTab == FinancesTabName.Purchase)
        {
            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesFreed)
            {
                int sizeToBuy = GetFreeAmountToBuyByPlayer(resourcePair.Key, selectedOrganizationInventory);
                if (wasEmpty && sizeToBuy > 0)
                {
                    //If previously there were no resources and now there are - refresh;
                    Refresh();
                    break;
                }
                SetResource(categoryItemsOrganization, resourcePair.Key, sizeToBuy, false);
            }
        }
        else
        {
            if (wasEmpty)
            {
                Refresh();
                return;
            }
            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesFreed)
            {
                AccumulateResource(categoryItemsOrganization, resourcePair.Key, resourcePair.Value);
            }
        }
    }
    /// <summary>
    /// Reserved resources are no longer free. Purchase recomputes absolute amounts, other tabs
    /// subtract, and a page left with no active items is refreshed to show its error.
    /// </summary>
    public void OnOrganizationInventoryResourcesReserved(List<ResourceCostTuple> resourcesReserved)
    {
        if (categoryItemsOrganization == null)
        {
            return;
        }

        if (activeTab == FinancesTabName.Purchase)
        {
            foreach (ResourceCostTuple tuple in resourcesReserved)
            {
                SetResource(categoryItemsOrganization, tuple.first, GetFreeAmountToBuyByPlayer(tuple.first, selectedOrganizationInventory), false);
            }
        }
        else
        {
            foreach (ResourceCostTuple tuple in resourcesReserved)
            {
                DecreaseResource(categoryItemsOrganization, tuple.first, tuple.second);
            }
        }

        if (!IsAnyCategoryActive(categoryItemsOrganization))
        {
            Refresh();
        }
    }
    /// <summary>
    /// Same handling as reservation, for removed resources.
    /// </summary>
    public void OnOrganizationInventoryResourcesRemoved(Dictionary<ResourceName, int> resourcesRemoved)
    {
        if (categoryItemsOrganization == null)
        {
            return;
        }

        if (activeTab == FinancesTabName.Purchase)
        {
            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesRemoved)
            {
                SetResource(categoryItemsOrganization, resourcePair.Key, GetFreeAmountToBuyByPlayer(resourcePair.Key, selectedOrganizationInventory), false);
            }
        }
        else
        {
            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesRemoved)
            {
                DecreaseResource(categoryItemsOrganization, resourcePair.Key, resourcePair.Value);
            }
        }

        if (!IsAnyCategoryActive(categoryItemsOrganization))
        {
            Refresh();
        }
    }

    /// <summary>
    /// If the player page was empty, a full refresh replaces the delta update so the content and
    /// error visibility are recomputed.
    /// </summary>
    public void OnPlayerInventoryResourcesAdded(List<ResourceCostTuple> resourcesAdded)
    {
        if (categoryItemsPlayer == null)
        {
            return;
        }

        if (!IsAnyCategoryActive(categoryItemsPlayer))
        {
            Refresh();
            return;
        }

        foreach (ResourceCostTuple tuple in resourcesAdded)
        {
            AccumulateResource(categoryItemsPlayer, tuple.first, tuple.second);
        }
    }
    
    /// <summary>
    /// Left page only, because on Donate and Seize that page carries the contract column. The
    /// contracted amount is queried again in full rather than added as a delta.
    /// </summary>
    public void OnOrganizationDeliveryContractsCreated(ActiveOrganization contractedFamily, Dictionary<ResourceName, int> addedResources)
    {
        if (selectedWorldOrganization != null && contractedFamily == selectedWorldOrganization.activeOrganization)
        {
            if (activeTab == FinancesTabName.Donate || activeTab == FinancesTabName.Seize)
            {
                foreach (KeyValuePair<ResourceName, int> keyValuePair in addedResources)
                {
                    SetResource(categoryItemsLeft, keyValuePair.Key, playerOrganization.GetAmountOfContractedWithOrganization(selectedWorldOrganization.activeOrganization, keyValuePair.Key), true);
                }
            }
        }
    }
    /// <summary>
    /// Same as creation: the full contracted amount per removed resource is queried again and
    /// written to the left page.
    /// </summary>
    public void OnOrganizationDeliveryContractsRemoved(ActiveOrganization contractedFamily, List<ResourceCostTuple> removedResources)
    {
        if (selectedWorldOrganization != null && contractedFamily == selectedWorldOrganization.activeOrganization)
        {
            if (activeTab == FinancesTabName.Donate || activeTab == FinancesTabName.Seize)
            {
                foreach (ResourceCostTuple tuple in removedResources)
                {
                    SetResource(categoryItemsLeft, tuple.first, playerOrganization.GetAmountOfContractedWithOrganization(selectedWorldOrganization.activeOrganization, tuple.first), true);
                }
            }
        }
    }
    /// <summary>
    /// Freed player resources are added back as deltas, with a full refresh when the page was
    /// empty.
    /// </summary>
    public void OnPlayerInventoryResourcesFreed(Dictionary<ResourceName, int> resourcesFreed)
    {
        if (categoryItemsPlayer == null)
        {
            return;
        }

        if (!IsAnyCategoryActive(categoryItemsPlayer))
        {
            Refresh();
            return;
        }

        foreach (KeyValuePair<ResourceName, int> pair in resourcesFreed)
        {
            AccumulateResource(categoryItemsPlayer, pair.Key, pair.Value);
        }
    }
    /// <summary>
    /// Subtracts reserved amounts and refreshes when the player page has nothing left to show.
    /// </summary>
    public void OnPlayerInventoryResourcesReserved(List<ResourceCostTuple> resourcesReserved)
    {
        if (categoryItemsPlayer == null)
        {
            return;
        }

        foreach (ResourceCostTuple tuple in resourcesReserved)
        {
            DecreaseResource(categoryItemsPlayer, tuple.first, tuple.second);
        }

        if (!IsAnyCategoryActive(categoryItemsPlayer))
        {
            Refresh();
        }
    }
    /// <summary>
    /// Same handling as reservation, for resources removed from the player.
    /// </summary>
    public void OnPlayerInventoryResourcesRemoved(Dictionary<ResourceName, int> resourcesRemoved)
    {
        if (categoryItemsPlayer == null)
        {
            return;
        }

        foreach (KeyValuePair<ResourceName, int> pair in resourcesRemoved)
        {
            DecreaseResource(categoryItemsPlayer, pair.Key, pair.Value);
        }

        if (!IsAnyCategoryActive(categoryItemsPlayer))
        {
            Refresh();
        }
    }

    /// <summary>
    /// Each organization animal event patches one row and then recomputes animal market presence,
    /// so the new row gets its indicator.
    /// </summary>
    public void OnOrganizationActiveAnimalAdded(ActiveAnimal animal)
    {
        AddBaseAnimalToOrganizationInventory(categoryItemsOrganization, animal.baseAnimal);
        UpdateAnimalMarketPresence();
    }
    public void OnOrganizationActiveAnimalRemoved(ActiveAnimal animal)
    {
        RemoveBaseAnimalFromOrganizationInventory(categoryItemsOrganization, animal.baseAnimal);
        UpdateAnimalMarketPresence();
    }
    /// <summary>
    /// Only corpses whose mortal base is an animal affect the pages; other corpses are ignored.
    /// </summary>
    public void OnOrganizationAnimalCorpseAdded(Corpse corpse)
    {
        if (corpse.mortalBase != null && corpse.mortalBase is BaseAnimal animal)
        {
            AddBaseAnimalToOrganizationInventory(categoryItemsOrganization, animal);
            UpdateAnimalMarketPresence();
        }
    }
    public void OnOrganizationAnimalCorpseRemoved(Corpse corpse)
    {
        if (corpse.mortalBase != null && corpse.mortalBase is BaseAnimal animal)
        {
            RemoveBaseAnimalFromOrganizationInventory(categoryItemsOrganization, animal);
            UpdateAnimalMarketPresence();
        }
    }
    /// <summary>
    /// Player animal events use the same helpers with the player's page dictionary.
    /// </summary>
    public void OnPlayerActiveAnimalAdded(ActiveAnimal animal)
    {
        AddBaseAnimalToOrganizationInventory(categoryItemsPlayer, animal.baseAnimal);
        UpdateAnimalMarketPresence();
    }
    public void OnPlayerActiveAnimalRemoved(ActiveAnimal animal)
    {
        RemoveBaseAnimalFromOrganizationInventory(categoryItemsPlayer, animal.baseAnimal);
        UpdateAnimalMarketPresence();
    }
    public void OnPlayerActiveAnimalChanged(ActiveAnimal animal)
    {
    }
    /// <summary>
    /// As with organization corpses, only corpses of animals add a row.
    /// </summary>
    public void OnPlayerAnimalCorpseAdded(Corpse corpse)
    {
        if (corpse.mortalBase != null && corpse.mortalBase is BaseAnimal animal)
        {
            AddBaseAnimalToOrganizationInventory(categoryItemsPlayer, animal);
            UpdateAnimalMarketPresence();
        }
    }
    public void OnPlayerAnimalCorpseRemoved(Corpse corpse)
    {
        if (corpse.mortalBase != null && corpse.mortalBase is BaseAnimal animal)
        {
            RemoveBaseAnimalFromOrganizationInventory(categoryItemsPlayer, animal);
            UpdateAnimalMarketPresence();
        }
    }
}
