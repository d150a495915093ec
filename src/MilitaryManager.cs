/*
 * Runs the settlement's military side as a single scene instance: it keeps the lists of guard and
 * jail guard structures, owns the database of regiment equipment templates, works out war survival
 * bonuses from the Marshal's stats, and drives the assassination cycle. That cycle spans several
 * calls. A player-owned NPC is marked, then ShouldPerformAssassination allows an attempt only
 * during the Murder act's hours. Next, OnAssassinationPerformed records the victim and raises a
 * threat meter. Finally, the next morning tick either uncovers the deed, using that meter as the
 * chance, or culls the opposition. The meter drains every hour and is held at 1 while the
 * settlement carries the AssassinationUncovered debuff. Loading is split: LoadSaveData restores
 * plain values, BindSaveData turns saved IDs back into objects, and AfterLoadingFinished attaches
 * the game-event listeners.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using static Inventory;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class MilitaryManager : MonoBehaviour, ISerializable {
    /// <summary>
    /// Set in Awake; if more than one instance exists, the one whose Awake ran last is the one kept
    /// here.
    /// </summary>
    public static MilitaryManager instance;
    public MilitaryData militaryData;

    /// <summary>
    /// Filled and emptied only through RegisterGuardPost and DeregisterGuardPost, and not part of
    /// the save data.
    /// </summary>
    private List<Structure> guardPosts;
    private List<Structure> jailGuardPosts;
    public EquipmentTemplatedDB equipmentTemplatesDB;

    //Assassination
    public bool performedAssassinationTonight;
    /// <summary>
    /// The marked NPC. It is cleared when the assassination is performed, when the NPC dies or
    /// leaves the map, or when its organization passes to an owner other than Settlement.
    /// </summary>
    private ActiveNPC assassinationTarget;
    /// <summary>
    /// The fields from here through assassinatedOppositionGroupLevel describe the last performed
    /// assassination. They are captured in OnAssassinationPerformed because assassinationTarget is
    /// cleared at that moment, and the morning tick and TriggerAssassinationUncovered read them
    /// later.
    /// </summary>
    private ActiveOrganization assassinationTargetedOrganization;
    private BaseNPC assasinationTargetBaseNPC;
    private OppositionGroupTypes assassinatedOppositionGroupType;
    private int assassinatedOppositionGroupLevel;
    /// <summary>
    /// Stays within 0..1: each assassination raises it and clamps it, each hour lowers it without
    /// going below zero, and the morning roll uses it directly as the chance of being uncovered.
    /// </summary>
    private float assasinationThreatMeter; //uncover/jail meter

    /// <summary>
    /// Creates the collections here so Register calls and loading find them ready.
    /// </summary>
    private void Awake() {
        instance = this;
        guardPosts = new List<Structure>();
        jailGuardPosts = new List<Structure>();
        equipmentTemplatesDB = new EquipmentTemplatedDB();
    }

    #region Save Data
    /// <summary>
    /// A null reference is written as ID 0, and the opposition group enum is stored as its int
    /// value.
    /// </summary>
    public ISerializableItem Serialize() {
        return new MilitaryManagerSaveData() {
            equipmentTemplatesDB = (ObjectDBSaveData<RegimentEquipmentTemplateSaveData>) equipmentTemplatesDB.Serialize(),
            assassinationTarget = assassinationTarget?.GetNumID() ?? 0,
            assassinationTargetedOrganization = assassinationTargetedOrganization?.GetNumID() ?? 0,
            performedAssassinationTonight = performedAssassinationTonight,
            assasinationThreatMeter = assasinationThreatMeter,
            assasinationTargetBaseNPC =  assasinationTargetBaseNPC?.GetNumID() ?? 0,
            assassinatedOppositionGroupType = (int)assassinatedOppositionGroupType,
            assassinatedOppositionGroupLevel = assassinatedOppositionGroupLevel
        };
    }
    /// <summary>
    /// Restores only plain values; object references are left to BindSaveData, which looks them up
    /// in NPCManager's databases.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData) {
        var militarySaveData = (MilitaryManagerSaveData) saveData;
        if(militarySaveData.equipmentTemplatesDB != null) {
            // MoveNext is called once, so the nested loader runs only up to its first yield.
            equipmentTemplatesDB.LoadSaveData(militarySaveData.equipmentTemplatesDB).MoveNext();
        }
        performedAssassinationTonight = militarySaveData.performedAssassinationTonight;
        assasinationThreatMeter = militarySaveData.assasinationThreatMeter;
        assassinatedOppositionGroupType = (OppositionGroupTypes)militarySaveData.assassinatedOppositionGroupType;
        assassinatedOppositionGroupLevel = militarySaveData.assassinatedOppositionGroupLevel;
        yield return 0;
    }
    /// <summary>
    /// Must run after LoadSaveData for the template database, because the database binds the data
    /// its own load step read.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData) {
        var militarySaveData = (MilitaryManagerSaveData) saveData;
        if(militarySaveData.equipmentTemplatesDB != null) {
            equipmentTemplatesDB.BindSaveData(militarySaveData.equipmentTemplatesDB).MoveNext();
        }
        // What an ID of 0 resolves to depends on GetItemByID.
        assassinationTarget = NPCManager.instance.activeNPCDB.GetItemByID(militarySaveData.assassinationTarget);
        assassinationTargetedOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(militarySaveData.assassinationTargetedOrganization);
        assasinationTargetBaseNPC = NPCManager.instance.baseNPCDB.GetItemByID(militarySaveData.assasinationTargetBaseNPC);
        yield return 0;
    }
    /// <summary>
    /// Tick and NPC listeners are attached only here, so these handlers receive no events until
    /// loading has finished.
    /// </summary>
    public IEnumerator AfterLoadingFinished() {
        equipmentTemplatesDB.AfterLoadingFinished().MoveNext();
        GameManager.instance.onDayTick.AddListener(SocialOnDayTick);
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        GameManager.instance.onMorningStartTick.AddListener(OnMorningStartTick);
        NPCManager.instance.OnActiveNPCDeathWithFamily.AddListener(OnActiveNPCDeathWithFamily);
        NPCManager.instance.OnActiveNPCLeftMap.AddListener(OnActiveNPCLeftMap);
        NPCManager.instance.OnActiveOrganizationOwnerChanged.AddListener(OnOrganizationOwnerChanged);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnActiveOrganizationRemoved);
        yield return 0;
    }
    public void InitNewGameData() {
    }
    #endregion

    #region Regiment Equipment Templates
    /// <summary>
    /// The same new ID is stored in the template and used as its database key, so GetNumID and the
    /// key always match.
    /// </summary>
    public RegimentEquipmentTemplate CreateRegimentEquipmentTemplate() {
        RegimentEquipmentTemplate template = new RegimentEquipmentTemplate();
        int templateID = equipmentTemplatesDB.GetNewID();
        template.templateID = templateID;
        equipmentTemplatesDB.AddToDB(templateID, template);
        return template;
    }
    /// <summary>
    /// Unlike CreateRegimentEquipmentTemplate, this does not add the rebuilt template to
    /// equipmentTemplatesDB.
    /// </summary>
    public RegimentEquipmentTemplate RestoreRegimentEquipmentTemplate(RegimentEquipmentTemplateSaveData saveData) {
        RegimentEquipmentTemplate template = new RegimentEquipmentTemplate() {
            templateID = saveData.templateID
        };
        // The template's LoadSaveData has no yield before its yield break, so this single MoveNext
        // runs it to completion.
        template.LoadSaveData(saveData).MoveNext();
        return template;
    }
    #endregion

    #region Military Personnel
    private void SocialOnDayTick(uint day, uint deltaDays) {
    }
    /// <summary>
    /// Average happiness of the ruling organization's Military work-group category.
    /// </summary>
    public float GetDemesneMilitaryToOrganizationRelationshipValue() { //Demesne Military to Organization Relationship
        return PlayerManager.instance.GetWorldRulingOrganization().GetAverageHappinessOfWorkGroupCategory(WorkGroupCategory.Military);
    }
    /// <summary>
    /// Places the NPC at Initiated rank in the active ruling organization's Military category.
    /// </summary>
    public void JoinMilitary(ActiveNPC npc) {
        NPCManager.instance.JoinOrganizationAndLeaveBelongings(npc, PlayerManager.instance.GetActiveRulingOrganization(), WorkGroupCategory.Military, WorkGroupHierarchyType.Initiated, false);
    }
    /// <summary>
    /// If ImportantPersonManager refuses the assignment, nothing happens and nothing is reported.
    /// </summary>
    public void PromoteToGeneral(WorldNPC npc, WorkGroup workGroup) {
        if(ImportantPersonManager.instance.CanBeAssignedImportantPerson(npc, ImportantPersonType.General, workGroup)) {
            ImportantPersonManager.instance.AssignImportantPerson(npc, ImportantPersonType.General, workGroup, true, true);
        }
    }
    #endregion

    #region Guard Posts
    /// <summary>
    /// Returns the live list, not a copy, so a caller that changes it changes the registry.
    /// </summary>
    public List<Structure> GetGuardPosts() {
        return guardPosts;
    }
    /// <summary>
    /// There is no duplicate check. A structure registered twice is listed twice, and one
    /// Deregister call removes only the first match.
    /// </summary>
    public void RegisterGuardPost(Structure structure) {
        guardPosts.Add(structure);
    }
    public void DeregisterGuardPost(Structure structure) {
        guardPosts.Remove(structure);
    }
    #endregion

    #region Jail Guard Posts
    /// <summary>
    /// Returns the live list, with the same duplicate behaviour as the guard posts.
    /// </summary>
    public List<Structure> GetJailGuardPosts() {
        return jailGuardPosts;
    }
    public void RegisterJailGuardPost(Structure structure) {
        jailGuardPosts.Add(structure);
    }
    public void DeregisterJailGuardPost(Structure structure) {
        jailGuardPosts.Remove(structure);
    }
    #endregion

    #region War
    /// <summary>
    /// The only requirement for sending soldiers is that a Marshal exists.
    /// </summary>
    public bool CanSendSoldiersToWar() {
        return ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.Marshal);
    }
    //All must die - higher level marshal, higher survival chance
    public float GetMarshalWarAllDieSurvivalBonus() {
        // With no Marshal the bonus stays 0.
        float allMustDieBonus = 0f;
        WorldNPC marshal = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Marshal);
        if (marshal != null) {
            BaseNPC baseNPC = marshal.baseNPC;
            // The Marshal's three stats as a fraction of their combined maximum, scaled by the
            // configured bonus. For example, maxStatPoints 10 and stats 5, 6 and 7 give 18 / 30 =
            // 0.6; with a bonus of 0.2 that is 0.12. The float cast on the divisor keeps the
            // division fractional.
            allMustDieBonus += (baseNPC.STR + baseNPC.DEX + baseNPC.INT) / (float)(GameManager.instance.gameSettings.maxStatPoints * 3) * militaryData.marshalMaxStatsAllDieSurvivalBonus;
            // WarVeteran adds a flat amount on top of the stat share.
            allMustDieBonus += marshal.HasSkill(Skills.SkillName.WarVeteran) ? militaryData.marshalWarVeteranAllDieSurvivalBonus : 0f;
        }
        return allMustDieBonus;
    }
    /// <summary>
    /// Same formula as GetMarshalWarAllDieSurvivalBonus, but using the personal survival settings.
    /// </summary>
    public float GetMarshalWarPersonalSurvivalBonus() { //the rest of Demesne, higher level marshal, higher survival chance
        float personalMustDieBonus = 0f;
        WorldNPC marshal = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Marshal);
        if (marshal != null) {
            BaseNPC baseNPC = marshal.baseNPC;
            personalMustDieBonus += (baseNPC.STR + baseNPC.DEX + baseNPC.INT) / (float)(GameManager.instance.gameSettings.maxStatPoints * 3) * militaryData.marshalMaxStatsPersonalSurvivalBonus;
            personalMustDieBonus += marshal.HasSkill(Skills.SkillName.WarVeteran) ? militaryData.marshalWarVeteranPersonalSurvivalBonus : 0f;
        }
        return personalMustDieBonus;
    }
    #endregion

    #region Miscellaneous
    /// <summary>
    /// Returns true at the first Military-category work group with any active member; members of
    /// groups in other categories are never looked at.
    /// </summary>
    public bool DemesneHasAnyMilitaryPersonel() {
        Dictionary<WorkGroupName, List<WorkGroup>> workGroupsOne = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups();
        foreach (var workGroupsOneKvp in workGroupsOne) {
            WorkGroupCategory category = NPCManager.instance.GetWorkGroupCategory(workGroupsOneKvp.Key);
            if (category == WorkGroupCategory.Military) {
                foreach (WorkGroup group in workGroupsOneKvp.Value) {
                    if (group.GetActiveMembers().Count > 0) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    #endregion

    #region Assassination
    public float GetAssasinationThreatLevel() {
        return assasinationThreatMeter;
    }
    public bool IsMarkedForAssassination(ActiveNPC npc) {
        // A reference comparison, so a null argument matches when nothing is marked.
        return assassinationTarget == npc;
    }
    public bool HasAssassinationTarget() {
        return assassinationTarget != null;
    }
    public bool CanBeMarkedForAssassination(ActiveNPC npc) {
        if(npc == null) {
            return false;
        }
        ImportantPersonType npcType = npc.baseNPC.GetImportantPersonType();
        // Only members of an organization the player controls or owns qualify, and the Ruler and
        // the IntelligenceOfficer are excluded.
        return npc.GetWorldOrganization() != null && npc.GetWorldOrganization().IsControlledOrOwnedByPlayer() && npcType != ImportantPersonType.Ruler && npcType != ImportantPersonType.IntelligenceOfficer;
    }
    public void MarkForAssassination(ActiveNPC npc) {
        // Replaces any earlier mark and does not call CanBeMarkedForAssassination itself.
        assassinationTarget = npc;
    }
    public void RemoveMarkedForAssassination() {
        assassinationTarget = null;
    }
    public bool IsAssassinationPerformer(ActiveNPC npc) {
        // Only the IntelligenceOfficer counts as the performer.
        return npc.baseNPC.GetImportantPersonType() == ImportantPersonType.IntelligenceOfficer;
    }
    public bool ShouldPerformAssassination() {
        // This allows at most one attempt per night, because the flag stays set until
        // OnMorningStartTick clears it.
        if (performedAssassinationTonight || assassinationTarget == null) {
            return false;
        }

        uint currHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        // The allowed window reuses the start and end hours defined for the Murder criminal act.
        CriminalActDefinition disturbDef = NPCManager.instance.criminalActDefinitions[CriminalActName.Murder];
        if (!WorldTime.IsWithinHours(currHour, (uint)disturbDef.hoursStartEnd.x, (uint)disturbDef.hoursStartEnd.y)) {
            return false;
        }
        return true;
    }
    public ActiveNPC GetAssassinationTarget() {
        return assassinationTarget;
    }
    public void OnAssassinationPerformed() {
        // Everything about the target is recorded before the clear below, because after it
        // assassinationTarget is null. A target outside the opposition is recorded as Undefined,
        // while its involvement level is read either way.
        assassinatedOppositionGroupType = OppositionManager.instance.IsInOpposition(assassinationTarget)
            ? OppositionManager.instance.GetBelongingOppositionGroupType(assassinationTarget)
            : OppositionGroupTypes.Undefined;
        assassinatedOppositionGroupLevel = OppositionManager.instance.GetMemberInvolvementLevel(assassinationTarget);
        assassinationTargetedOrganization = assassinationTarget.GetActiveOrganization();
        assasinationTargetBaseNPC = assassinationTarget.baseNPC;
        assassinationTarget = null;
        performedAssassinationTonight = true;

        Vector2 minMaxSuspiciousnessIncrease = militaryData.minMaxSuspiciousnessPerAssassination;
        // With float arguments Random.Range can return either end. For example, a meter of 0.9
        // plus a roll of 0.2 gives 1.1, which the clamp brings back to 1.
        assasinationThreatMeter += Random.Range(minMaxSuspiciousnessIncrease.x, minMaxSuspiciousnessIncrease.y);
        assasinationThreatMeter = Mathf.Clamp01(assasinationThreatMeter);
    }
    /// <summary>
    /// Settles the night's assassination once. With the meter as the chance it is uncovered;
    /// otherwise the recorded opposition type and level go to TryCullOpposition. Either way the
    /// flag is cleared so a new attempt can happen.
    /// </summary>
    private void OnMorningStartTick(uint day, uint deltaDays) {
        if (performedAssassinationTonight) {
            if (MathUtils.RollChance(assasinationThreatMeter)) {
                TriggerAssassinationUncovered();
            } else {
                OppositionManager.instance.TryCullOpposition(assassinatedOppositionGroupType, assassinatedOppositionGroupLevel);
            }
            performedAssassinationTonight = false;
        }
    }
    private void TriggerAssassinationUncovered() {
        NotificationManager.instance.TriggerNotification(NotificationName.AssassinationUncovered, NotificationContextTypeName.Default, null, null);
        // This block is skipped if the recorded organization was cleared by removal or an owner
        // change. The notification and the settlement debuff still apply.
        if (assassinationTargetedOrganization != null) {
            // This check stands apart from the chain below, so an artisan family business gets
            // both the family debuff and the decision to leave.
            if (assassinationTargetedOrganization.worldOrganization.IsFamilyBusiness()) {
                assassinationTargetedOrganization.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(FamilyDebuffType.FamilyMemberAssassinated));
                OppositionManager.instance.TryTriggerJoinOppositionByFamilyDebuffs(assassinationTargetedOrganization);
            }
            if (assassinationTargetedOrganization.worldOrganization.IsArtisanFamilyBusiness()) {
                NPCManager.instance.TriggerNobleFamilyDecideToLeave(assassinationTargetedOrganization);
            } else if (assassinationTargetedOrganization.worldOrganization.IsPeasantFamilyBusiness()) {
                assassinationTargetedOrganization.worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), 
                    militaryData.peasantAssassinationUncoverPenalty);
            } else if (assassinationTargetedOrganization.IsRulingOrganization()) {
                // assasinationTargetBaseNPC is recorded when the assassination is performed and
                // restored by BindSaveData after a load.
                if (assasinationTargetBaseNPC != null) {
                    // Which group is penalised follows the victim's role, taken from the recorded
                    // BaseNPC.
                    if (assasinationTargetBaseNPC.IsServant()) { //Target is servant, all other servants get a debuff
                        foreach (ActiveNPC member in assassinationTargetedOrganization.GetActiveMembers()) {
                            if (member.baseNPC.IsServant()) {
                                member.worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.AssassinatedServantMember));
                            }
                        }
                    } else if (assasinationTargetBaseNPC.IsMilitary()) { //Target is military, all other military members get a debuff
                        foreach (ActiveNPC member in assassinationTargetedOrganization.GetActiveMembers()) {
                            if (member.baseNPC.IsMilitary()) {
                                member.worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.AssassinatedMilitaryMember));
                            }
                        }
                    } else if (assasinationTargetBaseNPC.IsRuler()) { //Target is ruler, all other ruler members get penalty with ruling ruler
                        // The current Ruler is skipped in the loop below; only the other
                        // Ruler-type members are affected.
                        ActiveNPC ruler = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler);
                        foreach (ActiveNPC member in assassinationTargetedOrganization.GetActiveMembers()) {
                            if (member.baseNPC.IsRuler() && ruler != member) {
                                member.worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.AssassinatedRulerMember));
                                // Members who liked the victim lose standing with the current
                                // ruler, and members who disliked the victim gain it. A
                                // relationship of exactly 0 changes nothing.
                                float relValue = member.worldNPC.GetPersonalRelationshipValue(assasinationTargetBaseNPC);
                                if (relValue > 0f) {
                                    member.worldNPC.ChangeRelationship(ruler.worldNPC, militaryData.rulerAssassinationUncoverPersonalRelationshipPenalty);
                                } else if(relValue < 0f) {
                                    member.worldNPC.ChangeRelationship(ruler.worldNPC, militaryData.rulerAssassinationUncoverPersonalRelationshipBonus);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Added in every case. While this debuff lasts, OnHourTick holds the meter at 1.
        PlayerManager.instance.settlementDebuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(SettlementDebuffType.AssassinationUncovered));
    }
    private void OnHourTick(uint hour, uint deltaHours) {
        // Math.Min caps the drop at the current value, so the meter cannot go below 0.
        assasinationThreatMeter -= Mathf.Min(assasinationThreatMeter, militaryData.assainationThreatDepletionPerHour * deltaHours);
        if (PlayerManager.instance.settlementDebuffModule.HasDebuff(SettlementDebuffType.AssassinationUncovered)) {
            // This runs after the decay, so it overrides it for as long as the debuff is present.
            assasinationThreatMeter = 1f;
        }
    }
    private void OnOrganizationOwnerChanged(ActiveOrganization organization, OrganizationOwner oldOwner, OrganizationOwner newOwner) {
        // When ownership moves to anything but Settlement, both the mark and the recorded
        // organization are dropped, so no later consequence reaches that organization.
        if (newOwner != OrganizationOwner.Settlement) {
            if (assassinationTarget != null && assassinationTarget.GetActiveOrganization() == organization) {
                assassinationTarget = null;
            }
            if (assassinationTargetedOrganization == organization) {
                assassinationTargetedOrganization = null;
            }
        }
    }
    /// <summary>
    /// Clears the mark so ShouldPerformAssassination stops returning true for an NPC that is gone.
    /// </summary>
    private void OnActiveNPCLeftMap(ActiveNPC activeNPC) {
        if (assassinationTarget == activeNPC) {
            assassinationTarget = null;
        }
    }
    private void OnActiveNPCDeathWithFamily(ActiveNPC activeNPC, AIAgentDamageType damageType) {
        if (assassinationTarget == activeNPC) {
            assassinationTarget = null;
        }
    }
    /// <summary>
    /// Later uncovering then skips the organization-specific consequences.
    /// </summary>
    private void OnActiveOrganizationRemoved(ActiveOrganization removedOrganization) {
        if (removedOrganization == assassinationTargetedOrganization) {
            assassinationTargetedOrganization = null;
        }
    }
    #endregion
}
