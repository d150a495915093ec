/*
 * Represents one villager at the world level, whether or not a live in-scene body (activeNPC) is
 * present, and links its shared identity data (baseNPC) to an organization, a work group,
 * professions, skills, inventory, relationships, debuffs, mount and any carried delivery. Saving
 * writes ids and flat lists; loading runs in three passes: LoadSaveData restores plain values and
 * owned objects, BindSaveData turns saved ids back into objects through the managers' databases,
 * and AfterLoadingFinished subscribes to world-time and death events. Minute and hour ticks then
 * handle return from deliveries and ageing. Destruction runs OnPrepareDestroyDBItem, which unlinks
 * family and groups, and then OnDestroyDBItem, which unsubscribes and detaches from baseNPC.
 */
using OdinSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldNPC : ISerializable, IInventoryOwner, IHasInventory, IDBItem, Debuffs.IDebuffModuleOwner<Debuffs.AgentHealthConditionDebuffType>, Debuffs.IDebuffModuleOwner<Debuffs.AgentDebuffType>, INotificationTarget
{
    /// <summary>
    /// Numeric database id; GetID prefixes it for the string form and GetNumID returns it
    /// unchanged.
    /// </summary>
    public int id;

    /// <summary>
    /// Null while the NPC has no in-scene body; many methods check this to decide whether AI, HP or
    /// work-group state also needs updating.
    /// </summary>
    public ActiveNPC activeNPC;
    public BaseNPC baseNPC;

    private WorldOrganization worldOrganization;
    /// <summary>
    /// Keyed by profession name so each profession appears at most once; AddProfession ignores a
    /// second one with the same name.
    /// </summary>
    public Dictionary<NPCProfessionName, NPCProfession> professions;

    public HashSet<Skills.SkillName> aquiredSkills;
    /// <summary>
    /// Partial progress toward skills not yet acquired; reaching 1 moves a skill into aquiredSkills
    /// and removes its entry here.
    /// </summary>
    public Dictionary<Skills.SkillName, float> skillsInProgress;

    public Inventory inventory;

    /// <summary>
    /// These timestamps are in world-time seconds, matching GameManager.GetWorldTime, and are
    /// compared against cooldowns elsewhere.
    /// </summary>
    public uint lastInteractionTimestamp;
    public uint lastDateTimestamp;
    public uint lastFightTimestamp;
    public uint lastArgumentTimestamp;
    public uint lastArgumentGoalTryTimestamp;
    /// <summary>
    /// Partner and romance are tracked separately; replacing either records the previous one on
    /// baseNPC as the latest.
    /// </summary>
    private WorldNPC partner;
    private WorldNPC romance;
    private bool engagedWithRomance = false;
    private bool marriageWasNeglected = false;

    public WeakReferenceCollection personalRelationships => baseNPC.personalRelationships;

    public NPCAgeGroup ageGroup => baseNPC.ageGroup;

    private WorkGroup workGroup;
    /// <summary>
    /// Snapshot of workGroup taken by UpdateLastAssignedWorkGroup; ChangedWorkGroup reports whether
    /// the two now differ.
    /// </summary>
    private WorkGroup lastAssignedWorkGroup;

    public WorldNPC stayCloseToTarget;

    /// <summary>
    /// Outcome decided by RollDeadOnTryToReturn or MarkDeadOnTryToReturn and read back through
    /// GetIsDeadOnReturn.
    /// </summary>
    private bool isDeadOnReturn;
    private bool isReturningFromTravels = false;
    private WorldAnimal mount;
    private bool wasBlessedOnDeparture = false;

    /// <summary>
    /// Fallback position for notifications when there is no activeNPC to take a grid position from.
    /// </summary>
    public Vector3Int spawnNotifyPosition;

    /// <summary>
    /// Age in years at the last hour tick; OnHourTick acts only when the current age exceeds it, so
    /// each birthday is handled once.
    /// </summary>
    public uint lastCheckAge;

    private bool useImportantPersonEquipment;
    public RegimentEquipmentTemplate importantPersonLinkedEquipmentTemplate;
    /// <summary>
    /// Preferred item per equipment slot for important persons;
    /// SetImportantPersonPreferredEquipment keeps it consistent with
    /// importantPersonLinkedEquipmentTemplate.
    /// </summary>
    private Dictionary<EquipmentSlot, EquipmentDefinition> importantPersonPreferredEquipments;

    public Debuffs.DebuffModule<Debuffs.AgentDebuffType> debuffModule;
    public Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType> healthConditionDebuffModule;

    /// <summary>
    /// A delivery this NPC is carrying away from the map; together with deliveryReturnTimestamp it
    /// drives IsAwayForDelivery and the minute-tick return.
    /// </summary>
    public Delivery holdingDelivery;
    private uint deliveryReturnTimestamp;

    /// <summary>
    /// Guards AfterLoadingFinished so listeners are added only once even if it is called again.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished = false;

    /// <summary>
    /// Set before destruction when the NPC died; both destroy callbacks read it, with
    /// deathDamageType, to fire the death events.
    /// </summary>
    public bool wasRemovedByDeath = false;
    public AIAgentDamageType deathDamageType;

    /// <summary>
    /// Requires GameManager and NPCManager instances to exist, because the relationship cooldown
    /// timestamps are seeded from world time during construction.
    /// </summary>
    public WorldNPC()
    {
        professions = new Dictionary<NPCProfessionName, NPCProfession>();
        aquiredSkills = new HashSet<Skills.SkillName>();
        skillsInProgress = new Dictionary<Skills.SkillName, float>();
        debuffModule = new Debuffs.DebuffModule<Debuffs.AgentDebuffType>(this);
        healthConditionDebuffModule = new Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType>(this);

        // Each cooldown timestamp is set back by a random amount up to the full cooldown (minutes
        // times 60 gives seconds). A 30-minute cooldown, for example, places the last interaction
        // between 0 and 1800 seconds ago, so new NPCs do not all come off cooldown at the same
        // moment.
        lastInteractionTimestamp = GameManager.instance.GetWorldTime() - (uint)UnityEngine.Random.Range(0, NPCManager.instance.relationshipData.indirectVicinityPersonalInteractionCooldownMinutes * 60f);
        lastDateTimestamp = GameManager.instance.GetWorldTime() - (uint)UnityEngine.Random.Range(0, NPCManager.instance.relationshipData.directPersonalDateCooldownMinutes * 60f);
        lastArgumentTimestamp = GameManager.instance.GetWorldTime() - (uint)UnityEngine.Random.Range(0, NPCManager.instance.relationshipData.anyPersonArgumentCooldownMinutes * 60f);
        lastFightTimestamp = GameManager.instance.GetWorldTime() - (uint)UnityEngine.Random.Range(0, NPCManager.instance.relationshipData.directPersonalFightCooldownMinutes * 60f);

        importantPersonPreferredEquipments = new Dictionary<EquipmentSlot, EquipmentDefinition>();
    }

    /// <summary>
    /// Copies state into a WorldNPCSaveData. Object references are stored as numeric ids: -1 means
    /// none for organization, partner, romance, equipment template and delivery, and 0 means none
    /// for the two work groups. BindSaveData relies on these same markers.
    /// </summary>
    public ISerializableItem Serialize()
    {
        WorldNPCSaveData worldNPCSave = new WorldNPCSaveData();

        worldNPCSave.id = id;
        worldNPCSave.baseID = baseNPC.id;
        worldNPCSave.deliveryReturnTimestamp = deliveryReturnTimestamp;
        worldNPCSave.lastInteractionTimestamp = lastInteractionTimestamp;
        worldNPCSave.lastDateTimestamp = lastDateTimestamp;
        worldNPCSave.lastFightTimestamp = lastFightTimestamp;
        worldNPCSave.lastArgumentTimestamp = lastArgumentTimestamp;
        worldNPCSave.lastArgumentGoalTryTimestamp = lastArgumentGoalTryTimestamp;
        // A missing work group is written as id 0; BindSaveData passes that id to the work group
        // database lookup as it is.
        worldNPCSave.workGroupID = workGroup?.id ?? 0;
        worldNPCSave.lastAssignedWorkGroupID = lastAssignedWorkGroup?.id ?? 0;
        worldNPCSave.isDeadOnReturn = isDeadOnReturn;
        worldNPCSave.wasBlessedOnDeparture = wasBlessedOnDeparture;
        worldNPCSave.spawnNotifyPosition = spawnNotifyPosition;
        worldNPCSave.engagedWithRomance = engagedWithRomance;
        worldNPCSave.marriageWasNeglected = marriageWasNeglected;
        worldNPCSave.debuffModuleSaveData = (Debuffs.DebuffModuleSaveData)debuffModule.Serialize();
        worldNPCSave.healthConditionDebuffModuleSaveData = (Debuffs.DebuffModuleSaveData)healthConditionDebuffModule.Serialize();
        worldNPCSave.lastCheckAge = lastCheckAge;

        // The array is sized from the dictionary count, and the running index fills it in
        // enumeration order.
        worldNPCSave.professions = new NPCProfessionSaveData[professions.Count];
        int index = 0;
        foreach (KeyValuePair<NPCProfessionName, NPCProfession> pair in professions)
        {
            worldNPCSave.professions[index] = (NPCProfessionSaveData)pair.Value.Serialize();
            index++;
        }

        if (worldOrganization != null)
        {
            worldNPCSave.worldOrganizationID = worldOrganization.GetNumID();
        }
        else
        {
            worldNPCSave.worldOrganizationID = -1;
        }

        worldNPCSave.aquiredSkills = new List<int>();
        foreach (Skills.SkillName skillKey in aquiredSkills)
        {
            worldNPCSave.aquiredSkills.Add((int)skillKey);
        }

        // Skills in progress are saved as two parallel lists, so index i of the ids matches index
        // i of the values; LoadSaveData reads them back by the same index.
        worldNPCSave.skillsInProgressIDs = new List<int>();
        worldNPCSave.skillsInProgressValues = new List<float>();
        foreach (KeyValuePair<Skills.SkillName, float> pair in skillsInProgress)
        {
            worldNPCSave.skillsInProgressIDs.Add((int)pair.Key);
            worldNPCSave.skillsInProgressValues.Add(pair.Value);
        }

        if (partner != null)
        {
            worldNPCSave.partnerID = partner.GetNumID();
        }
        else
        {
            worldNPCSave.partnerID = -1;
        }

        if (romance != null)
        {
            worldNPCSave.romanceID = romance.GetNumID();
        }
        else
        {
            worldNPCSave.romanceID = -1;
        }

        if (inventory != null)
            worldNPCSave.inventorySaveData = (InventorySaveData)inventory.Serialize();

        // When there is no follow target or mount, the id field is left unset, and BindSaveData
        // treats only ids greater than 0 as present.
        if (stayCloseToTarget != null)
            worldNPCSave.stayCloseToTargetID = stayCloseToTarget.GetNumID();
        if (mount != null)
            worldNPCSave.mountID = mount.GetNumID();

        if (importantPersonLinkedEquipmentTemplate == null)
            worldNPCSave.importantPersonLinkedEquipmentTemplate = -1;
        else
            worldNPCSave.importantPersonLinkedEquipmentTemplate = importantPersonLinkedEquipmentTemplate.GetNumID();

        // The slot and definition lists are created only when there are preferred equipments, so
        // an empty dictionary saves as null lists, which LoadSaveData checks for.
        if (importantPersonPreferredEquipments.Count > 0)
        {
            worldNPCSave.importantPersonPreferredEquipmentsSlots = new List<int>();
            worldNPCSave.importantPersonPreferredEquipmentsDefinitions = new List<int>();

            foreach (KeyValuePair<EquipmentSlot, EquipmentDefinition> pair in importantPersonPreferredEquipments)
            {
                worldNPCSave.importantPersonPreferredEquipmentsSlots.Add((int)pair.Key);
                // The definition is saved by its equipmentName enum value and rebuilt through
                // EconomyManager.GetEquipmentDefinition on load.
                worldNPCSave.importantPersonPreferredEquipmentsDefinitions.Add((int)pair.Value.equipmentName);
            }
        }
        worldNPCSave.useImportantPersonEquipment = useImportantPersonEquipment;

        worldNPCSave.holdingDeliveryID = -1;
        if (holdingDelivery != null)
            worldNPCSave.holdingDeliveryID = holdingDelivery.GetNumID();

        return worldNPCSave;
    }

    /// <summary>
    /// First loading pass. It restores values and owned sub-objects that need no other database
    /// item to exist yet. Professions are created here, and BindSaveData later looks them up by
    /// name, so this must run before BindSaveData.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        WorldNPCSaveData worldNPCSave = (WorldNPCSaveData)saveData;

        deliveryReturnTimestamp = worldNPCSave.deliveryReturnTimestamp;
        lastInteractionTimestamp = worldNPCSave.lastInteractionTimestamp;
        lastDateTimestamp = worldNPCSave.lastDateTimestamp;
        lastFightTimestamp = worldNPCSave.lastFightTimestamp;
        lastArgumentTimestamp = worldNPCSave.lastArgumentTimestamp;
        lastArgumentGoalTryTimestamp = worldNPCSave.lastArgumentGoalTryTimestamp;
        isDeadOnReturn = worldNPCSave.isDeadOnReturn;
        wasBlessedOnDeparture = worldNPCSave.wasBlessedOnDeparture;
        spawnNotifyPosition = worldNPCSave.spawnNotifyPosition;
        engagedWithRomance = worldNPCSave.engagedWithRomance;
        marriageWasNeglected = worldNPCSave.marriageWasNeglected;
        lastCheckAge = worldNPCSave.lastCheckAge;

        // The organization is resolved here rather than in BindSaveData. The -1 marker written by
        // Serialize maps back to null.
        if (worldNPCSave.worldOrganizationID != -1)
        {
            worldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(worldNPCSave.worldOrganizationID);
        }
        else
        {
            worldOrganization = null;
        }

        if (worldNPCSave.aquiredSkills != null)
        {
            foreach (int skillKey in worldNPCSave.aquiredSkills)
            {
                aquiredSkills.Add((Skills.SkillName)skillKey);
            }
        }

        if (worldNPCSave.skillsInProgressIDs != null)
        {
            for (int i = 0; i < worldNPCSave.skillsInProgressIDs.Count; i++)
            {
                // Uses the parallel id and value lists at the same index, so both lists must have
                // the same length.
                skillsInProgress.Add((Skills.SkillName)worldNPCSave.skillsInProgressIDs[i], worldNPCSave.skillsInProgressValues[i]);
            }
        }

        for (int i = 0; i < worldNPCSave.professions.Length; i++)
        {
            // RestoreNPCProfesion may return null, and such an entry is skipped. The rest are
            // keyed by their own profession name.
            NPCProfession newProfession = NPCManager.instance.RestoreNPCProfesion(worldNPCSave.professions[i]);
            if (newProfession != null)
            {
                professions.Add(newProfession.GetProfessionName(), newProfession);
            }
        }

        // The skills are added again here; HashSet.Add leaves the set unchanged for skills already
        // present.
        if (worldNPCSave.aquiredSkills != null)
        {
            foreach (int aquiredSkillName in worldNPCSave.aquiredSkills)
            {
                aquiredSkills.Add((Skills.SkillName)aquiredSkillName);
            }
        }

        // Each sub-module's load is an iterator advanced once with MoveNext, so it runs
        // synchronously up to its first yield instead of being scheduled as a coroutine.
        debuffModule.LoadSaveData(worldNPCSave.debuffModuleSaveData).MoveNext();
        healthConditionDebuffModule.LoadSaveData(worldNPCSave.healthConditionDebuffModuleSaveData).MoveNext();

        inventory.LoadSaveData(worldNPCSave.inventorySaveData).MoveNext();


        if (worldNPCSave.importantPersonPreferredEquipmentsSlots != null)
        {
            for (int i = 0; i < worldNPCSave.importantPersonPreferredEquipmentsSlots.Count; i++)
            {
                // Each slot is paired with the definition at the same index of the other list.
                importantPersonPreferredEquipments.Add((EquipmentSlot)worldNPCSave.importantPersonPreferredEquipmentsSlots[i], EconomyManager.instance.GetEquipmentDefinition((EquipmentName)worldNPCSave.importantPersonPreferredEquipmentsDefinitions[i]));
            }
        }

        yield break;
    }

    /// <summary>
    /// Second loading pass. It resolves saved ids into objects through the work group, NPC, animal,
    /// equipment template and delivery databases, so those items must already exist, and it binds
    /// professions and sub-modules.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        WorldNPCSaveData worldNPCSave = (WorldNPCSaveData)saveData;

        workGroup = NPCManager.instance.workGroupDB.GetItemByID(worldNPCSave.workGroupID);
        lastAssignedWorkGroup = NPCManager.instance.workGroupDB.GetItemByID(worldNPCSave.lastAssignedWorkGroupID);

        // For saves older than 1.2.0, an NPC in the Ruler work group has its social class set to
        // Noble when loaded.
        if (LoadingManager.instance.IsLoadedVersionBefore(1, 2, 0))
        {
            if (workGroup?.GetWorkGroupName() == WorkGroupName.Ruler)
            {
                baseNPC.SetSocialClassType(SocialClassType.Noble);
            }
        }

        NPCProfessionName professionName;
        for (int i = 0; i < worldNPCSave.professions.Length; i++)
        {
            // The saved profession type goes through VersionPatchUtilities to get the current enum
            // value, and entries that map to Undefined are skipped. The others index the
            // professions dictionary that LoadSaveData filled.
            professionName = VersionPatchUtilities.LoadNPCProfessionNameValue(worldNPCSave.professions[i].professionType);

            if (professionName == NPCProfessionName.Undefined)
                continue;

            professions[professionName].BindSaveData(worldNPCSave.professions[i]).MoveNext();
        }

        if (worldNPCSave.partnerID != -1)
        {
            partner = NPCManager.instance.worldNPCDB.GetItemByID(worldNPCSave.partnerID);
        }
        else
        {
            partner = null;
        }

        if (worldNPCSave.romanceID != -1)
        {
            romance = NPCManager.instance.worldNPCDB.GetItemByID(worldNPCSave.romanceID);
        }
        else
        {
            romance = null;
        }

        if (worldNPCSave.inventorySaveData != null)
            inventory.BindSaveData(worldNPCSave.inventorySaveData).MoveNext();

        // Only positive ids are looked up, matching Serialize, which leaves these ids unset when
        // there is no target or mount.
        if (worldNPCSave.stayCloseToTargetID > 0)
            stayCloseToTarget = NPCManager.instance.worldNPCDB.GetItemByID(worldNPCSave.stayCloseToTargetID);

        if (worldNPCSave.mountID > 0)
            mount = AnimalManager.instance.worldAnimalDB.GetItemByID(worldNPCSave.mountID);

        debuffModule.BindSaveData(worldNPCSave.debuffModuleSaveData).MoveNext();
        healthConditionDebuffModule.BindSaveData(worldNPCSave.healthConditionDebuffModuleSaveData).MoveNext();

        useImportantPersonEquipment = worldNPCSave.useImportantPersonEquipment;
        if (worldNPCSave.importantPersonLinkedEquipmentTemplate != -1)
            importantPersonLinkedEquipmentTemplate = MilitaryManager.instance.equipmentTemplatesDB.GetItemByID(worldNPCSave.importantPersonLinkedEquipmentTemplate);

        if (worldNPCSave.holdingDeliveryID != -1)
            holdingDelivery = EconomyManager.instance.deliveryDB.GetItemByID(worldNPCSave.holdingDeliveryID);

        // Important persons are registered with ImportantPersonManager once all their references
        // are bound.
        if (baseNPC.IsImportantPerson())
        {
            ImportantPersonManager.instance.TryAddWorldImportantPerson(this);
        }

        yield break;
    }

    /// <summary>
    /// Third loading pass. It finalizes baseNPC, professions, inventory and debuff modules, then
    /// subscribes to family-death, minute and hour events and to debuff changes. The flag makes
    /// repeated calls return at once.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }

        hasExecutedAfterLoadingFinished = true;

        baseNPC.AfterLoadingFinished().MoveNext();
        foreach (KeyValuePair<NPCProfessionName, NPCProfession> pair in professions)
        {
            pair.Value.AfterLoadingFinished().MoveNext();
        }

        if (inventory != null) inventory.AfterLoadingFinished().MoveNext();

        debuffModule.AfterLoadingFinished().MoveNext();
        healthConditionDebuffModule.AfterLoadingFinished().MoveNext();

        NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(OnWorldNPCDeathWithoutFamily);
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        GameManager.instance.onHourTick.AddListener(OnHourTick);

        healthConditionDebuffModule.onDebuffAddedOrRemoved.AddListener(OnDebuffAddedOrRemoved);
        debuffModule.onDebuffAddedOrRemoved.AddListener(OnDebuffAddedOrRemoved);
    }

    /// <summary>
    /// Any debuff added to or removed from either module is reported as a change to baseNPC through
    /// NPCChangedEvent.
    /// </summary>
    private void OnDebuffAddedOrRemoved()
    {
        baseNPC.NPCChangedEvent.Invoke(baseNPC);
    }

    /// <summary>
    /// NPCManager.onSkillAddedToNPC fires only when the skill was not already known, because
    /// HashSet.Add returns false for duplicates.
    /// </summary>
    public void AddSkill(Skills.SkillName skillKey)
    {
        if (aquiredSkills.Add(skillKey))
        {
            NPCManager.instance.onSkillAddedToNPC.Invoke(this, skillKey);
        }
    }

    /// <summary>
    /// Bulk addition through UnionWith fires no onSkillAddedToNPC event, unlike AddSkill.
    /// </summary>
    public void AddSkills(HashSet<Skills.SkillName> skillsToAdd)
    {
        aquiredSkills.UnionWith(skillsToAdd);
    }

    public bool HasSkill(Skills.SkillName skillName)
    {
        return aquiredSkills.Contains(skillName);
    }

    /// <summary>
    /// Accumulates progress toward an unknown skill and grants it at 1. For example, 0.6 plus 0.5
    /// gives 1.1: the entry is removed, the skill is added through AddSkill, and an active NPC's AI
    /// goals and activities are reset. Known skills and Undefined are ignored.
    /// </summary>
    public void AddSkillProgressValue(Skills.SkillName skillName, float progress)
    {
        if (HasSkill(skillName) == false && skillName != Skills.SkillName.Undefined)
        {
            if (skillsInProgress.ContainsKey(skillName) == false)
            {
                skillsInProgress.Add(skillName, 0f);
            }

            skillsInProgress[skillName] += progress;

            if (skillsInProgress[skillName] >= 1f)
            {
                skillsInProgress.Remove(skillName);

                AddSkill(skillName);

                if (HasActiveNPC())
                {
                    activeNPC.AIAgent.ResetGoalAndActivities();
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for a skill with no progress entry, including one already acquired, because
    /// TryGetValue leaves the out value at its default.
    /// </summary>
    public float GetSkillProgressValue(Skills.SkillName skillName)
    {
        skillsInProgress.TryGetValue(skillName, out float progress);
        return progress;
    }

    public WorkGroupName GetAssignedWorkGroupName()
    {
        if (workGroup == null)
        {
            return WorkGroupName.Undefined;
        }

        return workGroup.GetWorkGroupName();
    }

    //{ Called from WorkGroup only
    public void OnSetNewWorkGroup(WorkGroup workGroup)
    {
        if (this.workGroup != null && workGroup != null)
        {
            return;
        }

        if (this.workGroup != null && HasActiveNPC())
        {
            this.workGroup.RemoveActiveMember(activeNPC);
        }

        this.workGroup = workGroup;

        if (workGroup != null)
        {
            foreach (NPCProfessionName profession in workGroup.GetWorkGroupProfessions())
            {
                if (professions.ContainsKey(profession) == false)
                {
                    AddProfession(NPCManager.instance.CreateNPCProfession(profession, 1));
                }
            }

            if (HasActiveNPC())
            {
                workGroup.AddActiveMember(activeNPC);
            }
        }
    }

    public WorkGroup GetAssignedWorkGroup()
    {
        return workGroup;
    }

    public void UpdateLastAssignedWorkGroup()
    {
        lastAssignedWorkGroup = workGroup;
    }

    public WorkGroup GetLastAssignedWorkGroup()
    {
        return lastAssignedWorkGroup;
    }

    /// <summary>
    /// Compares references, so it is true until UpdateLastAssignedWorkGroup copies the current
    /// group into lastAssignedWorkGroup.
    /// </summary>
    public bool ChangedWorkGroup()
    {
        return workGroup != lastAssignedWorkGroup;
    }

    /// <summary>
    /// These demesne checks call worldOrganization directly, so the NPC must belong to an
    /// organization before they are used.
    /// </summary>
    public bool IsMilitaryOfDemesne()
    {
        return baseNPC.IsMilitary() && worldOrganization.IsRulingOrganization();
    }

    public bool IsRulingMember()
    {
        return baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Ruler && worldOrganization.IsRulingOrganization();
    }

    public bool IsDemesneCook()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroup().GetWorkGroupName() == WorkGroupName.Cooks;
    }

    /// <summary>
    /// With no active body there is no pregnancy or adoption state to check, so the result is
    /// false.
    /// </summary>
    public bool IsPregnantOrAdopting()
    {
        if (activeNPC == null)
        {
            return false;
        }

        return activeNPC.IsPregnantOrAdopting();
    }
    //}

    #region Professions
    public List<NPCProfessionName> GetKnownProfessions()
    {
        List<NPCProfessionName> knownNPCProfessions = new List<NPCProfessionName>();
        foreach (KeyValuePair<NPCProfessionName, NPCProfession> profession in professions)
        {
            knownNPCProfessions.Add(profession.Key);
        }
        return knownNPCProfessions;
    }

    /// <summary>
    /// Adding a profession to a spawned NPC also creates that profession's AI activities on its
    /// agent. An unspawned NPC gets them only when its body is set up elsewhere. A duplicate name
    /// leaves everything unchanged.
    /// </summary>
    public void AddProfession(NPCProfession profession)
    {
        NPCProfessionName professionName = profession.GetProfessionName();
        if (professions.ContainsKey(professionName) == false)
        {
            professions.Add(professionName, profession);

            if (activeNPC != null)
            {
                List<AIActivity> aiActivities = NPCManager.instance.CreateActivitiesForProfession(activeNPC, professionName);
                for (int i = 0; i < aiActivities.Count; ++i)
                {
                    activeNPC.AIAgent.AddActivity(aiActivities[i]);
                }
            }
        }
    }

    /// <summary>
    /// Returns level 0 for a profession the NPC does not have.
    /// </summary>
    public int GetProfessionLevel(NPCProfessionName professionName)
    {
        if (professions.TryGetValue(professionName, out NPCProfession profession))
        {
            return profession.GetProfessionLvl();
        }
        return 0;
    }
    #endregion

    /// <summary>
    /// Membership is removed from the old organization only when both the old and the new one are
    /// non-null. Any carried delivery is handed back through ReturnDelivery before the field
    /// changes, so it goes to the organization the NPC is leaving.
    /// </summary>
    public void SetOrganization(WorldOrganization worldOrganization)
    {
        if (this.worldOrganization != null && worldOrganization != null)
        {
            this.worldOrganization.RemoveMember(this);
        }

        ReturnDelivery();
        this.worldOrganization = worldOrganization;
    }

    /// <summary>
    /// Moves the carried delivery from the organization's carried list back to its active
    /// deliveries, drops it, and clears holdingDelivery.
    /// </summary>
    public void ReturnDelivery()
    {
        if (holdingDelivery != null)
        {
            worldOrganization.carriedDeliveries.Remove(holdingDelivery);
            worldOrganization.AddActiveDelivery(holdingDelivery);

            holdingDelivery.Drop();
            holdingDelivery = null;
        }
    }

    /// <summary>
    /// Sums equipment power, counting any item listed in bonusEquipments twice, then adds flat
    /// bonuses for being adult, skilled with the right-hand weapon, war veteran, mounted
    /// (experienced or not, never both) and blessed. Max HP adds 100 per unit, so a 0.775
    /// multiplier adds 78.
    /// </summary>
    public int GetCombatPower(HashSet<EquipmentName> bonusEquipments = null)
    {
        int combatPower = 0;
        MilitaryData militaryData = MilitaryManager.instance.militaryData;

        foreach (KeyValuePair<EquipmentSlot, Equipment> pair in baseNPC.equipments)
        {
            if (pair.Value != null)
            {
                int equipmentCombatPower = pair.Value.GetCombatPower();
                combatPower += equipmentCombatPower;

                if (bonusEquipments != null && bonusEquipments.Contains(pair.Value.equipmentDefinition.equipmentName))
                {
                    combatPower += equipmentCombatPower;
                }
            }
        }

        if (ageGroup == NPCAgeGroup.Adult)
        {
            combatPower += militaryData.adultAgeCombatPowerBonus;
        }

        combatPower += Mathf.RoundToInt(CalculateMaxHP() * 100f);

        if (baseNPC.equipments[EquipmentSlot.RightHand] != null && baseNPC.equipments[EquipmentSlot.RightHand].equipmentDefinition.relatedSkill != null && HasSkill(baseNPC.equipments[EquipmentSlot.RightHand].equipmentDefinition.relatedSkill.skillName))
        {
            combatPower += militaryData.weaponSkilledCombatPowerBonus;
        }

        if (HasSkill(Skills.SkillName.WarVeteran))
        {
            combatPower += militaryData.warVeteranCombatPowerBonus;
        }

        if (IsMountingWithExperience())
        {
            combatPower += militaryData.mountedWithExperienceCombatPowerBonus;
        }
        else if (IsMounting())
        {
            combatPower += militaryData.mountedCombatPowerBonus;
        }

        // An NPC away from the map has no active body, so the blessing recorded at departure
        // counts in place of the live Blessed debuff.
        if (debuffModule.HasDebuff(Debuffs.AgentDebuffType.Blessed) || (activeNPC == null && WasBlessedOnDeparture()))
        {
            combatPower += militaryData.blessedCombatPowerBonus;
        }

        return combatPower;
    }

    #region IInventory
    public IInventoryView GetInventory()
    {
        return inventory;
    }

    public Sprite GetInventoryIcon()
    {
        return baseNPC.GetPreviewSprite();
    }

    public string GetInventoryOwnerName()
    {
        return baseNPC.GetFullName();
    }
    #endregion

    #region Decisions
    /// <summary>
    /// Records the current world time so the date cooldown counts from now.
    /// </summary>
    public void SetPerformedDate()
    {
        uint timestamp = GameManager.instance.GetWorldTime();
        lastDateTimestamp = timestamp;
    }

    /// <summary>
    /// The outgoing partner is stored on baseNPC as the latest partner before it is replaced;
    /// passing null clears it while keeping that record.
    /// </summary>
    public void SetPartner(WorldNPC npc)
    {
        if (partner != null)
        {
            baseNPC.SetLatestPartner(partner.baseNPC);
        }
        partner = npc;
    }

    /// <summary>
    /// A new romance, or null, also clears the engagement and neglected-marriage flags, since they
    /// belong to the previous romance.
    /// </summary>
    public void SetRomance(WorldNPC npc)
    {
        if (romance != null)
        {
            baseNPC.SetLatestRomance(romance.baseNPC);
        }
        romance = npc;
        engagedWithRomance = false;
        marriageWasNeglected = false;
    }

    public WorldNPC GetPartner()
    {
        return partner;
    }

    public WorldNPC GetRomance()
    {
        return romance;
    }

    /// <summary>
    /// The breakup goes through the personal relationship object stored for the partner's baseNPC,
    /// so that entry has to exist in personalRelationships.
    /// </summary>
    public void TryBreakUpPartner()
    {
        if (partner != null)
        {
            personalRelationships.GetDictionary()[partner.baseNPC].BreakUpPartner();
        }
    }

    public void TryBreakUpRomance()
    {
        if (romance != null)
        {
            personalRelationships.GetDictionary()[romance.baseNPC].BreakUpRomance();
        }
    }

    public void TryBreakUpPartnerAndRomance()
    {
        TryBreakUpPartner();
        TryBreakUpRomance();
    }

    /// <summary>
    /// Only NPCs without a partner who are not in the Young age group can be proposed to.
    /// </summary>
    public bool CanBeProposedMarriage()
    {
        return GetPartner() == null && baseNPC.ageGroup != NPCAgeGroup.Young;
    }

    /// <summary>
    /// Creates the relationship through NPCManager when none exists yet, then applies the change to
    /// it.
    /// </summary>
    public void ChangeRelationship(WorldNPC otherNpc, float relationshipChange)
    {
        if (!personalRelationships.GetDictionary().TryGetValue(otherNpc.baseNPC, out PersonalRelationship relationship))
        {
            relationship = NPCManager.instance.CreatePersonalRelationship(this, otherNpc);
        }

        relationship.ChangeValue(relationshipChange);
    }

    public bool HasRomanticRelationship(ActiveNPC otherNpc)
    {
        return otherNpc.worldNPC == romance;
    }

    public bool HasMutalInterest(ActiveNPC otherNpc)
    {
        if (personalRelationships.GetDictionary().TryGetValue(otherNpc.baseNPC, out PersonalRelationship relationship))
        {
            return relationship.HasMutalInterests();
        }
        return false;
    }

    /// <summary>
    /// Both overloads return 0 when no relationship with the other NPC exists.
    /// </summary>
    public float GetPersonalRelationshipValue(WorldNPC otherNpc)
    {
        if (personalRelationships.GetDictionary().TryGetValue(otherNpc.baseNPC, out PersonalRelationship relationship))
        {
            return relationship.GetRelationshipValue();
        }
        return 0f;
    }

    public float GetPersonalRelationshipValue(BaseNPC otherNpc)
    {
        if (personalRelationships.GetDictionary().TryGetValue(otherNpc, out PersonalRelationship relationship))
        {
            return relationship.GetRelationshipValue();
        }
        return 0f;
    }

    /// <summary>
    /// Creates relationships with every fellow organization member this NPC has no entry for yet,
    /// skipping itself; existing relationships are untouched.
    /// </summary>
    public void InitializeRelationshipWithFamilyMembers()
    {
        foreach (WorldNPC member in worldOrganization.GetMembers())
        {
            if (member != this && personalRelationships.GetDictionary().ContainsKey(member.baseNPC) == false)
            {
                NPCManager.instance.CreatePersonalRelationship(this, member);
            }
        }
    }
    #endregion

    public string GetID()
    {
        return "NPCWorld_" + id;
    }

    public int GetNumID()
    {
        return id;
    }

    public Sprite GetPreviewSprite()
    {
        return baseNPC.GetPreviewSprite();
    }

    /// <summary>
    /// First destroy phase, run while links are still intact. It removes debuff listeners,
    /// schedules the mount for destruction, and fires the with-family death event before breaking
    /// up partner and romance and leaving the work group and organization, so listeners still see
    /// those links.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
        healthConditionDebuffModule.onDebuffAddedOrRemoved.RemoveListener(OnDebuffAddedOrRemoved);
        debuffModule.onDebuffAddedOrRemoved.RemoveListener(OnDebuffAddedOrRemoved);
        if (IsMounting())
        {
            AnimalManager.instance.worldAnimalDB.MarkItemToBeDestroyed(mount);
        }

        if (wasRemovedByDeath)
        {
            NPCManager.instance.OnWorldNPCDeathWithFamily.Invoke(this, deathDamageType);
        }

        TryBreakUpPartnerAndRomance();
        if (workGroup != null)
        {
            workGroup.RemoveMember(this);
        }

        if (worldOrganization != null)
        {
            worldOrganization.RemoveMember(this);
        }
    }

    /// <summary>
    /// Second destroy phase. The NPC unsubscribes from the family-death event before firing it for
    /// its own death, so its own handler does not run for itself. Then it detaches from baseNPC.
    /// </summary>
    public void OnDestroyDBItem()
    {
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.RemoveListener(OnWorldNPCDeathWithoutFamily);
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);

        if (wasRemovedByDeath)
        {
            NPCManager.instance.OnWorldNPCDeathWithoutFamily.Invoke(this, deathDamageType);
        }

        SetBaseNPC(null);
    }

    #region INotificationTarget

    /// <summary>
    /// Uses the live grid position when the NPC is spawned, otherwise the stored spawn position.
    /// </summary>
    public Vector3Int GetNotificationPosition()
    {
        if (HasActiveNPC())
        {
            return activeNPC.GetPosInGrid();
        }
        return spawnNotifyPosition;
    }

    public ISelectable GetSelectableFromTarget()
    {
        return activeNPC?.GetSelectableFromTarget();
    }
    #endregion

    public ActiveOrganization GetActiveOrganization()
    {
        return worldOrganization?.activeOrganization;
    }

    public WorldOrganization GetWorldOrganization()
    {
        return worldOrganization;
    }

    /// <summary>
    /// Requires a non-null worldOrganization, since baseOrganization is read from it directly.
    /// </summary>
    public BaseOrganization GetBaseOrganization()
    {
        return worldOrganization.baseOrganization;
    }

    /// <summary>
    /// Reacts to another NPC's death. It applies a HasLostFriendOrFamily debuff when the two share
    /// ancestry, when this NPC shares ancestry with the dead NPC's partner, or when the
    /// relationship value is above 0.75. No debuff is possible without an existing relationship
    /// entry.
    /// </summary>
    public void OnWorldNPCDeathWithoutFamily(WorldNPC otherNpc, AIAgentDamageType aiAgentDamageType)
    {
        if (personalRelationships.GetDictionary().TryGetValue(otherNpc.baseNPC, out PersonalRelationship relationship))
        {
            float relationshipValue = relationship.GetRelationshipValue();

            if (baseNPC.ancestry.HasCommonAncestry(otherNpc.baseNPC) ||
                (otherNpc.partner != null && baseNPC.ancestry.HasCommonAncestry(otherNpc.partner.baseNPC)) ||
                relationshipValue > 0.75f)
            {
                bool isSpouse = otherNpc.baseNPC == baseNPC.GetLatestPartner() || otherNpc.baseNPC == baseNPC.GetLatestRomance();

                Debuffs.Debuff<Debuffs.AgentDebuffType> hasLostFriendOrFamilyDebuff = Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.AgentDebuffType>(Debuffs.AgentDebuffType.HasLostFriendOrFamily);
                // The duration is 1440, raised to 7200 when the dead NPC was this NPC's latest
                // partner or romance.
                hasLostFriendOrFamilyDebuff.SetCustomDuration(1440u + (isSpouse ? 5760u : 0u));
                hasLostFriendOrFamilyDebuff.MarkAsMultipliedEffect();
                // The effect scales with the relationship value but never below 0.25. A value of
                // 0.9 gives 0.9, while a relative with a value of 0.1 still gets 0.25.
                hasLostFriendOrFamilyDebuff.SetMultiplierOverrideByDebuffHolder(Mathf.Max(relationshipValue, 0.25f));

                debuffModule.AddDebuff(hasLostFriendOrFamilyDebuff);
            }
        }
    }

    public bool IsNobleClass()
    {
        return baseNPC.IsNobleClass();
    }

    public SocialClassType GetSocialClassType()
    {
        return baseNPC.GetSocialClassType();
    }

    public bool HasActiveNPC()
    {
        return activeNPC != null;
    }

    #region Deliveries
    /// <summary>
    /// Away means holding a delivery, not yet flagged as returning, and with no in-scene body.
    /// </summary>
    public bool IsAwayForDelivery()
    {
        return holdingDelivery != null && !isReturningFromTravels && activeNPC == null;
    }

    public float GetDaysUntilReturnFromDelivery()
    {
        if (IsAwayForDelivery())
        {
            // World time is in seconds, so dividing by 86400 gives days; 43200 seconds left
            // returns 0.5.
            return Math.Max(0, deliveryReturnTimestamp - GameManager.instance.GetWorldTime()) / 86400f;
        }
        return 0;
    }
    #endregion

    /// <summary>
    /// Keeps the back-reference in step: a new BaseNPC gets this as its worldNPC, and passing null
    /// clears the back-reference on the current baseNPC, which therefore must be set.
    /// </summary>
    public void SetBaseNPC(BaseNPC baseNPC)
    {
        if (baseNPC == null)
        {
            this.baseNPC.worldNPC = null;
        }
        else
        {
            baseNPC.worldNPC = this;
        }
        this.baseNPC = baseNPC;
    }

    public bool HasSkillForRightHandEquipment()
    {
        return baseNPC.equipments[EquipmentSlot.RightHand] != null && HasSkill(baseNPC.equipments[EquipmentSlot.RightHand].GetAssociatedSkill());
    }

    /// <summary>
    /// Forces the death outcome with no roll, and a mount shares it.
    /// </summary>
    public void MarkDeadOnTryToReturn()
    {
        isDeadOnReturn = true;
        if (IsMounting())
        {
            mount.MarkDeadOnTryToReturn();
        }
    }

    /// <summary>
    /// Death chance is the base chance minus the weapon-skill, cavalry, blessing and marshal
    /// bonuses, minus the gear bonus scaled by current armour over best possible armour. For
    /// example, 0.5 − 0.1 weapon − 0.2×0.5 gear − 0.05 marshal gives 0.25.
    /// </summary>
    public void RollDeadOnTryToReturn(float marshalSurvivalBonus)
    {
        float warWeaponSurvivalBonus = HasSkillForRightHandEquipment() ? MilitaryManager.instance.militaryData.warSkilledWithWeaponsSurvivalBonus : 0;
        float warMountingSurvivalBonus = IsMounting() && aquiredSkills.Contains(Skills.SkillName.HorseRiding) ? MilitaryManager.instance.militaryData.warCavalrySurvivalBonus : 0;
        float warBlessSurvivalBonus = debuffModule.HasDebuff(Debuffs.AgentDebuffType.Blessed) ? MilitaryManager.instance.militaryData.warBlessedSurvivalBonus : 0;
        float gearPerc = (float)baseNPC.GetEquipmentDefenceArmorBonus() / baseNPC.GetBestPossibleDefenceArmorBonus();
        float deathChance = MilitaryManager.instance.militaryData.warBaseDeathChance - warWeaponSurvivalBonus - warMountingSurvivalBonus - warBlessSurvivalBonus - MilitaryManager.instance.militaryData.warGearSurvivalBonus * gearPerc - marshalSurvivalBonus;
        isDeadOnReturn = MathUtils.RollChance(deathChance);

        // A mount dies whenever its rider does, and otherwise on its own warHorseDeathChance roll.
        if (IsMounting())
        {
            if (isDeadOnReturn || MathUtils.RollChance(MilitaryManager.instance.militaryData.warHorseDeathChance))
            {
                mount.MarkDeadOnTryToReturn();
            }
        }
    }

    public bool GetIsDeadOnReturn()
    {
        return isDeadOnReturn;
    }

    /// <summary>
    /// Once the return timestamp has passed, an NPC away on a delivery completes it; the check
    /// repeats every minute until then.
    /// </summary>
    public void OnMinuteTick(uint minute, uint passed)
    {
        if (IsAwayForDelivery())
        {
            if (WorldTime.TimestampIsInThePast(GameManager.instance.GetWorldTime(), deliveryReturnTimestamp))
            {
                ReturnFromDeliveringDelivery();
            }
        }
    }

    /// <summary>
    /// Runs the age update only when the age in years rose past lastCheckAge. A changed age group
    /// raises NPCChangedEvent and resets active AI. An unspawned noble with children past old age
    /// may be destroyed, with chance (age − oldStart) / (max − oldStart), so 70 with bounds 60 and
    /// 80 gives 0.5.
    /// </summary>
    public void OnHourTick(uint hour, uint hoursPassed)
    {
        uint age = baseNPC.GetAgeInYears();
        if (age > lastCheckAge)
        {
            NPCAgeGroup oldAgeGroup = ageGroup;
            NPCManager.instance.UpdateNPCByAge(this);
            if (oldAgeGroup != ageGroup)
            {
                baseNPC.NPCChangedEvent.Invoke(baseNPC);
                if (HasActiveNPC())
                {
                    activeNPC.AIAgent.ResetGoalAndActivities();
                }
            }

            if (HasActiveNPC())
            {
                activeNPC.UpdateMaxHP();
            }
            else if (IsNobleClass())
            {
                uint oldStartAge = NPCManager.instance.GetOldStartAge();
                uint maxAge = NPCManager.instance.NPCMaxAge;

                if (age > oldStartAge && baseNPC.children.Count > 0 && MathUtils.RollChance((age - oldStartAge) / (float)(maxAge - oldStartAge)))
                {
                    NPCManager.instance.worldNPCDB.MarkItemToBeDestroyed(this);
                }
            }
        }
        // Updated on every tick, including when the age has not changed.
        lastCheckAge = age;
    }

    /// <summary>
    /// Completes a carried delivery. If there is a receiver, it removes the delivered goods from
    /// the inventory, values them, applies quest or donation rewards and relationship changes, and
    /// notifies. In every case it then destroys the delivery and spawns the NPC back at the border,
    /// marked as returning.
    /// </summary>
    public void ReturnFromDeliveringDelivery()
    {
        Dictionary<ResourceName, Resource> storedResources = inventory.GetExistingResourceContent();
        List<ResourceCostTuple> resourcesToBeRemoved = new List<ResourceCostTuple>();

        if (holdingDelivery.deliveryReceiver != null)
        {
            foreach (KeyValuePair<ResourceName, int> pair in holdingDelivery.deliveredResources)
            {
                // A shortfall is logged, but removal still goes ahead, limited to the amount
                // actually held.
                if (storedResources.ContainsKey(pair.Key) == false || storedResources[pair.Key].GetAmount() < pair.Value)
                {
                    Logger.LogAllError("Attempted to remove delivery that was not in the inventory");
                }

                if (storedResources.ContainsKey(pair.Key))
                {
                    int amount = Mathf.Min(pair.Value, storedResources[pair.Key].GetAmount());
                    resourcesToBeRemoved.Add(new ResourceCostTuple(pair.Key, amount));
                }
            }

            if (resourcesToBeRemoved.Count > 0)
            {
                ResourceTicket resourceTicket = inventory.ReserveResources(resourcesToBeRemoved, null);
                inventory.SpendResources(resourceTicket);
            }

            DeliveryNotificationContextData deliveryContextData = new DeliveryNotificationContextData();
            deliveryContextData.deliveredResources = new Dictionary<ResourceName, int>();
            int totalAmount = 0;
            // The value is base price times amount over all delivered resources. For example, 10
            // units at 3 and 2 at 20 give 70, and a master-of-coin bonus of 1.2 then gives
            // ceil(84) = 84.
            foreach (KeyValuePair<ResourceName, int> pair in holdingDelivery.deliveredResources)
            {
                deliveryContextData.deliveredResources.Add(pair.Key, pair.Value);
                totalAmount += (EconomyManager.instance.GetResourceBasePrice(pair.Key) * pair.Value);
            }

            bool moneyIsImportant = ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfCoin);
            totalAmount = Mathf.CeilToInt(totalAmount * (moneyIsImportant ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1));

            deliveryContextData.valueContributed = totalAmount;

            float relationshipChange = 0;

            bool isForRoyalFamily = holdingDelivery.deliveryReceiver.IsRoyalFamily();
            // A linked delivery quest gives a money reward (also raised by the master-of-coin
            // bonus), plus favour points for the royal family or a relationship bonus otherwise.
            // The quest giver is notified and the quest destroyed. Money is added to the NPC's
            // inventory only for non-royal receivers.
            if (holdingDelivery.linkedQuest?.questType is QuestTypeDelivery questTypeDelivery)
            {
                int moneyBonus = Mathf.CeilToInt(questTypeDelivery.moneyReward * (moneyIsImportant ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1));
                deliveryContextData.moneyReward = moneyBonus;
                if (isForRoyalFamily)
                {
                    int favorsBonus = questTypeDelivery.GetFavorBonus();
                    deliveryContextData.favorPointsBonus = favorsBonus;
                    RoyaltyManager.instance.favorPoints += favorsBonus;
                }
                else
                {
                    relationshipChange = questTypeDelivery.GetRelationshipBonus();
                }

                holdingDelivery.linkedQuest.questGiver.onQuestCompleted.Invoke(holdingDelivery.linkedQuest);
                NPCManager.instance.questDB.MarkItemToBeDestroyed(holdingDelivery.linkedQuest);

                if (isForRoyalFamily == false)
                {
                    inventory.AddResource(ResourceName.Money, moneyBonus);
                }
            }

            else if (isForRoyalFamily == false)
            {
                // A delivery with no quest to a non-royal receiver counts as a donation, and the
                // relationship gain grows with its value measured in base amounts.
                relationshipChange = (totalAmount / NPCManager.instance.relationshipData.baseAmountForRelationshipChange) * NPCManager.instance.relationshipData.relationshipDonationBonusPerBaseAmountGold;
            }

            deliveryContextData.relationshipBonus = relationshipChange;

            if (isForRoyalFamily)
            {
                RoyaltyManager.instance.GetCurrentYearKingTaxData().ReceiveResources(holdingDelivery.deliveredResources);
                NotificationManager.instance.TriggerNotification(NotificationName.RoyalDeliveryQuestCompleted, NotificationContextTypeName.ResourceDeliveryRoyals, deliveryContextData, new List<INotificationTarget>() { this });
            }
            else
            {
                List<WorldOrganization> noblehouses = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse);
                // The other noble houses together lose half the receiver's gain, split evenly.
                // With four houses and a gain of 0.3, each of the other three loses 0.05.
                float otherNoblehouseChange = -(0.5f * relationshipChange) / (noblehouses.Count - 1);
                foreach (WorldOrganization wo in noblehouses)
                {
                    if (wo == holdingDelivery.deliveryReceiver)
                    {
                        PlayerManager.instance.rulingActiveOrganization.worldOrganization.ChangeRelationship(holdingDelivery.deliveryReceiver, relationshipChange);

                    }
                    else
                    {
                        PlayerManager.instance.rulingActiveOrganization.worldOrganization.ChangeRelationship(wo, otherNoblehouseChange);
                    }
                }

                NotificationManager.instance.TriggerNotification(NotificationName.FamilyDeliveryQuestCompleted, NotificationContextTypeName.ResourceDeliveryFamily, deliveryContextData, new List<INotificationTarget>() { this });
            }
        }

        // This cleanup runs even when there was no receiver, so the delivery is always released
        // and destroyed and the NPC always respawns.
        worldOrganization.carriedDeliveries.Remove(holdingDelivery);
        holdingDelivery.deliveryHolder = null;
        EconomyManager.instance.deliveryDB.MarkItemToBeDestroyed(holdingDelivery);

        holdingDelivery = null;
        isReturningFromTravels = true;
        NPCManager.instance.SpawnVillagersAtBorderWithDelay(new List<WorldNPC>() { this });
    }

    public void SetDeliveryReturnTimestamp(uint timestamp)
    {
        deliveryReturnTimestamp = timestamp;
    }
    #region Battle
    /// <summary>
    /// Applies war aftermath: a random number of injury debuffs, fracture debuffs, and a removal of
    /// inventory contents. The NPC also becomes a war veteran and is flagged as returning from
    /// travels.
    /// </summary>
    public void ApplyHealthConditionsAndMarkFromWar()
    {
        Vector2Int warMinMaxInjuries = MilitaryManager.instance.militaryData.warMinMaxRandomInjuries;
        // The integer Random.Range excludes its upper bound, so the +1 makes the maximum injury
        // count reachable; a range of (1, 3) yields 1, 2 or 3.
        int injuryCount = UnityEngine.Random.Range(warMinMaxInjuries.x, warMinMaxInjuries.y + 1);
        Debuffs.DebuffManager.instance.TryApplyInjuryDebuffs(this, this, injuryCount, 1);
        Debuffs.DebuffManager.instance.TryApplyFractureDebuffs(this, this, 2);

        List<ResourceCostTuple> storedResources = inventory.GetExistingResourceContentAsList();
        for (int i = 0; i < storedResources.Count; i++)
        {
            ResourceCostTuple storedResource = storedResources[i];
            // Each listed entry will be removed from the inventory. The money entry is scaled by a
            // random factor between 0 and 0.25, so 200 money with a roll of 0.1 becomes 20. An
            // entry that rounds to 0 is dropped, and i is decremented so the next entry is not
            // skipped.
            if (storedResource.first == ResourceName.Money)
            {
                storedResource.second = Mathf.RoundToInt(storedResource.second * UnityEngine.Random.Range(0f, 0.25f));

                if (storedResource.second == 0)
                {
                    storedResources.RemoveAt(i);
                    i--;
                }
            }
        }

        if (storedResources.Count > 0)
        {
            ResourceTicket resourceTicket = inventory.ReserveResources(storedResources, null);
            inventory.SpendResources(resourceTicket);
        }

        AddSkill(Skills.SkillName.WarVeteran);
        isReturningFromTravels = true;
    }
    #endregion

    Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType> Debuffs.IDebuffModuleOwner<Debuffs.AgentHealthConditionDebuffType>.GetDebuffModule()
    {
        return healthConditionDebuffModule;
    }

    Debuffs.DebuffModule<Debuffs.AgentDebuffType> Debuffs.IDebuffModuleOwner<Debuffs.AgentDebuffType>.GetDebuffModule()
    {
        return debuffModule;
    }

    /// <summary>
    /// Notifications point at the live body when there is one, otherwise at this world-level NPC.
    /// </summary>
    public INotificationTarget GetNotificationTarget()
    {
        if (activeNPC != null)
            return activeNPC;

        return this;
    }

    public bool IsReturningFromTravels()
    {
        return isReturningFromTravels;
    }

    /// <summary>
    /// Cleared by other code once the return from travels has been handled.
    /// </summary>
    public void ClearIsReturningFromTravels()
    {
        isReturningFromTravels = false;
    }

    #region Mounting
    public bool IsMounting()
    {
        return mount != null;
    }

    /// <summary>
    /// A spawned body resets its animations so the change between mounted and on-foot shows at
    /// once.
    /// </summary>
    public void SetMount(WorldAnimal worldAnimal)
    {
        mount = worldAnimal;

        if (HasActiveNPC())
        {
            activeNPC.ResetAnimationStateAndAnimations();
        }
    }

    public WorldAnimal GetMount()
    {
        return mount;
    }

    public bool IsMountingWithExperience()
    {
        return IsMounting() && aquiredSkills.Contains(Skills.SkillName.HorseRiding);
    }

    /// <summary>
    /// Captures whether the NPC is blessed at departure, so GetCombatPower can count the blessing
    /// while the NPC is off the map.
    /// </summary>
    public void TryMarkAsBlessedOnDeparture()
    {
        wasBlessedOnDeparture = debuffModule.HasDebuff(Debuffs.AgentDebuffType.Blessed);
    }

    public bool WasBlessedOnDeparture()
    {
        return wasBlessedOnDeparture;
    }
    #endregion

    #region EconomyRelated

    /// <summary>
    /// Like the other demesne and clergy predicates, this dereferences worldOrganization and
    /// compares against the assigned group name, which is Undefined when there is no group.
    /// </summary>
    public bool IsNonRulerOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Ruler;
    }


    public bool IsNonLabourerOfDemesne()
    {
        return GetAssignedWorkGroupName() != WorkGroupName.Labourers && worldOrganization.IsRulingOrganization();
    }

    public bool IsNonStablehandOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Stablehands;
    }

    public bool IsNonLabourerOrStablehandOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Labourers && GetAssignedWorkGroupName() != WorkGroupName.Stablehands;
    }

    public bool IsNonLabourerOrCookOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Labourers && GetAssignedWorkGroupName() != WorkGroupName.Cooks;
    }

    public bool IsNonMonkOrNovitiateOfClergy()
    {
        return worldOrganization.IsClergyOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Novitiate && GetAssignedWorkGroupName() != WorkGroupName.Monks;
    }

    /// <summary>
    /// Counts every clergy member whose group is not Novitiate, including one with no work group.
    /// </summary>
    public bool IsMonkOfClergy()
    {
        return worldOrganization.IsClergyOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Novitiate;
    }

    public bool IsNonLabourerOrStablehandOrMilitaryOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroupName() != WorkGroupName.Labourers && GetAssignedWorkGroupName() != WorkGroupName.Stablehands && !baseNPC.IsMilitary();
    }
    #endregion

    public void SetSpawNotifyPosition(Vector3Int position)
    {
        spawnNotifyPosition = position;
    }

    public bool IsGuardOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && (GetAssignedWorkGroupName() == WorkGroupName.DayGuard || GetAssignedWorkGroupName() == WorkGroupName.NightGuard);
    }

    public bool IsJailorOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && (GetAssignedWorkGroupName() == WorkGroupName.DayJailors || GetAssignedWorkGroupName() == WorkGroupName.NightJailors);
    }

    public bool IsGuardOrJailorOfDemesne()
    {
        return IsJailorOfDemesne() || IsGuardOfDemesne();
    }
    public bool IsLabourerOfDemesne()
    {
        return worldOrganization.IsRulingOrganization() && GetAssignedWorkGroupName() == WorkGroupName.Labourers;
    }

    public void SetEngaged()
    {
        engagedWithRomance = true;
    }

    /// <summary>
    /// Engagement counts only while a romance exists; SetRomance clears the flag whenever the
    /// romance changes.
    /// </summary>
    public bool IsEngagedWithRomance()
    {
        return romance != null && engagedWithRomance;
    }

    #region HP

    /// <summary>
    /// Multiplies together the max-HP multipliers of health-condition debuffs that have finished
    /// incubating at the current world time. Two such debuffs at 0.8 and 0.5 give 0.4, and debuffs
    /// still incubating are ignored.
    /// </summary>
    private float CalculateMaxHPChangeFromDebuffs()
    {
        float maxHPMultiplier = 1f;

        uint worldTime = GameManager.instance.GetWorldTime();
        foreach (KeyValuePair<Debuffs.AgentHealthConditionDebuffType, List<Debuffs.Debuff<Debuffs.AgentHealthConditionDebuffType>>> pair in healthConditionDebuffModule.GetDebuffDict())
        {
            foreach (Debuffs.Debuff<Debuffs.AgentHealthConditionDebuffType> debuff in pair.Value)
            {
                Debuffs.DebuffWithHealthCondition<Debuffs.AgentHealthConditionDebuffType> debuffWithHealthCondition = debuff as Debuffs.DebuffWithHealthCondition<Debuffs.AgentHealthConditionDebuffType>;
                if (debuffWithHealthCondition.HasIncubated(worldTime))
                {
                    maxHPMultiplier *= debuffWithHealthCondition.GetMaxHPMultiplier();
                }

            }
        }

        return maxHPMultiplier;
    }

    /// <summary>
    /// Builds an age factor and maps it onto 0.1 to 1 before applying debuffs. A child's factor
    /// rises from 0.6 toward 0.9, so age 9 with adulthood at 18 gives 0.75, then 0.775. An old
    /// NPC's factor falls linearly to 0 at max age, so 70 between 60 and 80 gives 0.5, then 0.55.
    /// Adults get 1.
    /// </summary>
    public float CalculateMaxHP()
    {
        float maxHPMultiplier = 0;

        uint worldAgeInYears = baseNPC.GetAgeInYears();
        if (worldAgeInYears < NPCManager.instance.GetAdulthoodStartAge())
        {
            maxHPMultiplier = 0.6f + (0.3f * (worldAgeInYears / (float)NPCManager.instance.GetAdulthoodStartAge()));
        }
        else if (worldAgeInYears >= NPCManager.instance.GetOldStartAge())
        {
            // The subtraction is done in uint and cast to int before the float division.
            maxHPMultiplier = (int)(NPCManager.instance.NPCMaxAge - worldAgeInYears) / (float)(NPCManager.instance.NPCMaxAge - NPCManager.instance.GetOldStartAge());
        }
        else
        {
            maxHPMultiplier = 1;
        }

        maxHPMultiplier = (0.1f + (0.9f * maxHPMultiplier)) * CalculateMaxHPChangeFromDebuffs();

        return maxHPMultiplier;
    }
    #endregion

    #region NonGlobal
    /// <summary>
    /// Passing null clears the slot. A non-null item is refused when the linked equipment template
    /// assigns a different item to that slot. Otherwise the item is stored, and a spawned body
    /// refreshes its equipment priority.
    /// </summary>
    public void SetImportantPersonPreferredEquipment(EquipmentSlot slot, EquipmentDefinition equipment)
    {
        if (equipment == null)
        {
            if (importantPersonPreferredEquipments.ContainsKey(slot))
            {
                importantPersonPreferredEquipments.Remove(slot);
            }
        }
        else
        {
            if (importantPersonLinkedEquipmentTemplate != null && importantPersonLinkedEquipmentTemplate.equipment.ContainsKey(slot) && importantPersonLinkedEquipmentTemplate.equipment[slot] != equipment)
            {
                return;
            }

            if (importantPersonPreferredEquipments.ContainsKey(slot))
            {
                importantPersonPreferredEquipments[slot] = equipment;
            }
            else
            {
                importantPersonPreferredEquipments.Add(slot, equipment);
            }
        }

        activeNPC?.UpdateEquipmentPriority();
    }

    public Dictionary<EquipmentSlot, EquipmentDefinition> GetImportantPersonPreferredEquipments()
    {
        return importantPersonPreferredEquipments;
    }

    public void SetUseImportantPersonPreferredEquipments(bool val)
    {
        this.useImportantPersonEquipment = val;
    }

    public bool IsUsingImportantPersonPreferredEquipments()
    {
        return this.useImportantPersonEquipment;
    }

    /// <summary>
    /// Important persons other than clergy may override preferred equipment, and rulers always may.
    /// </summary>
    public bool CanOverridePreferredEquipments()
    {
        return (baseNPC.IsImportantPerson() && !baseNPC.IsClergy()) || baseNPC.IsRuler();
    }

    public void SetMarriageWasNeglected()
    {
        marriageWasNeglected = true;
    }

    public bool GetMarriageWasNeglected()
    {
        return marriageWasNeglected;
    }
    #endregion
}
