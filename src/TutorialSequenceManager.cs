/*
 * Drives the in-game tutorial highlighting. A singleton MonoBehaviour holds a fixed library of
 * glow sequences, each one a starting UI element plus a map from one element to the next, and it
 * tracks which element glows now. UI components register under a GlowElementID, and SetGlowElement
 * switches the glow off on the old ID, on for the new one, and raises OnGlowingChange. Player
 * actions come in through OnGlowElementActivated and the On*Built callbacks, which step along the
 * active sequence and complete it at its end. A started sequence can remember the one it
 * interrupted and resume it later, and TestBuildSequences reroutes build tutorials using zone and
 * menu state from BuildManager, UIManager and PlayerManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Takes part in the save system through ISerializable, but the tutorial state itself lives only in
/// the fields below and in the library that Awake builds.
/// </summary>
public class TutorialSequenceManager : MonoBehaviour, ISerializable
{
    //events
    public UnityEvent OnGlowingChange;

    // TUTORIAL SEQUENCES
    Dictionary<GlowSequenceID, GlowSequenceData> glowSequenceLib;

    // TUTORIAL ELEMENTS
    private Dictionary<GlowElementID, List<UITutorialElementGlow>> glowElementDB;

    /// <summary>
    /// The one element ID whose registered UI items should glow. It is compared with incoming
    /// activations, so clicks on any other element are ignored.
    /// </summary>
    private GlowElementID activeGlowElement;

    /// <summary>
    /// Holds the running sequence (mainSequence), the sequence to resume afterwards
    /// (linkedSequence) and the game objects the tutorial is about, such as zone, structure, wall,
    /// roof or profession. It is replaced by a copy on each new start, but it is handed out by
    /// reference through GetTutorialSequenceData.
    /// </summary>
    private TutorialSequenceLinkedData currentSequenceData = new TutorialSequenceLinkedData();

    //we don't need a big db really as it won't be that big, so dictionary works fine, but honestly i could use an array and just cast int into enum in the lookups
    #region doing tutorials
    public static TutorialSequenceManager instance;

    /// <summary>
    /// Must run before any sequence starts or any activation arrives, because glowSequenceLib is
    /// only created here. The methods below index it without a null check.
    /// </summary>
    public void Awake()
    {
        // Other components reach the manager through this static field. A second instance's Awake
        // overwrites it.
        instance = this;
        // RegisterGlowElement skips storage while this is still null, so UI items that register
        // before Awake are not remembered.
        glowElementDB = new Dictionary<GlowElementID, List<UITutorialElementGlow>>();
        // A fresh UnityEvent replaces whatever the field held, so listeners must subscribe after
        // Awake to be called.
        OnGlowingChange = new UnityEvent();

        // Each entry gives the sequence ID, a flag, the starting element, a category used by
        // IsCurrentSequenceOfType, and a map of element to next element that
        // OnGlowElementActivated follows. Dictionary.Add throws on a repeated key, both here and
        // inside the map initialisers.
        glowSequenceLib = new Dictionary<GlowSequenceID, GlowSequenceData>();
        // An empty map: the sequence only highlights the book button and has no further element to
        // move to.
        glowSequenceLib.Add(GlowSequenceID.OpenKnowledgeBook, new GlowSequenceData(GlowSequenceID.OpenKnowledgeBook, false, GlowElementID.TutorialBook,
            GlowSequenceType.KnowledgeBook,
                new Dictionary<GlowElementID, GlowElementID>()
                    ));

        // The main path is WarehouseBook, then amount input, then action button. The tab and
        // dropdown keys are side entries, so if one of those becomes the active element,
        // activating it leads back to the amount input.
        glowSequenceLib.Add(GlowSequenceID.DonateResources, new GlowSequenceData(GlowSequenceID.DonateResources, false, GlowElementID.WarehouseBook,
            GlowSequenceType.WarehouseBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.WarehouseBook, GlowElementID.WarehouseResourceItemAmountInput },
                     {GlowElementID.FinanceGrantTab, GlowElementID.WarehouseResourceItemAmountInput },
            {GlowElementID.WarehouseBookPeasantTab, GlowElementID.WarehouseResourceItemAmountInput},
            {GlowElementID.WarehouseBookArtisanTab, GlowElementID.WarehouseResourceItemAmountInput},
             {GlowElementID.WarehouseBookClergyTab, GlowElementID.WarehouseResourceItemAmountInput},
              {GlowElementID.WarehouseBookCaravanTab, GlowElementID.WarehouseResourceItemAmountInput},

            {GlowElementID.WarehouseFamilyDropdown, GlowElementID.WarehouseFamilyDropdownItem },
            {GlowElementID.WarehouseFamilyDropdownItem, GlowElementID.WarehouseResourceItemAmountInput },
            {GlowElementID.WarehouseResourceItemAmountInput, GlowElementID.WarehouseResourceItemActionButton }
                    }
            ));

        // Seize Coins
        glowSequenceLib.Add(GlowSequenceID.SeizeResources, new GlowSequenceData(GlowSequenceID.SeizeResources, false, GlowElementID.WarehouseBook,
            GlowSequenceType.WarehouseBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.WarehouseBook, GlowElementID.WarehouseResourceItemAmountInput },
                     {GlowElementID.FinanceSeizeTab, GlowElementID.WarehouseResourceItemAmountInput },
             {GlowElementID.WarehouseBookPeasantTab, GlowElementID.WarehouseResourceItemAmountInput},
            {GlowElementID.WarehouseBookArtisanTab, GlowElementID.WarehouseResourceItemAmountInput},
             {GlowElementID.WarehouseBookClergyTab, GlowElementID.WarehouseResourceItemAmountInput},
              {GlowElementID.WarehouseBookCaravanTab, GlowElementID.WarehouseResourceItemAmountInput},

            {GlowElementID.WarehouseFamilyDropdown, GlowElementID.WarehouseFamilyDropdownItem },
            {GlowElementID.WarehouseFamilyDropdownItem, GlowElementID.WarehouseResourceItemAmountInput },
            {GlowElementID.WarehouseResourceItemAmountInput, GlowElementID.WarehouseResourceItemActionButton }
                    }
        ));

        // Sell Items
        glowSequenceLib.Add(GlowSequenceID.SellForFree, new GlowSequenceData(GlowSequenceID.SellForFree, false, GlowElementID.WarehouseBook,
            GlowSequenceType.WarehouseBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.WarehouseBook, GlowElementID.WarehouseTradeItem },
                    {GlowElementID.FinanceTradeTab, GlowElementID.WarehouseTradeItem },
                    {GlowElementID.WarehouseTradeItem, GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeLocalMarket,GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeSellAction, GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeSellSpecificMode, GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeSpecificAmountInput, GlowElementID.WarehouseTradeSpecificAmountConfirm },
                    {GlowElementID.WarehouseTradeSpecificAmountConfirm, GlowElementID.WarehouseTradePricingTypeFree },
                    }
            ));

        // Buy Items
        glowSequenceLib.Add(GlowSequenceID.SellOnMarket, new GlowSequenceData(GlowSequenceID.SellOnMarket, false, GlowElementID.WarehouseBook,
            GlowSequenceType.WarehouseBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.WarehouseBook, GlowElementID.WarehouseTradeItem },
                    {GlowElementID.FinanceTradeTab, GlowElementID.WarehouseTradeItem },
                    {GlowElementID.WarehouseTradeItem, GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeLocalMarket,GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeSellAction, GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeSellSpecificMode, GlowElementID.WarehouseTradeSpecificAmountInput },
                    {GlowElementID.WarehouseTradeSpecificAmountInput, GlowElementID.WarehouseTradeSpecificAmountConfirm },
                    }
            ));

        // Zone Feaf
        glowSequenceLib.Add(GlowSequenceID.AssignFeaf, new GlowSequenceData(GlowSequenceID.AssignFeaf, true, GlowElementID.ZoneVisibility,
            GlowSequenceType.HUD,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneVisibility, GlowElementID.ZoneHighlight },
                    {GlowElementID.ZoneHighlight, GlowElementID.FeafButton },
                    {GlowElementID.FeafButton, GlowElementID.FeafFamilyDropdown },
                    {GlowElementID.FeafFamilyDropdown, GlowElementID.FeafFamilyDropdownContent },
                    {GlowElementID.FeafFamilyDropdownContent, GlowElementID.FeafSocageSlider },
                    {GlowElementID.FeafFealtyTypeDropdown, GlowElementID.FeafFealtySocage },
                    {GlowElementID.FeafFealtySocage, GlowElementID.FeafSocageSlider },
                    {GlowElementID.FeafSocageSlider, GlowElementID.FeafConfirm },
            }
        ));

        // Set Zone Priority
        glowSequenceLib.Add(GlowSequenceID.AdjustPriority, new GlowSequenceData(GlowSequenceID.AdjustPriority, true, GlowElementID.ZoneVisibility,
            GlowSequenceType.HUD,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneVisibility, GlowElementID.ZoneHighlight },
                    {GlowElementID.ZoneHighlight, GlowElementID.ZonePriorityManagementButton },
                    {GlowElementID.ZonePriorityManagementButton, GlowElementID.PriorityUpButton },
                    {GlowElementID.PriorityProductionTab, GlowElementID.PriorityUpButton },
                    {GlowElementID.PriorityUpButton, GlowElementID.PriorityApprove },
            }
        ));

        // Zone Soil
        glowSequenceLib.Add(GlowSequenceID.AdjustPlanting, new GlowSequenceData(GlowSequenceID.AdjustPlanting, true, GlowElementID.ZoneVisibility,
            GlowSequenceType.HUD,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneVisibility, GlowElementID.ZoneHighlight },
                    {GlowElementID.ZoneHighlight, GlowElementID.ZoneSoilManagementButton },
                    {GlowElementID.ZoneSoilManagementButton, GlowElementID.PlantingUpButton },
                    {GlowElementID.PlantingTab, GlowElementID.PlantingUpButton },
                    {GlowElementID.PlantingUpButton, GlowElementID.PlantingApprove },
            }
        ));

        // Zone Animals
        glowSequenceLib.Add(GlowSequenceID.AdjustAnimalLimits, new GlowSequenceData(GlowSequenceID.AdjustAnimalLimits, true, GlowElementID.ZoneVisibility,
            GlowSequenceType.HUD,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneVisibility, GlowElementID.ZoneHighlight },
                    {GlowElementID.ZoneHighlight, GlowElementID.ZoneAnimalManagementButton },
                    {GlowElementID.ZoneAnimalManagementButton, GlowElementID.AnimalsUpButton },
                    {GlowElementID.AnimalsTab, GlowElementID.AnimalsUpButton },
                    {GlowElementID.AnimalsUpButton, GlowElementID.AnimalsApprove },
            }
        ));

        //we need a generic one that starts from beginning so useful for buildzone
        glowSequenceLib.Add(GlowSequenceID.BuildZone, new GlowSequenceData(GlowSequenceID.BuildZone, true, GlowElementID.ZoneBuildMenu,
            GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneBuildMenu, GlowElementID.BuildMenuAssetZone },
                    {GlowElementID.ZoneCategoryTabEssentials, GlowElementID.BuildMenuAssetZone },
                    {GlowElementID.ZoneCategoryTabPeasants, GlowElementID.BuildMenuAssetZone },
                    {GlowElementID.ZoneCategoryTabClergy, GlowElementID.BuildMenuAssetZone },
                    {GlowElementID.ZoneCategoryTabNobles, GlowElementID.BuildMenuAssetZone },
                    {GlowElementID.BuildMenuAssetZone, GlowElementID.BuildZone },
                               }
            ));

        // Production structures use the same tab detour as zones. TestBuildSequences chooses the
        // tab by the linked zone's category list, and the tab leads back to BuildMenuAsset.
        glowSequenceLib.Add(GlowSequenceID.BuildProductionStructure, new GlowSequenceData(GlowSequenceID.BuildProductionStructure, true, GlowElementID.ProductionBuildMenu,
            GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ProductionBuildMenu, GlowElementID.BuildMenuAsset },
                    {GlowElementID.ProductionCategoryTabEssentials, GlowElementID.BuildMenuAsset },
                    {GlowElementID.ProductionCategoryTabPeasants, GlowElementID.BuildMenuAsset },
                    {GlowElementID.ProductionCategoryTabClergy, GlowElementID.BuildMenuAsset },
                    {GlowElementID.ProductionCategoryTabNobles, GlowElementID.BuildMenuAsset },
                    {GlowElementID.BuildMenuAsset, GlowElementID.BuildObject },
                           }
        ));

        // Storage, furniture, wall/door, decoration and roof sequences differ only in their
        // starting build-menu button. Each ends with BuildMenuAsset and then BuildObject, and
        // OnStructureBuilt, OnWallBuilt or OnRoofBuilt activates BuildObject.
        glowSequenceLib.Add(GlowSequenceID.BuildStorageStructure, new GlowSequenceData(GlowSequenceID.BuildProductionStructure, true, GlowElementID.StoragesBuildMenu,
            GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.StoragesBuildMenu, GlowElementID.BuildMenuAsset },
                    {GlowElementID.BuildMenuAsset, GlowElementID.BuildObject },
                           }
        ));

        glowSequenceLib.Add(GlowSequenceID.BuildFurnitureStructure, new GlowSequenceData(GlowSequenceID.BuildFurnitureStructure, true, GlowElementID.FurnitureBuildMenu,
            GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.FurnitureBuildMenu, GlowElementID.BuildMenuAsset },
                    {GlowElementID.BuildMenuAsset, GlowElementID.BuildObject },
                           }
        ));

        glowSequenceLib.Add(GlowSequenceID.BuildWallOrDoor, new GlowSequenceData(GlowSequenceID.BuildWallOrDoor, true, GlowElementID.WallBuildMenu,
           GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.WallBuildMenu, GlowElementID.BuildMenuAsset },
                    {GlowElementID.BuildMenuAsset, GlowElementID.BuildObject },
                           }
        ));

        glowSequenceLib.Add(GlowSequenceID.BuildDecoration, new GlowSequenceData(GlowSequenceID.BuildDecoration, true, GlowElementID.DecorationBuildMenu,
           GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.DecorationBuildMenu, GlowElementID.BuildMenuAsset },
                    {GlowElementID.BuildMenuAsset, GlowElementID.BuildObject },
                           }
        ));

        // Categorised as a build sequence yet begins at zone visibility. When nothing is selected
        // at the BuildObject step, TestBuildSequences sends it back to ZoneHighlight or
        // ZoneVisibility.
        glowSequenceLib.Add(GlowSequenceID.BuildQuickbuildStructure, new GlowSequenceData(GlowSequenceID.BuildQuickbuildStructure, true, GlowElementID.ZoneVisibility,
            GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneVisibility, GlowElementID.ZoneHighlight },
                    {GlowElementID.ZoneHighlight, GlowElementID.QuickBuildItem },
                    {GlowElementID.QuickBuildItem, GlowElementID.BuildObject },
                           }
        ));

        glowSequenceLib.Add(GlowSequenceID.BuildRoof, new GlowSequenceData(GlowSequenceID.BuildRoof, true, GlowElementID.RoofBuildMenu,
             GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.RoofBuildMenu, GlowElementID.BuildMenuAsset },
                    {GlowElementID.BuildMenuAsset, GlowElementID.BuildObject },
                           }
        ));


        // Uses the same route as AdjustPlanting but aims at the soil percentage control instead of
        // the planting up button.
        glowSequenceLib.Add(GlowSequenceID.AdjustSoilPercentage, new GlowSequenceData(GlowSequenceID.AdjustSoilPercentage, true, GlowElementID.ZoneVisibility,
            GlowSequenceType.HUD,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ZoneVisibility, GlowElementID.ZoneHighlight },
                    {GlowElementID.ZoneHighlight, GlowElementID.ZoneSoilManagementButton },
                    {GlowElementID.ZoneSoilManagementButton, GlowElementID.SoilPercentage },
                    {GlowElementID.PlantingTab, GlowElementID.SoilPercentage },
                    {GlowElementID.SoilPercentage, GlowElementID.PlantingApprove },
                           }
        ));

        // A single-element sequence that highlights only the zone visibility toggle.
        glowSequenceLib.Add(GlowSequenceID.OpenZones, new GlowSequenceData(GlowSequenceID.OpenZones, false, GlowElementID.ZoneVisibility,
                        GlowSequenceType.HUD, new Dictionary<GlowElementID, GlowElementID>()));

        // OnGlowElementActivated returns early while this sequence is main, so clicks never
        // advance it. It lasts until another start or CompleteSequence replaces it.
        glowSequenceLib.Add(GlowSequenceID.HighlightZone, new GlowSequenceData(GlowSequenceID.HighlightZone, false, GlowElementID.ZoneHighlight,
                GlowSequenceType.HUD, new Dictionary<GlowElementID, GlowElementID>()));

        // Goes from the production build menu straight to the removal tool.
        glowSequenceLib.Add(GlowSequenceID.MarkStructureForRemoval, new GlowSequenceData(GlowSequenceID.MarkStructureForRemoval, false, GlowElementID.ProductionBuildMenu,
            GlowSequenceType.BuildMenu,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.ProductionBuildMenu, GlowElementID.RemoveStructureTool },
                           }
        ));

        // The buy tab is the side entry that leads back to the amount input. There are no
        // social-class tab keys here, unlike the donate and seize maps.
        glowSequenceLib.Add(GlowSequenceID.BuyResources, new GlowSequenceData(GlowSequenceID.BuyResources, false, GlowElementID.WarehouseBook,
        GlowSequenceType.WarehouseBook,
            new Dictionary<GlowElementID, GlowElementID>{
                {GlowElementID.WarehouseBook, GlowElementID.WarehouseResourceItemAmountInput },
                    {GlowElementID.FinanceBuyTab, GlowElementID.WarehouseResourceItemAmountInput },
                    {GlowElementID.WarehouseFamilyDropdown, GlowElementID.WarehouseFamilyDropdownItem },
                    {GlowElementID.WarehouseFamilyDropdownItem, GlowElementID.WarehouseResourceItemAmountInput },
                    {GlowElementID.WarehouseResourceItemAmountInput, GlowElementID.WarehouseResourceItemActionButton },
                }
        ));

        // The three enlist sequences share a shape. Opening the population book, a peasants tab, a
        // category item or an NPC item all lead to the enlist action, which ends at the confirm
        // message's OK button.
        glowSequenceLib.Add(GlowSequenceID.EnlistServant, new GlowSequenceData(GlowSequenceID.EnlistServant, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.RulingActionEnlistServant},
                    {GlowElementID.PopulationBookPeasantsTab, GlowElementID.RulingActionEnlistServant },
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.RulingActionEnlistServant },
                    {GlowElementID.PopulationBookNPCListItem, GlowElementID.RulingActionEnlistServant },
                    {GlowElementID.RulingActionEnlistServant, GlowElementID.ConfirmMessageOKButton }
                }
        ));

        glowSequenceLib.Add(GlowSequenceID.EnlistClergy, new GlowSequenceData(GlowSequenceID.EnlistClergy, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.RulingActionEnlistClergy},
                    {GlowElementID.PopulationBookPeasantsTab, GlowElementID.RulingActionEnlistClergy },
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.RulingActionEnlistClergy },
                    {GlowElementID.PopulationBookNPCListItem, GlowElementID.RulingActionEnlistClergy },
                    {GlowElementID.RulingActionEnlistClergy, GlowElementID.ConfirmMessageOKButton }
                }
        ));

        glowSequenceLib.Add(GlowSequenceID.EnlistMilitary, new GlowSequenceData(GlowSequenceID.EnlistMilitary, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.RulingActionEnlistMilitary},
                    {GlowElementID.PopulationBookPeasantsTab, GlowElementID.RulingActionEnlistMilitary },
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.RulingActionEnlistMilitary },
                    {GlowElementID.PopulationBookNPCListItem, GlowElementID.RulingActionEnlistMilitary},
                    {GlowElementID.RulingActionEnlistMilitary, GlowElementID.ConfirmMessageOKButton }
                }
        ));

        // Unlike the enlist maps, the book button leads to the demesne tab first. The artisans
        // tab, category and NPC items then lead to the make-important-person action.
        glowSequenceLib.Add(GlowSequenceID.MakeImportantPerson, new GlowSequenceData(GlowSequenceID.MakeImportantPerson, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.PopulationBookDemesneTab},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.PopulationBookArtisansTab, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.PopulationBookNPCListItem, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.RulingActionMakeImportantPerson, GlowElementID.ConfirmMessageOKButton }
                }
        ));

        // The clergy variant goes through the clergy tab and ends at the same ruling action and OK
        // button as MakeImportantPerson.
        glowSequenceLib.Add(GlowSequenceID.MakeImportantPersonClergy, new GlowSequenceData(GlowSequenceID.MakeImportantPersonClergy, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.PopulationBookClergyTab},
                    {GlowElementID.PopulationBookClergyTab, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.PopulationBookNPCListItem, GlowElementID.RulingActionMakeImportantPerson },
                    {GlowElementID.RulingActionMakeImportantPerson, GlowElementID.ConfirmMessageOKButton }
                }
        ));

        // Contains a regiment-creation detour: create, choose type, confirm, raise the group
        // limit, then back to the promote action. That action then leads through regiment dropdown
        // selection to the final confirm.
        glowSequenceLib.Add(GlowSequenceID.PromoteGeneral, new GlowSequenceData(GlowSequenceID.PromoteGeneral, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.RulingActionPromoteGeneral},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.RulingActionPromoteGeneral},
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.RulingActionPromoteGeneral },
                    {GlowElementID.PopulationBookNPCListItem, GlowElementID.RulingActionPromoteGeneral },
                    {GlowElementID.CreateNewRegimentButton, GlowElementID.SelectNewRegimentTypeButton },
                    {GlowElementID.SelectNewRegimentTypeButton, GlowElementID.ConfirmNewRegimentButton},
                    {GlowElementID.ConfirmNewRegimentButton, GlowElementID.IncreaseGroupLimitationButton },
                    {GlowElementID.IncreaseGroupLimitationButton, GlowElementID.RulingActionPromoteGeneral },
                    {GlowElementID.RulingActionPromoteGeneral, GlowElementID.SelectGeneralRegimentDropdown },
                    {GlowElementID.SelectGeneralRegimentDropdown, GlowElementID.SelectGeneralRegimentDropdownItem },
                    {GlowElementID.SelectGeneralRegimentDropdownItem, GlowElementID.ConfirmPromoteGeneral },
                }
        ));

        // Shares the regiment-creation detour, which rejoins at opening the equipment editor. From
        // there it continues through slot and item selection to the equipment confirm.
        glowSequenceLib.Add(GlowSequenceID.ChangeEquipment, new GlowSequenceData(GlowSequenceID.ChangeEquipment, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.OpenEditEquipment},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.OpenEditEquipment},
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.OpenEditEquipment },
                    {GlowElementID.CreateNewRegimentButton, GlowElementID.SelectNewRegimentTypeButton },
                    {GlowElementID.SelectNewRegimentTypeButton, GlowElementID.ConfirmNewRegimentButton},
                    {GlowElementID.ConfirmNewRegimentButton, GlowElementID.OpenEditEquipment },
                    {GlowElementID.OpenEditEquipment, GlowElementID.SelectEquipmentSlot },
                    {GlowElementID.SelectEquipmentSlot, GlowElementID.SelectEquipmentItem },
                    {GlowElementID.SelectEquipmentItem,  GlowElementID.ConfirmEquipmentChange},
                }
        ));

        // After the regiment detour and the group limit increase, it ends with the send-to-war
        // button and the OK confirmation.
        glowSequenceLib.Add(GlowSequenceID.SendRegimentToWar, new GlowSequenceData(GlowSequenceID.SendRegimentToWar, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.SendRegimentToWarButton},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.SendRegimentToWarButton},
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.SendRegimentToWarButton },
                    {GlowElementID.CreateNewRegimentButton, GlowElementID.SelectNewRegimentTypeButton },
                    {GlowElementID.SelectNewRegimentTypeButton, GlowElementID.ConfirmNewRegimentButton},
                    {GlowElementID.ConfirmNewRegimentButton, GlowElementID.IncreaseGroupLimitationButton },
                    {GlowElementID.IncreaseGroupLimitationButton, GlowElementID.SendRegimentToWarButton },
                    {GlowElementID.SendRegimentToWarButton, GlowElementID.ConfirmMessageOKButton },
                }
        ));

        // Like ChangeEquipment, but inside the equipment editor it targets the cavalry flag
        // instead of a slot, then the same confirm.
        glowSequenceLib.Add(GlowSequenceID.MarkRegimentAsCavalry, new GlowSequenceData(GlowSequenceID.MarkRegimentAsCavalry, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.OpenEditEquipment},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.OpenEditEquipment},
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.OpenEditEquipment },
                    {GlowElementID.CreateNewRegimentButton, GlowElementID.SelectNewRegimentTypeButton },
                    {GlowElementID.SelectNewRegimentTypeButton, GlowElementID.ConfirmNewRegimentButton},
                    {GlowElementID.ConfirmNewRegimentButton, GlowElementID.OpenEditEquipment },
                    {GlowElementID.OpenEditEquipment, GlowElementID.RegimentCavalryFlag },
                    {GlowElementID.RegimentCavalryFlag,  GlowElementID.ConfirmEquipmentChange},
                }
        ));

        // The regiment detour here ends back at the group limitation button, which is also the
        // last element.
        glowSequenceLib.Add(GlowSequenceID.UpdateMilitaryRegimentLimitations, new GlowSequenceData(GlowSequenceID.UpdateMilitaryRegimentLimitations, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.IncreaseGroupLimitationButton},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.IncreaseGroupLimitationButton},
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.IncreaseGroupLimitationButton },
                    {GlowElementID.CreateNewRegimentButton, GlowElementID.SelectNewRegimentTypeButton },
                    {GlowElementID.SelectNewRegimentTypeButton, GlowElementID.ConfirmNewRegimentButton},
                    {GlowElementID.ConfirmNewRegimentButton, GlowElementID.IncreaseGroupLimitationButton },
                }
        ));

        // The shortest population-book map: every entry leads to the group limitation button.
        glowSequenceLib.Add(GlowSequenceID.UpdateSingularWorkGroupLimitations, new GlowSequenceData(GlowSequenceID.UpdateSingularWorkGroupLimitations, false, GlowElementID.PopulationBookButton,
            GlowSequenceType.PopulationBook,
                new Dictionary<GlowElementID, GlowElementID>{
                    {GlowElementID.PopulationBookButton, GlowElementID.IncreaseGroupLimitationButton},
                    {GlowElementID.PopulationBookDemesneTab, GlowElementID.IncreaseGroupLimitationButton},
                    {GlowElementID.PopulationBookCategoryItem, GlowElementID.IncreaseGroupLimitationButton },
                }
        ));



    }

    #endregion

    #region saving and loading

    /// <summary>
    /// Create saveable data (ISerializable interface function)
    /// </summary>
    /// <returns></returns>
    public ISerializableItem Serialize()
    {
        // The save data is built with no arguments, so none of this manager's fields are passed to
        // it.
        TutorialSequenceManagerSaveData t = new TutorialSequenceManagerSaveData();
        return t;
    }

    /// <summary>
    /// Load all saveable non reference data (ISerializable interface function)
    /// </summary>
    /// <param name="saveData"></param>
    /// <returns></returns>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        //get own save data
        TutorialSequenceManagerSaveData thisSaveData = (TutorialSequenceManagerSaveData)saveData;


        // The cast throws InvalidCastException if the save system passes another item type.
        // Yielding once makes the coroutine finish after a single step.
        yield return 0;
    }

    /// <summary>
    /// Load any saveable data that depends on data loaded from another saveable (ISerializable interface function)
    /// </summary>
    /// <param name="saveData"></param>
    /// <returns></returns>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        // Same cast requirement as LoadSaveData. The coroutine finishes after one step.
        TutorialSequenceManagerSaveData thisSaveData = (TutorialSequenceManagerSaveData)saveData;


        // Finishes after one step, so a caller that waits on the coroutine continues on the next
        // iteration.
        yield return 0;
    }

    /// <summary>
    /// What to do after everything has been loaded (ISerializable interface function)
    /// </summary>
    /// <returns></returns>
    public IEnumerator AfterLoadingFinished()
    {
        // Returns after a single step.
        yield return 0;
    }

    /// <summary>
    /// Create data on new game (ISerializable interface function)
    /// </summary>
    public void InitNewGameData()
    {
    }

    #endregion


    #region tutorial glow functions


    /// <summary>
    /// Stores the item under its glowID and, if that ID is already the active one, lights it at
    /// once. This way UI that appears mid-step still glows.
    /// </summary>
    public void RegisterGlowElement(UITutorialElementGlow item)
    {
        // Before Awake the dictionary is null. The item is then not stored, but the glow check
        // below still runs.
        if (glowElementDB != null)
        {
            if (glowElementDB.ContainsKey(item.glowID))
            {
                // Registering the same item twice leaves one copy in the list, so it is toggled
                // once per change.
                if (glowElementDB[item.glowID].Contains(item) == false)
                {
                    glowElementDB[item.glowID].Add(item);
                }
            }
            else
            {
                //create the value of the dictionary
                glowElementDB.Add(item.glowID, new List<UITutorialElementGlow> { item });
            }
        }

        // SetGlowElement only lights items already in glowElementDB, so items registering later
        // need this direct toggle.
        if (item.glowID == activeGlowElement)
        {
            item.ToggleGlow(true);
        }

    }

    /// <summary>
    /// Removes the item from its list without touching its glow state. Callers that need the glow
    /// gone must switch it off themselves.
    /// </summary>
    public void DeregisterGlowElement(UITutorialElementGlow item)
    {
        if (glowElementDB != null && glowElementDB.ContainsKey(item.glowID) && glowElementDB[item.glowID].Contains(item))
        {

            glowElementDB[item.glowID].Remove(item);

            // Dropping empty lists keeps the rule that a key in glowElementDB means at least one
            // live item. SetGlowElement relies on this when it checks ContainsKey.
            if (glowElementDB[item.glowID].Count == 0)
            {
                glowElementDB.Remove(item.glowID);
            }
        }
    }

    /// <summary>
    /// Undefined when no step is running, after CompleteSequence or a null StartSequence.
    /// </summary>
    public GlowElementID GetActiveGlowElement()
    {
        return activeGlowElement;
    }
    public GlowSequenceID GetActiveGlowSequence()
    {
        // Only the main sequence; a sequence waiting in linkedSequence is not reported here.
        return currentSequenceData.mainSequence;
    }
    public bool IsGlowElementActive(GlowElementID id)
    {
        return (activeGlowElement == id);
    }

    /// <summary>
    /// Checks only the main sequence, so a sequence that has been interrupted and is waiting to
    /// resume counts as inactive.
    /// </summary>
    public bool IsTutorialSequenceActive(GlowSequenceID id)
    {
        return (currentSequenceData.mainSequence == id);
    }

    public bool DoesSequenceContainElement(GlowSequenceID sequenceID, GlowElementID elementID)
    {
        // Returns false for an unknown sequence ID or before Awake, rather than throwing.
        return (glowSequenceLib != null && glowSequenceLib.ContainsKey(sequenceID) && glowSequenceLib[sequenceID].ContainsGlowElementID(elementID));
    }


    public bool IsCurrentSequenceLinkedWithZone(ZoneName name)
    {
        // The IsCurrentSequenceLinkedWith* checks below are plain equality tests against the
        // current linked data. They stay true through nested sequences because
        // StartSequenceAndPreserveLinkedData copies that data.
        return currentSequenceData.LinkedZone == name;
    }

    public bool IsCurrentSequenceLinkedWithStructure(StructureName structure)
    {
        return currentSequenceData.LinkedStructure == structure;
    }

    public bool IsCurrentSequenceLinkedWithWall(WallName wall)
    {
        return currentSequenceData.LinkedWall == wall;
    }

    public bool IsCurrentSequenceLinkedWithRoof(RoofName roof)
    {
        return currentSequenceData.LinkedRoof == roof;
    }

    public bool IsCurrentSequenceLinkedWithResource(ResourceName resource)
    {
        return currentSequenceData.LinkedResource == resource;
    }

    public bool IsCurrentSequenceLinkedWithResourceType(ResourceType resType)
    {
        return currentSequenceData.LinkedResourceType == resType;
    }

    public bool IsCurrentSequenceLinkedWithTool(ToolName tool)
    {
        return currentSequenceData.LinkedTool == tool;
    }

    public bool IsCurrentSequenceLinkedWithWorkGroup(WorkGroupName workGroup)
    {
        return currentSequenceData.LinkedWorkGroup == workGroup;
    }

    public bool IsCurrentSequenceLinkedWithSocialClass(SocialClassType socialClassType)
    {
        return currentSequenceData.LinkedSocialClassType == socialClassType;
    }

    public bool IsCurrentSequenceLinkedWithOrganizationType(OrganizationType organizationType)
    {
        return currentSequenceData.LinkedOrganizationType == organizationType;
    }

    public bool IsCurrentSequenceLinkedWithCrop(CropName crop)
    {
        return currentSequenceData.LinkedCrop == crop;
    }

    public bool IsCurrentSequenceLinkedWithAnimal(AnimalName animal)
    {
        return currentSequenceData.LinkedAnimal == animal;
    }

    public bool IsCurrentSequenceLinkedWithProfession(NPCProfessionName profession)
    {
        return currentSequenceData.LinkedProfession == profession;
    }

    /// <summary>
    /// Returns the live object, not a copy, so changes made through it alter the running tutorial.
    /// </summary>
    public TutorialSequenceLinkedData GetTutorialSequenceData()
    {
        return currentSequenceData;
    }

    #endregion


    #region modification


    //when a glow item is activated, call this function with item as argument
    public void OnGlowElementActivated(UITutorialElementGlow item)
    {
        // Routes a UI item's activation to the ID-based overload using the item's registered ID.
        OnGlowElementActivated(item.glowID);
    }

    /// <summary>
    /// Advances the tutorial when the active element is used. It gets the next element from the
    /// sequence's map, and if there is none it completes the sequence. Example: in BuildZone with
    /// ZoneBuildMenu active, a click moves to BuildMenuAssetZone. The category check below may then
    /// switch to a tab such as ZoneCategoryTabPeasants, whose map entry returns to
    /// BuildMenuAssetZone when clicked.
    /// </summary>
    public void OnGlowElementActivated(GlowElementID elementID)
    {
        // HighlightZone never advances by activation. It is ended only by starting another
        // sequence or completing it from elsewhere.
        if (GetActiveGlowSequence() == GlowSequenceID.HighlightZone)
        {
            return;
        }

        // Stale or unrelated activations are ignored, which is why the build callbacks check
        // activeGlowElement before calling here.
        if (activeGlowElement != elementID)
        {
            return;
        }

        // An unknown main sequence, including Undefined, falls through to CompleteSequence instead
        // of throwing.
        if (glowSequenceLib.ContainsKey(currentSequenceData.mainSequence) && glowSequenceLib[currentSequenceData.mainSequence].GetNextElement(elementID) != GlowElementID.Undefined)
        {
            SetGlowElement(glowSequenceLib[currentSequenceData.mainSequence].GetNextElement(elementID), currentSequenceData.mainSequence);
        }
        else
        {
            CompleteSequence();
        }

        // Checked after the step so the new element is the one tested. Reaching the zone asset
        // step lets TestBuildSequences redirect to the right category tab.
        if (activeGlowElement == GlowElementID.BuildMenuAssetZone)
        {
            TestBuildSequences();
        }
    }

    /// <summary>
    /// Ends the running sequence, then either resumes the one it interrupted, taken from
    /// linkedSequence, or clears all linked data.
    /// </summary>
    public void CompleteSequence()
    {
        //don't need to play nice with our destruction because the next sequence will override whatever we do here
        SetGlowElement(GlowElementID.Undefined, GlowSequenceID.Undefined);

        // A link to an ID missing from the library is treated as no link, so the data is reset
        // instead.
        if (currentSequenceData.linkedSequence != GlowSequenceID.Undefined && glowSequenceLib.ContainsKey(currentSequenceData.linkedSequence))
        {
            // The ID is saved in a local before ResetLinkedSequence clears the field it came from.
            GlowSequenceID sequence = currentSequenceData.linkedSequence;
            currentSequenceData.mainSequence = GlowSequenceID.Undefined;
            // Cleared before the restart because StartSequenceAndPreserveLinkedData copies
            // currentSequenceData. The resumed sequence should not start out with itself as the
            // sequence to return to.
            ResetLinkedSequence();
            // The linked zone, structure and other links survive into the resumed sequence. For
            // example, a BuildProductionStructure that was paused for a nested BuildZone continues
            // with the same target structure once the zone is built.
            StartSequenceAndPreserveLinkedData(sequence);
        }
        else
        {
            // Without a follow-up, the zone, structure and other links are dropped as well.
            currentSequenceData.ResetData();
        }
    }

    public void ResetLinkedSequence()
    {
        // Forgets only the sequence to resume; all other linked data stays.
        currentSequenceData.linkedSequence = GlowSequenceID.Undefined;
    }

    /// <summary>
    /// Starts another sequence while keeping the current links, such as zone and structure. The
    /// copy is passed with linkActiveSequence true, so the running sequence can be stored as the
    /// one to come back to.
    /// </summary>
    public void StartSequenceAndPreserveLinkedData(GlowSequenceID sequenceToStart)
    {
        TutorialSequenceLinkedData data = new TutorialSequenceLinkedData(currentSequenceData);
        data.mainSequence = sequenceToStart;

        StartSequence(data, true);
    }

    /// <summary>
    /// Passing null stops everything. Passing the running sequence only re-notifies its glowing
    /// items. Any other sequence in the library replaces the current one, and an ID missing from
    /// the library is ignored.
    /// </summary>
    public void StartSequence(TutorialSequenceLinkedData sequenceData, bool linkActiveSequence = true)
    {
        if (sequenceData == null)
        {
            // The null path clears state directly. It raises no OnGlowingChange and leaves zone
            // glows as they were.
            currentSequenceData = new TutorialSequenceLinkedData();
            // Notification is off here. This matters because ToggleGlowElement's notification loop
            // indexes glowElementDB without a key check.
            ToggleGlowElement(activeGlowElement, false, false);
            activeGlowElement = GlowElementID.Undefined;
            return;
        }

        if (sequenceData.IsMatchingActiveSequence(currentSequenceData)) //if new sequence is actually the one currently active, then we only notify
        {
            // Re-requesting the running sequence only pings the items of the current step. The
            // step and the linked data are not touched.
            if (glowElementDB.ContainsKey(activeGlowElement))
            {
                foreach (UITutorialElementGlow item in glowElementDB[activeGlowElement])
                {
                    item.Notify();
                }
            }
        }
        else if (glowSequenceLib.ContainsKey(sequenceData.mainSequence))
        {
            //if the currentsequence is active, we save it as the secondary
            if (linkActiveSequence)
            {
                // Runs before the copy so the interrupted main sequence is stored in the data that
                // becomes current. It is skipped when the caller passes false.
                sequenceData.TryLinkCurrentActiveSequence(currentSequenceData.mainSequence);
            }

            //why do we store linked sequence instead of actually starting a sequence as we stop the first one?
            //because we want to start the nested sequence fully independently from the first one
            currentSequenceData = new TutorialSequenceLinkedData(sequenceData);

            // Zone glow is set before the first element so the zone highlight matches the new
            // sequence's linked zone from its first step.
            ActivateGlowOnZone(currentSequenceData.LinkedZone);
            // Because currentSequenceData already carries the new mainSequence, SetGlowElement
            // returns early when the starting element equals the previous active one. For example,
            // AdjustPriority then AdjustPlanting both start at ZoneVisibility, so the glow just
            // carries over and no notification or event fires.
            SetGlowElement(glowSequenceLib[currentSequenceData.mainSequence].GetStartingElement(), currentSequenceData.mainSequence, true);

            if (glowSequenceLib.ContainsKey(currentSequenceData.mainSequence) && glowSequenceLib[currentSequenceData.mainSequence].IsBuildSequence())
            {
                // A build sequence is checked against the world immediately. A start can therefore
                // redirect straight away, for example to BuildZone when the linked zone does not
                // exist yet.
                TestBuildSequences();
            }
        }
    }

    /// <summary>
    /// Changes the active element and main sequence together. Asking for the pair that is already
    /// active does nothing at all, including no event.
    /// </summary>
    public void SetGlowElement(GlowElementID newID, GlowSequenceID sequenceID, bool withNotification = false)
    {
        if (activeGlowElement == newID && currentSequenceData.mainSequence == sequenceID)
        {
            return;
        }

        //if we actually had registered any elements
        if (glowElementDB != null && glowElementDB.ContainsKey(activeGlowElement))
        {
            // The old element's items are switched off before activeGlowElement is overwritten,
            // since that field is the only record of which items were lit.
            ToggleGlowElement(activeGlowElement, false, withNotification);
        }

        //register our update
        activeGlowElement = newID;
        // SetGlowElement also writes mainSequence, so advancing through it keeps the two in step.
        // CompleteSequence uses this to clear both with one call.
        currentSequenceData.mainSequence = sequenceID;

        //if we actually have some registered items for other monobehaviours to subscribe to
        if (glowElementDB != null && glowElementDB.ContainsKey(activeGlowElement))
        {
            ToggleGlowElement(activeGlowElement, true, withNotification);
        }

        // Raised on every real change, even when no UI item is registered for the old or new ID.
        OnGlowingChange.Invoke();
    }

    //I don't want to pass down the zone because then we have to say which zone is the right one
    //so just handle it all here
    private void ActivateGlowOnZone(ZoneName zoneName)
    {
        currentSequenceData.LinkedZone = zoneName;

        //ActivateGlowOnCurrentZone
        foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems())
        {
            if (zone.GetZoneAsset().zoneName == zoneName)
            {
                // A matching zone stays dark when AssignFeaf is active or linked and the zone
                // already has a tenure. It also stays dark when quickbuild is active or linked
                // with a linked profession, and the zone either has no tenure or its owner's
                // family profession differs.
                if ((currentSequenceData.IsSequenceActiveOrLinked(GlowSequenceID.AssignFeaf) && zone.GetZoneTenure() != null)
                    || (currentSequenceData.IsSequenceActiveOrLinked(GlowSequenceID.BuildQuickbuildStructure)
                    && currentSequenceData.LinkedProfession != NPCProfessionName.Undefined
                    && (zone.GetZoneTenure() == null || zone.GetZoneTenure().GetOwner().GetFamilyProfession() != currentSequenceData.LinkedProfession)))
                {
                    zone.ToggleGlowActivated(false);
                }
                else
                {
                    zone.ToggleGlowActivated(true);
                }
            }
            else
            {
                zone.ToggleGlowActivated(false);
            }
        }
    }

    /// <summary>
    /// Sets the glow of every item registered under the ID and optionally notifies them. With
    /// notification on, the ID must be in glowElementDB, as SetGlowElement checks before calling.
    /// </summary>
    private void ToggleGlowElement(GlowElementID element, bool val, bool withNotification)
    {
        //reset everything
        if (glowElementDB != null && glowElementDB.ContainsKey(element))
        {
            foreach (UITutorialElementGlow item in glowElementDB[element])
            {
                item.ToggleGlow(val);
            }
        }

        if (withNotification)
        {
            // Notification runs after all toggles, so each item is already in its new state when
            // notified.
            foreach (UITutorialElementGlow item in glowElementDB[element])
            {
                item.Notify();
            }
        }
    }

    //used for structures
    public bool IsCurrentSequenceOfType(GlowSequenceType type)
    {
        // Returns false when no sequence runs or its ID is not in the library, so callers need no
        // separate active check.
        if (currentSequenceData.mainSequence != GlowSequenceID.Undefined && glowSequenceLib.ContainsKey(currentSequenceData.mainSequence))
        {
            return glowSequenceLib[currentSequenceData.mainSequence].IsType(type);
        }

        return false;
    }

    /// <summary>
    /// Steers build tutorials by world and UI state. If the linked zone does not exist, it routes
    /// through BuildZone. Otherwise it moves to the sequence for the linked structure, wall or
    /// roof, or steps back to a menu when the player has dropped the selection. It acts only when
    /// the main or linked sequence is a build sequence.
    /// </summary>
    public void TestBuildSequences()
    {
        // Both IDs are looked up without ContainsKey, so any non-Undefined main or linked sequence
        // here must exist in the library.
        if ((currentSequenceData.mainSequence != GlowSequenceID.Undefined && glowSequenceLib[currentSequenceData.mainSequence].IsBuildSequence())
            || (currentSequenceData.linkedSequence != GlowSequenceID.Undefined && glowSequenceLib[currentSequenceData.linkedSequence].IsBuildSequence()))
        {
            bool foundZone = false;

            foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems())
            {
                // A zone of the linked type counts as present. While AssignFeaf is main or linked,
                // only zones with no tenure count.
                if (zone.GetZoneAsset().zoneName == currentSequenceData.LinkedZone &&
                    (
                    (currentSequenceData.mainSequence != GlowSequenceID.AssignFeaf && currentSequenceData.linkedSequence != GlowSequenceID.AssignFeaf)
                    || (zone.GetZoneTenure() == null))
                    )
                {
                    foundZone = true;
                    break;
                }
            }

            // No usable zone yet: the player must build one first, and the branches below guide
            // them through the zone build menu.
            if (foundZone == false)
            {
                // first get back into zone building proper
                if (currentSequenceData.mainSequence != GlowSequenceID.BuildZone)
                {
                    // Starts BuildZone as a nested sequence, so the current build sequence becomes
                    // the one to resume when the zone is built.
                    StartSequenceAndPreserveLinkedData(GlowSequenceID.BuildZone);
                }
                else if (activeGlowElement == GlowElementID.BuildZone && PlayerManager.instance.GetZoneSelection() == null)
                {
                    // The player reached the build step but has no zone selected, so the tutorial
                    // points back at the zone build menu.
                    SetGlowElement(GlowElementID.ZoneBuildMenu, GlowSequenceID.BuildZone);
                }
                else if (activeGlowElement == GlowElementID.BuildMenuAssetZone &&
            UIManager.instance.IsZoneToggleCategoryActive(currentSequenceData.LinkedZone) == false)
                {
                    // Chooses the category tab that lists the linked zone. For example, a zone in
                    // peasantZones lights ZoneCategoryTabPeasants. A zone in none of the four
                    // lists leaves the element unchanged.
                    if (BuildManager.instance.essentialZones.Contains(currentSequenceData.LinkedZone))
                    {
                        SetGlowElement(GlowElementID.ZoneCategoryTabEssentials, GlowSequenceID.BuildZone);
                    }
                    else if (BuildManager.instance.peasantZones.Contains(currentSequenceData.LinkedZone))
                    {
                        SetGlowElement(GlowElementID.ZoneCategoryTabPeasants, GlowSequenceID.BuildZone);
                    }
                    else if (BuildManager.instance.artisanZones.Contains(currentSequenceData.LinkedZone))
                    {
                        //artisan zones are listed under the nobles tab
                        SetGlowElement(GlowElementID.ZoneCategoryTabNobles, GlowSequenceID.BuildZone);
                    }
                    else if (BuildManager.instance.clergyZones.Contains(currentSequenceData.LinkedZone))
                    {
                        SetGlowElement(GlowElementID.ZoneCategoryTabClergy, GlowSequenceID.BuildZone);
                    }
                }

            }
            else if (foundZone == true && currentSequenceData.LinkedStructure != StructureName.Undefined)
            {
                // Quickbuild only steps back when nothing is selected at the BuildObject step.
                // Zone visibility decides whether the route restarts at the highlight or at the
                // visibility toggle.
                if (currentSequenceData.mainSequence == GlowSequenceID.BuildQuickbuildStructure)
                {
                    if (activeGlowElement == GlowElementID.BuildObject)
                    {
                        if (PlayerManager.instance.GetBuildSelection() == null)
                        {
                            if (UIManager.instance.IsZoneVisible())
                            {
                                SetGlowElement(GlowElementID.ZoneHighlight, GlowSequenceID.BuildQuickbuildStructure);
                            }
                            else
                            {
                                SetGlowElement(GlowElementID.ZoneVisibility, GlowSequenceID.BuildQuickbuildStructure);
                            }
                        }
                    }
                }
                else
                {
                    // Storage, furniture, door and decoration libraries are checked first. A
                    // structure in any of them uses its own menu and never takes the production
                    // tab detour below.
                    if (BuildManager.instance.storageSubAssetLibrary.ContainsKey(currentSequenceData.LinkedStructure))
                    {
                        LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildStorageStructure, GlowElementID.BuildObject, GlowElementID.StoragesBuildMenu);
                    }
                    else if (BuildManager.instance.furnitureSubAssetLibrary.ContainsKey(currentSequenceData.LinkedStructure))
                    {
                        LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildFurnitureStructure, GlowElementID.BuildObject, GlowElementID.FurnitureBuildMenu);
                    }
                    else if (BuildManager.instance.doorSubAssetLibrary.ContainsKey(currentSequenceData.LinkedStructure))
                    {
                        LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildWallOrDoor, GlowElementID.BuildObject, GlowElementID.WallBuildMenu);
                    }
                    else if (BuildManager.instance.structuresInDecorationsSubLibrary.ContainsKey(currentSequenceData.LinkedStructure))
                    {
                        LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildDecoration, GlowElementID.BuildObject, GlowElementID.DecorationBuildMenu);
                    }
                    else if (activeGlowElement == GlowElementID.BuildMenuAsset &&
                 UIManager.instance.IsProductionToggleCategoryActive(currentSequenceData.LinkedStructure) == false)
                    {
                        if (BuildManager.instance.essentialZones.Contains(currentSequenceData.LinkedZone))
                        {
                            SetGlowElement(GlowElementID.ProductionCategoryTabEssentials, GlowSequenceID.BuildProductionStructure);
                        }
                        else if (BuildManager.instance.peasantZones.Contains(currentSequenceData.LinkedZone))
                        {
                            SetGlowElement(GlowElementID.ProductionCategoryTabPeasants, GlowSequenceID.BuildProductionStructure);
                        }
                        else if (BuildManager.instance.artisanZones.Contains(currentSequenceData.LinkedZone))
                        {
                            //artisan structures are listed under the nobles tab
                            SetGlowElement(GlowElementID.ProductionCategoryTabNobles, GlowSequenceID.BuildProductionStructure);
                        }
                        else if (BuildManager.instance.clergyZones.Contains(currentSequenceData.LinkedZone))
                        {
                            SetGlowElement(GlowElementID.ProductionCategoryTabClergy, GlowSequenceID.BuildProductionStructure);
                        }
                    }
                    else
                    {
                        // Any other structure is treated as production: start that sequence, or
                        // step back to its menu when the selection is lost.
                        LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildProductionStructure, GlowElementID.BuildObject, GlowElementID.ProductionBuildMenu);
                    }
                }
            }
            else if (foundZone == true && currentSequenceData.LinkedWall != WallName.Undefined)
            {
                LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildWallOrDoor, GlowElementID.BuildObject, GlowElementID.WallBuildMenu);
            }
            else if (foundZone == true && currentSequenceData.LinkedRoof != RoofName.Undefined)
            {
                LinkSequenceOrActivateBuildMenuItem(GlowSequenceID.BuildRoof, GlowElementID.BuildObject, GlowElementID.RoofBuildMenu);
            }
            else if (foundZone == true && activeGlowElement == GlowElementID.ZoneVisibility && UIManager.instance.IsZoneVisible())
            {
                OnGlowElementActivated(GlowElementID.ZoneVisibility);
            }
        }
    }

    /// <summary>
    /// Starts the desired sequence while keeping the links, or, if it is already running, returns
    /// from the build step to its menu button when the player has no build selection.
    /// </summary>
    private void LinkSequenceOrActivateBuildMenuItem(GlowSequenceID desiredSequence, GlowElementID desiredElement, GlowElementID targetBuildMenu)
    {
        if (currentSequenceData.mainSequence != desiredSequence)
        {
            // Because StartSequence calls TestBuildSequences again for build sequences, the new
            // sequence is checked against the world at once.
            StartSequenceAndPreserveLinkedData(desiredSequence);
        }
        else if (activeGlowElement == desiredElement && PlayerManager.instance.GetBuildSelection() == null)
        {
            SetGlowElement(targetBuildMenu, desiredSequence);
        }
    }


    /// <summary>
    /// Called when a structure is built. It advances only while the tutorial waits at BuildObject
    /// for that same linked structure. The wall, roof and zone callbacks below follow the same
    /// rule.
    /// </summary>
    public void OnStructureBuilt(StructureName structure)
    {
        if (activeGlowElement == GlowElementID.BuildObject && structure == currentSequenceData.LinkedStructure)
        {
            OnGlowElementActivated(GlowElementID.BuildObject);
        }
    }

    public void OnWallBuilt(WallName wall)
    {
        if (activeGlowElement == GlowElementID.BuildObject && wall == currentSequenceData.LinkedWall)
        {
            OnGlowElementActivated(GlowElementID.BuildObject);
        }
    }

    public void OnRoofBuilt(RoofName roof)
    {
        if (activeGlowElement == GlowElementID.BuildObject && roof == currentSequenceData.LinkedRoof)
        {
            OnGlowElementActivated(GlowElementID.BuildObject);
        }
    }

    /// <summary>
    /// Completes the zone step only for a zone of the linked type while BuildZone is the active
    /// element. If BuildZone was nested, this can lead through CompleteSequence back into the build
    /// sequence it paused.
    /// </summary>
    public void OnZoneBuilt(ZoneName zone)
    {
        if (activeGlowElement == GlowElementID.BuildZone && zone == currentSequenceData.LinkedZone)
        {
            OnGlowElementActivated(GlowElementID.BuildZone);
        }
    }

    #endregion

}
