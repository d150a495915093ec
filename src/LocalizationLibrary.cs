/*
 * Builds, for one language, the set of translation tables that the rest of the game reads its text
 * from. LoadLanguageData parses a JSON document with JsonUtility into LocalizationData and picks
 * the first language entry whose languageID equals the requested string. It turns each recognised
 * library in that entry into a typed book, and it stores the book both in its own public field and
 * in the bookshelve list. LocalizationManager's getters read the fields, while the list gathers
 * every book built in this load so they can be handled together through ILocalizationLibraryBook.
 * A library that is absent from the data leaves its field null on a fresh instance, and any getter
 * that reads that field will then throw.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Holds one book per localization library. LocalizationManager.LoadLanguage creates a new instance
/// for every language it loads, so fields never carry books over from a previous language.
/// </summary>
public class LocalizationLibrary
{
    /// <summary>
    /// Every book created by the last LoadLanguageData call, in the order its libraries appear in
    /// the JSON. The list is rebuilt from empty on each call. A library name listed twice in the
    /// data adds two entries here, while the matching field keeps only the later book.
    /// </summary>
    public List<ILocalizationLibraryBook> bookshelve;


    /// <summary>
    /// Filled from the ResourceTypes library. Like the other enum-keyed books below, a lookup for a
    /// value with no entry returns the enum member name instead of translated text.
    /// </summary>
    public LocalizationLibraryBook<ResourceType> resourceTypeBook;
    /// <summary>
    /// Filled from the Crops library; the library names are plural while most field names are
    /// singular, so the switch below is the reference for which JSON library feeds which field.
    /// </summary>
    public LocalizationLibraryBook<CropName> cropNameBook;

    /// <summary>
    /// Filled from the Trees library and keyed by TreeName.
    /// </summary>
    public LocalizationLibraryBook<TreeName> treeNameBook;

    /// <summary>
    /// Filled from the TerrainType library.
    /// </summary>
    public LocalizationLibraryBook<TerrainTypeName> terrainTypeNameBook;

    /// <summary>
    /// Filled from the Walls library; wallFlavorBook further down uses the same WallName keys for a
    /// separate text.
    /// </summary>
    public LocalizationLibraryBook<WallName> wallNameBook;
    public LocalizationLibraryBook<FloorName> floorNameBook;
    public LocalizationLibraryBook<ZoneName> zoneNameBook;
    /// <summary>
    /// Case-form books for zones share the ZoneName keys of zoneNameBook but come from their own
    /// libraries (ZoneNameAkuzativ and ZoneNameGenitive). Each form is therefore translated, and
    /// can be missing, independently of the plain name.
    /// </summary>
    public LocalizationLibraryBook<ZoneName> zoneNameAkuzativBook;
    public LocalizationLibraryBook<ZoneName> zoneNameGenitiveBook;

    /// <summary>
    /// Filled from the StructureName library; structureFlavorBook holds separate text for the same
    /// keys.
    /// </summary>
    public LocalizationLibraryBook<StructureName> structureNameBook;

    /// <summary>
    /// Filled from the Decorations library.
    /// </summary>
    public LocalizationLibraryBook<DecorationName> decorationNameBook;

    public LocalizationLibraryBook<ResourceName> resourceNameBook;

    /// <summary>
    /// Filled from the MapTypeName library.
    /// </summary>
    public LocalizationLibraryBook<MapTypeName> mapTypeNameBook;

    public LocalizationLibraryBook<NPCProfessionName> NPCProfessionNameBook;
    /// <summary>
    /// Same NPCProfessionName keys as the book above, but loaded from the
    /// NPCProfessionNameInstrumental library, so the instrumental form is looked up separately from
    /// the plain name.
    /// </summary>
    public LocalizationLibraryBook<NPCProfessionName> NPCProfessionNameInstrumentalBook;

    public LocalizationLibraryBook<NPCPersonalityType> NPCPersonalityTypeBook;

    public LocalizationLibraryBook<EquipmentName> equipmentNameBook;

    public LocalizationLibraryBook<ToolName> toolNameBook;

    public LocalizationLibraryBook<AnimalName> animalNameBook;

    public LocalizationLibraryBook<SeasonName> seasonNameBook;

    public LocalizationLibraryBook<CookingIngredient> cookingIngredientBook;

    /// <summary>
    /// Filled from the TutorialChapters library and keyed by the TutorialChapters enum.
    /// </summary>
    public LocalizationLibraryBook<TutorialChapters> tutorialChaptersBook;
    /// <summary>
    /// Filled from the AgeGroup library, whose name differs from the field and key type names.
    /// </summary>
    public LocalizationLibraryBook<NPCAgeGroup> NPCAgeGroupBook;

    public LocalizationLibraryBook<RoofName> roofNameBook;
    public LocalizationLibraryBook<BeautyRating> beautyRatingBook;

    public LocalizationLibraryBook<WorkGroupName> workGroupNameBook;
    /// <summary>
    /// Keyed by a type nested in ActiveOrganization and filled from the CaravanFamilyState library.
    /// </summary>
    public LocalizationLibraryBook<ActiveOrganization.CaravanFamilyState> caravanFamilyStateBook;

    /// <summary>
    /// Keyed by raw strings instead of an enum, so the UI library can hold arbitrary keys.
    /// GetUIText looks entries up by the same string.
    /// </summary>
    public LocalizationLibraryBook<string> UITextBook;
    /// <summary>
    /// String-keyed like UITextBook and filled from the ActivityGerunds library.
    /// genericActivityGerundBook below is the enum-keyed counterpart filled from GenericGerunds.
    /// </summary>
    public LocalizationLibraryBook<string> activityGerundBook;
    public LocalizationLibraryBook<GenericActivityGerund> genericActivityGerundBook;

    /// <summary>
    /// Flavor books share key types with the matching name books (structure, decoration, floor,
    /// roof, wall and zone) but are loaded from separate Flavor libraries. A key can therefore have
    /// a name without flavor text, or the reverse, and a missing flavor entry returns the enum
    /// member name.
    /// </summary>
    public LocalizationLibraryBook<StructureName> structureFlavorBook;
    public LocalizationLibraryBook<DecorationName> decorationFlavorBook;
    public LocalizationLibraryBook<FloorName> floorFlavorBook;
    public LocalizationLibraryBook<RoofName> roofFlavorBook;
    public LocalizationLibraryBook<WallName> wallFlavorBook;
    public LocalizationLibraryBook<ZoneName> zoneFlavorBook;

    /// <summary>
    /// Keyed by the SkillName type nested in Skills.
    /// </summary>
    public LocalizationLibraryBook<Skills.SkillName> skillNameBook;

    public LocalizationLibraryBook<ImportantPersonType> importantPersonTypeBook;
    /// <summary>
    /// Same ImportantPersonType keys as the book above, filled from the ImportantPersonTypeAkuzativ
    /// library.
    /// </summary>
    public LocalizationLibraryBook<ImportantPersonType> importantPersonTypeAkuzativeBook;
    /// <summary>
    /// The two health books use different key types from the Debuffs namespace. This one is fed by
    /// the HealthConditionType library, the next by HealthConditionDebuffType.
    /// </summary>
    public LocalizationLibraryBook<Debuffs.HealthConditionType> healthConditionTypeBook;
    public LocalizationLibraryBook<Debuffs.AgentHealthConditionDebuffType> healthConditionDebuffTypeBook;
    public LocalizationLibraryBook<EquipmentSlot> equipmentSlotBook;

    /// <summary>
    /// Keyed by RegimentTypeName and filled from the RegimentTypeName library;
    /// GetDisplayName(RegimentTypeName) reads it under this field name.
    /// </summary>
    public LocalizationLibraryBook<RegimentTypeName> requestableSoldierTemplateNameBook;

    public LocalizationLibraryBook<BuildableTierName> BuildableTierNameBook;

    public LocalizationLibraryBook<OrganizationType> organizationTypeBook;
    /// <summary>
    /// Same OrganizationType keys as organizationTypeBook, loaded from the OrganizationTypeDative
    /// library.
    /// </summary>
    public LocalizationLibraryBook<OrganizationType> organizationTypeDativeBook;

    public LocalizationLibraryBook<WorkGroupCategory> workGroupCategoryBook;
    /// <summary>
    /// Genitive form of the work group category names, keyed like workGroupCategoryBook.
    /// </summary>
    public LocalizationLibraryBook<WorkGroupCategory> workGroupCategoryGenitiveBook;
    public LocalizationLibraryBook<WorkGroupHierarchyType> workGroupHierarchyTypeBook;
    public LocalizationLibraryBook<FamilyBookPageType> familyBookPageTypeBook;
    public LocalizationLibraryBook<AgentFilterType> agentFilterTypeBook;
    public LocalizationLibraryBook<CriminalActName> criminalActNameBook;
    public LocalizationLibraryBook<StructureSubCategoryName> structureSubCategoryNameBook;
    /// <summary>
    /// Genitive form of the structure sub-category names, loaded from the
    /// StructureSubCategoryNameGenitive library.
    /// </summary>
    public LocalizationLibraryBook<StructureSubCategoryName> structureSubCategoryNameGenitiveBook;
    public LocalizationLibraryBook<WorkGroupName> workGroupNameGenitiveBook;
    /// <summary>
    /// Keyed by GoalGroupName but holds speech text, filled from the GoalGroupNameSpeech library
    /// and read by GetGoalGroupSpeechText.
    /// </summary>
    public LocalizationLibraryBook<GoalGroupName> goalGroupNameSpeechBook;
    public LocalizationLibraryBook<DeteriorationRating> deteriorationRatingBook;
    public LocalizationLibraryBook<InsulationRating> insulationRatingBook;

    public LocalizationLibraryBook<Needs.AgentNeedName> agentNeedNameBook;

    public LocalizationLibraryBook<WealthClass> wealthClassBook;

    public LocalizationLibraryBook<PublicHearingEncounterName> publicHearingEncounterNameBook;
    /// <summary>
    /// Speech and pretext books reuse the PublicHearingEncounterName keys of the name book above,
    /// so one encounter value yields three separate texts.
    /// </summary>
    public LocalizationLibraryBook<PublicHearingEncounterName> publicHearingEncounterSpeechBook;
    public LocalizationLibraryBook<PublicHearingEncounterName> publicHearingEncounterPretextBook;

    public LocalizationLibraryBook<OppositionLevelName> oppositionLevelNameBook;
    public LocalizationLibraryBook<PriorityTabName> priorityTabNameBook;
    public LocalizationLibraryBook<AccountingReportTabName> accountingReportTabNameBook;
    /// <summary>
    /// Help text for the same AccountingReportTabName keys, filled from the AccountingReportTabHelp
    /// library.
    /// </summary>
    public LocalizationLibraryBook<AccountingReportTabName> accountingReportTabHelpBook;
    /// <summary>
    /// Filled from the GameOverTrigger library; the values are full texts rather than short names.
    /// </summary>
    public LocalizationLibraryBook<GameOverTrigger> gameOverTriggerTextBook;
    public LocalizationLibraryBook<Debuffs.AgentDebuffType> agentDebuffTypeBook;
    public LocalizationLibraryBook<Debuffs.AnimalDebuffType> animalDebuffTypeBook;
    /// <summary>
    /// Keyed by (subtype, NotificationName) pairs parsed from item keys written as name_subtype, so
    /// one notification can carry several titles. The description book below uses the same key
    /// scheme.
    /// </summary>
    public LocalizationLibraryBookIntTuple<NotificationName> notificationNameTitleBook;
    public LocalizationLibraryBookIntTuple<NotificationName> notificationNameDescriptionBook;
    /// <summary>
    /// Title and description books for tutorial tips share the TutorialTipTrigger keys and come
    /// from the TutorialTipTitle and TutorialTipDescription libraries.
    /// </summary>
    public LocalizationLibraryBook<TutorialTipTrigger> tutorialTipTitleBook;
    public LocalizationLibraryBook<TutorialTipTrigger> tutorialTipDescriptionBook;
    /// <summary>
    /// Keyed by input action and action-map names as plain strings, without any enum conversion.
    /// </summary>
    public LocalizationLibraryInputActionBook inputActionNameBook;
    public LocalizationLibraryBook<ControlTypeName> controlTypeNameBook;
    public LocalizationLibraryBook<Debuffs.FamilyDebuffType> familyDebuffTypeBook;
    public LocalizationLibraryBook<Debuffs.SettlementDebuffType> settlementDebuffTypeBook;
    /// <summary>
    /// String-keyed book filled from the TutorialBook library and read through GetTutorialText.
    /// </summary>
    public LocalizationLibraryBook<string> tutorialTextBook;
    /// <summary>
    /// Display names for game modules; gameModuleDescription holds the descriptions for the same
    /// GameModuleName keys. Unlike the others, these two fields have no Book suffix.
    /// </summary>
    public LocalizationLibraryBook<GameModuleName> gameModuleName;
    public LocalizationLibraryBook<GameModuleName> gameModuleDescription;

    public LocalizationLibraryBook<MarketActionDataType> marketActionDataTypeBook;

    public LocalizationLibraryBook<DifficultyOption> difficultyOptionBook;
    /// <summary>
    /// Description text for the same DifficultyOption keys as difficultyOptionBook.
    /// </summary>
    public LocalizationLibraryBook<DifficultyOption> difficultyOptionDescriptionBook;
    /// <summary>
    /// Filled from the MountainTypePresetName library, and climateTemplateNameBook from
    /// ClimatePresetName. Because the library names differ from the field and key type names, check
    /// the switch when renaming any of them.
    /// </summary>
    public LocalizationLibraryBook<MountainTypeFilterTemplateName> mountainTypeFilterTemplateNameBook;
    public LocalizationLibraryBook<ClimateTemplateName> climateTemplateNameBook;
    /// <summary>
    /// Keyed by DifficultyClass and filled from the DifficultyClassName library.
    /// </summary>
    public LocalizationLibraryBook<DifficultyClass> difficultyClassNameBook;

    public LocalizationLibraryBook<NewGamePageType> newGamePageTypeNameBook;
    public LocalizationLibraryBook<RoyaltyType> royaltyTypeNameBook;
    public LocalizationLibraryBook<WarehouseResourceMode> warehouseResourceModeBook;
    /// <summary>
    /// Tip text for the same WarehouseResourceMode keys as warehouseResourceModeBook.
    /// </summary>
    public LocalizationLibraryBook<WarehouseResourceMode> warehouseResourceModeTipBook;
    public LocalizationLibraryBook<FinancesTabName> financesTabNameBook;
    /// <summary>
    /// Rebuilds the shelf from sourceData for the language whose languageID string equals language
    /// exactly; LocalizationManager passes the LanguageID member name, such as en_US. Every path
    /// that finishes returns true, including the case where no language matches, which leaves
    /// bookshelve empty and the fields untouched. Invalid JSON makes JsonUtility throw. A duplicate
    /// key inside one library makes that book's constructor throw, which aborts the load with the
    /// books built so far already assigned.
    /// </summary>
    public bool LoadLanguageData(string sourceData, string language)
    {
        // A new list is created instead of clearing the old one, so code still holding the
        // previous list keeps the previous books.
        bookshelve = new List<ILocalizationLibraryBook>();
        // JsonUtility maps the JSON onto the Serializable classes in LocalizationManager.cs by
        // field name (data, languageID, library, libraryName, items, key, val).
        LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(sourceData);
        foreach (LocalizationLanguageData data in loadedData.data)
        {
            // The string comparison is ordinal and case-sensitive, so a languageID of en_us would
            // not match en_US.
            if (data.languageID != language) { continue; }

            foreach (LocalizationLibraryData library in data.library)
            {
                // Library names that are not LocalizationLibraryName members are skipped, so extra
                // libraries in the JSON do no harm. This TryParse overload is case-sensitive, so
                // the JSON name must match the member name exactly.
                if (!Enum.TryParse(library.libraryName, out LocalizationLibraryName enumVal))
                {
                    continue;
                }

                // Enum.TryParse also accepts numeric strings and returns their value even when no
                // member has it, so a libraryName of 9999 would pass the first check; IsDefined
                // rejects such values. A numeric string equal to a defined member's value still
                // passes and is treated as that member.
                if (!System.Enum.IsDefined(typeof(LocalizationLibraryName), enumVal))
                {
                    continue;
                }

                // Each case builds the book type for its library and assigns the field inside the
                // Add call, so the field and the shelf hold the same instance. Adding a library
                // needs a field, a case here and a getter in LocalizationManager; without the
                // case, the default branch drops its items.
                switch (enumVal)
                {
                    case LocalizationLibraryName.Walls:
                        // The JSON library Walls feeds wallNameBook; Floors, Decorations, Crops,
                        // Trees, Tools and Animals follow the same plural-to-field pattern below.
                        bookshelve.Add(wallNameBook = new LocalizationLibraryBook<WallName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.Floors:
                        bookshelve.Add(floorNameBook = new LocalizationLibraryBook<FloorName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ZoneName:
                        bookshelve.Add(zoneNameBook = new LocalizationLibraryBook<ZoneName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.StructureName:
                        bookshelve.Add(structureNameBook = new LocalizationLibraryBook<StructureName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.Decorations:
                        bookshelve.Add(decorationNameBook = new LocalizationLibraryBook<DecorationName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.ResourceName:
                        bookshelve.Add(resourceNameBook = new LocalizationLibraryBook<ResourceName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.ResourceTypes:
                        // The ResourceTypes library feeds resourceTypeBook, which is keyed by
                        // ResourceType, not by ResourceName like resourceNameBook.
                        bookshelve.Add(resourceTypeBook = new LocalizationLibraryBook<ResourceType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.Crops:
                        bookshelve.Add(cropNameBook = new LocalizationLibraryBook<CropName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.Trees:
                        bookshelve.Add(treeNameBook = new LocalizationLibraryBook<TreeName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.TerrainType:
                        bookshelve.Add(terrainTypeNameBook = new LocalizationLibraryBook<TerrainTypeName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.MapTypeName:
                        bookshelve.Add(mapTypeNameBook = new LocalizationLibraryBook<MapTypeName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.UI:
                        // The UI library becomes a string-keyed book, so its item keys are stored
                        // without enum checking.
                        bookshelve.Add(UITextBook = new LocalizationLibraryBook<string>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.NPCProfessionName:
                        bookshelve.Add(NPCProfessionNameBook = new LocalizationLibraryBook<NPCProfessionName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.NPCPersonalityType:
                        bookshelve.Add(NPCPersonalityTypeBook = new LocalizationLibraryBook<NPCPersonalityType>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.Equipment:
                        bookshelve.Add(equipmentNameBook = new LocalizationLibraryBook<EquipmentName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.Tools:
                        bookshelve.Add(toolNameBook = new LocalizationLibraryBook<ToolName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.Animals:
                        bookshelve.Add(animalNameBook = new LocalizationLibraryBook<AnimalName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.TutorialChapters:
                        bookshelve.Add(tutorialChaptersBook = new LocalizationLibraryBook<TutorialChapters>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.SeasonNames:
                        bookshelve.Add(seasonNameBook = new LocalizationLibraryBook<SeasonName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.CookingIngredients:
                        bookshelve.Add(cookingIngredientBook = new LocalizationLibraryBook<CookingIngredient>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.Roofs:
                        bookshelve.Add(roofNameBook = new LocalizationLibraryBook<RoofName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.CaravanFamilyState:
                        // The key type here is nested in ActiveOrganization; the JSON library name
                        // is just CaravanFamilyState.
                        bookshelve.Add(caravanFamilyStateBook = new LocalizationLibraryBook<ActiveOrganization.CaravanFamilyState>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AgeGroup:
                        // The library name AgeGroup differs from the field name NPCAgeGroupBook
                        // and the key type NPCAgeGroup.
                        bookshelve.Add(NPCAgeGroupBook = new LocalizationLibraryBook<NPCAgeGroup>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ActivityGerunds:
                        // The ActivityGerunds library is string-keyed, while GenericGerunds in the
                        // next case is enum-keyed; the two libraries are kept apart.
                        bookshelve.Add(activityGerundBook = new LocalizationLibraryBook<string>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.GenericGerunds:
                        bookshelve.Add(genericActivityGerundBook = new LocalizationLibraryBook<GenericActivityGerund>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.BeautyRating:
                        bookshelve.Add(beautyRatingBook = new LocalizationLibraryBook<BeautyRating>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WorkGroupName:
                        bookshelve.Add(workGroupNameBook = new LocalizationLibraryBook<WorkGroupName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ZoneFlavor:
                        // Flavor libraries build books with the same key types as the name books,
                        // assigned to the separate flavor fields.
                        bookshelve.Add(zoneFlavorBook = new LocalizationLibraryBook<ZoneName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.StructureFlavor:
                        bookshelve.Add(structureFlavorBook = new LocalizationLibraryBook<StructureName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.DecorationFlavor:
                        bookshelve.Add(decorationFlavorBook = new LocalizationLibraryBook<DecorationName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.RoofFlavor:
                        bookshelve.Add(roofFlavorBook = new LocalizationLibraryBook<RoofName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.FloorFlavor:
                        bookshelve.Add(floorFlavorBook = new LocalizationLibraryBook<FloorName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WallFlavor:
                        bookshelve.Add(wallFlavorBook = new LocalizationLibraryBook<WallName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.SkillName:
                        // The key type is nested in Skills, so keys are matched against that
                        // nested enum's members.
                        bookshelve.Add(skillNameBook = new LocalizationLibraryBook<Skills.SkillName>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.ImportantPersonType:
                        bookshelve.Add(importantPersonTypeBook = new LocalizationLibraryBook<ImportantPersonType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ImportantPersonTypeAkuzativ:
                        // The library ImportantPersonTypeAkuzativ fills
                        // importantPersonTypeAkuzativeBook; note the differing spelling between
                        // the library name and the field name.
                        bookshelve.Add(importantPersonTypeAkuzativeBook = new LocalizationLibraryBook<ImportantPersonType>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.HealthConditionType:
                        bookshelve.Add(healthConditionTypeBook = new LocalizationLibraryBook<Debuffs.HealthConditionType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.HealthConditionDebuffType:
                        // The HealthConditionDebuffType library is keyed by
                        // AgentHealthConditionDebuffType and stored in
                        // healthConditionDebuffTypeBook.
                        bookshelve.Add(healthConditionDebuffTypeBook = new LocalizationLibraryBook<Debuffs.AgentHealthConditionDebuffType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.EquipmentSlot:
                        bookshelve.Add(equipmentSlotBook = new LocalizationLibraryBook<EquipmentSlot>(library.items, enumVal));
                        break;

                    case LocalizationLibraryName.RegimentTypeName:
                        // The RegimentTypeName library is stored under
                        // requestableSoldierTemplateNameBook.
                        bookshelve.Add(requestableSoldierTemplateNameBook = new LocalizationLibraryBook<RegimentTypeName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.BuildableTierName:
                        bookshelve.Add(BuildableTierNameBook = new LocalizationLibraryBook<BuildableTierName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.OrganizationType:
                        bookshelve.Add(organizationTypeBook = new LocalizationLibraryBook<OrganizationType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.OrganizationTypeDative:
                        bookshelve.Add(organizationTypeDativeBook = new LocalizationLibraryBook<OrganizationType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WorkGroupCategory:
                        bookshelve.Add(workGroupCategoryBook = new LocalizationLibraryBook<WorkGroupCategory>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WorkGroupCategoryGenitive:
                        bookshelve.Add(workGroupCategoryGenitiveBook = new LocalizationLibraryBook<WorkGroupCategory>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WorkGroupHierarchyType:
                        bookshelve.Add(workGroupHierarchyTypeBook = new LocalizationLibraryBook<WorkGroupHierarchyType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.FamilyBookPageType:
                        bookshelve.Add(familyBookPageTypeBook = new LocalizationLibraryBook<FamilyBookPageType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AgentFilterType:
                        bookshelve.Add(agentFilterTypeBook = new LocalizationLibraryBook<AgentFilterType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.CriminalActName:
                        bookshelve.Add(criminalActNameBook = new LocalizationLibraryBook<CriminalActName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ZoneNameAkuzativ:
                        // Case-form libraries for zones fill their own books keyed by ZoneName,
                        // separate from zoneNameBook.
                        bookshelve.Add(zoneNameAkuzativBook = new LocalizationLibraryBook<ZoneName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ZoneNameGenitive:
                        bookshelve.Add(zoneNameGenitiveBook = new LocalizationLibraryBook<ZoneName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.StructureSubCategoryName:
                        bookshelve.Add(structureSubCategoryNameBook = new LocalizationLibraryBook<StructureSubCategoryName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.StructureSubCategoryNameGenitive:
                        bookshelve.Add(structureSubCategoryNameGenitiveBook = new LocalizationLibraryBook<StructureSubCategoryName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.NPCProfessionNameInstrumental:
                        bookshelve.Add(NPCProfessionNameInstrumentalBook = new LocalizationLibraryBook<NPCProfessionName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WorkGroupNameGenitive:
                        bookshelve.Add(workGroupNameGenitiveBook = new LocalizationLibraryBook<WorkGroupName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.GoalGroupNameSpeech:
                        bookshelve.Add(goalGroupNameSpeechBook = new LocalizationLibraryBook<GoalGroupName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.DeteriorationRating:
                        bookshelve.Add(deteriorationRatingBook = new LocalizationLibraryBook<DeteriorationRating>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.InsulationRating:
                        bookshelve.Add(insulationRatingBook = new LocalizationLibraryBook<InsulationRating>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AgentNeedName:
                        bookshelve.Add(agentNeedNameBook = new LocalizationLibraryBook<Needs.AgentNeedName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WealthClass:
                        bookshelve.Add(wealthClassBook = new LocalizationLibraryBook<WealthClass>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.PublicHearingEncounterName:
                        bookshelve.Add(publicHearingEncounterNameBook = new LocalizationLibraryBook<PublicHearingEncounterName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.PublicHearingEncounterSpeech:
                        // Speech and pretext libraries each build their own
                        // PublicHearingEncounterName-keyed book.
                        bookshelve.Add(publicHearingEncounterSpeechBook = new LocalizationLibraryBook<PublicHearingEncounterName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.PublicHearingEncounterPretext:
                        bookshelve.Add(publicHearingEncounterPretextBook = new LocalizationLibraryBook<PublicHearingEncounterName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.OppositionLevelName:
                        bookshelve.Add(oppositionLevelNameBook = new LocalizationLibraryBook<OppositionLevelName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AccountingReportTabName:
                        bookshelve.Add(accountingReportTabNameBook = new LocalizationLibraryBook<AccountingReportTabName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.PriorityTabName:
                        bookshelve.Add(priorityTabNameBook = new LocalizationLibraryBook<PriorityTabName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.GameOverTrigger:
                        bookshelve.Add(gameOverTriggerTextBook = new LocalizationLibraryBook<GameOverTrigger>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.NotificationNameTitle:
                        // Notification books use the tuple book type, whose constructor expects
                        // each item key to contain an underscore followed by a subtype number.
                        bookshelve.Add(notificationNameTitleBook = new LocalizationLibraryBookIntTuple<NotificationName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.NotificationNameDescription:
                        bookshelve.Add(notificationNameDescriptionBook = new LocalizationLibraryBookIntTuple<NotificationName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.TutorialTipTitle:
                        bookshelve.Add(tutorialTipTitleBook = new LocalizationLibraryBook<TutorialTipTrigger>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.TutorialTipDescription:
                        bookshelve.Add(tutorialTipDescriptionBook = new LocalizationLibraryBook<TutorialTipTrigger>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.InputActionName:
                        // The input-action book stores keys as raw strings, so any action or map
                        // name is accepted.
                        bookshelve.Add(inputActionNameBook = new LocalizationLibraryInputActionBook(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ControlTypeName:
                        bookshelve.Add(controlTypeNameBook = new LocalizationLibraryBook<ControlTypeName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.FamilyDebuffType:
                        bookshelve.Add(familyDebuffTypeBook = new LocalizationLibraryBook<Debuffs.FamilyDebuffType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.SettlementDebuffType:
                        bookshelve.Add(settlementDebuffTypeBook = new LocalizationLibraryBook<Debuffs.SettlementDebuffType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.TutorialBook:
                        // The TutorialBook library fills tutorialTextBook, which is keyed by plain
                        // strings.
                        bookshelve.Add(tutorialTextBook = new LocalizationLibraryBook<string>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.GameModuleName:
                        bookshelve.Add(gameModuleName = new LocalizationLibraryBook<GameModuleName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.GameModuleDescription:
                        // Module descriptions share the GameModuleName key type with the name book
                        // in the case above.
                        bookshelve.Add(gameModuleDescription = new LocalizationLibraryBook<GameModuleName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.MarketActionDataType:
                        bookshelve.Add(marketActionDataTypeBook = new LocalizationLibraryBook<MarketActionDataType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AgentDebuffType:
                        bookshelve.Add(agentDebuffTypeBook = new LocalizationLibraryBook<Debuffs.AgentDebuffType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AnimalDebuffType:
                        bookshelve.Add(animalDebuffTypeBook = new LocalizationLibraryBook<Debuffs.AnimalDebuffType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.DifficultyOption:
                        bookshelve.Add(difficultyOptionBook = new LocalizationLibraryBook<DifficultyOption>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.DifficultyOptionDescription:
                        bookshelve.Add(difficultyOptionDescriptionBook = new LocalizationLibraryBook<DifficultyOption>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.MountainTypePresetName:
                        // The preset-named libraries fill the template-named fields; this case and
                        // the next one are the only link between those names.
                        bookshelve.Add(mountainTypeFilterTemplateNameBook = new LocalizationLibraryBook<MountainTypeFilterTemplateName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.ClimatePresetName:
                        bookshelve.Add(climateTemplateNameBook = new LocalizationLibraryBook<ClimateTemplateName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.DifficultyClassName:
                        // The DifficultyClassName library is keyed by the DifficultyClass enum.
                        bookshelve.Add(difficultyClassNameBook = new LocalizationLibraryBook<DifficultyClass>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.AccountingReportTabHelp:
                        // Help text for accounting tabs reuses the AccountingReportTabName key
                        // type.
                        bookshelve.Add(accountingReportTabHelpBook = new LocalizationLibraryBook<AccountingReportTabName>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.NewGamePageType:
                        bookshelve.Add(newGamePageTypeNameBook = new LocalizationLibraryBook<NewGamePageType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.RoyaltyType:
                        bookshelve.Add(royaltyTypeNameBook = new LocalizationLibraryBook<RoyaltyType>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WarehouseResourceMode:
                        bookshelve.Add(warehouseResourceModeBook = new LocalizationLibraryBook<WarehouseResourceMode>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.WarehouseResourceModeTip:
                        // The tip book for warehouse modes reuses the WarehouseResourceMode key
                        // type.
                        bookshelve.Add(warehouseResourceModeTipBook = new LocalizationLibraryBook<WarehouseResourceMode>(library.items, enumVal));
                        break;
                    case LocalizationLibraryName.FinancesTabName:
                        bookshelve.Add(financesTabNameBook = new LocalizationLibraryBook<FinancesTabName>(library.items, enumVal));
                        break;
                    // Any defined LocalizationLibraryName member without a case above loads
                    // nothing and leaves no trace.
                    default:
                        break;
                }
            }

            // Only the first entry with a matching languageID is used; later entries for the same
            // language are never read.
            break;
        }

        // The result does not show whether the language or any library was found; inspect
        // bookshelve or the fields to detect that.
        return true;
    }
}
