/*
 * Static entry point through which the game gets localized text. Init stores the per-language JSON
 * assets, builds the flag-icon table and loads the starting language. LoadLanguage later swaps in
 * a fresh LocalizationLibrary when the language changes. Each Get method reads one book from the
 * current library and returns either its entry or the key's own ToString. A getter throws
 * NullReferenceException before Init, or when its book's library was absent from the JSON. The
 * Serializable classes at the top mirror the JSON layout that JsonUtility reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Debuffs;

/// <summary>
/// Root of the JSON document: one entry per language, of which LocalizationLibrary uses only the
/// first whose languageID matches.
/// </summary>
[Serializable] public class LocalizationData
{
    public LocalizationLanguageData[] data;
}

[Serializable] public class LocalizationLanguageData
{
    /// <summary>
    /// Compared as a string with the LanguageID member name, such as en_US.
    /// </summary>
    public string languageID;
    public List<LocalizationLibraryData> library;
}

[Serializable] public class LocalizationLibraryData
{
    /// <summary>
    /// Must match a LocalizationLibraryName member name exactly, otherwise the library is skipped.
    /// </summary>
    public string libraryName;
    public List<LocalizationItem> items;
}

[Serializable] public class LocalizationItem
{
    /// <summary>
    /// For the generic books this is an enum member name. For the notification books it is written
    /// as name_subtype.
    /// </summary>
    public string key;
    public string val;

    /// <summary>
    /// A parameterless constructor for creating items outside the JSON loader; JsonUtility itself
    /// fills the public fields directly.
    /// </summary>
    public LocalizationItem()
    {

    }

    public LocalizationItem(string key, string val)
    {
        this.key = key;
        this.val = val;
    }
}

/// <summary>
/// Pairs a language with its JSON TextAsset. Init receives a list of these, and LoadLanguage reads
/// textAsset.text for the chosen language.
/// </summary>
[Serializable]
public class LanguageData
{
    public LanguageID languageID;
    public TextAsset textAsset;
}

public static class LocalizationManager
{
    /// <summary>
    /// The last locale that LoadLanguage found in sourceText; it is unchanged when a requested
    /// locale is missing.
    /// </summary>
    static LanguageID language;
    /// <summary>
    /// Null until the first successful LoadLanguage. Every getter dereferences it and then one of
    /// its book fields.
    /// </summary>
    static LocalizationLibrary library;

    static List<LanguageData> sourceText;

    /// <summary>
    /// Holds only the languages for which a sprite with the matching name was found.
    /// </summary>
    static Dictionary<LanguageID, Sprite> languageIconLib;

    /// <summary>
    /// Created at the end of Init and replaced on every later Init, which drops listeners added
    /// earlier; nothing in this class invokes it.
    /// </summary>
    public static UnityEvent onLanguageChange;

    /// <summary>
    /// Order matters here: sourceText must be set before LoadLanguage, which searches it. If locale
    /// is missing from sourceText, no library is loaded and every getter throws.
    /// </summary>
    public static void Init(LanguageID locale, List<LanguageData> sourceText)
    {
        LocalizationManager.sourceText = sourceText;

        CreateLanguageIconLib();

        LoadLanguage(locale);

        onLanguageChange = new UnityEvent();
    }

    /// <summary>
    /// Returns false with an empty value for every input, so callers must treat the value as not
    /// found.
    /// </summary>
    public static bool TryGetValueFromFile(LanguageID languageID, string libName, string key, out string val)
    {
        val = "";

        return false;
    }

    /// <summary>
    /// Returns false for every input; nothing is written.
    /// </summary>
    public static bool TryUpdateValueInFile(LanguageID languageID, string libName, string key, string newVal, bool allowCreateNew = false)
    {
        return false;
    }

    /// <summary>
    /// Returns an empty list for every library name.
    /// </summary>
    public static List<string> GetAllKeysForLibrary(LocalizationLibraryName libName)
    {
        return new List<string>();
    }

    /// <summary>
    /// Calls the per-file method for six fixed languages and returns true whatever those calls
    /// return. Adding a language to the game means adding a call here and in the rename and remove
    /// helpers below.
    /// </summary>
    public static bool TryGenerateKeysForLibraryInAllFiles(LocalizationLibraryName libName)
    {
        TryGenerateKeysForLibraryInFile(LanguageID.en_US, libName);
        TryGenerateKeysForLibraryInFile(LanguageID.cs_CZ, libName);
        TryGenerateKeysForLibraryInFile(LanguageID.de_DE, libName);
        TryGenerateKeysForLibraryInFile(LanguageID.fr_FR, libName);
        TryGenerateKeysForLibraryInFile(LanguageID.ru_RU, libName);
        TryGenerateKeysForLibraryInFile(LanguageID.zh_CN, libName);

        return true;
    }

    /// <summary>
    /// Returns true for every input without doing any work.
    /// </summary>
    public static bool TryGenerateKeysForLibraryInFile(LanguageID languageID, LocalizationLibraryName libName)
    {
        return true;
    }

    /// <summary>
    /// Repeats the rename for the same six languages and reports true regardless of each per-file
    /// result.
    /// </summary>
    public static bool TryRenameKeyInAllFiles(string libName, string labelKey, string newKey)
    {
        TryRenameKeyInFile(LanguageID.en_US, libName, labelKey, newKey);
        TryRenameKeyInFile(LanguageID.cs_CZ, libName, labelKey, newKey);
        TryRenameKeyInFile(LanguageID.de_DE, libName, labelKey, newKey);
        TryRenameKeyInFile(LanguageID.fr_FR, libName, labelKey, newKey);
        TryRenameKeyInFile(LanguageID.ru_RU, libName, labelKey, newKey);
        TryRenameKeyInFile(LanguageID.zh_CN, libName, labelKey, newKey);

        return true;
    }

    /// <summary>
    /// Returns false for every input; no key is renamed.
    /// </summary>
    public static bool TryRenameKeyInFile(LanguageID languageID, string libName, string key, string newKey)
    {
        return false;
    }

    /// <summary>
    /// Same six-language loop as the rename helper; the per-file results are discarded and true is
    /// returned.
    /// </summary>
    public static bool TryRemoveKeyInAllFiles(string libName, string labelKey)
    {



        TryRemoveKeyInFile(LanguageID.en_US, libName, labelKey);
        TryRemoveKeyInFile(LanguageID.cs_CZ, libName, labelKey);
        TryRemoveKeyInFile(LanguageID.de_DE, libName, labelKey);
        TryRemoveKeyInFile(LanguageID.fr_FR, libName, labelKey);
        TryRemoveKeyInFile(LanguageID.ru_RU, libName, labelKey);
        TryRemoveKeyInFile(LanguageID.zh_CN, libName, labelKey);

        return true;
    }

    /// <summary>
    /// Returns false for every input; no key is removed.
    /// </summary>
    public static bool TryRemoveKeyInFile(LanguageID languageID, string libName, string key)
    {
        return false;
    }

    /// <summary>
    /// Loads every sprite under Resources/Textures/LanguageIcons and matches each one to a
    /// LanguageID by exact name. For example, a sprite named de_DE becomes the icon for
    /// LanguageID.de_DE. Undefined is skipped.
    /// </summary>
    static void CreateLanguageIconLib()
    {
        languageIconLib = new Dictionary<LanguageID, Sprite>();

        Sprite[] sprites = Resources.LoadAll<Sprite>("Textures/LanguageIcons");

        foreach (LanguageID languageID in Enum.GetValues(typeof(LanguageID)))
        {
            if (languageID == LanguageID.Undefined)
            {
                continue;
            }

            string srchString = languageID.ToString();

            Sprite foundSprite = null;
            for (int i = 0; i < sprites.Length; i++)
            {
                // The loop does not stop at the first hit, so if two sprites share a name, the
                // last one wins.
                if (sprites[i].name == srchString)
                {
                    foundSprite = sprites[i];
                }
            }

            // Languages without a sprite are left out of the table, so GetLanguageIcon returns
            // null for them.
            if (foundSprite == null)
            {
                continue;
            }

            languageIconLib.Add(languageID, foundSprite);
        }
    }

    /// <summary>
    /// Returns null for a locale with no icon. languageIconLib is created only in Init, so calling
    /// this earlier throws NullReferenceException.
    /// </summary>
    public static Sprite GetLanguageIcon(LanguageID locale)
    {
        Sprite sprite = null;

        languageIconLib.TryGetValue(locale, out sprite);

        return sprite;
    }

    /// <summary>
    /// Replaces the library only when sourceText has an entry for locale. Otherwise language and
    /// library keep their previous values. The first matching entry wins.
    /// </summary>
    public static void LoadLanguage(LanguageID locale)
    {
        for(int i = 0; i < sourceText.Count; i++)
        {
            if(sourceText[i].languageID == locale)
            {
                language = locale;
                library = new LocalizationLibrary();
                // locale.ToString() yields the member name, such as en_US, which must equal the
                // languageID inside that asset's JSON, or the new library ends up with no books.
                library.LoadLanguageData(sourceText[i].textAsset.text, locale.ToString());
                return;
            }
        }
    }

    public static LanguageID GetActiveLocale()
    {
        return language;
    }

    /// <summary>
    /// The UI book is keyed by strings, so an unknown key comes back unchanged as the displayed
    /// text.
    /// </summary>
    public static string GetUIText(string key)
    {
        return library.UITextBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// Return the formatted name of this input action.
    /// </summary>
    public static string GetInputActionName(InputAction action, ControlTypeName controlType = ControlTypeName.Basic, bool isAlt = false, bool showIsHold = false)
    {
        // Builds the label piece by piece in a fixed order: optional Alt prefix, translated action
        // name, speed multiplier, hold marker, and control-type suffix. For example, with isAlt
        // set, an action named Speed II and a non-Basic controlType, the result is the Alt name, a
        // space, the Speed II translation, " (2x)", then " - " and the control-type name.
        string string1 = "";
        if (isAlt)
        {
            string1 = LocalizationManager.GetDisplayName(ControlTypeName.Alt) + " ";
        }

        string1 += library.inputActionNameBook.GetValueFromDictionary(action.name);

        // The multipliers are appended as literal text after the translated name, so translations
        // of the speed actions should not include them.
        if (action.name == "Speed I")
        {
            string1 += " (1x)";
        }

        if (action.name == "Speed II")
        {
            string1 += " (2x)";
        }

        if (action.name == "Speed III")
        {
            string1 += " (4x)";
        }

        if (action.name == "Speed IV")
        {
            string1 += " (8x)";
        }


        // The hold marker appears only when the caller asks for it and Utils.IsActionHoldType
        // reports the action as a hold action.
        if (showIsHold)
        {
            if (Utils.IsActionHoldType(action))
            {
                string1 += " (" + LocalizationManager.GetDisplayName(ControlTypeName.Hold) + ")";
            }
        }

        // Basic is the default and adds no suffix; any other control type appends its translated
        // name after a dash.
        if (controlType != ControlTypeName.Basic)
        {
            string1 += " - " + LocalizationManager.GetDisplayName(controlType);
        }

        return string1;
    }

    public static string GetDisplayName(NewGamePageType key)
    {
        return library.newGamePageTypeNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(RoyaltyType key)
    {
        return library.royaltyTypeNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(DifficultyClass key)
    {
        return library.difficultyClassNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(DifficultyOption key)
    {
        return library.difficultyOptionBook.GetValueFromDictionary(key);
    }

    public static string GetDifficultyDescription(DifficultyOption key)
    {
        return library.difficultyOptionDescriptionBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(GameModuleName key)
    {
        return library.gameModuleName.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(MarketActionDataType key)
    {
        return library.marketActionDataTypeBook.GetValueFromDictionary(key);
    }

    public static string GetGameModuleDescription(GameModuleName key)
    {
        return library.gameModuleDescription.GetValueFromDictionary(key);
    }

    /// <summary>
    /// Looks up any string key, including action-map names, which GetInputActionName never passes.
    /// </summary>
    public static string GetInputActionNameValue(string key)
    {
        return library.inputActionNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(MountainTypeFilterTemplateName key)
    {
        return library.mountainTypeFilterTemplateNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ClimateTemplateName key)
    {
        return library.climateTemplateNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ControlTypeName key)
    {
        return library.controlTypeNameBook.GetValueFromDictionary(key);
    }

    public static string GetActivityGerund(string key)
    {
        return library.activityGerundBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// subtype defaults to 0, the same value that the tuple book assigns to keys whose subtype part
    /// did not parse.
    /// </summary>
    public static string GetNotificationTitle(NotificationName key, int subtype = 0)
    {
        return library.notificationNameTitleBook.GetValueFromDictionary(new Tuple<int, NotificationName>(subtype, key));
    }

    /// <summary>
    /// Uses the same (subtype, key) scheme as the title, looked up in the description book.
    /// </summary>
    public static string GetNotificationDescription(NotificationName key, int subtype = 0)
    {
        return library.notificationNameDescriptionBook.GetValueFromDictionary(new Tuple<int, NotificationName>(subtype, key));
    }

    public static string GetDisplayName(GenericActivityGerund key)
    {
        return library.genericActivityGerundBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(NPCAgeGroup key)
    {
        return library.NPCAgeGroupBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(TutorialChapters key)
    {
        return library.tutorialChaptersBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(FamilyDebuffType key)
    {
        return library.familyDebuffTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(SettlementDebuffType key)
    {
        return library.settlementDebuffTypeBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// GetDisplayName is overloaded by key type, so the compiler picks the book from the argument's
    /// enum type. Passing the wrong enum selects another book rather than failing.
    /// </summary>
    public static string GetDisplayName(WallName key)
    {
        return library.wallNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(FloorName key)
    {
        return library.floorNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ZoneName key)
    {
        return library.zoneNameBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// Reads the ZoneNameAkuzativ book, so the text can differ from GetDisplayName for the same
    /// zone.
    /// </summary>
    public static string GetDisplayNameAkuzativ(ZoneName key)
    {
        return library.zoneNameAkuzativBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameGenitive(ZoneName key)
    {
        return library.zoneNameGenitiveBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(StructureName key)
    {
        return library.structureNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(DecorationName key)
    {
        return library.decorationNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ResourceName key)
    {
        return library.resourceNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ResourceType key)
    {
        return library.resourceTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(CropName key)
    {
        return library.cropNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(TreeName key)
    {
        return library.treeNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(TerrainTypeName key)
    {
        return library.terrainTypeNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(MapTypeName key)
    {
        return library.mapTypeNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(NPCProfessionName key)
    {
        return library.NPCProfessionNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(PublicHearingEncounterName key)
    {
        return library.publicHearingEncounterNameBook.GetValueFromDictionary(key);
    }

    public static string GetEncounterSpeech(PublicHearingEncounterName key)
    {
        return library.publicHearingEncounterSpeechBook.GetValueFromDictionary(key);
    }

    public static string GetEncounterPretext(PublicHearingEncounterName key)
    {
        return library.publicHearingEncounterPretextBook.GetValueFromDictionary(key);
    }

    public static string GetGameOverText(GameOverTrigger key)
    {
        return library.gameOverTriggerTextBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameInstrumental(NPCProfessionName key)
    {
        return library.NPCProfessionNameInstrumentalBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(NPCPersonalityType key)
    {
        return library.NPCPersonalityTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(EquipmentName key)
    {
        return library.equipmentNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ToolName key)
    {
        return library.toolNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(AnimalName key)
    {
        return library.animalNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(SeasonName key)
    {
        return library.seasonNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(CookingIngredient key)
    {
        return library.cookingIngredientBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(RoofName key)
    {
        return library.roofNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ActiveOrganization.CaravanFamilyState key)
    {
        return library.caravanFamilyStateBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(BeautyRating key)
    {
        return library.beautyRatingBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// Flavor text comes from its own book; a zone or structure can have a display name and still
    /// return its identifier here.
    /// </summary>
    public static string GetFlavorText(StructureName key)
    {
        return library.structureFlavorBook.GetValueFromDictionary(key);
    }

    public static string GetFlavorText(ZoneName key)
    {
        return library.zoneFlavorBook.GetValueFromDictionary(key);
    }

    public static string GetFlavorText(DecorationName key)
    {
        return library.decorationFlavorBook.GetValueFromDictionary(key);
    }

    public static string GetFlavorText(FloorName key)
    {
        return library.floorFlavorBook.GetValueFromDictionary(key);
    }

    public static string GetFlavorText(RoofName key)
    {
        return library.roofFlavorBook.GetValueFromDictionary(key);
    }

    public static string GetFlavorText(WallName key)
    {
        return library.wallFlavorBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(Skills.SkillName key)
    {
        return library.skillNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(WorkGroupName key)
    {
        return library.workGroupNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameGenitive(WorkGroupName key)
    {
        return library.workGroupNameGenitiveBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(ImportantPersonType key)
    {
        return library.importantPersonTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameAkuzativ(ImportantPersonType key)
    {
        return library.importantPersonTypeAkuzativeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(HealthConditionType key)
    {
        return library.healthConditionTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(AgentHealthConditionDebuffType key)
    {
        return library.healthConditionDebuffTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(EquipmentSlot key)
    {
        return library.equipmentSlotBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// Reads requestableSoldierTemplateNameBook, the field that holds the RegimentTypeName library.
    /// </summary>
    public static string GetDisplayName(RegimentTypeName key)
    {
        return library.requestableSoldierTemplateNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(BuildableTierName key)
    {
        return library.BuildableTierNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(OrganizationType key)
    {
        return library.organizationTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameDative(OrganizationType key)
    {
        return library.organizationTypeDativeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(WorkGroupCategory key)
    {
        return library.workGroupCategoryBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameGenitive(WorkGroupCategory key)
    {
        return library.workGroupCategoryGenitiveBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(WorkGroupHierarchyType key)
    {
        return library.workGroupHierarchyTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(FamilyBookPageType key)
    {
        return library.familyBookPageTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(AgentFilterType key)
    {
        return library.agentFilterTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(CriminalActName key)
    {
        return library.criminalActNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(DeteriorationRating key)
    {
        return library.deteriorationRatingBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(InsulationRating key)
    {
        return library.insulationRatingBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(StructureSubCategoryName key)
    {
        return library.structureSubCategoryNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayNameGenitive(StructureSubCategoryName key)
    {
        return library.structureSubCategoryNameGenitiveBook.GetValueFromDictionary(key);
    }

    public static string GetGoalGroupSpeechText(GoalGroupName key)
    {
        return library.goalGroupNameSpeechBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(Needs.AgentNeedName key)
    {
        return library.agentNeedNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(WealthClass key)
    {
        return library.wealthClassBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(OppositionLevelName key)
    {
        return library.oppositionLevelNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(AccountingReportTabName key)
    {
        return library.accountingReportTabNameBook.GetValueFromDictionary(key);
    }

    public static string GetAccountingTabHelp(AccountingReportTabName key)
    {
        return library.accountingReportTabHelpBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(PriorityTabName key)
    {
        return library.priorityTabNameBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(AgentDebuffType key)
    {
        return library.agentDebuffTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(AnimalDebuffType key)
    {
        return library.animalDebuffTypeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(WarehouseResourceMode key)
    {
        return library.warehouseResourceModeBook.GetValueFromDictionary(key);
    }

    public static string GetDisplayName(FinancesTabName key)
    {
        return library.financesTabNameBook.GetValueFromDictionary(key);
    }

    public static string GetWarehouseResourceModeTip(WarehouseResourceMode key)
    {
        return library.warehouseResourceModeTipBook.GetValueFromDictionary(key);
    }

    public static string GetTutorialTipTitle(TutorialTipTrigger key)
    {
        return library.tutorialTipTitleBook.GetValueFromDictionary(key);
    }

    public static string GetTutorialTipDescription(TutorialTipTrigger key)
    {
        return library.tutorialTipDescriptionBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// String-keyed like GetUIText, so an unknown key is returned as given.
    /// </summary>
    public static string GetTutorialText(string key)
    {
        return library.tutorialTextBook.GetValueFromDictionary(key);
    }

    /// <summary>
    /// Language names are fixed strings written in each language itself and are not read from any
    /// book, so the language list looks the same whatever locale is loaded. Any other LanguageID,
    /// such as Undefined, falls back to its member name.
    /// </summary>
    public static string GetDisplayName(LanguageID name)
    {
        switch (name)
        {
            case LanguageID.cs_CZ: return "Čeština";
            case LanguageID.en_US: return "English";
            case LanguageID.ru_RU: return "Русский";
            case LanguageID.fr_FR: return "Française";
            case LanguageID.de_DE: return "Deutsch";
            case LanguageID.zh_CN: return "中文";
            default: return name.ToString();
        }
    }
}
