/*
 * A developer cheat screen: Init fills its dropdowns from enums, databases and manager data, then
 * attaches a handler to every button, toggle and input, so nothing responds until Init has run.
 * Most handlers act on whatever PlayerManager reports as highlighted and do nothing unless it is a
 * VisualNPC; a few also accept a VisualAnimal. Others sweep every organization the player owns or
 * controls. Dropdown choices are read back by parsing the selected option text into the enum it
 * was built from. Every resource cheat resolves the zone dropdown and passes its list to
 * AddResourceToZone. Open and Close hide and restore the global map, and Update rewrites the clock
 * label every frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Globalization;
using Debuffs;
using Needs;
using UnityEngine.Rendering.Universal;
using static Inventory;

/// <summary>
/// Implements IUIDialogue so UIManager can instantiate, open and close it. It reports itself as not
/// cached, which is why InitForCache is empty and all setup lives in Init.
/// </summary>
public class UICheatDialogue : MonoBehaviour, IUIDialogue {
    public UIScrollDialogue UIScrollDialogueScript;
    public Button closeScrollButton;
    /// <summary>
    /// Its height at the moment Init runs becomes the scroll dialogue's open height.
    /// </summary>
    public RectTransform centerElement;
    //Object Creation
    public TMP_Dropdown zoneDropdown;
    public TMP_Dropdown resourceDropdown;
    public TMP_Dropdown professionDropdown;
    /// <summary>
    /// Amount for the single-resource cheat. Text that does not parse as an integer above 0 makes
    /// the click do nothing.
    /// </summary>
    public TMP_InputField resourceInput;
    public Button resourceButton;
    public Button professionButton;
    public Button allMinResourceButton;
    public Button allMediumResourceButton;
    public Button allMaxResourceButton;
    public Button buildingResourcesButton;
    public Button cookingResourcesButton;
    public Button addMealsButton;
    /// <summary>
    /// Its selected option index, capped at 3, is the size passed when generating a family
    /// business.
    /// </summary>
    public TMP_Dropdown familySize;
    public Button addRandomFamilyButton;
    public Button addAllFamilyButton;

    //Quests
    public Button addYearButton;
    public Button removeYearButton;
    public Button addSeasonButton;
    public Button removeSeasonButton;
    public Button addDayButton;
    public Button removeDayButton;
    public Button addHourButton;
    public Button removeHourButton;
    public Button everyoneHorny;
    public Button triggerCriminalOutrage;
    public Button priceListButton;

    //Developer
    public Toggle toggleDebugButton;
    public Toggle toggleTempDebugButton;
    public Toggle toggleAIDeathButton;
    public Toggle toggleInstantBuildButton;
    public Toggle toggleNoTownHallForCouncil;
    public Toggle toggleDebugSpeedButton;
    /// <summary>
    /// Integer speed multiplier. Entering a parsable value also switches the debug speed toggle on.
    /// </summary>
    public TMP_InputField debugSpeedInput;
    public Toggle toggleGuaranteedTamingButton;
    public Button completeQuestGroup;
    /// <summary>
    /// Integer added to the royalty favor points on each click. Unparsable text adds 0.
    /// </summary>
    public TMP_InputField favorPointsToGain;
    public Button gainFavorPoint;
    /// <summary>
    /// Rewritten every frame by Update with the world time and the global temperature.
    /// </summary>
    public TMP_Text currentTime;
    /// <summary>
    /// Options are built in the order of the weather data's effect list, so the selected index is
    /// passed straight through as the effect index.
    /// </summary>
    public TMP_Dropdown weatherEffectDropdown;
    public Button triggerWeatherEffectButton;

    public Button terraformClay;
    public Button terraformSand;
    public Button terraformWater;
    public Button terraformGrass;
    public Button terraformForest;
    /// <summary>
    /// Each tool asset is handed to the build selection by its matching terraform button, which
    /// then closes this dialogue.
    /// </summary>
    public ToolAsset terraformClayToolAsset;
    public ToolAsset terraformSandToolAsset;
    public ToolAsset terraformWaterToolAsset;
    public ToolAsset terraformGrassToolAsset;
    public ToolAsset terraformForestToolAsset;

    public Button machinimaButton;
    /// <summary>
    /// Structure selected for placement by the machinima button, with instant building forced on
    /// first.
    /// </summary>
    public StructureAsset machinimaAsset;

    //NPC
    public Button clergyInitiate;
    public Button allClergyLearnSkills;
    public Button resetNobleToClergyRelationships;

    public Button agentKill;
    public Button agentFaint;
    public Button agentHeal;

    public Button agentPregnancyOrAdoption;

    /// <summary>
    /// Filled from the keys of NPCManager's criminal act definitions, so every option maps back to
    /// an existing definition.
    /// </summary>
    public TMP_Dropdown crimnalActDropdown;
    public Button npcTriggerCriminalAct;
    public Button npcAllNoblesLoveMe;
    public Button npcAllNoblesHateMe;
    public Button npcGenerateAllRelationships;
    public Button npcSetAllRelationshipsGood;
    public Button npcSetAllRelationshipsBad;
    public Button npcSetRulerRelationshipsGood;
    public Button agentFaintALlMembers;
    public TMP_Dropdown animalDropdown;
    public Button addAnimal;
    public Button spawnProfessionStack;
    public Button makePrisoner;

    public Button markToBeExecuted;
    public Button removeNeedBuffer;
    public Button removeNeedDeprivation;
    public Button triggerPropaganda;
    public Button triggerCollectIntelligence;
    public TMP_Dropdown importantPersonDropdown;
    public Button makeImportantPerson;
    public TMP_Dropdown healthConditionDropdown;
    public Button addHealthCondition;
    public Button addAllSkills;
    public Button combatSimulator;
    public TMP_Dropdown publicHearingEncounterDropdown;
    public Button triggerPublicHearingEncounter;
    public Button triggerPublicHearingEncounterOverride;
    /// <summary>
    /// Mirrors GameManager's main menu save file flag at Init, and writes any change straight back
    /// to it.
    /// </summary>
    public Toggle markAsMainMenuSaveFile;

    public Button saveUILocalizationUsage;

    public Button createRomance;
    public Button engageRomance;

    public Button resistanceAddMember;
    public Button coupAddMember;

    //Others
    public Slider settlementDeprivedSlider;
    public Button settlementDeprived;

    /// <summary>
    /// Lets UIManager reach this dialogue's GameObject through the interface.
    /// </summary>
    public GameObject GetParentGameObject() {
        return this.gameObject;
    }

    /// <summary>
    /// Reports that this dialogue is not kept cached, which matches the empty InitForCache below.
    /// </summary>
    public bool IsCached() {
        return false;
    }

    public void InitForCache() {}

    /// <summary>
    /// One-time setup: it sizes the scroll, fills each dropdown and subscribes every control.
    /// UnityEvent.AddListener does not skip duplicates, so a second call would make each click run
    /// its action twice.
    /// </summary>
    public void Init() {
        UIScrollDialogueScript.SetOpenHeight(centerElement.sizeDelta.y);
        // Closing goes through UIManager, the same route the terraform and machinima buttons use,
        // rather than deactivating the GameObject here.
        this.closeScrollButton.onClick.AddListener(() => {
            UIManager.instance.CloseUIDialogue(this, false);
        });

        combatSimulator.onClick.AddListener(OnCombatSimulatorClick);

        // Undefined is left out of the profession list. Handlers parse the option text rather than
        // using the index, so dropping it shifts no enum mapping.
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach (string professionName in Enum.GetNames(typeof(NPCProfessionName))) {
            if(professionName == "Undefined") { continue; }
            options.Add(new TMP_Dropdown.OptionData(professionName));
        }
        this.professionDropdown.options = options;

        options = new List<TMP_Dropdown.OptionData>();
        // Every ResourceName, in declaration order and with no filter.
        foreach (string resourceName in Enum.GetNames(typeof(ResourceName))) {
            options.Add(new TMP_Dropdown.OptionData(resourceName));
        }
        this.resourceDropdown.options = options;

        // The zone list is read from the database only here. Zones created after Init do not
        // appear until Init runs again.
        List<Zone> zones = BuildManager.instance.zoneDB.GetAllItems();
        options = new List<TMP_Dropdown.OptionData>();
        options.Add(new TMP_Dropdown.OptionData("All zones"));
        foreach (Zone zone in zones) {
            // For example, a zone named Farm with numeric ID 12 shows as Farm_12, and 12 is the
            // value the resource cheats recover.
            options.Add(new TMP_Dropdown.OptionData(zone.GetZoneName() + "_" + zone.GetNumID()));
        }
        this.zoneDropdown.options = options;

        options = new List<TMP_Dropdown.OptionData>();
        // Effect names are added in list order, and OnWeatherEffectTriggerClick depends on the
        // dropdown index matching this list.
        foreach (WeatherEffect weatherEffect in WeatherManager.instance.weatherData.weatherEffects) {
            options.Add(new TMP_Dropdown.OptionData(weatherEffect.name));
        }
        this.weatherEffectDropdown.options = options;

        this.triggerWeatherEffectButton.onClick.AddListener(OnWeatherEffectTriggerClick);
        this.addRandomFamilyButton.onClick.AddListener(OnAddRandomFamilyClick);
        this.addAllFamilyButton.onClick.AddListener(OnAddAllFamilyClick);
        this.resourceButton.onClick.AddListener(OnResourceAddClick);
        this.professionButton.onClick.AddListener(OnProfessionAddClick);
        this.allMinResourceButton.onClick.AddListener(AddMin);
        this.allMediumResourceButton.onClick.AddListener(AddMedium);
        this.allMaxResourceButton.onClick.AddListener(AddMax);
        this.buildingResourcesButton.onClick.AddListener(AddBuildingResources);
        this.cookingResourcesButton.onClick.AddListener(AddCookingResources);
        this.addMealsButton.onClick.AddListener(AddMeals);
        this.priceListButton.onClick.AddListener(OnPriceListButtonClick);

        this.addYearButton.onClick.AddListener(() => {
            OnAddYearButtonClick();
        });
        this.removeYearButton.onClick.AddListener(() => {
            OnRemoveYearButtonClick();
        });
        this.addSeasonButton.onClick.AddListener(() => {
            OnAddSeasonButtonClick();
        });
        this.removeSeasonButton.onClick.AddListener(() => {
            OnRemoveSeasonButtonClick();
        });
        this.addDayButton.onClick.AddListener(() => {
            OnAddDayButtonClick();
        });
        this.removeDayButton.onClick.AddListener(() => {
            OnRemoveDayButtonClick();
        });
        this.addHourButton.onClick.AddListener(() => {
            OnAddHourButtonClick();
        });
        this.removeHourButton.onClick.AddListener(() => {
            OnRemoveHourButtonClick();
        });
        this.completeQuestGroup.onClick.AddListener(() => {
            GameManager.instance.CompleteCurrentGoalGroup();
        });

        // Each toggle is synced from GameManager before its listener is attached, so setting isOn
        // here does not call back into GameManager.
        this.toggleDebugButton.isOn = GameManager.instance.IsDebugMode();
        this.toggleTempDebugButton.isOn = GameManager.instance.IsToggleTempDebugMode();
        this.toggleNoTownHallForCouncil.isOn = GameManager.instance.TownHallNotRequired();
        this.toggleAIDeathButton.isOn = GameManager.instance.agentInvulnerable;
        this.toggleInstantBuildButton.isOn = GameManager.instance.instantBuildingMode;
        this.toggleDebugSpeedButton.isOn = GameManager.instance.debugSpeedActive;
        this.toggleGuaranteedTamingButton.isOn = GameManager.instance.guaranteedTaming;

        this.toggleDebugButton.onValueChanged.AddListener(GameManager.instance.ToggleDebugMode);
        this.toggleTempDebugButton.onValueChanged.AddListener(GameManager.instance.ToggleTempDebugMode);
        this.toggleNoTownHallForCouncil.onValueChanged.AddListener(GameManager.instance.ToggleTownHallNotRequired);
        this.toggleAIDeathButton.onValueChanged.AddListener(OnToggleDeath);
        this.toggleInstantBuildButton.onValueChanged.AddListener(OnToggleInstantBuilding);
        this.toggleDebugSpeedButton.onValueChanged.AddListener(OnToggleDebugSpeed);
        // SetTextWithoutNotify shows the current multiplier without running
        // OnDebugSPpeedInputChanged, whose listener is only added on the next line.
        this.debugSpeedInput.SetTextWithoutNotify(GameManager.instance.debugSpeedMultiplier.ToString());
        this.debugSpeedInput.onValueChanged.AddListener(OnDebugSPpeedInputChanged);
        this.toggleGuaranteedTamingButton.onValueChanged.AddListener(OnToggleTaming);
        
        this.gainFavorPoint.onClick.AddListener(OnFavorPointsGainClick);
        this.terraformClay.onClick.AddListener(OnTerraformClayClick);
        this.terraformSand.onClick.AddListener(OnTerraformSandClick);
        this.terraformWater.onClick.AddListener(OnTerraformWaterClick);
        this.terraformGrass.onClick.AddListener(OnTerraformGrassClick);
        this.terraformForest.onClick.AddListener(OnTerraformForestClick);
        this.machinimaButton.onClick.AddListener(OnMachinimaClick);


        triggerCriminalOutrage.onClick.AddListener(OnTriggerCriminalOutrage);
        clergyInitiate.onClick.AddListener(OnClergyInitiateClick);
        allClergyLearnSkills.onClick.AddListener(OnAllClergyLearnSkills);
        resetNobleToClergyRelationships.onClick.AddListener(ResetNobleToClergyRelationships);
        everyoneHorny.onClick.AddListener(OnEveryoneHornyClick);
        agentKill.onClick.AddListener(OnAgentKillClick);
        agentFaint.onClick.AddListener(OnAgentFaintClick);
        agentHeal.onClick.AddListener(OnAgentHealClick);
        agentPregnancyOrAdoption.onClick.AddListener(OnAgentPregnancyOrAdoptionClick);

        options = new List<TMP_Dropdown.OptionData>();
        // One option per dictionary key, in the dictionary's enumeration order. The handler parses
        // the text back and uses it as the lookup key.
        foreach (KeyValuePair<CriminalActName, CriminalActDefinition> kvp in NPCManager.instance.criminalActDefinitions) {
            options.Add(new TMP_Dropdown.OptionData(kvp.Key.ToString()));
        }
        crimnalActDropdown.options = options;


        npcTriggerCriminalAct.onClick.AddListener(OnNPCTriggerCriminalActClick);
        npcGenerateAllRelationships.onClick.AddListener(OnNPCGenerateAllRelationships);
        npcSetAllRelationshipsGood.onClick.AddListener(OnNPCSetAllRelationshipsGood);
        npcSetAllRelationshipsBad.onClick.AddListener(OnNPCSetAllRelationshipsBad);
        npcSetRulerRelationshipsGood.onClick.AddListener(OnNPCSetRulerRelationshipsGood);
        npcAllNoblesLoveMe.onClick.AddListener(OnAllNobelsLoveMeClick);
        npcAllNoblesHateMe.onClick.AddListener(OnAllNobelsHateMeClick);
        agentFaintALlMembers.onClick.AddListener(OnAgentFaintAllMembersClick);

        
        options = new List<TMP_Dropdown.OptionData>();
        // Every AnimalName value is listed, Undefined included. OnAddAnimalClick rejects Undefined
        // when clicked.
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName))) {
            options.Add(new TMP_Dropdown.OptionData(animalName.ToString()));
        }
        animalDropdown.options = options;
        addAnimal.onClick.AddListener(OnAddAnimalClick);

        options = new List<TMP_Dropdown.OptionData>();
        // Every health condition value is offered with no filter. The debuff manager's debug entry
        // point decides what each one does.
        foreach (Debuffs.AgentHealthConditionDebuffType healthCondition in Enum.GetValues(typeof(Debuffs.AgentHealthConditionDebuffType))) {
            options.Add(new TMP_Dropdown.OptionData(healthCondition.ToString()));
        }
        healthConditionDropdown.options = options;
        addHealthCondition.onClick.AddListener(OnAddHealthCondition);

        spawnProfessionStack.onClick.AddListener(OnProfessionStackClick);


        makePrisoner.onClick.AddListener(MakePrisonerClick);
        markToBeExecuted.onClick.AddListener(MarkToBeExecutedClick);
        removeNeedBuffer.onClick.AddListener(OnRemoveNeedBufferClick);
        removeNeedDeprivation.onClick.AddListener(OnRemoveNeedDeprevationClick);
        triggerPropaganda.onClick.AddListener(OnTriggerPropagandaClick);
        triggerCollectIntelligence.onClick.AddListener(OnTriggerCollectIntelligenceClick);

        options = new List<TMP_Dropdown.OptionData>();
        // Undefined is offered here too; MakeImportantPersonClick returns early on it.
        foreach (ImportantPersonType importantPerson in Enum.GetValues(typeof(ImportantPersonType))) {
            options.Add(new TMP_Dropdown.OptionData(importantPerson.ToString()));
        }
        importantPersonDropdown.options = options;

        makeImportantPerson.onClick.AddListener(MakeImportantPersonClick);
        addAllSkills.onClick.AddListener(AddAllSkillsClick);

        options = new List<TMP_Dropdown.OptionData>();
        // Same pattern: every encounter name is listed, and both trigger handlers ignore
        // Undefined.
        foreach (PublicHearingEncounterName encounter in Enum.GetValues(typeof(PublicHearingEncounterName))) {
            options.Add(new TMP_Dropdown.OptionData(encounter.ToString()));
        }
        publicHearingEncounterDropdown.options = options;
        triggerPublicHearingEncounter.onClick.AddListener(TriggerPublicHearingEncounterClick);
        triggerPublicHearingEncounterOverride.onClick.AddListener(TriggerPublicHearingEncounterOverrideClick);

        markAsMainMenuSaveFile.isOn = GameManager.instance.IsMainMenuSaveFile();
        // The listener writes straight to GameManager, so toggling changes the save file flag
        // immediately.
        markAsMainMenuSaveFile.onValueChanged.AddListener(GameManager.instance.SetIsMainMenuSaveFile);

        saveUILocalizationUsage.onClick.AddListener(SaveUILocalizationUsageClick);

        createRomance.onClick.AddListener(CreateRomanceClick);
        engageRomance.onClick.AddListener(EngageRomanceClick);

        resistanceAddMember.onClick.AddListener(ResistanceAddMemberClick);
        coupAddMember.onClick.AddListener(CoupAddMemberClick);

        settlementDeprived.onClick.AddListener(SettlementDeprivedClick);
    }

    /// <summary>
    /// Collects active members of every organization the player owns or controls. They are split
    /// into two lists by whether the organization is an artisan family business. Both lists then
    /// receive the same Procreate value, free workers first.
    /// </summary>
    void OnEveryoneHornyClick () {
        List<ActiveNPC> freeWorkers = new List<ActiveNPC>();
        List<ActiveNPC> slaveWorkers = new List<ActiveNPC>();
        foreach (ActiveOrganization activeOrganization in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
            if (activeOrganization.IsControlledOrOwnedByPlayer() == false) { continue; }
            if (activeOrganization.IsArtisanFamilyBusiness()) {
                slaveWorkers.AddRange(activeOrganization.GetActiveMembers());
            } else {
                freeWorkers.AddRange(activeOrganization.GetActiveMembers());
            }
        }
        SetHorny(freeWorkers);
        SetHorny(slaveWorkers);
    }

    /// <summary>
    /// Sets the Procreate need to 1 on each member's AI agent, whatever its current value.
    /// </summary>
    private void SetHorny(List<ActiveNPC> members) {
        for (int i = 0; i < members.Count; i++) {
            members[i].AIAgent.SetNeed(AgentNeedName.Procreate, 1f);
        }
    }

    /// <summary>
    /// Sorts active members of player organizations into four groups, checked in the order ruling,
    /// clergy, artisan family business, then everything else. An organization that matches several
    /// checks lands in the first one. The slider fraction is applied to each group separately, so
    /// each group gets its own rounded share.
    /// </summary>
    void SettlementDeprivedClick() {
        float percentage = this.settlementDeprivedSlider.value;
        List<ActiveNPC> house = new List<ActiveNPC>();
        List<ActiveNPC> free = new List<ActiveNPC>();
        List<ActiveNPC> slaves = new List<ActiveNPC>();
        List<ActiveNPC> councilors = new List<ActiveNPC>();
        List<ActiveNPC> clergy = new List<ActiveNPC>();
        foreach (ActiveOrganization activeOrganization in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
            if (activeOrganization.IsControlledOrOwnedByPlayer() == false) { continue; }
            if (activeOrganization.IsRulingOrganization()) {
                councilors.AddRange(activeOrganization.GetActiveMembers());
            } else if (activeOrganization.IsClergyOrganization()) {
                clergy.AddRange(activeOrganization.GetActiveMembers());
            } else if (activeOrganization.IsArtisanFamilyBusiness()) {
                slaves.AddRange(activeOrganization.GetActiveMembers());
            } else {
                free.AddRange(activeOrganization.GetActiveMembers());
            }
        }
        SetDeprivedByPercentage(slaves, percentage);
        SetDeprivedByPercentage(free, percentage);
        SetDeprivedByPercentage(councilors, percentage);
        SetDeprivedByPercentage(clergy, percentage);
    }

    /// <summary>
    /// Shuffles the list in place, fully deprives every need of the first rounded share and resets
    /// everyone else to 0. Repeated clicks therefore pick a fresh random subset rather than adding
    /// to the previous one. For example, 10 members at 0.3 gives 3 deprived and 7 cleared.
    /// Mathf.RoundToInt sends a .5 result to the even integer, so 5 members at 0.5 gives 2.
    /// </summary>
    void SetDeprivedByPercentage(List<ActiveNPC> members, float percentage) {
        Utils.RandomizeList(members);
        int deprivedCount = Mathf.RoundToInt(members.Count * percentage); 
        int i = 0;
        // The index is declared outside both loops, so the clearing loop starts exactly where this
        // one stopped and no member is visited twice.
        for (; i < deprivedCount; i++) {
            foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in members[i].AIAgent.needs) {
                kvp.Value.SetNeedDeprevation(1f);
            }
        }
        // Members past the deprived share are set to 0 rather than left alone, so earlier
        // deprivation on them is undone.
        for (; i < members.Count; i++) {
            foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in members[i].AIAgent.needs) {
                kvp.Value.SetNeedDeprevation(0f);
            }
        }
    }

    void ResistanceAddMemberClick() {
        AddRandomToOpposition(OppositionGroupTypes.Resistance);
    }

    void CoupAddMemberClick() {
        AddRandomToOpposition(OppositionGroupTypes.Coup);
    }

    /// <summary>
    /// Shuffles a copy of the database list, leaving whatever list GetAllItems returned in its
    /// original order. It then walks the copy for the first NPC that is eligible, not already in
    /// opposition, and whose belonging group type matches the request. If nobody qualifies, the
    /// click does nothing.
    /// </summary>
    void AddRandomToOpposition(OppositionGroupTypes oppositionGroupTypes) {
        List<ActiveNPC> members = new List<ActiveNPC>(NPCManager.instance.activeNPCDB.GetAllItems());
        Utils.RandomizeList(members);
        foreach (ActiveNPC activeNPC in members) {
            if (OppositionManager.instance.IsEligibleNPCStatusForOpposition(activeNPC) == false) { continue; }
            if (OppositionManager.instance.IsInOpposition(activeNPC)) { continue; }
            if (OppositionManager.instance.GetBelongingOppositionGroupType(activeNPC) != oppositionGroupTypes) { continue; }
            // The break means at most one member is added per click.
            OppositionManager.instance.AddToOpposition(activeNPC, false);
            break;
        }
    }

    /// <summary>
    /// Requires the selected NPC to have a romance that is not yet engaged. The engagement is
    /// recorded on the selected NPC's own relationship entry, keyed by the romance's base NPC.
    /// </summary>
    void EngageRomanceClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            WorldNPC worldNPC = visualNPC.activeNPC.worldNPC;
            if (worldNPC.GetRomance() == null) { return; }
            if (worldNPC.IsEngagedWithRomance()) { return; }
            // The dictionary indexer throws if the selected NPC holds no relationship entry for
            // its romance.
            worldNPC.baseNPC.personalRelationships.GetDictionary()[worldNPC.GetRomance().baseNPC].SetBecomeEngaged();
        }
    }

    /// <summary>
    /// Skips NPCs who already have a partner or a romance, or whose active organization is clergy.
    /// It then walks their personal relationships for a candidate who has an active NPC, is outside
    /// the clergy, and belongs to an organization of the same type.
    /// </summary>
    void CreateRomanceClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            WorldNPC worldNPC = visualNPC.activeNPC.worldNPC;
            if (worldNPC.GetPartner() != null) { return; }
            if (worldNPC.GetRomance() != null) { return; }
            if (worldNPC.GetActiveOrganization().IsClergyOrganization()) { return; }
            OrganizationType organizationType = worldNPC.GetWorldOrganization().baseOrganization.GetOrganizationType();
            foreach (KeyValuePair<BaseNPC, PersonalRelationship> kvp in worldNPC.baseNPC.personalRelationships.GetDictionary()) {
                BaseNPC baseNPC = kvp.Key;
                if (baseNPC.activeNPC == null) { continue; }
                if (baseNPC.worldNPC.GetWorldOrganization().IsClergyOrganization()) { continue; }
                if (organizationType != baseNPC.worldNPC.GetWorldOrganization().baseOrganization.GetOrganizationType()) { continue; }
                // Special interests are forced before every attempt, whether or not the romance
                // then forms. The loop returns at the first success, so at most one romance is
                // created per click.
                kvp.Value.TryForceSpecialInterests();
                if (kvp.Value.TryCreateRomance()) {
                    return;
                }
            }
        }
    }

    void SaveUILocalizationUsageClick() {
        LoadingManager.instance.SaveLocalizationUIUsage();
    }

    /// <summary>
    /// Presents the chosen issue for the selected NPC without asking the encounter whether it can
    /// be requested, unlike TriggerPublicHearingEncounterClick.
    /// </summary>
    void TriggerPublicHearingEncounterOverrideClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            // Parsing the option text succeeds because Init built these options from the same
            // enum's ToString.
            if (Enum.TryParse(publicHearingEncounterDropdown.options[publicHearingEncounterDropdown.value].text, out PublicHearingEncounterName result)) {
                if (result == PublicHearingEncounterName.Undefined) { return; }
                PublicHearingManager.instance.PresentPublicHearingIssue(visualNPC.activeNPC, result);
            } 
        }
    }

    void TriggerPublicHearingEncounterClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (Enum.TryParse(publicHearingEncounterDropdown.options[publicHearingEncounterDropdown.value].text, out PublicHearingEncounterName result)) {
                if (result == PublicHearingEncounterName.Undefined) { return; }
                // The issue is presented only when the encounter's entry in the manager's
                // dictionary accepts both this NPC and its active organization.
                if (PublicHearingManager.instance.publicHearingEncounterDict[result].CanRequestEncounter(visualNPC.activeNPC, visualNPC.activeNPC.GetActiveOrganization())) {
                    PublicHearingManager.instance.PresentPublicHearingIssue(visualNPC.activeNPC, result);
                }
            }
        }
    }

    /// <summary>
    /// Adds every SkillName except Undefined to the selected NPC, regardless of which skills it
    /// already has.
    /// </summary>
    void AddAllSkillsClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            foreach (Skills.SkillName skill in Enum.GetValues(typeof(Skills.SkillName))) {
                if (skill == Skills.SkillName.Undefined) { continue; }
                visualNPC.activeNPC.worldNPC.AddSkill(skill);
            }
        }
    }

    /// <summary>
    /// Assigns the chosen role only if ImportantPersonManager allows it for this NPC, passing null
    /// as the third argument to that check. The final two true arguments are passed through
    /// unchanged.
    /// </summary>
    void MakeImportantPersonClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (Enum.TryParse(importantPersonDropdown.options[importantPersonDropdown.value].text, out ImportantPersonType result)) {
                if (result == ImportantPersonType.Undefined) { return; }
                if (ImportantPersonManager.instance.CanBeAssignedImportantPerson(visualNPC.activeNPC.worldNPC, result, null)) {
                    WorkGroup demandedWorkGroup = null;
                    // Clergy members are tied to the first Ministry work group of their
                    // organization; everyone else gets null.
                    if (visualNPC.activeNPC.worldNPC.GetWorldOrganization().IsClergyOrganization()) {
                        demandedWorkGroup = visualNPC.activeNPC.worldNPC.GetWorldOrganization().GetWorkGroups()[WorkGroupName.Ministry][0];
                    }
                    ImportantPersonManager.instance.AssignImportantPerson(visualNPC.activeNPC.worldNPC, result, demandedWorkGroup, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Two checks must both pass: a global one, and one for the selected NPC's active organization.
    /// Intelligence is then collected from that organization.
    /// </summary>
    void OnTriggerCollectIntelligenceClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (DemesneManager.instance.CanCollectNewIntelligence() && DemesneManager.instance.CanCollectIntelligenceFromOrganization(visualNPC.activeNPC.GetActiveOrganization())) {
                DemesneManager.instance.CollectNewIntelligence(visualNPC.activeNPC.GetActiveOrganization());
            }
        }
    }

    void OnTriggerPropagandaClick() {
        if (ClergyManager.instance.CanTriggerPropaganda()) {
            ClergyManager.instance.TriggerPropaganda();
        }
    }

    /// <summary>
    /// Clears deprivation on every need of the selected NPC without touching the need values
    /// themselves.
    /// </summary>
    void OnRemoveNeedDeprevationClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in visualNPC.activeNPC.AIAgent.needs) {
                kvp.Value.SetNeedDeprevation(0f);
            }
        }
    }

    /// <summary>
    /// Sets every need value of the selected NPC to 1, leaving deprivation as it is.
    /// </summary>
    void OnRemoveNeedBufferClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            foreach (KeyValuePair<AgentNeedName, AgentNeed> kvp in visualNPC.activeNPC.AIAgent.needs) {
                kvp.Value.SetValue(1f);
            }
        }
    }

    /// <summary>
    /// Only NPCs already in jail and not yet scheduled get scheduled, so repeated clicks never
    /// schedule the same NPC twice.
    /// </summary>
    void MarkToBeExecutedClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (visualNPC.activeNPC.IsInJail() == false) { return; }
            if (CriminalityManager.instance.IsScheduledForExecution(visualNPC.activeNPC)) { return; }
            CriminalityManager.instance.ScheduleForExecution(visualNPC.activeNPC);
        }
    }

    /// <summary>
    /// Marks the selected NPC for arrest only when it is not already in jail. Executing it is a
    /// separate button.
    /// </summary>
    void MakePrisonerClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (visualNPC.activeNPC.IsInJail() == false) {
                CriminalityManager.instance.MarkNPCForArresting(visualNPC.activeNPC);
            }
        }
    }

    /// <summary>
    /// Generates an animal of the chosen type and adds it to the selected NPC's organization before
    /// trying to spawn it at the family midpoint.
    /// </summary>
    void OnAddAnimalClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (Enum.TryParse(animalDropdown.options[animalDropdown.value].text, out AnimalName result)) {
                if(result == AnimalName.Undefined) { return; }
                ActiveOrganization activeOrganization = visualNPC.activeNPC.GetActiveOrganization();
                WorldAnimal worldAnimal = AnimalManager.instance.GenerateAnimal(result, false);
                activeOrganization.worldOrganization.AddAnimalMember(worldAnimal);
                AnimalManager.instance.TrySpawnAnimal(worldAnimal, activeOrganization.GetFamilyMidpoint(), true);
                // AfterLoadingFinished returns an enumerator. A single MoveNext advances it one
                // step right here instead of running it as a coroutine.
                worldAnimal.AfterLoadingFinished().MoveNext();
            }
        }
    }

    /// <summary>
    /// Applies the same faint damage as OnAgentFaintClick to every active member of the selected
    /// NPC's organization. For an animal it covers both its organization's family animals and its
    /// herd; either may be null and is then skipped.
    /// </summary>
    void OnAgentFaintAllMembersClick() {
        ISelectable highlighted = PlayerManager.instance.GetHighlightedObject();
        if (highlighted is VisualNPC visualNPC) {
            foreach (ActiveNPC activeNPC in visualNPC.activeNPC.GetActiveOrganization().GetActiveMembers()) {
                float maxHealth = activeNPC.AIAgent.GetMaxHealth();
                float knockoutHealth = AIManager.instance.fightingData.faintPercentageThreshold * maxHealth;
                // Damage is 1.1 times the gap between current health and the faint threshold. For
                // example, max 100, threshold 0.25 and current 90 give a threshold health of 25, a
                // gap of 65 and damage of 71.5. Agents already at or below the threshold get no
                // damage.
                float diffHealth = (activeNPC.AIAgent.GetCurrentHealth() - knockoutHealth) * 1.1f;
                if (diffHealth > 0) {
                    activeNPC.AIAgent.ReceiveDamage(diffHealth, AIAgentDamageType.Invalid);
                }
            }
        } else if (highlighted is VisualAnimal visualAnimal) {
            ActiveOrganization activeOrganization = visualAnimal.activeAnimal.GetActiveOrganization();
            if (activeOrganization != null) {
                foreach (ActiveAnimal activeAnimal in activeOrganization.GetActiveFamilyAnimals()) {
                    float maxHealth = activeAnimal.AIAgent.GetMaxHealth();
                    float knockoutHealth = AIManager.instance.fightingData.faintPercentageThreshold * maxHealth;
                    float diffHealth = (activeAnimal.AIAgent.GetCurrentHealth() - knockoutHealth) * 1.1f;
                    if (diffHealth > 0) {
                        activeAnimal.AIAgent.ReceiveDamage(diffHealth, AIAgentDamageType.Invalid);
                    }
                }
            }
            // An animal in both an organization and a herd can be damaged twice in one click. The
            // second pass uses its health after the first.
            Herd herd = visualAnimal.activeAnimal.GetHerd();
            if (herd != null) {
                foreach (ActiveAnimal activeAnimal in herd.GetActiveAnimals()) {
                    float maxHealth = activeAnimal.AIAgent.GetMaxHealth();
                    float knockoutHealth = AIManager.instance.fightingData.faintPercentageThreshold * maxHealth;
                    float diffHealth = (activeAnimal.AIAgent.GetCurrentHealth() - knockoutHealth) * 1.1f;
                    if (diffHealth > 0) {
                        activeAnimal.AIAgent.ReceiveDamage(diffHealth, AIAgentDamageType.Invalid);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills gaps only. Every other organization lacking a relationship toward the selected NPC's
    /// organization gets one created. Every other world NPC missing from the selected NPC's
    /// dictionary gets a personal relationship. Existing entries are left unchanged.
    /// </summary>
    void OnNPCGenerateAllRelationships() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            WorldOrganization organization = visualNPC.activeNPC.GetWorldOrganization();
            foreach (WorldOrganization worldOrganization in NPCManager.instance.worldOrganizationDB.GetAllItems()) {
                if (worldOrganization == organization) { continue; }
                if (worldOrganization.organizationRelationships.ContainsKey(organization) == false) {
                    NPCManager.instance.CreateOrganizationRelationship(worldOrganization, organization);
                }
            }
            // For personal relationships the check looks in the selected NPC's dictionary. The
            // organization check above looks in each other organization's dictionary instead.
            List<WorldNPC> worldNPCsToGenerate = NPCManager.instance.worldNPCDB.GetAllItems();
            Dictionary<BaseNPC, PersonalRelationship> personalRelationships = visualNPC.activeNPC.baseNPC.personalRelationships.GetDictionary();
            foreach (WorldNPC worldNPC in worldNPCsToGenerate) {
                if (worldNPC == visualNPC.activeNPC.worldNPC) { continue; }
                if (personalRelationships.ContainsKey(worldNPC.baseNPC) == false) {
                    NPCManager.instance.CreatePersonalRelationship(worldNPC, visualNPC.activeNPC.worldNPC);
                }
            }
        }
    }

    /// <summary>
    /// Every noble house owned by Self (with false passed to the query) gets its relationship
    /// toward the player's ruling organization set to 1. The indexer throws if a house holds no
    /// entry for it.
    /// </summary>
    void OnAllNobelsLoveMeClick() {
        foreach (WorldOrganization noblHouse in NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse, false)) {
            noblHouse.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].SetValue(1f);
        }
    }

    void OnAllNobelsHateMeClick() {
        foreach (WorldOrganization noblHouse in NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse, false)) {
            noblHouse.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].SetValue(-1f);
        }
    }


    /// <summary>
    /// Sets the organization relationship toward the ruling organization to 1. It then changes by 2
    /// each personal relationship the NPC already has with a ruling member; members without one are
    /// skipped, not created.
    /// </summary>
    private void OnNPCSetRulerRelationshipsGood() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            visualNPC.activeNPC.GetWorldOrganization().organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].SetValue(1f);
            Dictionary<BaseNPC, PersonalRelationship> personalRelationships = visualNPC.activeNPC.baseNPC.personalRelationships.GetDictionary();
            foreach (WorldNPC worldNPC in PlayerManager.instance.GetWorldRulingOrganization().GetMembers()) {
                if (personalRelationships.TryGetValue(worldNPC.baseNPC, out PersonalRelationship personalRelationship)) {
                    personalRelationship.ChangeValue(2f);
                }
            }
        }
    }

    /// <summary>
    /// Organization relationships are set to 1 outright, while personal ones are changed by 2. Null
    /// keys are skipped.
    /// </summary>
    void OnNPCSetAllRelationshipsGood() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> orgRelation in visualNPC.activeNPC.GetWorldOrganization().organizationRelationships) {
                orgRelation.Value.SetValue(1f);
            }
            foreach (KeyValuePair<BaseNPC, PersonalRelationship> npcRelation in visualNPC.activeNPC.baseNPC.personalRelationships.GetDictionary()) {
                if (npcRelation.Key == null) { continue; } 
                npcRelation.Value.ChangeValue(2f);
            }
        }
    }

    /// <summary>
    /// Mirror of OnNPCSetAllRelationshipsGood, using -1 for organizations and a change of -2 for
    /// people.
    /// </summary>
    void OnNPCSetAllRelationshipsBad() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> orgRelation in visualNPC.activeNPC.GetWorldOrganization().organizationRelationships) {
                orgRelation.Value.SetValue(-1f);
            }
            foreach (KeyValuePair<BaseNPC, PersonalRelationship> npcRelation in visualNPC.activeNPC.baseNPC.personalRelationships.GetDictionary()) {
                if (npcRelation.Key == null) { continue; }
                npcRelation.Value.ChangeValue(-2f);
            }
        }
    }

    /// <summary>
    /// Does nothing if the option text does not parse. Otherwise it looks up the definition for the
    /// chosen act.
    /// </summary>
    private void OnNPCTriggerCriminalActClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (Enum.TryParse(crimnalActDropdown.options[crimnalActDropdown.value].text, out CriminalActName criminalAct)) {
                ActiveNPC activeNPC = visualNPC.activeNPC;
                List<CriminalActDefinition> activeActDefinitions = new List<CriminalActDefinition>();
                // The list passed to TrySetNewCriminalAct holds only the chosen definition.
                activeActDefinitions.Add(NPCManager.instance.criminalActDefinitions[criminalAct]);
                activeNPC.TrySetNewCriminalAct(activeActDefinitions);
            }
        }
    }

    /// <summary>
    /// Needs a partner, a selected NPC outside the Young age group, the selected NPC not pregnant,
    /// and neither partner adopting. It also acts only in organizations the player owns or
    /// controls. A female with a male partner becomes pregnant, and a same-gender couple starts
    /// adopting on the selected NPC. A selected male with a female partner gets nothing, so the
    /// female has to be selected.
    /// </summary>
    void OnAgentPregnancyOrAdoptionClick() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            ActiveNPC activeNPC = visualNPC.activeNPC;
            ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();
            if (activeNPC.GetPartner() != null) {
                if (activeNPC.baseNPC.ageGroup != NPCAgeGroup.Young && activeNPC.isPregnant == false && activeNPC.isAdopting == false && activeNPC.GetPartner().activeNPC.isAdopting == false) {
                    ActiveNPC activePartner = activeNPC.GetPartner().activeNPC;
                    Gender partnerGender = activePartner.baseNPC.gender;
                    if (activeOrganization.IsControlledOrOwnedByPlayer()) {
                        if(activeNPC.baseNPC.gender == Gender.Female && partnerGender == Gender.Male) {
                            if (activeNPC.isPregnant == false) {
                                activeNPC.isPregnant = true;
                                // Hours are the data's day count times 24, plus an integer offset
                                // from -12 to 11, since Random.Range with ints excludes the upper
                                // bound. For example, 10 days gives 228 to 251 hours.
                                activeNPC.hoursTillBirth = (uint)((NPCManager.instance.npcData.pregnancyDaysLength*24) + UnityEngine.Random.Range(-12, 12));
                                activeNPC.nextChildFather = activePartner.baseNPC;
                            }
                        } else if (activeNPC.baseNPC.gender == partnerGender) {
                            if (activeNPC.isAdopting == false && activePartner.isAdopting == false) {
                                activeNPC.isAdopting = true;
                                activeNPC.hoursTillAdoption = (uint)((NPCManager.instance.npcData.adoptionDaysLength * 24) + UnityEngine.Random.Range(-12, 12));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls RegenerateHealth with 1 on the NPC's or animal's agent; other highlighted objects are
    /// ignored.
    /// </summary>
    void OnAgentHealClick() {
        ISelectable highlighted = PlayerManager.instance.GetHighlightedObject();
        if (highlighted is VisualNPC visualNPC) {
            visualNPC.activeNPC.AIAgent.RegenerateHealth(1f);
        } else if (highlighted is VisualAnimal visualAnimal) {
            visualAnimal.activeAnimal.AIAgent.RegenerateHealth(1f);
        }
    }

    /// <summary>
    /// Same threshold arithmetic as the all-members version, applied to one NPC or one animal.
    /// </summary>
    void OnAgentFaintClick() { 
        ISelectable highlighted = PlayerManager.instance.GetHighlightedObject();
        if (highlighted is VisualNPC visualNPC) {
            float maxHealth = visualNPC.activeNPC.AIAgent.GetMaxHealth();
            float knockoutHealth = AIManager.instance.fightingData.faintPercentageThreshold * maxHealth;
            // Damage is 10% more than the gap to the threshold, so it aims past the threshold
            // rather than onto it.
            float diffHealth = (visualNPC.activeNPC.AIAgent.GetCurrentHealth()- knockoutHealth) * 1.1f;
            if (diffHealth > 0) {
                visualNPC.activeNPC.AIAgent.ReceiveDamage(diffHealth, AIAgentDamageType.Invalid);
            }
        } else if (highlighted is VisualAnimal visualAnimal) {
            float maxHealth = visualAnimal.activeAnimal.AIAgent.GetMaxHealth();
            float knockoutHealth = AIManager.instance.fightingData.faintPercentageThreshold * maxHealth;
            float diffHealth = (visualAnimal.activeAnimal.AIAgent.GetCurrentHealth()- knockoutHealth) * 1.1f;
            if (diffHealth > 0) {
                visualAnimal.activeAnimal.AIAgent.ReceiveDamage(diffHealth, AIAgentDamageType.Invalid);
            }
        }
    }

    /// <summary>
    /// A flat 999 damage, not scaled to the agent's max health.
    /// </summary>
    void OnAgentKillClick() {
        ISelectable highlighted = PlayerManager.instance.GetHighlightedObject();
        if (highlighted is VisualNPC visualNPC) {
            visualNPC.activeNPC.AIAgent.ReceiveDamage(999, AIAgentDamageType.Invalid);
        } else if (highlighted is VisualAnimal visualAnimal) {
            visualAnimal.activeAnimal.AIAgent.ReceiveDamage(999, AIAgentDamageType.Invalid);
        }
    }

    /// <summary>
    /// Nothing happens if the option text does not parse or nothing is highlighted. Otherwise the
    /// condition goes through DebuffManager's debug apply call for the selected NPC.
    /// </summary>
    void OnAddHealthCondition() {
        if (PlayerManager.instance.GetHighlightedObject() is VisualNPC visualNPC) {
            if (Enum.TryParse(healthConditionDropdown.options[healthConditionDropdown.value].text, out Debuffs.AgentHealthConditionDebuffType healthCondition)) {
                DebuffManager.instance.DebugTryApplyHealthConditionDebuff(visualNPC.activeNPC.worldNPC, healthCondition);
            }
        }
    }

    /// <summary>
    /// Creates a fresh CriminalOutrage settlement debuff and adds it, once per click.
    /// </summary>
    void OnTriggerCriminalOutrage() {
        PlayerManager.instance.settlementDebuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(Debuffs.SettlementDebuffType.CriminalOutrage));
    }

    /// <summary>
    /// Gives the Initiated hierarchy type to each clergy member for whom IsNonNoviceWorkGroupMember
    /// is false. Redistribution runs once, after every member is updated, so it sees the final
    /// hierarchy.
    /// </summary>
    private void OnClergyInitiateClick() {
        WorldOrganization worldClergyOrganization = ClergyManager.instance.GetWorldClergyFamily();
        foreach (WorldNPC worldMember in worldClergyOrganization.GetMembers()) {
            if (worldMember.baseNPC.IsNonNoviceWorkGroupMember() == false) {
                worldMember.baseNPC.SetWorkGroupHierarchyType(WorkGroupHierarchyType.Initiated, true);
            }
        }
        worldClergyOrganization.RedistributeMembersIntoWorkGroups();
    }

    /// <summary>
    /// Only negative relationships toward non-ruling organizations are raised to 0. Positive
    /// values, and the one toward the ruling organization, stay as they are.
    /// </summary>
    public void ResetNobleToClergyRelationships() {
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> kvp in ClergyManager.instance.GetWorldClergyFamily().organizationRelationships) {
            if(kvp.Key.IsRulingOrganization() == false && kvp.Value.GetRelationshipValue() < 0) {
                kvp.Value.SetValue(0);
            }
        }
    }

    /// <summary>
    /// hadSkill becomes true when any of Reading, Writing or Consecration was missing and added.
    /// Only then, and only for members with an active NPC, are goals and activities reset.
    /// </summary>
    public void OnAllClergyLearnSkills() {
        foreach (WorldNPC worldMember in ClergyManager.instance.GetWorldClergyFamily().GetMembers()) {
            bool hadSkill = false;
            if (worldMember.HasSkill(Skills.SkillName.Reading) == false) {
                worldMember.AddSkill(Skills.SkillName.Reading);
                hadSkill = true;
            }
            if (worldMember.HasSkill(Skills.SkillName.Writing) == false) {
                worldMember.AddSkill(Skills.SkillName.Writing);
                hadSkill = true;
            }
            if (worldMember.HasSkill(Skills.SkillName.Consecration) == false) {
                worldMember.AddSkill(Skills.SkillName.Consecration);
                hadSkill = true;
            }
            if (hadSkill && worldMember.HasActiveNPC()) {
                worldMember.activeNPC.AIAgent.ResetGoalAndActivities();
            }
        }
    }

    /// <summary>
    /// This handler and the three that follow copy the toggle state straight into the matching
    /// GameManager field.
    /// </summary>
    void OnToggleDeath(bool val) {
        GameManager.instance.agentInvulnerable = val;
    }

    void OnToggleInstantBuilding(bool val) {
        GameManager.instance.instantBuildingMode = val;
    }

    void OnToggleTaming(bool val) {
        GameManager.instance.guaranteedTaming = val;
    }

    void OnToggleDebugSpeed(bool val) {
        GameManager.instance.debugSpeedActive = val;
    }

    /// <summary>
    /// Non-integer text such as 1.5, or an empty field, is ignored. A valid value also sets the
    /// toggle on. If the toggle was off, its listener then sets debugSpeedActive through
    /// OnToggleDebugSpeed.
    /// </summary>
    void OnDebugSPpeedInputChanged(string val) {
        int speed;
        if(int.TryParse(val, out speed)) {
            toggleDebugSpeedButton.isOn = true;
            GameManager.instance.debugSpeedMultiplier = speed;
        }
    }

    /// <summary>
    /// World time is counted in seconds, matching GetYearLengthInSeconds. Each button shifts it by
    /// one unit and writes the result back through SetWorldTime.
    /// </summary>
    public void OnAddYearButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() + WorldTime.GetYearLengthInSeconds());
    }

    public void OnRemoveYearButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() - WorldTime.GetYearLengthInSeconds());
    }

    public void OnAddSeasonButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() + WorldTime.GetSeasonLengthInSeconds());
    }

    public void OnRemoveSeasonButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() - WorldTime.GetSeasonLengthInSeconds());
    }

    /// <summary>
    /// 86400 seconds is 24 times 3600, one day; the hour buttons use 3600.
    /// </summary>
    public void OnAddDayButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() + 86400);
    }

    public void OnRemoveDayButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() - 86400);
    }

    public void OnAddHourButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() + 3600);
    }

    public void OnRemoveHourButtonClick() {
        GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() - 3600);
    }
    
    /// <summary>
    /// int.TryParse leaves 0 on failure, so bad text adds nothing, and a negative number lowers the
    /// points.
    /// </summary>
    public void OnFavorPointsGainClick() {
        int gainPoints;
        int.TryParse(favorPointsToGain.text, out gainPoints);
        RoyaltyManager.instance.favorPoints += gainPoints;
    }


    /// <summary>
    /// Selects the tool for placement and closes the dialogue so the world can be clicked. The
    /// other terraform buttons differ only in the asset.
    /// </summary>
    public void OnTerraformClayClick() {
        PlayerManager.instance.SetBuildSelection(terraformClayToolAsset);
        UIManager.instance.CloseUIDialogue(this, false);
    }

    public void OnTerraformSandClick() {
        PlayerManager.instance.SetBuildSelection(terraformSandToolAsset);
        UIManager.instance.CloseUIDialogue(this, false);
    }

    public void OnTerraformWaterClick() {
        PlayerManager.instance.SetBuildSelection(terraformWaterToolAsset);
        UIManager.instance.CloseUIDialogue(this, false);
    }

    public void OnTerraformGrassClick() {
        PlayerManager.instance.SetBuildSelection(terraformGrassToolAsset);
        UIManager.instance.CloseUIDialogue(this, false);
    }

    public void OnTerraformForestClick() {
        PlayerManager.instance.SetBuildSelection(terraformForestToolAsset);
        UIManager.instance.CloseUIDialogue(this, false);
    }

    /// <summary>
    /// Setting isOn fires the toggle's listener, turning instantBuildingMode on through
    /// OnToggleInstantBuilding before the structure is selected.
    /// </summary>
    public void OnMachinimaClick() {
        toggleInstantBuildButton.isOn = true;
        PlayerManager.instance.SetBuildSelection(machinimaAsset);
        UIManager.instance.CloseUIDialogue(this, false);
    }

    /// <summary>
    /// Each sub-dialogue here and below is instantiated through UIManager, then Init and Open are
    /// called in that order.
    /// </summary>
    public void OnCombatSimulatorClick() {
        UICombatSimulator uiCombatSimulator = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CombatSimulator, asOverlay: false) as UICombatSimulator;
        uiCombatSimulator.Init();
        uiCombatSimulator.Open();
    }

    public void OnPriceListButtonClick() {
        UIPriceList uiPriceList = UIManager.instance.InstantiateUIDialogue(UIDialogueName.PriceList, asOverlay: false) as UIPriceList;
        uiPriceList.Init();
        uiPriceList.Open();
    }

    public void OnProfessionStackClick() {
        UIProfessionStack uiProfessionStack = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ProfessionStack, asOverlay: false) as UIProfessionStack;
        uiProfessionStack.Init();
        uiProfessionStack.Open();
    }

    /// <summary>
    /// These three presets add 1, 10 and 100 respectively of every ResourceName value to the chosen
    /// zone or zones.
    /// </summary>
    private void AddMin() {
        OnAllResourceAddClick(1);
    }

    private void AddMedium() {
        OnAllResourceAddClick(10);
    }

    private void AddMax() {
        OnAllResourceAddClick(100);
    }

    /// <summary>
    /// A fixed mix of construction materials in set amounts, sent through the same zone resolution
    /// as the other resource cheats.
    /// </summary>
    private void AddBuildingResources() {
        List<ResourceCostTuple> resourceTupleList = new List<ResourceCostTuple>() {
            new ResourceCostTuple(ResourceName.Stone, 20),
            new ResourceCostTuple(ResourceName.StoneBlock, 20),
            new ResourceCostTuple(ResourceName.WoodPlank, 100),
            new ResourceCostTuple(ResourceName.Wood, 50),
            new ResourceCostTuple(ResourceName.Straw,20)
        };
        // With "All zones", every zone in the database is passed this list. Otherwise the text
        // after the first underscore is parsed as the zone's numeric ID, so Farm_12 gives 12. A
        // failed parse does nothing.
        if (this.zoneDropdown.options.Count > 0) {
            string zoneID = this.zoneDropdown.options[zoneDropdown.value].text;
            int convertedID = 0;
            if (zoneID.Equals("All zones")) {
                foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems()) {
                    AddResourceToZone(zone, resourceTupleList);
                }
            } else if (int.TryParse(zoneID.Split('_')[1], out convertedID)) {
                Zone zone = BuildManager.instance.zoneDB.GetItemByID(convertedID);
                AddResourceToZone(zone, resourceTupleList);
            }
        }
    }

    /// <summary>
    /// Collects 20 of each resource that EconomyManager reports as an ingredient, then resolves
    /// zones the same way as AddBuildingResources.
    /// </summary>
    private void AddCookingResources() {
        List<ResourceCostTuple> resourceTupleList = new List<ResourceCostTuple>();
        foreach (ResourceName resourceName in Enum.GetValues(typeof(ResourceName))) {
            if (EconomyManager.instance.IsResourceIngredient(resourceName)) {
                resourceTupleList.Add(new ResourceCostTuple(resourceName, 20));
            }
        }
        if (this.zoneDropdown.options.Count > 0) {
            string zoneID = this.zoneDropdown.options[zoneDropdown.value].text;
            int convertedID = 0;
            if (zoneID.Equals("All zones")) {
                foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems()) {
                    AddResourceToZone(zone, resourceTupleList);
                }
            } else if (int.TryParse(zoneID.Split('_')[1], out convertedID)) {
                Zone zone = BuildManager.instance.zoneDB.GetItemByID(convertedID);
                AddResourceToZone(zone, resourceTupleList);
            }
        }
    }

    /// <summary>
    /// Adds 100 ExcellentMeal to the chosen zone, or to every zone when All zones is selected.
    /// </summary>
    private void AddMeals() {
        List<ResourceCostTuple> resourceTupleList = new List<ResourceCostTuple>() {
            new ResourceCostTuple(ResourceName.ExcellentMeal, 100)
        };
        if (this.zoneDropdown.options.Count > 0) {
            string zoneID = this.zoneDropdown.options[zoneDropdown.value].text;
            int convertedID = 0;
            if (zoneID.Equals("All zones")) {
                foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems()) {
                    AddResourceToZone(zone, resourceTupleList);
                }
            } else if (int.TryParse(zoneID.Split('_')[1], out convertedID)) {
                Zone zone = BuildManager.instance.zoneDB.GetItemByID(convertedID);
                AddResourceToZone(zone, resourceTupleList);
            }
        }
    }

    /// <summary>
    /// Builds one entry per ResourceName at the given amount and resolves the zone dropdown as the
    /// other resource cheats do.
    /// </summary>
    private void OnAllResourceAddClick(int amount) {
        List<ResourceCostTuple> resourceTupleList = new List<ResourceCostTuple>();
        foreach (ResourceName resourceName in Enum.GetValues(typeof(ResourceName))) {
            resourceTupleList.Add(new ResourceCostTuple(resourceName, amount));
        }
        if (this.zoneDropdown.options.Count > 0 ) {
            string zoneID = this.zoneDropdown.options[zoneDropdown.value].text;
            int convertedID = 0;
            if (zoneID.Equals("All zones")) {
                foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems()) {
                    AddResourceToZone(zone, resourceTupleList);
                }
            } else if (int.TryParse(zoneID.Split('_')[1], out convertedID)) {
                Zone zone = BuildManager.instance.zoneDB.GetItemByID(convertedID);
                AddResourceToZone(zone, resourceTupleList);
            }
        }
    }
    /// <summary>
    /// The dropdown index is used as the effect index, which holds because Init built the options
    /// in list order. The true argument is passed through unchanged.
    /// </summary>
    private void OnWeatherEffectTriggerClick() {
        WeatherManager.instance.SetNewActiveWeatherEffect(weatherEffectDropdown.value, true);
    }

    /// <summary>
    /// Spawns a visiting family through VisitorManager, passing false; no dropdown setting is read.
    /// </summary>
    private void OnAddRandomFamilyClick() {
       VisitorManager.instance.SpawnVisitingFamily(false);
    }

    /// <summary>
    /// Proceeds only when the selected index is within the options, the text parses as a
    /// ResourceName, the amount is above 0, and the zone dropdown has options. Each zone receives
    /// its own one-item list.
    /// </summary>
    private void OnResourceAddClick() {
        int amount = 0;
        int.TryParse(resourceInput.text, out amount);
        ResourceName result;
        if (this.resourceDropdown.options.Count > resourceDropdown.value && Enum.TryParse(this.resourceDropdown.options[resourceDropdown.value].text, out result) && amount > 0 
            && this.zoneDropdown.options.Count > 0 ) {
            string zoneID = this.zoneDropdown.options[zoneDropdown.value].text;
            int convertedID = 0;
            if (zoneID.Equals("All zones")) {
                foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems()) {
                    // A new list is built per zone, so what one zone absorbs has no effect on the
                    // next.
                    AddResourceToZone(zone, new List<ResourceCostTuple> {
                        new ResourceCostTuple(result, amount)
                    });
                }
            } else if (int.TryParse(zoneID.Split('_')[1], out convertedID)) {
                Zone zone = BuildManager.instance.zoneDB.GetItemByID(convertedID);
                AddResourceToZone(zone, new List<ResourceCostTuple> {
                    new ResourceCostTuple(result, amount)
                });
            }
        }
    }

    /// <summary>
    /// Fills storage structures in the zone in targetable order; ground, standard and bar storage
    /// behaviors qualify. Whatever is still left after every structure is dropped as a trash pile.
    /// A null zone is skipped entirely.
    /// </summary>
    private void AddResourceToZone(Zone zone, List<ResourceCostTuple> resourcesToAdd) {
        if (zone != null) {
            foreach (IAITargetable targetable in zone.GetTargetables()) {
                if (targetable is Structure structure) {
                    if(structure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior
                        || structure.GetStructureBehavior() is StructureBehavior.StandardStorageBehavior
                        || structure.GetStructureBehavior() is BarStorageStructureBehavior) {
                        // The list returned by AddResourcesToMax replaces the one passed on to the
                        // next structure, and the loop stops as soon as it is empty.
                        resourcesToAdd = ((Inventory)structure.GetInventory()).AddResourcesToMax(resourcesToAdd);
                        if (resourcesToAdd.Count == 0) { break; }
                    }
                }
            }
            // Leftovers are dropped only when the zone has a tenure, owned by that tenure's owner.
            // Without a tenure they are not placed anywhere.
            ZoneTenure zoneTenure = zone.GetZoneTenure();
            if (resourcesToAdd.Count > 0 && zoneTenure != null) {
                List<Vector3Int> tiles = zone.GetZoneTiles();
                // Random.Range with ints excludes the upper bound, so the index stays inside a
                // non-empty tile list.
                Vector3Int tile = tiles[UnityEngine.Random.Range(0, tiles.Count)];
                EconomyManager.instance.DropTrashpile(resourcesToAdd, null, tile, zoneTenure.GetOwner());
            }
        }
    }

    /// <summary>
    /// The option text is parsed back to NPCProfessionName, so the missing Undefined entry does not
    /// matter.
    /// </summary>
    private void OnProfessionAddClick() {
        if (this.professionDropdown.options.Count > 0 && Enum.TryParse(this.professionDropdown.options[professionDropdown.value].text, out NPCProfessionName professionName)) {
            OpenWindowForProfession(professionName);
        }
    }

    /// <summary>
    /// Opens one accept dialogue for each profession in the peasant group, then one for each in the
    /// artisan group, each with a newly generated family.
    /// </summary>
    private void OnAddAllFamilyClick() {
        Dictionary<NPCProfessionName, ProfessionDefinition> peasantProfessions = NPCManager.instance.peasantProfessionGroup.GetProfessionList();
        Dictionary<NPCProfessionName, ProfessionDefinition> artisanProfessions = NPCManager.instance.artisanProfessionGroup.GetProfessionList();
        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> kvp in peasantProfessions) {
            OpenWindowForProfession(kvp.Key);
        }
        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> kvp in artisanProfessions) {
            OpenWindowForProfession(kvp.Key);
        }
    }

    /// <summary>
    /// familySize.value is the selected option index, capped at 3, so index 5 becomes 3. The third
    /// argument is a fresh 50% roll on every call, and the 1 and false are passed through
    /// unchanged.
    /// </summary>
    private void OpenWindowForProfession(NPCProfessionName professionName) {
        int sizeToUse = familySize.value;
        if (sizeToUse > 3) {
            sizeToUse = 3;
        }
        WorldOrganization worldOrganization =
            NPCManager.instance.GenerateFamilyBusiness(sizeToUse, professionName, MathUtils.RollChance(0.5f), 1, false);

        foreach (WorldNPC worldNPC in worldOrganization.GetMembers()) {
            // Each member's AfterLoadingFinished enumerator is advanced a single step before the
            // family is shown.
            worldNPC.AfterLoadingFinished().MoveNext();
        }

        // A notification sound plays, then an AcceptNewFamily dialogue is instantiated,
        // initialised with the generated organization, and opened.
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Announcement);
        UIAcceptNewFamily uiClan =
            UIManager.instance.InstantiateUIDialogue(UIDialogueName.AcceptNewFamily, asOverlay: false) as UIAcceptNewFamily;
        uiClan.Init(worldOrganization);
        uiClan.Open();
    }

    /// <summary>
    /// Renders the scroll before activating the GameObject, and hides the global map while the
    /// dialogue is open.
    /// </summary>
    public void Open() {
        UIScrollDialogueScript.Render();
        gameObject.SetActive(true);
        PlayerManager.instance.ToggleGlobalMap(false);
    }

    /// <summary>
    /// Starts the hidden scroll state and restores the global map. It returns true whatever
    /// forceClose is, so closing is never refused.
    /// </summary>
    public bool Close(bool forceClose) {
        UIScrollDialogueScript.SetState(UIScrollAnimationState.hidden);
        PlayerManager.instance.ToggleGlobalMap(true);
        return true;
    }

    /// <summary>
    /// Identifies this dialogue to UIManager as the cheat screen.
    /// </summary>
    public UIDialogueName GetName() {
        return UIDialogueName.CheatScreen;
    }

    /// <summary>
    /// Runs every frame while the GameObject is active, rebuilding the label from the world time
    /// and the global temperature.
    /// </summary>
    public void Update() {
        string worldTime = WorldTime.PrintFullTime(GameManager.instance.GetWorldTime());
        // The en-US culture keeps a period as the decimal separator whatever the system locale,
        // and F2 rounds to two places, so 21.456 shows as 21.46 C.
        currentTime.text = worldTime + ", " + WeatherManager.instance.globalTemperature.ToString("F2", CultureInfo.CreateSpecificCulture("en-US")) + " C";
    }
}
