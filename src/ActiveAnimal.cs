/*
 * Runs one live animal in the world: it ties an AI agent to the animal's persistent world record,
 * its base record and its visual object, and gives the agent the needs, activities and goals that
 * match the species. The lifecycle runs in order: the constructor creates needs, then either Spawn
 * or LoadSaveData followed by BindSaveData sets up state, and AfterLoadingFinished subscribes to
 * the minute and hour ticks and registers the animal in grids and lists. Teardown is
 * OnPrepareDestroyDBItem and then OnDestroyDBItem, which undo that registration and, unless the
 * animal is leaving the map, turn it into a corpse. Minute ticks drive hunger, sleep, procreation,
 * body temperature, milk and wool, leash timers and equipment wear, while hour ticks handle
 * ageing, pregnancy and egg countdowns. Zone, feeder and marketplace assignment decide where a
 * domesticated animal should stand, and RequireRelocation reports when it has strayed too far from
 * that spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Needs;
using UnityEngine.Events;
using Debuffs;
using Achievements;
using System.Linq;

/// <summary>
/// Most properties read through visualAnimal, worldAnimal and baseAnimal, so all three must be
/// linked before any property is used. The reservation and resource interface members return fixed
/// values (empty lists, false, zero), so an animal can never be reserved as an ordinary target.
/// </summary>
public class ActiveAnimal : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
    /// <summary>
    /// Numeric database id; GetNumID returns it as is and GetID prefixes it with "AnimalActive_"
    /// for string-keyed lookups.
    /// </summary>
    public int id;

    /// <summary>
    /// Says what zonePosition currently refers to; None means no stand position is assigned, and
    /// RequireRelocation then searches for one in the order feeder, zone, caravan marketplace.
    /// </summary>
    public enum ZoneAssignState
    {
        None,
        Zone,
        Feeder,
        Marketplace
    }

    /// <summary>
    /// Set by SetFeeder or BindSaveData; while it is non-null, RequireRelocation keeps trying to
    /// pin zonePosition next to it.
    /// </summary>
    public StructureBehavior.FeederBehavior assignedFeeder { get; private set; }
    /// <summary>
    /// The egg countdown in OnHourTick only advances while an egg bed is assigned here.
    /// </summary>
    public StructureBehavior.EggBedBehavior eggBedBehavior { get; private set; }
    public AnimalName animalName { 
        get
        {
            return baseAnimal.animalName;
        }
    }

    /// <summary>
    /// Read through worldAnimal on every access, so it follows organisation changes at once; null
    /// is what IsWild treats as wild.
    /// </summary>
    public ActiveOrganization ActiveOrganization
    {
        get
        {
            return worldAnimal.GetActiveOrganization();
        }
    }

    /// <summary>
    /// Herd membership also comes from worldAnimal; TameAttempt takes the animal out of its herd on
    /// success.
    /// </summary>
    public Herd herd
    {
        get { return worldAnimal.herd; }
    }
    public AnimalAsset animalAsset
    {
        get { return baseAnimal.animalAsset; }
    }

    public Transform transform
    {
        get { return visualAnimal.transform; }
    }

    /// <summary>
    /// Private view of the base animal's slot dictionary; only slots present as keys can be
    /// equipped, and a null value means an empty slot.
    /// </summary>
    private Dictionary<EquipmentSlot, Equipment> equipments
    {
        get
        {
            return baseAnimal.equipments;
        }
    }

    /// <summary>
    /// These three links are kept two-way through SetVisualNPC, SetWorldAnimal and SetBaseAnimal,
    /// which also point the other object's activeAnimal back at this instance.
    /// </summary>
    public VisualAnimal visualAnimal;
    public WorldAnimal worldAnimal;
    public BaseAnimal baseAnimal;
    public AIAgent AIAgent;

    /// <summary>
    /// zonePosition is only meaningful while zoneAssignState is not None; both are saved, and
    /// RequireRelocation checks them against the map on every call.
    /// </summary>
    public ZoneAssignState zoneAssignState;
    public Vector3Int zonePosition;
    /// <summary>
    /// Assigned through SetZone; when the map cell at zonePosition no longer belongs to this zone,
    /// RequireRelocation drops the Zone state.
    /// </summary>
    public Zone zone;

    /// <summary>
    /// Exposed through GetTimePassed and SetTimePassed and saved; nothing in this class advances
    /// it.
    /// </summary>
    float timePassed = 0;
    /// <summary>
    /// True while another agent drags this animal, with draggingAgent holding that agent;
    /// BindSaveData clears it when the dragging agent cannot be resolved after a load.
    /// </summary>
    public bool dragged = false;
    private AIAgent draggingAgent = null;

    /// <summary>
    /// Agent given priority to leash this animal; SetLeashPriorityAgent grants 60 minutes, and the
    /// minute tick counts leashReserveMinutesLeft down and clears the agent when it reaches zero.
    /// </summary>
    public AIAgent leashPriorityAgent;
    public uint leashReserveMinutesLeft;

    /// <summary>
    /// Set by SetLeashToZoneOrFeeder; RequireRelocation returns true while it is set and the animal
    /// is in Feeder state, and resets it on every call that ends by returning false.
    /// </summary>
    private bool tryForceLeash;

    public ActiveOrganization latestOwnerDamageDealerActiveOrganization; //Null by default. Once set we must get the id or get NPC death and back to null
    /// <summary>
    /// Organisation of the last NPC that hit this animal, cleared when a non-NPC hits it; on death
    /// it gates the bear kill statistic.
    /// </summary>
    public ActiveOrganization latestDamageDealerActiveOrganization;
    /// <summary>
    /// Deviation from a comfortable body temperature, clamped to -1..1 on each minute tick; 0 is
    /// neutral, and 0.99 or beyond in either direction deals hyperthermia or hypothermia damage.
    /// </summary>
    public float bodyTemperature;
    public uint lastTameAttemptTimestamp;
    private uint lastHungerNotificationTimestamp;
    private uint lastTemperatureNotificationTimestamp;
    /// <summary>
    /// Daily tactical-hunter flag, reset at hour 6 in OnHourTick; together with
    /// wasAssignedTacticalTarget it gates the TacticalHunting debuff, which halves hunger growth.
    /// </summary>
    private bool isTactical = false;
    private bool wasAssignedTacticalTarget = false;

    /// <summary>
    /// Minutes gathered since the last milking or shearing; HasMilk and HasWool compare them with
    /// the asset's production times, and Milk and Shear reset them to zero.
    /// </summary>
    uint milkMinuteTimer = 0;
    uint woolMinuteTimer = 0;

    /// <summary>
    /// Cell of the coarse carnivore or herbivore grid the animal is registered in; it must match
    /// that grid's entry so RemoveFromCell finds it when the animal moves or is destroyed.
    /// </summary>
    Vector3Int lastLowResCellID;

    /// <summary>
    /// Trap holding the animal, set by SetIsTrapped and cleared by SetReleased; on destruction the
    /// trap is told its animal died.
    /// </summary>
    StructureBehavior.TrapBehavior trapBehavior = null;
    /// <summary>
    /// The two wild-animal marks are mirrored in WorldManager lists and exclude each other; change
    /// them only through MarkWildAnimalToBeKilled and MarkWildAnimalToBeLeashed so the lists stay
    /// in step.
    /// </summary>
    bool markedToBeKilled = false;
    bool markedToBeLeashed = false;
    /// <summary>
    /// World time of the last wild leash; CanWildAnimalBeLeashedForRelocation checks it against the
    /// leashing cooldown.
    /// </summary>
    uint lastWildLeashTimestamp;
    uint lastFailedMarkedHuntTimestamp;

    void Awake()
    {
    }

    public ActiveAnimal()
    {

    }

    /// <summary>
    /// Links the agent both ways (its AIAgentType points back here) and replaces its needs with a
    /// fresh dictionary holding exactly the five animal needs. Goals and activities are not built
    /// here; Spawn and LoadSaveData do that.
    /// </summary>
    public ActiveAnimal(AIAgent aiAgent)
    {
        AIAgent = aiAgent;
        aiAgent.AIAgentType = this;
        timePassed = 0;
        AIAgent.needs = new Dictionary<AgentNeedName, AgentNeed>();
        CreateAndValidateNeeds();
    }

    /// <summary>
    /// The fixed need set of every animal; CreateAndValidateNeeds treats it as the reference,
    /// removing any other need from the agent and creating the missing ones.
    /// </summary>
    List<AgentNeedName> GetAnimalNeedsList()
    {
        List<AgentNeedName> list = new List<AgentNeedName>();
        list.Add(AgentNeedName.Comfort);
        list.Add(AgentNeedName.Eat);
        list.Add(AgentNeedName.Procreate);
        list.Add(AgentNeedName.Sleep);
        list.Add(AgentNeedName.StableTemperature);
        return list;
    }

    /// <summary>
    /// Copies plain state straight into the save record and turns references into ids. A missing
    /// zone, feeder or egg bed is written as -1 so BindSaveData can skip it, while missing string
    /// ids are simply left unset.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ActiveAnimalSaveData saveData = new ActiveAnimalSaveData();
        saveData.id = id;
        saveData.worldID = worldAnimal.GetNumID();
        saveData.AIAgentSaveData = (AIAgentSaveData)AIAgent.Serialize();
        saveData.timePassed = timePassed;
        saveData.currentAnimationState = (int)currentAnimationState;
        // Shadow visibility is read from the live shadow object, since no field holds it.
        saveData.shadowsOn = visualAnimal.shadow.isActiveAndEnabled;
        saveData.isPregnant = isFertalized;
        saveData.hoursTillBirth = hoursTillBirth;
        saveData.hoursTillNextEgg = hoursTillNextEgg;
        saveData.lastTameAttemptTimestamp = lastTameAttemptTimestamp;
        saveData.milkMinuteTimer = milkMinuteTimer;
        saveData.woolMinuteTimer = woolMinuteTimer;
        saveData.zoneAssignStateID = (int)zoneAssignState;
        saveData.zonePosition = zonePosition;
        saveData.dragged = dragged;
        saveData.bodyTemperature = bodyTemperature;
        saveData.lastHungerNotificationTimestamp = lastHungerNotificationTimestamp;
        saveData.lastTemperatureNotificationTimestamp = lastTemperatureNotificationTimestamp;
        saveData.isTactical = isTactical;
        saveData.wasAssignedTacticalTarget = wasAssignedTacticalTarget;
        saveData.isWalking = isWalking;
        saveData.facingDirection = (int)facingDirection;
        saveData.isLeavingMap = isLeavingMap;
        saveData.tryForceLeash = tryForceLeash;
        saveData.markedToBeKilled = markedToBeKilled;
        saveData.markedToBeLeashed = markedToBeLeashed;
        saveData.procreationThresholdRandomVal = procreationThresholdRandomVal;
        saveData.failedMoveToHerdPosition = failedMoveToHerdPosition;
        saveData.lastFailedMarkedHuntTimestamp = lastFailedMarkedHuntTimestamp;
        saveData.hasBeenObtainedOnce = hasBeenObtainedOnce;
        saveData.hasBeenFullyEquipped = hasBeenFullyEquipped;

        // The dragging agent is stored by its string id; BindSaveData restores it only if that id
        // still resolves to an agent.
        if (draggingAgent != null)
        {
            saveData.draggingAgentID = draggingAgent.AIAgentType.GetID();
        }

        if (lastFather != null)
        {
            saveData.lastFatherID = lastFather.GetNumID();
        }

        if (zone != null)
        {
            saveData.zoneID = zone.GetNumID();
        }
        else
        {
            saveData.zoneID = -1;
        }

        if (assignedFeeder != null)
        {
            saveData.feederStructureID = assignedFeeder.GetStructure().GetNumID();
        }
        else
        {
            saveData.feederStructureID = -1;
        }

        if (eggBedBehavior != null)
        {
            saveData.eggBedStructureID = eggBedBehavior.GetStructure().GetNumID();
        }
        else
        {
            saveData.eggBedStructureID = -1;
        }

        // Reserve minutes are written only together with the leash agent, so a save without one
        // keeps the record's default.
        if (leashPriorityAgent != null)
        {
            saveData.leashPriorityAgentID = leashPriorityAgent.AIAgentType.GetID();
            saveData.leashReserveMinutesLeft = leashReserveMinutesLeft;
        }

        // The owner-dealer organisation is saved under the family id field and read back from it
        // in BindSaveData.
        if (latestOwnerDamageDealerActiveOrganization != null)
        {
            saveData.latestDamageDealerFamilyID = latestOwnerDamageDealerActiveOrganization.GetNumID();
        }

        if (latestDamageDealerActiveOrganization != null)
        {
            saveData.latestDamageDealerActiveOrganization = latestDamageDealerActiveOrganization.GetNumID();
        }

        return saveData;
    }

    /// <summary>
    /// First of two load passes: it rebuilds goals and activities, then restores the agent and
    /// every plain value. References to other database items are resolved in BindSaveData, not
    /// here.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ActiveAnimalSaveData animalSaveData = (ActiveAnimalSaveData)saveData;
        CreateNewGoalsAndActivities();
        InitializeStateValues();
        // MoveNext advances the agent's load coroutine only up to its first yield, so the agent's
        // load runs synchronously here instead of being scheduled.
        AIAgent.LoadSaveData(animalSaveData.AIAgentSaveData).MoveNext();
        id = animalSaveData.id;
        timePassed = animalSaveData.timePassed;
        currentAnimationState = (AnimalAnimStates)animalSaveData.currentAnimationState;
        // Restoring shadows needs visualAnimal to be linked before loading.
        ToggleShadows(animalSaveData.shadowsOn);
        isFertalized = animalSaveData.isPregnant;
        hoursTillBirth = animalSaveData.hoursTillBirth;
        hoursTillNextEgg = animalSaveData.hoursTillNextEgg;
        lastTameAttemptTimestamp = animalSaveData.lastTameAttemptTimestamp;
        milkMinuteTimer = animalSaveData.milkMinuteTimer;
        woolMinuteTimer = animalSaveData.woolMinuteTimer;
        zoneAssignState = (ActiveAnimal.ZoneAssignState)animalSaveData.zoneAssignStateID;
        zonePosition = animalSaveData.zonePosition;
        dragged = animalSaveData.dragged;
        bodyTemperature = animalSaveData.bodyTemperature;
        lastHungerNotificationTimestamp = animalSaveData.lastHungerNotificationTimestamp;
        lastTemperatureNotificationTimestamp = animalSaveData.lastTemperatureNotificationTimestamp;
        isTactical = animalSaveData.isTactical;
        wasAssignedTacticalTarget = animalSaveData.wasAssignedTacticalTarget;
        isWalking = animalSaveData.isWalking;
        facingDirection = (Utils.FacingDirection)animalSaveData.facingDirection;
        isLeavingMap = animalSaveData.isLeavingMap;
        tryForceLeash = animalSaveData.tryForceLeash;
        markedToBeKilled = animalSaveData.markedToBeKilled;
        markedToBeLeashed = animalSaveData.markedToBeLeashed;
        procreationThresholdRandomVal = animalSaveData.procreationThresholdRandomVal;
        failedMoveToHerdPosition = animalSaveData.failedMoveToHerdPosition;
        lastFailedMarkedHuntTimestamp = animalSaveData.lastFailedMarkedHuntTimestamp;
        hasBeenObtainedOnce = animalSaveData.hasBeenObtainedOnce;
        hasBeenFullyEquipped = animalSaveData.hasBeenFullyEquipped;

        yield break;
    }

    /// <summary>
    /// Second load pass: turns saved ids back into references through the managers' databases. An
    /// id of -1 means none for the father, zone, feeder and egg bed; organisation ids are only
    /// looked up when positive.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ActiveAnimalSaveData animalSaveData = (ActiveAnimalSaveData)saveData;
        AIAgent.BindSaveData(animalSaveData.AIAgentSaveData).MoveNext();
        if (animalSaveData.lastFatherID != -1)
        {
            lastFather = AnimalManager.instance.baseAnimalDB.GetItemByID(animalSaveData.lastFatherID);
        }

        if (animalSaveData.zoneID != -1)
        {
            zone = BuildManager.instance.zoneDB.GetItemByID(animalSaveData.zoneID);
        }

        if (animalSaveData.feederStructureID != -1)
        {
            // The as cast gives null when the saved structure's behaviour is not a feeder, which
            // leaves no feeder assigned; the egg bed lookup below works the same way.
            assignedFeeder = BuildManager.instance.structureDB.GetItemByID(animalSaveData.feederStructureID).GetStructureBehavior() as StructureBehavior.FeederBehavior;
        }

        if (animalSaveData.eggBedStructureID != -1)
        {
            eggBedBehavior = BuildManager.instance.structureDB.GetItemByID(animalSaveData.eggBedStructureID).GetStructureBehavior() as StructureBehavior.EggBedBehavior;
        }

        if (animalSaveData.leashPriorityAgentID != null)
        {
            leashPriorityAgent = ((IAIAgentType)Utils.GetDBItemByID(animalSaveData.leashPriorityAgentID)).GetAgent();
            leashReserveMinutesLeft = animalSaveData.leashReserveMinutesLeft;
        }

        if (animalSaveData.latestDamageDealerFamilyID > 0)
        {
            latestOwnerDamageDealerActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(animalSaveData.latestDamageDealerFamilyID);
        }

        if (animalSaveData.latestDamageDealerActiveOrganization > 0)
        {
            latestDamageDealerActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(animalSaveData.latestDamageDealerActiveOrganization);
        }

        // dragged survives a load only when the saved dragging agent id resolves to a targetable
        // that is also an agent type; every other path clears it, so the animal is not left marked
        // as dragged with no dragger.
        if (dragged && animalSaveData.draggingAgentID != null)
        {
            IAITargetable dragTargetable = Utils.GetTargetableByID(animalSaveData.draggingAgentID);
            if (dragTargetable != null)
            {
                IAIAgentType agentType = dragTargetable as IAIAgentType;
                if (agentType != null)
                {
                    draggingAgent = agentType.GetAgent();
                }
                else
                {
                    dragged = false;
                }
            }
            else
            {
                dragged = false;
            }
        }
        else
        {
            dragged = false;
        }

        yield break;
    }

    /// <summary>
    /// Brings the agent's need dictionary to exactly the animal need set. The keys are copied with
    /// ToList first because removing from a Dictionary while enumerating its Keys throws. Needs
    /// already present keep their values; only missing ones are created through AIManager.
    /// </summary>
    void CreateAndValidateNeeds()
    {
        List<AgentNeedName> animalNeedsList = GetAnimalNeedsList();
        foreach (AgentNeedName needName in AIAgent.needs.Keys.ToList())
        {
            if (!animalNeedsList.Contains(needName))
            {
                AIAgent.needs.Remove(needName);
            }
        }

        foreach (AgentNeedName needName in animalNeedsList)
        {
            if (!AIAgent.needs.ContainsKey(needName))
            {
                AgentNeed need = AIManager.instance.CreateAgentNeed(AgentType.Animal, needName, AIAgent);
                AIAgent.needs.Add(need.GetName(), need);
            }
        }
    }

    /// <summary>
    /// Makes AfterLoadingFinished run once; a second run would subscribe the tick listeners again
    /// and add a second grid entry.
    /// </summary>
    bool hasExecutedAfterLoadingFinished = false;
    /// <summary>
    /// Set by MarkIsLeavingMap; during teardown it selects between simply leaving the organisation
    /// and herd, and the death path that creates a corpse.
    /// </summary>
    bool isLeavingMap = false;
    /// <summary>
    /// Finishes setup for both spawned and loaded animals: validates needs, starts the agent,
    /// subscribes to minute and hour ticks, registers with the active-animal list, organisation,
    /// herd and the coarse carnivore or herbivore grid, then syncs visuals and re-registers the
    /// wild-animal marks. OnPrepareDestroyDBItem undoes the subscriptions and registrations.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        worldAnimal.AfterLoadingFinished().MoveNext();
        CreateAndValidateNeeds();
        // When the agent was not AI compatible before its own after-load step, facing, rotation
        // and shadows are reset to the default standing pose.
        bool initialIsAIComp = AIAgent.IsAICompatible();
        AIAgent.AfterLoadingFinished().MoveNext();
        if (!initialIsAIComp)
        {
            SetFacingDirection(Utils.FacingDirection.R0_Down);
            RotateVisuals(Quaternion.Euler(0f, 0f, 0f));
            ToggleShadows(true);

            //This is here because then the animal that is not AI compatible wakes up in 6 hours instead of full sleeping for 12 hrs.
            if (!AIAgent.needs[AgentNeedName.Sleep].IsActive())
            {
                AIAgent.ToggleNeed(AgentNeedName.Sleep, true);
            }
        }
        AIAgent.OnStartUp();
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        GameManager.instance.onHourTick.AddListener(OnHourTick);

        AnimalManager.instance.activeAnimals.Add(this);
        AIAgent.SetWalkingSpeed(animalAsset.walkingSpeed);

        if (ActiveOrganization != null)
        {
            ActiveOrganization.AddAITargetablesToAgentType(this);
        }

        if (herd != null)
        {
            herd.AddAITargetablesToAnimal(this);
        }

        // The taming speech bubble icons are fetched only here, so TameAttempt relies on
        // AfterLoadingFinished having run.
        successTamingSprite = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.SuccessfulTaming);
        failedTamingSprite = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.FailedTaming);

        // The coarse cell is the grid position divided component-wise by the scale factor with
        // integer division; with a factor of 8, cell (17, 9) lands in coarse cell (2, 1).
        lastLowResCellID = AIAgent.GetPosInGrid() / AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        if (animalAsset.carnivore)
        {
            WorldManager.instance.carnivoreGrid.AddToCell(this, lastLowResCellID);
        }
        else
        {
            WorldManager.instance.herbivoreGrid.AddToCell(this, lastLowResCellID);
        }

        UpdateVisuals();

        // SetAnimationState is used instead of UpdateAnimationState, so the animator and shadow
        // are set to the restored state even when it equals currentAnimationState.
        SetAnimationState(currentAnimationState);
        RefreshVisuals();
        hasExecutedAfterLoadingFinished = true;

        // Calling the mark setters with the loaded values registers the animal in WorldManager's
        // marked lists; each setter removes before adding, so no entry is doubled.
        MarkWildAnimalToBeKilled(markedToBeKilled);
        MarkWildAnimalToBeLeashed(markedToBeLeashed);
    }

    public string GetTargetableDisplayName()
    {
        return LocalizationManager.GetDisplayName(animalAsset.animalName);
    }

    /// <summary>
    /// Access points are the valid cells around the animal, sorted by distance to targetPos so
    /// callers try the nearest approach first; the agent argument is not used.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
    {
        List<IGridObject> surroundingObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(GetPosInGrid(), false, true)), true);
        surroundingObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(surroundingObjects, targetPos, 0f);
        List<AccessPoint> accessPoints = new List<AccessPoint>();
        foreach (IGridObject gridObject in surroundingObjects)
        {
            Vector3Int pos = gridObject.GetPosInGrid();
            accessPoints.Add(WorldManager.instance.mapData[pos.x, pos.y].accessPoint);
        }
        return accessPoints;
    }

    public Vector3Int GetPosInGrid()
    {
        return AIAgent.GetPosInGrid();
    }

    public List<Vector3Int> GetRotateToPosInGrid()
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        positions.Add(AIAgent.GetPosInGrid());
        return positions;
    }

    public List<AIAgent> GetReservers()
    {
        return new List<AIAgent>();
    }

    public void ReserveAsTarget(AIAgent aiAgent)
    {
        Logger.LogAllError("Trying to reserve Animal as target");
    }

    public void FreeAsTarget(AIAgent aiAgent)
    {
        Logger.LogAllError("Trying to free Animal as target");
    }

    /// <summary>
    /// Animals are never reservable as targets: IsReserved reports true, CanReserve false, and the
    /// reserve and free calls only log an error.
    /// </summary>
    public bool IsReserved()
    {
        return true;
    }

    public bool CanReserve()
    {
        return false;
    }

    public string GetID()
    {
        return "AnimalActive_" + id.ToString();
    }

    public float GetTimePassed()
    {
        return timePassed;
    }

    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    public string GetAgentName()
    {
        return transform.name;
    }

    public List<AIGoal> GetExternallyOwnedGoals()
    {
        return new List<AIGoal>();
    }

    public void MarkIsLeavingMap()
    {
        isLeavingMap = true;
    }

    /// <summary>
    /// Agent shutdown only marks the animal for destruction; the actual teardown runs later in
    /// OnPrepareDestroyDBItem and OnDestroyDBItem.
    /// </summary>
    public void OnAgentShutDown()
    {
        AnimalManager.instance.activeAnimalDB.MarkItemToBeDestroyed(this);
    }

    public void OnPlanSelected()
    {
        if (visualAnimal.selectionHighlight.IsHighlighted())
        {
            UIManager.instance.RefreshSelectedItemDetailText();
        }
    }

    /// <summary>
    /// Turns to face the nearest entry of toPosList without walking. An empty list, or a single
    /// target on the animal's own cell, is ignored because no direction can be derived. From (0,0)
    /// with targets (3,0) and (0,1), (0,1) is nearer, so the facing comes from offset (0,1); on a
    /// tie the earlier entry wins, since only a strictly smaller distance replaces it.
    /// </summary>
    public void RotateToPositionIdle(Vector3Int fromPos, List<Vector3Int> toPosList)
    {
        if (toPosList.Count == 0 || (toPosList.Count == 1 && toPosList[0] == fromPos))
        {
            return;
        }

        Vector3 closestPos = toPosList[0];
        float closestDistance = Vector3Int.Distance(fromPos, toPosList[0]);
        for (int i = 1; i < toPosList.Count; i++)
        {
            float distance = Vector3Int.Distance(fromPos, toPosList[i]);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPos = toPosList[i];
            }
        }

        isWalking = false;
        // The current facing is passed as the fallback for CalculateFacingDirection.
        facingDirection = Utils.CalculateFacingDirection(closestPos - (Vector3)fromPos, facingDirection);
        RefreshVisuals();
    }

    public void RotateToPositionWalking(Vector3 targetPos)
    {
        isWalking = true;
        facingDirection = Utils.CalculateFacingDirection(targetPos - transform.position, facingDirection);
        RefreshVisuals();
    }

    /// <summary>
    /// Skipped while dragged, so a dragged animal keeps its walking pose; OnNoDraggedMovement is
    /// the stop call used during dragging.
    /// </summary>
    public void OnNoWalkingUpdate()
    {
        if (!dragged)
        {
            isWalking = false;
            RefreshVisuals();
        }
    }

    public void OnNoDraggedMovement()
    {
        isWalking = false;
        RefreshVisuals();
    }

    public void ChangeToEating()
    {
        isEating = true;
        RefreshVisuals();
    }

    public void ChangeToIdle()
    {
        isEating = false;
        isSleeping = false;
        RefreshVisuals();
    }

    /// <summary>
    /// Unlike the other state changes this does not refresh visuals; while isSleeping is set,
    /// RefreshVisuals leaves the animation state untouched.
    /// </summary>
    public void ChangeToSleeping()
    {
        isSleeping = true;
    }

    /// <summary>
    /// Leaving a targetable restores the default pose: shadows on, upright, standing still and
    /// facing down.
    /// </summary>
    public void OnLeaveTargetable()
    {
        ToggleShadows(true);
        RotateVisuals(Quaternion.Euler(0f, 0f, 0f));
        isWalking = false;
        facingDirection = Utils.FacingDirection.R0_Down;
        RefreshVisuals();
    }

    public void OnOccupyTargetable(IAITargetable target, bool noShadows)
    {
        ToggleShadows(!noShadows);
    }

    /// <summary>
    /// Seeds a newly added activity with every targetable the animal may use: its organisation's
    /// zone targetables tagged with their zone, its organisation's targetables outside zones, and
    /// its herd's zone targetables untagged. OnActivityRemoved mirrors this exactly, so the two
    /// must be changed together.
    /// </summary>
    public void OnActivityAdded(AIActivity activity)
    {
        if (ActiveOrganization != null)
        {
            foreach (Zone ownedZone in ActiveOrganization.GetOwnedZones(false))
            {
                foreach (IAITargetable targetable in ownedZone.GetTargetables())
                {
                    activity.AddTarget(targetable, ownedZone);
                }
            }

            foreach (IAITargetable targetable in ActiveOrganization.GetNonZoneTargetables())
            {
                activity.AddTarget(targetable, null);
            }
        }

        if (herd != null)
        {
            foreach (IAITargetable targetable in herd.GetOwnedZonesTargetables())
            {
                activity.AddTarget(targetable, null);
            }
        }
    }

    public void OnActivityRemoved(AIActivity activity)
    {
        if (ActiveOrganization != null)
        {
            foreach (Zone ownedZone in ActiveOrganization.GetOwnedZones(false))
            {
                foreach (IAITargetable targetable in ownedZone.GetTargetables())
                {
                    activity.RemoveTarget(targetable, ownedZone);
                }
            }

            foreach (IAITargetable targetable in ActiveOrganization.GetNonZoneTargetables())
            {
                activity.RemoveTarget(targetable, null);
            }
        }

        if (herd != null)
        {
            foreach (IAITargetable targetable in herd.GetOwnedZonesTargetables())
            {
                activity.RemoveTarget(targetable, null);
            }
        }
    }

    /// <summary>
    /// Inside means strictly closer to the herd position than twice the random-walk circle radius;
    /// with a radius of 5, a distance of 9.9 counts and 10 does not. Without a herd it returns
    /// false.
    /// </summary>
    public bool IsWithinHerdPositionArea()
    {
        if (herd != null)
        {
            return (herd.herdPosition - GetPosInGrid()).magnitude < WorldManager.instance.randomWalkListOfCircleRadius * 2;
        }
        return false;
    }

    /// <summary>
    /// The rules are tried in order and the first match wins: leaving the map, pet of an
    /// organisation, fighting while aggressive animals are on, a bored herd animal outside its
    /// area, and finally a choice based on the current cell. selectedActiveOrganization is set only
    /// for pets.
    /// </summary>
    public void GetPathfinderMapType(ref PathfindingPattern selectedPathfindingPattern, out ActiveOrganization selectedActiveOrganization, out GuardAwarenessIntensity guardAwarenessIntensity)
    {
        selectedActiveOrganization = null;
        guardAwarenessIntensity = GuardAwarenessIntensity.None;

        if (AIAgent.currentGoal is GLeaveMap)
        {
            selectedPathfindingPattern = PathfindingPattern.TryNoPassDoorsThenAllFencesAnimal;
            return;
        }

        // Pets of an organisation that is neither the settlement nor a noble family use the
        // visitor pattern; settlement pets keep their own organisation, and noble-family pets path
        // as the ruling organisation.
        if (GetActiveOrganization() != null && animalAsset.isPet)
        {
            selectedActiveOrganization = GetActiveOrganization();
            if (selectedActiveOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement && !selectedActiveOrganization.worldOrganization.IsNobleFamily())
            {
                selectedPathfindingPattern = PathfindingPattern.VisitorFamily;
                return;
            }

            if (selectedActiveOrganization.worldOrganization.IsNobleFamily())
            {
                selectedActiveOrganization = PlayerManager.instance.GetActiveRulingOrganization();
            }
            selectedPathfindingPattern = PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC;
            return;
        }

        if (AIAgent.currentGoal is GMoveToFight && GameManager.instance.IsGameModuleActive(GameModuleName.AggressiveAnimals))
        {
            selectedPathfindingPattern = PathfindingPattern.PassAllFencesAnimal;
            return;
        }

        if (herd != null && AIAgent.currentGoal is GLoseBoredom && !IsWithinHerdPositionArea())
        {
            selectedPathfindingPattern = PathfindingPattern.TryNoPassDoorsThenAllFencesAnimal;
            return;
        }

        // An animal standing on a cell that is not animal-walkable gets the same fallback pattern
        // used for leaving the map, instead of the plain no-doors pattern.
        Vector3Int currentPos = GetPosInGrid();
        if (WorldManager.instance.mapData[currentPos.x, currentPos.y].IsAnimalWalkable())
        {
            selectedPathfindingPattern = PathfindingPattern.NoPassDoorsAnimal;
        }
        else
        {
            selectedPathfindingPattern = PathfindingPattern.TryNoPassDoorsThenAllFencesAnimal;
        }
    }

    public int GetNumID()
    {
        return id;
    }

    /// <summary>
    /// First teardown phase. It always unsubscribes the ticks, stops the agent and leaves the
    /// coarse grid. An animal leaving the map just leaves its organisation and herd; otherwise this
    /// is a death: the inventory is dropped, a corpse is created with an owner, notifications and
    /// sell lists are updated, and the world animal is marked for destruction.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
        AnimalManager.instance.activeAnimals.Remove(this);
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);
        AIAgent.OnDestroy();
        if (isLeavingMap)
        {
            if (ActiveOrganization != null)
            {
                ActiveOrganization.RemoveActiveAnimalMember(this);
            }

            if (herd != null)
            {
                herd.RemoveActiveAnimal(this);
            }
        }
        else
        {
            // The corpse owner is the animal's own organisation if it has one; otherwise the last
            // hunting-profession organisation that hit it, provided that organisation still has a
            // world organisation with at least one member.
            ActiveOrganization activeOrganizationOfCorpse = GetActiveOrganization();
            if (activeOrganizationOfCorpse == null)
            {
                activeOrganizationOfCorpse = latestOwnerDamageDealerActiveOrganization; //Expensive to get ID when saving data if im not sure left organzation is same. Get by ownerDamageDealerNPC also requires reconciling if NPC id still exists. Shortcut: reference to object, get null if removed.
                if (activeOrganizationOfCorpse == null || activeOrganizationOfCorpse.worldOrganization == null || activeOrganizationOfCorpse.worldOrganization.GetMembers().Count == 0)
                {
                    activeOrganizationOfCorpse = null;
                }
            }

            bool isKilledWithTheirOrganization = false;
            ActiveOrganization organizationBeforeRemoval = ActiveOrganization;
            // Removal also takes the animal off the butchering sell list, so that is read first.
            bool wasSoldForButchering = organizationBeforeRemoval != null && organizationBeforeRemoval.butcherAnimalSellDict.TryGetValue(animalName, out List<ActiveAnimal> animals) && animals.Contains(this);
            if (ActiveOrganization != null)
            {
                // The inventory is dropped before RemoveActiveAnimalMember, while
                // ActiveOrganization still names the owner.
                AIAgent.inventory.DropFullInventory(ActiveOrganization, GetPosInGrid());
                ActiveOrganization.RemoveActiveAnimalMember(this);
                isKilledWithTheirOrganization = true;
            }

            Corpse corpse = CorpseManager.instance.CreateAnimalCorpse(this, AIAgent.posInGrid, activeOrganizationOfCorpse);
            corpse.audioPlayer.PlaySFX(new SFXData(GetAnimalAsset().dyingSound));
            // Only deaths of organisation members from old age, hunger or a fight raise the
            // AnimalDied notification; butchering and other damage types stay silent.
            AIAgentDamageType lastDamageType = AIAgent.GetLastDamageType();
            if (isKilledWithTheirOrganization)
            {
                if (lastDamageType == AIAgentDamageType.OldAge || lastDamageType == AIAgentDamageType.Hunger || lastDamageType == AIAgentDamageType.Fight)
                {
                    DeathNotificationContextData notificationContextData = new DeathNotificationContextData();
                    notificationContextData.lastDamageType = lastDamageType;
                    NotificationManager.instance.TriggerNotification(NotificationName.AnimalDied, NotificationContextTypeName.DeathType, notificationContextData, new List<INotificationTarget>() { corpse });
                }
            }

            // By this point the animal has already been removed from its organisation, so this
            // block uses the organisation and sell listing recorded before the removal.
            if (wasSoldForButchering)
            {
                if (corpse.GetOwningActiveOrganization() == organizationBeforeRemoval)
                {
                    organizationBeforeRemoval.AddCorpseToSellDictOutsideMarketTick(corpse);
                }
            }

            if (herd != null)
            {
                herd.RemoveActiveAnimal(this);
            }

            // A bear counts toward the BearsKilled statistic only when an NPC's organisation dealt
            // the last hit and the last damage type was a fight.
            if (animalName == AnimalName.Bear)
            {
                if (latestDamageDealerActiveOrganization != null && lastDamageType == AIAgentDamageType.Fight)
                {
                    AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.BearsKilled, 1);
                }
            }

            AnimalManager.instance.worldAnimalDB.MarkItemToBeDestroyed(worldAnimal);
        }

        // Removal uses lastLowResCellID, the cell the animal was last added to, and runs on both
        // the leaving and the death path.
        if (animalAsset.carnivore)
        {
            WorldManager.instance.carnivoreGrid.RemoveFromCell(this, lastLowResCellID);
        }
        else
        {
            WorldManager.instance.herbivoreGrid.RemoveFromCell(this, lastLowResCellID);
        }
    }

    /// <summary>
    /// Second teardown phase: releases drag links, the occupied targetable, the marks and the trap,
    /// unmounts unless leaving the map, tells listeners the target is gone, and destroys the visual
    /// object. The world and base animal are unlinked last because several steps above read through
    /// them.
    /// </summary>
    public void OnDestroyDBItem()
    {
        if (dragged && draggingAgent != null)
        {
            draggingAgent.StopDraggingObject(this);
        }

        AIAgent.LeaveTargetable();
        AIAgent.StopDraggingObject();

        // Clearing the marks removes the animal from WorldManager's marked lists and, for the kill
        // mark, may send NPCs that focus it to look for new targets.
        if (markedToBeKilled)
        {
            MarkWildAnimalToBeKilled(false);
        }

        if (markedToBeLeashed)
        {
            MarkWildAnimalToBeLeashed(false);
        }

        if (trapBehavior != null)
        {
            trapBehavior.TrappedAnimalDied();
        }

        if (!isLeavingMap)
        {
            Unmount();
        }
        
        WorldManager.instance.targetHasBeenRemoved.Invoke(this);

        GameObject.Destroy(visualAnimal.gameObject);
        SetWorldAnimal(null);
        SetBaseAnimal(null);
    }

    /// <summary>
    /// Ages come from WorldTime applied to the current world time and the base animal's birth time.
    /// </summary>
    public uint GetAgeInYears()
    {
        return WorldTime.GetAgeInYears(GameManager.instance.GetWorldTime(), baseAnimal.birthTime);
    }

    public uint GetAgeInSeasons()
    {
        return WorldTime.GetAgeInSeasons(GameManager.instance.GetWorldTime(), baseAnimal.birthTime);
    }

    public uint GetAgeInDays()
    {
        return WorldTime.GetAgeInDays(GameManager.instance.GetWorldTime(), baseAnimal.birthTime);
    }

    /// <summary>
    /// Multiplies the max HP multipliers of all health condition debuffs; with none the result is
    /// 1, and two debuffs of 0.8 and 0.5 give 0.4.
    /// </summary>
    private float CalculateMaxHPChangeFromDebuffs()
    {
        float totalDebuffMaxHPChange = 1;
        foreach (List<Debuff<AgentHealthConditionDebuffType>> debuffsOfType in AIAgent.GetHealthConditionModule().GetDebuffDict().Values)
        {
            foreach (Debuff<AgentHealthConditionDebuffType> debuff in debuffsOfType)
            {
                DebuffWithHealthCondition<AgentHealthConditionDebuffType> debuffWithHealthCondition = debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>;
                totalDebuffMaxHPChange *= debuffWithHealthCondition.GetMaxHPMultiplier();
            }
        }

        return totalDebuffMaxHPChange;
    }

    /// <summary>
    /// Base max HP is 1, so max HP equals the debuff product, and the damage rates in the minute
    /// tick are fractions of full HP per minute.
    /// </summary>
    private float CalculateMaxHP()
    {
        return 1 * CalculateMaxHPChangeFromDebuffs();
    }

    /// <summary>
    /// Sets up a newly created animal: joins its organisation and herd, places it, sets health, and
    /// rolls starting values for sleep, hunger, procreation, eggs, wool and milk before building
    /// goals and activities and picking a random idle pose. Tick listeners are added only later, in
    /// AfterLoadingFinished.
    /// </summary>
    public void Spawn(Vector3Int spawnPos)
    {
        if (ActiveOrganization != null)
        {
            ActiveOrganization.AddActiveAnimalMember(this);
        }

        if (herd != null)
        {
            herd.AddActiveAnimal(this);
        }

        AIAgent.SetPositionByGrid(spawnPos);

        AIAgent.InitializeHealth(CalculateMaxHP());
        RollProcreationThresholdRandomVal();
        uint hourOfWorldTime = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        // An animal spawned from 19:00 to 02:59 starts with sleep need for the hours since
        // sleepEndHour; sleepPassedMinutes is counted in hours and converted by the multiplication
        // by 60. With sleepEndHour 6, hour 21 gives 15 hours and hour 2 gives 24 - 6 + 2 = 20
        // hours.
        if (hourOfWorldTime >= 19 || hourOfWorldTime < 3)
        {
            //Time to sleep
            uint sleepPassedMinutes = 0;
            if (hourOfWorldTime < 3)
            {
                sleepPassedMinutes = (uint)(24 - GameManager.instance.gameSettings.sleepEndHour + hourOfWorldTime);
            }
            else
            {
                sleepPassedMinutes = (uint)(hourOfWorldTime - GameManager.instance.gameSettings.sleepEndHour);
            }
            AIAgent.needs[AgentNeedName.Sleep].IncreaseNeedByMinutes(sleepPassedMinutes * 60);
        }

        // Pets never get hungry: their eat need is switched off and set to 0. Other animals start
        // at a random hunger from 0 up to the hungry threshold.
        if (animalAsset.isPet)
        {
            AIAgent.ToggleNeed(AgentNeedName.Eat, false);
            AIAgent.needs[AgentNeedName.Eat].SetValue(0);
        }
        else
        {
            AIAgent.needs[AgentNeedName.Eat].SetValue(Random.Range(0, ((AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedAnimalDefinition).hungryThreshold.percentage)));
        }

        if (baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
        {
            // Only adults get a random starting procreate value, between 0 and 0.7.
            AIAgent.needs[AgentNeedName.Procreate].SetValue(Random.Range(0, 0.7f));
        }

        if (animalAsset.layEggs && baseAnimal.gender == Gender.Female && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
        {
            // The first egg countdown is drawn from the same hour range as live births.
            hoursTillNextEgg = (uint)Random.Range(animalAsset.minMaxHoursToGiveBirth.x, animalAsset.minMaxHoursToGiveBirth.y);
        }

        // Wool and milk timers start at their production time, but HasWool and HasMilk need a
        // strictly greater value, so the products become available after the next minute tick adds
        // to them.
        if (animalAsset.produceWool)
        {
            woolMinuteTimer = animalAsset.minutesToProduceWool;
        }

        if (animalAsset.produceMilk && baseAnimal.gender == Gender.Female && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
        {
            milkMinuteTimer = animalAsset.minutesToProduceMilk;
        }

        InitializeStateValues();
        CreateNewGoalsAndActivities();

        // Random.Range with int bounds excludes the upper one, so randIndex is 0 to 3; 3 keeps the
        // IdleFront default, which makes the four facings equally likely.
        int randIndex = Random.Range(0, 4);
        currentAnimationState = AnimalAnimStates.IdleRight;
        AnimalAnimStates initialAnimState = AnimalAnimStates.IdleFront;
        if (randIndex == 0)
        {
            initialAnimState = AnimalAnimStates.IdleBack;
        }
        else if (randIndex == 1)
        {
            initialAnimState = AnimalAnimStates.IdleRight;
        }
        else if (randIndex == 2)
        {
            initialAnimState = AnimalAnimStates.IdleLeft;
        }

        currentAnimationState = initialAnimState;
    }

    private void InitializeStateValues()
    {
    }

    /// <summary>
    /// Rebuilds goals and activities from scratch; clearing first leaves only the species set once
    /// the add methods have run.
    /// </summary>
    public void OnAgentResetGoalAndActivities()
    {
        ClearOldGoalsAndActivities();
        CreateNewGoalsAndActivities();
    }

    private void ClearOldGoalsAndActivities()
    {
        ClearActivities();
        ClearGoals();
    }

    /// <summary>
    /// Activities are added before goals, and equipment priorities are recomputed on every rebuild.
    /// </summary>
    private void CreateNewGoalsAndActivities()
    {
        AddActivitiesByType();
        AddGoalsByType();
        UpdateEquipmentPriorityByFamilyController();
    }

    /// <summary>
    /// A copy of the values is iterated, so RemoveActivity can change availableActivities during
    /// the loop; ClearGoals does the same for goals.
    /// </summary>
    private void ClearActivities()
    {
        AIActivity[] activities = AIAgent.availableActivities.Values.ToArray();
        foreach (AIActivity activity in activities)
        {
            AIAgent.RemoveActivity(activity);
        }
    }

    private void ClearGoals()
    {
        AIGoal[] goals = AIAgent.availableGoals.Values.ToArray();
        foreach (AIGoal goal in goals)
        {
            AIAgent.RemoveGoal(goal);
        }
    }

    /// <summary>
    /// Every animal gets the shared movement, leave-map, sleep, mating, butchering, leash and
    /// relocation activities. The species switch adds taming and, for cows, sheep and horses,
    /// milking, shearing or riding activities. Egg layers get egg activities instead of giving
    /// birth, only non-pets get eating (carnivores also hunting), and the combat activities come
    /// last.
    /// </summary>
    private void AddActivitiesByType()
    {
        AIAgent.AddActivity(new ACReservePartner(AIAgent));

        AIAgent.AddActivity(new ACWalkToRandomNearbyHerdPosition(AIAgent, null, null));
        AIAgent.AddActivity(new ACWalkToRandomNearbyPosition(AIAgent, null, null));
        AIAgent.AddActivity(new ACAnimalLeaveMap(AIAgent, null, null));
        // Species that are not listed, such as Bear, get no taming activity.
        switch (animalName)
        {
            case AnimalName.Cow:
                AIAgent.AddActivity(new ACMilkCow(AIAgent, null, null));
                AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName));
                break;
            case AnimalName.Sheep:
                AIAgent.AddActivity(new ACShearSheep(AIAgent, null, null));
                AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName));
                break;
            case AnimalName.Horse:
                AIAgent.AddActivity(new ACEquipAnimal(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.EquipEquipment), null), null));
                AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName));
                AIAgent.AddActivity(new ACRemainMounted(AIAgent, null, null));
                AIAgent.AddActivity(new ACMount(AIAgent, null, null));
                AIAgent.AddActivity(new ACGroom(AIAgent, null, null));
                break;
            case AnimalName.Chicken:
            case AnimalName.Pig:
            case AnimalName.Dog:
            case AnimalName.Cat:
                AIAgent.AddActivity(new ACTame(AIAgent, null, null, animalName));
                break;
        }
        AIAgent.AddActivity(new ACAnimalSleep(AIAgent, null, null));
        AIAgent.AddActivity(new ACAnimalHaveSex(AIAgent, null, null));
        AIAgent.AddActivity(new ACButcherAnimal(AIAgent, null, null));
        AIAgent.AddActivity(new ACLeashMarkedWildAnimalInVillage(AIAgent, null, null));
        AIAgent.AddActivity(new ACLeashAnimalInVillage(AIAgent, null, null));
        AIAgent.AddActivity(new ACLeashLeavingAnimal(AIAgent, null, null));
        AIAgent.AddActivity(new AcGetRelocatedAnimalInVillage(AIAgent, null, null));
        AIAgent.AddActivity(new ACGetRelocateLeaving(AIAgent, null, null));
        AIAgent.AddActivity(new ACGetRelocatedMarkedWildInVillage(AIAgent, null, null));

        if (animalAsset.layEggs)
        {
            AIAgent.AddActivity(new ACLayEgg(AIAgent, null, null));
            AIAgent.AddActivity(new ACSitOnEggs(AIAgent, null, null));
        }
        else
        {
            AIAgent.AddActivity(new ACAnimalGiveBirth(AIAgent, null, null));
        }

        if (!animalAsset.isPet)
        {
            if (animalAsset.carnivore)
            {
                AIAgent.AddActivity(new ACAnimalCarnivoreEat(AIAgent, new ActivitySFXData(null, SFXDefinitions.AnimalEat_Corpse, null, null), null));
                AIAgent.AddActivity(new ACAnimalHunt(AIAgent, null, null));
            }
            else
            {
                AIAgent.AddActivity(new ACAnimalHerbivoreEat(AIAgent, null, null));
            }
        }

        //combat
        AIAgent.AddActivity(new ACRemainFainted(AIAgent, null, null));
        AIAgent.AddActivity(new ACFight(AIAgent, null, null));
        AIAgent.AddActivity(new ACMoveToFight(AIAgent, null, null));
        AIAgent.AddActivity(new ACFleeToNearbyLocation(AIAgent, null, null));
        AIAgent.AddActivity(new ACCoolDownFromFleeingAtNearbyPosition(AIAgent, null, null));
    }

    /// <summary>
    /// The goals mirror the activity set: species taming and product goals, then the shared need
    /// goals, butchering, four relocation goals, combat, leaving the map, and either egg or birth
    /// goals depending on the asset.
    /// </summary>
    private void AddGoalsByType()
    {
        switch (animalName)
        {
            case AnimalName.Cow:
                AIAgent.AddGoal(new GTameCow());
                AIAgent.AddGoal(new GMilkCow());
                break;
            case AnimalName.Pig:
                AIAgent.AddGoal(new GTamePig());
                break;
            case AnimalName.Chicken:
                AIAgent.AddGoal(new GTameChicken());
                break;
            case AnimalName.Horse:
                AIAgent.AddGoal(new GTameHorse());
                AIAgent.AddGoal(new GEquipAnimal());
                AIAgent.AddGoal(new GTrainHorseRidingSkill(this));
                AIAgent.AddGoal(new GPrepareForDepartureWithHorse(this));
                AIAgent.AddGoal(new GLeaveMapForWarWithHorse(this));
                AIAgent.AddGoal(new GWaitOnReturnalWithHorse(this));

                AIAgent.AddGoal(new GGroom());
                break;
            case AnimalName.Sheep:
                AIAgent.AddGoal(new GTameSheep());
                AIAgent.AddGoal(new GShearSheep());
                break;
        }

        AIAgent.AddGoal(new GLoseBoredom());
        AIAgent.AddGoal(new GRemoveHungerDesperate());
        AIAgent.AddGoal(new GRemoveHungerPatient());
        AIAgent.AddGoal(new GGainEnergyAnimal());
        AIAgent.AddGoal(new GAnimalProcreate());
        AIAgent.AddGoal(new GButcherAnimal());

        AIAgent.AddGoal(new GRelocateAnimal(null));
        AIAgent.AddGoal(new GRelocateAnimalLeaving(null));
        AIAgent.AddGoal(new GRelocateAnimalPrioritized(null));
        AIAgent.AddGoal(new GRelocateWildAnimal(null));

        //Combat
        AIAgent.AddGoal(new GRemainFainted());
        AIAgent.AddGoal(new GFight());
        AIAgent.AddGoal(new GMoveToFight());
        AIAgent.AddGoal(new GFleeFromCombat());
        AIAgent.AddGoal(new GCoolDownFromFleeing());

        AIAgent.AddGoal(new GLeaveMap());

        if (animalAsset.layEggs)
        {
            AIAgent.AddGoal(new GLayEgg());
            AIAgent.AddGoal(new GSitOnEgg());
        }
        else
        {
            AIAgent.AddGoal(new GGiveBirth());
        }
    }

    public Dictionary<string, SpritesheetAnimation> GetAnimations()
    {
        return visualAnimal.animator.GetAnimationClips();
    }

    public AIAgent GetAgent()
    {
        return AIAgent;
    }

    private void SetAnimations()
    {
        visualAnimal.SetAnimationClips(baseAnimal.animations, 13);
    }

    /// <summary>
    /// SetAnimationState is only called when the state differs, so repeated RefreshVisuals calls do
    /// not reset the animator.
    /// </summary>
    public void UpdateAnimationState(AnimalAnimStates newState)
    {
        if (newState != currentAnimationState)
        {
            SetAnimationState(newState);
        }
    }

    /// <summary>
    /// Sets the animator state by name and picks the shadow variant by direction: front 0, right 1,
    /// back 2, left 3, for eating, walking and idle alike. A state outside these twelve leaves the
    /// shadow unchanged.
    /// </summary>
    private void SetAnimationState(AnimalAnimStates newState)
    {
        currentAnimationState = newState;
        visualAnimal.animator.SetState(newState.ToString());
        if (newState == AnimalAnimStates.EatFront || newState == AnimalAnimStates.WalkFront || newState == AnimalAnimStates.IdleFront)
        {
            visualAnimal.shadow.SetShadow(0);
        }
        else if (newState == AnimalAnimStates.EatRight || newState == AnimalAnimStates.WalkRight || newState == AnimalAnimStates.IdleRight)
        {
            visualAnimal.shadow.SetShadow(1);
        }
        else if (newState == AnimalAnimStates.EatBack || newState == AnimalAnimStates.WalkBack || newState == AnimalAnimStates.IdleBack)
        {
            visualAnimal.shadow.SetShadow(2);
        }
        else if (newState == AnimalAnimStates.EatLeft || newState == AnimalAnimStates.WalkLeft || newState == AnimalAnimStates.IdleLeft)
        {
            visualAnimal.shadow.SetShadow(3);
        }
    }

    public void ToggleShadows(bool val)
    {
        visualAnimal.shadow.gameObject.SetActive(val);
    }

    public void RotateVisuals(Quaternion quaternion)
    {
        visualAnimal.animator.transform.rotation = quaternion;
    }

    public Herd GetHerd()
    {
        return herd;
    }

    /// <summary>
    /// Runs once per minute tick; minutesPassed can cover several minutes, so every rate below is
    /// per minute and multiplied by it. Order: speech bubble, hunger and starvation, sleep,
    /// procreation, body temperature with its damage and debuffs, milk and wool, health
    /// regeneration, leash timer, equipment wear, coarse grid cell, random sound.
    /// </summary>
    public void OnMinuteTick(uint minutes, uint minutesPassed)
    {
        if (ActiveOrganization != null)
        {
            // Owned animals pursuing procreation show their goal icon on about one tick in 60, as
            // Random.Range(0, 60) returns 0 to 59.
            if(AIAgent.currentGoal is GAnimalProcreate)
            {
                if(Random.Range(0,60) == 0)
                {
                    visualAnimal.SetSpeechBubble(AIAgent.currentGoal.GetSpeechBubbleIcon());
                }
            }
        }

        // Hunger rises by minutesPassed / moodBufferTime, halved while the TacticalHunting debuff
        // is present. With a 1440-minute buffer, 60 minutes add about 0.042, or 0.021 when
        // tactical.
        if (AIAgent.needs[AgentNeedName.Eat].IsActive() && !animalAsset.isPet)
        {
            float tacticalHuntingHungerReductionMultiplier = 0;
            if (worldAnimal.animalSpecificDebuffModule.HasDebuff(AnimalDebuffType.TacticalHunting))
            {
                tacticalHuntingHungerReductionMultiplier = 0.5f;
            }
            float minutePercentageByHungerDuration = 1f / (AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedAnimalDefinition).moodBufferTime.durationMinutes;
            AIAgent.needs[AgentNeedName.Eat].IncreaseNeed(minutesPassed * minutePercentageByHungerDuration * (1 - tacticalHuntingHungerReductionMultiplier));
            // At full hunger the animal loses minutesPassed / fullHPStarveDuration HP per tick, so
            // one with the base 1 HP starves over that duration; owned animals also get the
            // AnimalStarving debuff, which any hunger below full removes again.
            if (AIAgent.needs[AgentNeedName.Eat].GetValue() == 1)
            {
                float minutePercentageByStarveDuration = 1f / (AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedAnimalDefinition).fullHPStarveDuration.durationMinutes;
                AIAgent.ReceiveDamage(minutesPassed * minutePercentageByStarveDuration, AIAgentDamageType.Hunger);
                if (ActiveOrganization != null)
                {
                    if (!GetAnimalSpecificDebuffModule().HasDebuff(AnimalDebuffType.AnimalStarving))
                    {
                        GetAnimalSpecificDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AnimalDebuffType.AnimalStarving));
                    }
                }
            }
            else
            {
                GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalStarving);
            }
        }

        if (AIAgent.needs[AgentNeedName.Sleep].IsActive())
        {
            AIAgent.needs[AgentNeedName.Sleep].IncreaseNeedByMinutes(minutesPassed);
        }

        if (AIAgent.needs[AgentNeedName.Procreate].IsActive())
        {
            if(baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
            {
                if (!isFertalized)
                {
                    AIAgent.needs[AgentNeedName.Procreate].IncreaseNeedByMinutes(minutesPassed);
                }
            }
        }

        // Tolerance is the asset's min/max range shifted by equipment and any occupied structure.
        // The body cools or warms only while the air is outside that range and the body is not
        // already on the opposite side; otherwise bodyTemperature drifts back toward 0.
        float envTemp = WeatherManager.instance.GetTemperatureAtPosition(GetPosInGrid());
        Vector2 animalTemperatureTolerance = animalAsset.defaultMinMaxTemperatureTolerance + GetTemperatureToleranceChangeByEquipmentAndOccupation();
        StableTemperatureAgentNeedDefinition tempNeedDef = AIAgent.needs[AgentNeedName.StableTemperature].GetNeedDefinition() as StableTemperatureAgentNeedDefinition;
        float deltaBodyTemp = 0;
        if (envTemp < animalTemperatureTolerance.x && bodyTemperature <= 0.01f)
        {
            float lowerTempDelta = animalTemperatureTolerance.x - envTemp;
            float percentageToLowerRange = lowerTempDelta / NPCManager.instance.npcData.lowerUpperTemperatureRangeForBodyTemperatureChange.x;
            // The cooling rate lerps between 1/durationMinutes.x and 1/durationMinutes.y by the
            // curve value of how far below tolerance the air is, relative to the lower range
            // width. With durations 600 and 60 and a curve value of 0.5, the rate is about 0.0092
            // per minute.
            deltaBodyTemp = -minutesPassed * Mathf.Lerp(1f / tempNeedDef.minMaxBodyTemperatureChangeByCurve.durationMinutes.x, 1f / tempNeedDef.minMaxBodyTemperatureChangeByCurve.durationMinutes.y, NPCManager.instance.npcData.temperatureByDistanceChangeCurve.Evaluate(percentageToLowerRange));
        }
        else if (envTemp > animalTemperatureTolerance.y && bodyTemperature >= -0.01f)
        {
            float upperTempDelta = envTemp - animalTemperatureTolerance.y;
            float percentageToLowerRange = upperTempDelta / NPCManager.instance.npcData.lowerUpperTemperatureRangeForBodyTemperatureChange.y;
            deltaBodyTemp = minutesPassed * Mathf.Lerp(1f / tempNeedDef.minMaxBodyTemperatureChangeByCurve.durationMinutes.x, 1f / tempNeedDef.minMaxBodyTemperatureChangeByCurve.durationMinutes.y, NPCManager.instance.npcData.temperatureByDistanceChangeCurve.Evaluate(percentageToLowerRange));
        }
        else
        {
            // Clamping to -bodyTemperature stops recovery from overshooting 0: at 0.3 with a
            // 100-minute recovery time and 10 minutes passed the change is -0.1, leaving 0.2,
            // while at 0.05 it is -0.05 and lands on 0.
            deltaBodyTemp = Mathf.Clamp(-bodyTemperature, -minutesPassed / (float)tempNeedDef.recoverTimeForBodyTempChange.durationMinutes, minutesPassed / (float)tempNeedDef.recoverTimeForBodyTempChange.durationMinutes);
        }
        bodyTemperature += deltaBodyTemp;
        bodyTemperature = Mathf.Clamp(bodyTemperature, -1, 1);

        // From 0.99 in either direction the animal takes damage that drains the base 1 HP over
        // fullHPTemperatureDamageDuration, gets the matching debuff and loses the opposite one.
        if (bodyTemperature >= 0.99f)
        {
            AIAgent.ReceiveDamage(minutesPassed / (float)tempNeedDef.fullHPTemperatureDamageDuration.durationMinutes, AIAgentDamageType.Hyperthermia);
            if (!GetAnimalSpecificDebuffModule().HasDebuff(AnimalDebuffType.AnimalHyperthermia))
            {
                GetAnimalSpecificDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AnimalDebuffType.AnimalHyperthermia));
            }
            GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalHypothermia);
        }
        else if (bodyTemperature <= -0.99f)
        {
            AIAgent.ReceiveDamage(minutesPassed / (float)tempNeedDef.fullHPTemperatureDamageDuration.durationMinutes, AIAgentDamageType.Hypothermia);
            if (!GetAnimalSpecificDebuffModule().HasDebuff(AnimalDebuffType.AnimalHypothermia))
            {
                GetAnimalSpecificDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AnimalDebuffType.AnimalHypothermia));
            }
            GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalHyperthermia);
        }
        else
        {
            GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalHyperthermia);
            GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalHypothermia);
        }

        float absBodyTemp = Mathf.Abs(bodyTemperature);
        // The stable temperature need grows while the absolute body temperature is at or above
        // bodyTempNeedChangeThreshold, and otherwise falls by minutesPassed / moodBufferRegenTime.
        if (AIAgent.needs[AgentNeedName.StableTemperature].IsActive())
        {
            if (absBodyTemp >= tempNeedDef.bodyTempNeedChangeThreshold)
            {
                AIAgent.needs[AgentNeedName.StableTemperature].IncreaseNeedByMinutes(minutesPassed);
            }
            else
            {
                AIAgent.needs[AgentNeedName.StableTemperature].DecreaseNeed(minutesPassed/(float)tempNeedDef.moodBufferRegenTime.durationMinutes);
            }
        }

        //Debuffs
        if (AIAgent.needs[AgentNeedName.StableTemperature].GetValue() >= tempNeedDef.bodyTempDebuffThreshold)
        {
            if (AIAgent.bodyTemperature > 0)
            {
                if(!GetAnimalSpecificDebuffModule().HasDebuff(AnimalDebuffType.AnimalOverheating))
                {
                    GetAnimalSpecificDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AnimalDebuffType.AnimalOverheating));
                }
            }
            else
            {
                if(!GetAnimalSpecificDebuffModule().HasDebuff(AnimalDebuffType.AnimalFreezing))
                {
                    GetAnimalSpecificDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AnimalDebuffType.AnimalFreezing));
                }
            }
        }
        else
        {
            GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalFreezing);
            GetAnimalSpecificDebuffModule().RemovePresistentDebuff(AnimalDebuffType.AnimalOverheating);
        }

        // Milk accrues only for adult females, and wool for any adult.
        if (baseAnimal.gender == Gender.Female && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult && animalAsset.produceMilk)
        {
            milkMinuteTimer += minutesPassed;
        }

        if (baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult && animalAsset.produceWool)
        {
            woolMinuteTimer += minutesPassed;
        }

        // Once wool is ready and the body slot is empty, a wool item matching the visual variation
        // is put in the body slot and visuals are refreshed; Shear empties that slot again.
        if (HasWool() && baseAnimal.equipments[EquipmentSlot.Body] == null)
        {
            Equipment wool = EconomyManager.instance.CreateEquipment(EquipmentName.SheepWool);
            wool.visualSubtype = baseAnimal.visualVariation;
            baseAnimal.equipments[EquipmentSlot.Body] = wool;
            AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);
        }

        if (!GetAnimalSpecificDebuffModule().HasDebuff(AnimalDebuffType.AnimalStarving | AnimalDebuffType.AnimalHypothermia | AnimalDebuffType.AnimalHyperthermia))
        {
            AIAgent.RegenerateHealth(minutesPassed * GameManager.instance.gameSettings.healthRegenerationPerMinute);
        }

        //Leash timer
        if (leashPriorityAgent != null)
        {
            // The unsigned counter is never decremented below zero: 60 minutes left with 25 passed
            // leaves 35, while 70 passed sets it to 0 and releases the leash agent.
            if (minutesPassed < leashReserveMinutesLeft)
            {
                leashReserveMinutesLeft -= minutesPassed;
            }
            else
            {
                leashReserveMinutesLeft = 0;
            }

            if (leashReserveMinutesLeft <= 0)
            {
                leashPriorityAgent = null;
            }
        }

        EquipmentOnMinuteTick(minutesPassed);
        // Runs on every tick so the coarse grid entry follows the animal as it moves.
        UpdateLowResMapMinuteTick();

        // A random sound plays on about one tick in 1500, and only while the sleep need is active.
        if (AIAgent.needs[AgentNeedName.Sleep].IsActive() && Random.Range(0, 1500) == 0)
        {
            AIAgent.audioPlayer.PlaySFX(new SFXData(GetAnimalAsset().randomSound));
        }
    }

    /// <summary>
    /// currentAge is computed with birthTime pushed forward by hoursPassed hours, which gives the
    /// age as it was before this tick; lastAge, the age now, therefore exceeds it exactly when a
    /// season boundary was crossed during the tick.
    /// </summary>
    public void OnHourTick(uint hour, uint hoursPassed)
    {
        uint lastAge = GetAgeInSeasons();
        uint currentAge = WorldTime.GetAgeInSeasons(GameManager.instance.GetWorldTime(), baseAnimal.birthTime + (hoursPassed * 60 * 60));
        // This fires when an owned, non-pregnant animal reaches the adult threshold during this
        // tick, and lets the organisation reassign its animals of that species.
        if (ActiveOrganization != null && !IsPregnant() && lastAge >= animalAsset.ageAdultThresholdInSeasons && currentAge < animalAsset.ageAdultThresholdInSeasons)
        {
            ActiveOrganization.TryAssignAnimals(animalName);
        }
        // On a season boundary max HP is recomputed and the age group updated; a new group
        // refreshes visuals, and for ruling organisations the market sell lists are revalidated
        // for the new age.
        if(lastAge > currentAge)
        {
            //Update age. May trigger visual change
            UpdateMaxHP();
            AnimalAgeGroup newAgeGroup = AnimalAgeGroup.Kid;
            if (lastAge > animalAsset.ageAdultThresholdInSeasons)
            {
                newAgeGroup = AnimalAgeGroup.Adult;
            }
            if(newAgeGroup != baseAnimal.animalAgeGroup)
            {
                baseAnimal.animalAgeGroup = newAgeGroup;
                AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);
            }

            if (ActiveOrganization != null && ActiveOrganization.IsRulingOrganization())
            {
                MarketManager.instance.ValidateAnimalToSellListsByAgeUpdate(this);
            }
        }

        // Both countdowns subtract at most their remaining value, so the unsigned value stops at 0
        // instead of wrapping: 3 hours left with 5 passed gives 0. The egg countdown only runs for
        // adult females with an egg bed.
        if (isFertalized && !animalAsset.layEggs)
        {
            hoursTillBirth -= (uint)Mathf.Min(hoursPassed, hoursTillBirth);
        }
        if (baseAnimal.gender == Gender.Female && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult && eggBedBehavior != null)
        {
            hoursTillNextEgg -= (uint)Mathf.Min(hoursPassed, hoursTillNextEgg);
        }

        // Resets the daily tactical flag when the tick lands on hour 6, or when a multi-hour tick
        // skipped past it: hour 9 with 4 hours passed started at 5, so it also resets if
        // isTactical is set.
        if (hour == 6 || ((hour > 6) && ((int)(hour - hoursPassed) < 6) && isTactical))
        {
            //Check if animal has had a chance to use its tactical sense for the day.
            isTactical = false;
        }

        if (ActiveOrganization != null)
        {
            ActiveOrganization.onActiveAnimalHourUpdated.Invoke(this);
        }
    }

    public void UpdateVisuals()
    {
        visualAnimal.UpdateHighlightSize();
        SetAnimations();
        SetShadowsByAgeGroup();
    }

    /// <summary>
    /// Last state sent to the animator; it is saved, so a loaded animal resumes it.
    /// </summary>
    public AnimalAnimStates currentAnimationState;
    Utils.FacingDirection facingDirection;
    public bool isWalking = false;
    public void SetFacingDirection(Utils.FacingDirection facingDirection)
    {
        this.facingDirection = facingDirection;
        RefreshVisuals();
    }

    public Utils.FacingDirection GetFacingDirection()
    {
        return facingDirection;
    }

    bool isEating = false;
    bool isSleeping = false;
    Sprite successTamingSprite;
    Sprite failedTamingSprite;

    public bool hasBeenObtainedOnce = false;

    /// <summary>
    /// Derives the animation state from isSleeping, isEating, isWalking and facingDirection.
    /// Mounted animals are skipped; their visuals are set through UpdateVisualsByMounted. A fainted
    /// animal that occupies nothing is laid on its side at -45 degrees without shadows, and an
    /// awake one is stood upright unless its current plan step is sleeping or giving birth. While
    /// sleeping, the animation state is left as is.
    /// </summary>
    public void RefreshVisuals()
    {
        if (worldAnimal.IsBeingMounted())
        {
            return;
        }
        if (AIAgent.isFainted)
        {
            if (AIAgent.occupiedTargetable == null)
            {
                facingDirection = Utils.FacingDirection.R0_Down;
                isWalking = false;
                RotateVisuals(Quaternion.Euler(0f, 0f, -45f));
                ToggleShadows(false);
            }
        }
        else
        {
            if (AIAgent.occupiedTargetable == null)
            {
                if (AIAgent.CAPlanStep == null || (!(AIAgent.CAPlanStep.activity is ACAnimalSleep) && !(AIAgent.CAPlanStep.activity is ACAnimalGiveBirth)))
                {
                    ToggleShadows(true);
                    RotateVisuals(Quaternion.Euler(0, 0, 0));
                }
            }
        }
        if (!isSleeping)
        {
            if (isEating)
            {
                // A facing outside the four listed values leaves the animation state unchanged in
                // each of these switches.
                switch (facingDirection)
                {
                    case Utils.FacingDirection.R0_Down:
                        UpdateAnimationState(AnimalAnimStates.EatFront);
                        break;
                    case Utils.FacingDirection.R90_Right:
                        UpdateAnimationState(AnimalAnimStates.EatRight);
                        break;
                    case Utils.FacingDirection.R180_Up:
                        UpdateAnimationState(AnimalAnimStates.EatBack);
                        break;
                    case Utils.FacingDirection.R270_Left:
                        UpdateAnimationState(AnimalAnimStates.EatLeft);
                        break;
                }
            }
            else
            {
                if (isWalking)
                {
                    switch (facingDirection)
                    {
                        case Utils.FacingDirection.R0_Down:
                            UpdateAnimationState(AnimalAnimStates.WalkFront);
                            break;
                        case Utils.FacingDirection.R90_Right:
                            UpdateAnimationState(AnimalAnimStates.WalkRight);
                            break;
                        case Utils.FacingDirection.R180_Up:
                            UpdateAnimationState(AnimalAnimStates.WalkBack);
                            break;
                        case Utils.FacingDirection.R270_Left:
                            UpdateAnimationState(AnimalAnimStates.WalkLeft);
                            break;
                    }
                }
                else
                {
                    switch (facingDirection)
                    {
                        case Utils.FacingDirection.R0_Down:
                            UpdateAnimationState(AnimalAnimStates.IdleFront);
                            break;
                        case Utils.FacingDirection.R90_Right:
                            UpdateAnimationState(AnimalAnimStates.IdleRight);
                            break;
                        case Utils.FacingDirection.R180_Up:
                            UpdateAnimationState(AnimalAnimStates.IdleBack);
                            break;
                        case Utils.FacingDirection.R270_Left:
                            UpdateAnimationState(AnimalAnimStates.IdleLeft);
                            break;
                    }
                }
            }
        }

    }

    public AnimalAnimStates GetAnimationState()
    {
        return currentAnimationState;
    }

    public Zone GetZone()
    {
        return zone;
    }

    /// <summary>
    /// Overwriting an existing zone with another one is allowed but logged; a stand position inside
    /// the new zone is searched afterwards.
    /// </summary>
    public void SetZone(Zone newZone)
    {
        if (zone != null && newZone != null)
        {
            Logger.LogAllError("Zone was forcefully overwritten");
        }
        zone = newZone;
        TryFindZoneLocationForZone();
    }

    /// <summary>
    /// Records the attempt time, lowers hunger by 0.3 and rolls against tameChance, with
    /// guaranteedTaming skipping the roll; with a chance of 0.25, a roll of 0.2 succeeds and 0.3
    /// fails. On success the animal leaves its herd, joins the organisation, is registered as
    /// obtained, and the taming agent gets leash priority.
    /// </summary>
    public bool TameAttempt(AIAgent agent, ActiveOrganization activeOrganization)
    {
        lastTameAttemptTimestamp = GameManager.instance.GetWorldTime();
        AIAgent.needs[AgentNeedName.Eat].DecreaseNeed(0.3f);
        float tameChance = animalAsset.tameChance;
        bool success = GameManager.instance.guaranteedTaming || Random.Range(0f, 1f) <= tameChance;
        if (success)
        {
            visualAnimal.speechBubble.OpenForATime(1200f, successTamingSprite);
            NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.AnimalRestrictions);
            NotificationManager.instance.TriggerNotification(NotificationName.AnimalTamed, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { this });
            // herd is used without a null check, so a successful attempt expects the animal to
            // belong to a herd.
            herd.RemoveAnimal(worldAnimal);
            activeOrganization.worldOrganization.AddAnimalMember(worldAnimal);
            AchievementTrackerManager.TryRegisterAnimalObtained(activeOrganization, this);
            WorldManager.instance.animalTamedEvent.Invoke(this);
            SetLeashPriorityAgent(agent);
        }
        else
        {
            visualAnimal.speechBubble.OpenForATime(1200f, failedTamingSprite);
        }

        AIAgent.audioPlayer.PlaySFX(new SFXData(GetAnimalAsset().randomSound));
        return success;
    }

    public void SetLeashPriorityAgent(AIAgent agent)
    {
        AIAgent.audioPlayer.PlaySFX(new SFXData(GetAnimalAsset().randomSound));
        leashPriorityAgent = agent;
        leashReserveMinutesLeft = 60;
    }

    /// <summary>
    /// Ruling organisations list animals for sale in the market's warehouse lists; other
    /// organisations keep them in their own butcher and normal sell dictionaries keyed by species.
    /// The two methods below follow the same split.
    /// </summary>
    public bool IsCurrentlySoldForButchering()
    {
        if (ActiveOrganization == null || !AvailableForButchering())
        {
            return false;
        }

        if (ActiveOrganization.IsRulingOrganization())
        {
            return MarketManager.instance.GetWarehouseLocalSellButcherableAnimals(baseAnimal.animalName).Contains(baseAnimal.activeAnimal);
        }
        else
        {
            return ActiveOrganization.butcherAnimalSellDict[baseAnimal.animalName].Contains(baseAnimal.activeAnimal);
        }
    }

    public bool IsCurrentlySoldAsOffspring()
    {
        if (ActiveOrganization == null || WithinAgeOnlyForButchering())
        {
            return false;
        }

        if (ActiveOrganization.IsRulingOrganization())
        {
            return MarketManager.instance.GetWarehouseLocalSellNormalAnimals(baseAnimal.animalName).Contains(baseAnimal.activeAnimal);
        }
        else
        {
            return ActiveOrganization.normalAnimalSellDict[baseAnimal.animalName].Contains(baseAnimal.activeAnimal);
        }
    }

    public bool IsCurrentlySoldForAnyPurpose()
    {
        if (ActiveOrganization == null)
        {
            return false;
        }

        if (ActiveOrganization.IsRulingOrganization())
        {
            return MarketManager.instance.GetWarehouseLocalSellNormalAnimals(baseAnimal.animalName).Contains(baseAnimal.activeAnimal) || MarketManager.instance.GetWarehouseLocalSellButcherableAnimals(baseAnimal.animalName).Contains(baseAnimal.activeAnimal);
        }
        else
        {
            return ActiveOrganization.normalAnimalSellDict[baseAnimal.animalName].Contains(baseAnimal.activeAnimal) || ActiveOrganization.butcherAnimalSellDict[baseAnimal.animalName].Contains(baseAnimal.activeAnimal);
        }
    }

    /// <summary>
    /// Deals 666 Butcher damage, far above the base max HP of 1.
    /// </summary>
    public void Butcher()
    {
        AIAgent.ReceiveDamage(666, AIAgentDamageType.Butcher);
    }

    /// <summary>
    /// Butchering age means butcherable and adult; AvailableForButchering also excludes pregnant
    /// animals.
    /// </summary>
    public bool WithinButcheringAge()
    {
        return baseAnimal != null && animalAsset.butcherable && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult;
    }

    public bool AvailableForButchering()
    {
        return !IsPregnant() && WithinButcheringAge();
    }

    /// <summary>
    /// From ageOnlySoldForButcheringInSeasons on, an animal can only be sold for meat, and
    /// IsCurrentlySoldAsOffspring then returns false.
    /// </summary>
    public bool WithinAgeOnlyForButchering()
    {
        return animalAsset.butcherable && (GetAgeInSeasons() >= animalAsset.ageOnlySoldForButcheringInSeasons);
    }

    public bool AvailableOnlyForButchering()
    {
        return !IsPregnant() && WithinAgeOnlyForButchering();
    }

    public AnimalAsset GetAnimalAsset()
    {
        return baseAnimal.animalAsset;
    }

    public bool HasWool()
    {
        return animalAsset.produceWool && woolMinuteTimer > animalAsset.minutesToProduceWool;
    }

    public bool HasMilk()
    {
        return baseAnimal.gender == Gender.Female && baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult && animalAsset.produceMilk && milkMinuteTimer > animalAsset.minutesToProduceMilk;
    }

    public void Milk()
    {
        milkMinuteTimer = 0;
    }

    /// <summary>
    /// Resets the wool timer and removes the wool item the minute tick placed in the body slot.
    /// </summary>
    public void Shear()
    {
        woolMinuteTimer = 0;
        baseAnimal.equipments[EquipmentSlot.Body] = null;
        AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);
    }

    public void SetHasWool()
    {
    }

    public void SetHasMilk()
    {
    }

    /// <summary>
    /// Setting a feeder searches at once for a walkable access point next to it; a null feeder only
    /// drops the Feeder state.
    /// </summary>
    public void SetFeeder(StructureBehavior.FeederBehavior feeder)
    {
        assignedFeeder = feeder;
        TryFindZoneLocationForFeeder();
    }
    public void SetEggBed(StructureBehavior.EggBedBehavior eggBed)
    {
        eggBedBehavior = eggBed;
    }

    public void AddTargetable(IAITargetable target, Zone zone)
    {
        AIAgent.AddTargetable(target, zone);
    }
    public void RemoveTargetable(IAITargetable targetable, Zone zone)
    {
        AIAgent.RemoveTargetable(targetable, zone);
    }

    public IInventoryView GetInventory()
    {
        return worldAnimal.inventory;
    }

    public void OnResourcesConsumed(Dictionary<ResourceName, int> reservedResources, AIGoal currentGoal)
    {

    }

    public void OnResourcesTransacted(Dictionary<ResourceName, int> transactionAmount, AIGoal currentGoal)
    {

    }

    public void OnNoPathFoundToTarget(IAITargetable target)
    {

    }

    /// <summary>
    /// When no target of a leave-village or herd walk activity can be reached,
    /// failedMoveToHerdPosition is set; it is saved and is one condition of
    /// CanWildAnimalBeLeashedForRelocation, and ClearFailedMoveToHerdPosition resets it.
    /// </summary>
    public void OnAllTargetsExhausted(ActivityPlanStep planStep)
    {
        if (planStep.activity is ACLeaveVillage)
        {
            // The herd is taken through the agent's own type, which is this instance, and asked to
            // try leaving.
            Herd herd = (this.AIAgent.AIAgentType as ActiveAnimal).GetHerd();
            if (herd != null)
            {
                herd.TryLeaving();
            }
            failedMoveToHerdPosition = true;
        }
        else if(planStep.activity is ACWalkToRandomNearbyHerdPosition)
        {
            failedMoveToHerdPosition = true;
        }
    }

    /// <summary>
    /// Returns true when the agent's fighting target is this animal's own agent, or when the agent
    /// intends to kill a target that shares this animal's herd or organisation. Any other target,
    /// or none, returns false; for example, an agent set on killing a member of this animal's herd
    /// gives true.
    /// </summary>
    public bool IsFightWorthyToAgent(AIAgent agent)
    {
        Herd associatedHerd = null;
        ActiveOrganization activeOrganizationOfFightingTarget = null;
        AIAgent fightingTarget = agent.GetFightingTarget();
        if (fightingTarget != null && agent.IntentionToKillFightingTarget())
        {
            if (fightingTarget.AIAgentType is ActiveNPC)
            {
                ActiveNPC activeNPCFightingTarget = (ActiveNPC)fightingTarget.AIAgentType;
                activeOrganizationOfFightingTarget = activeNPCFightingTarget.GetActiveOrganization();
            }
            else if (fightingTarget.AIAgentType is ActiveAnimal)
            {
                ActiveAnimal activeAnimalFightingTarget = (ActiveAnimal)fightingTarget.AIAgentType;
                associatedHerd = activeAnimalFightingTarget.GetHerd();
                activeOrganizationOfFightingTarget = activeAnimalFightingTarget.GetActiveOrganization();
            }
        }

        if(fightingTarget != AIAgent)
        {
            if (herd == null || herd != associatedHerd)
            {
                if (!(ActiveOrganization != null && ActiveOrganization == activeOrganizationOfFightingTarget))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool IsFleeWorthyToAgent(AIAgent agent)
    {
        return true;
    }

    public float GetInitialFightBackOnCombatTriggerChance()
    {
        return animalAsset.initialFightBackOnCombatTriggerChance;
    }

    public float GetFightBackOnDamageTakenChance()
    {
        return animalAsset.fightBackOnDamageTakenChance;
    }

    /// <summary>
    /// When a military NPC of the demesne stops focusing a kill-marked wild animal, the hunt is
    /// recorded as failed with the current world time.
    /// </summary>
    public void FighterFocusUsWasRemoved(AIAgent agent)
    {
        if (IsMarkedWildAnimalToBeKilled())
        {
            if (agent.AIAgentType is ActiveNPC)
            {
                ActiveNPC npcAgent = (ActiveNPC)agent.AIAgentType;
                if (npcAgent.worldNPC.IsMilitaryOfDemesne())
                {
                    //No combat target individual left for the npc to be mad at because we((the wild animal)) left and he still wants combat. Mark his hunt as failed.
                    MarkedWildAnimalHuntFailed();
                }
            }
        }
    }

    #region Reserved Resources Logic

    public bool HasSubReservers()
    {
        return false;
    }

    public List<IResourceReserver> GetSubReservers()
    {
        return null;
    }

    public ActiveOrganization GetActiveOrganization()
    {
        return ActiveOrganization;
    }

    public WorldOrganization GetWorldOrganization()
    {
        return worldAnimal.GetWorldOrganization();
    }

    #endregion

    #region Hunger Logic
    /// <summary>
    /// Converts food weight to hunger removed: weight / eatWeightPerDay gives days of food, times
    /// 1440 minutes per day over the hunger buffer length. With eatWeightPerDay 10 and a
    /// 1440-minute buffer, weight 5 removes 0.5.
    /// </summary>
    public float GetHungerReductionByWeight(int weight)
    {
        return ((float)weight / animalAsset.eatWeightPerDay) * 24 * 60 / (AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition().moodBufferTime.durationMinutes);
    }

    /// <summary>
    /// Inverse of GetHungerReductionByWeight, rounded up: 0.5 gives 5 and 0.51 gives 6 under the
    /// same settings.
    /// </summary>
    public int GetWeightByHungerReduction(float reduction)
    {
        return Mathf.CeilToInt(((float)reduction / (((float)24 * 60) / AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition().moodBufferTime.durationMinutes))*animalAsset.eatWeightPerDay);
    }
    #endregion

    #region Reservation Logic
    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {

    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {

    }

    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        return IsReserved();
    }

    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        return new List<AIAgent>();
    }

    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        return new List<ReserverWithActivity>();
    }

    public int GetMaxReservers()
    {
        return 0;
    }
    #endregion

    public string GetState()
    {
        return null;
    }

    #region Draggable Logic

    public bool CanDrag()
    {
        return !dragged;
    }

    /// <summary>
    /// The animal leaves any occupied targetable before it is dragged.
    /// </summary>
    public void StartDragging(AIAgent draggingAgent)
    {
        AIAgent.LeaveTargetable();

        dragged = true;
        this.draggingAgent = draggingAgent;
    }

    /// <summary>
    /// After a drag the agent is set onto a position supplied by the walkable-cell circle search
    /// around its current cell.
    /// </summary>
    public void StopDragging()
    {
        if (dragged)
        {
            Vector3Int currentPos = AIAgent.GetPosInGrid();
            GridObjectUtils.SearchWalkablePositionsInCircleAnimal(new Vector2Int(currentPos.x, currentPos.y), (x) =>
            {
                AIAgent.SetPositionByGrid(x);
                return false;
            }, false, 0, 1, false);
        }
        dragged = false;
        this.draggingAgent = null;
    }

    /// <summary>
    /// Moves the animal toward the position computed from the drag movement, faces it along the
    /// move, recomputes the grid cell with z forced to 0, and opens a door on the new cell if there
    /// is one.
    /// </summary>
    public void OnDraggedMovement(Vector3 previousPos, Vector3 nextPos)
    {
        Vector3 movePos = Utils.GetDraggablePosOnMovement(0.7f, transform.position, previousPos, nextPos);
        RotateToPositionWalking(movePos);
        transform.position = movePos;
        AIAgent.posInGrid = WorldManager.instance.worldGrid.WorldToCell(transform.position);
        AIAgent.posInGrid.z = 0;
        Vector3Int posInGrid = AIAgent.posInGrid;
        if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure != null)
        {
            StructureBehavior.DoorBehavior door = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure.GetStructureBehavior() as StructureBehavior.DoorBehavior;
            if (door != null)
            {
                door.Open();
            }
        }
    }

    #endregion

    /// <summary>
    /// Drops the stand assignment and sets tryForceLeash, so the next RequireRelocation searches
    /// again and reports true if the search lands on a feeder.
    /// </summary>
    public void SetLeashToZoneOrFeeder()
    {
        zoneAssignState = ZoneAssignState.None;
        tryForceLeash = true;
    }

    public void MarkAnimalFinishedLeashing()
    {
        tryForceLeash = false;
    }

    /// <summary>
    /// Drops an old Feeder state, then tries the feeder's access points in random order without
    /// repeats and takes the first walkable one. If none is walkable the state stays None, while
    /// zonePosition may still hold the last point tried.
    /// </summary>
    private void TryFindZoneLocationForFeeder()
    {
        if (zoneAssignState == ZoneAssignState.Feeder)
        {
            zoneAssignState = ZoneAssignState.None;
        }
        if (assignedFeeder != null)
        {
            List<AccessPoint> options = new List<AccessPoint>(assignedFeeder.GetStructure().GetAccessPoints(GetPosInGrid(), AIAgent));
            for (int i = 0; i < options.Count; i++)
            {
                int randVal = Random.Range(0, options.Count);
                zonePosition = options[randVal].GetPosInGrid();
                options.RemoveAt(randVal);
                if (WorldManager.instance.mapData[zonePosition.x, zonePosition.y].IsAnimalWalkable())
                {
                    zoneAssignState = ZoneAssignState.Feeder;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the current cell when it already belongs to the zone. Otherwise it draws up to
    /// min(tile count, 50) random tiles, repeats possible, and takes the first walkable tile that
    /// is floorless or has an outdoor floor; if only indoor walkable tiles came up, the last of
    /// them is used. An empty zone tries nothing, and an existing Feeder or Marketplace state
    /// blocks the search.
    /// </summary>
    private void TryFindZoneLocationForZone()
    {
        if (zoneAssignState == ZoneAssignState.Zone)
        {
            zoneAssignState = ZoneAssignState.None;
        }
        if (zone != null && zoneAssignState == ZoneAssignState.None)
        {
            Vector3Int currentZonePosition = GetPosInGrid();
            if (WorldManager.instance.mapData[currentZonePosition.x, currentZonePosition.y].zone == zone)
            {
                zoneAssignState = ZoneAssignState.Zone;
                zonePosition = currentZonePosition;
            }
            else
            {
                List<Vector3Int> tiles = zone.GetZoneTiles();
                int maxLength = tiles.Count;
                int tries = Mathf.Min(maxLength, 50);
                int firstWalkableTileIndex = -1;
                for (int i = 0; i < tries; i++)
                {
                    int randVal = Random.Range(0, maxLength);
                    Vector3Int candidate = tiles[randVal];
                    WorldManager.MapData mapData = WorldManager.instance.mapData[candidate.x, candidate.y];
                    if (mapData.IsAnimalWalkable())
                    {
                        firstWalkableTileIndex = randVal;
                        if (mapData.floor == null || mapData.floor.GetFloorAsset().floorType == FloorType.Outdoor)
                        {
                            zoneAssignState = ZoneAssignState.Zone;
                            zonePosition = candidate;
                            return;
                        }
                    }
                }
                if (firstWalkableTileIndex != -1)
                {
                    zoneAssignState = ZoneAssignState.Zone;
                    zonePosition = tiles[firstWalkableTileIndex];
                }
            }
        }
    }

    /// <summary>
    /// The same sampling as the zone search, in the zone that owns the organisation's caravan
    /// storage, setting Marketplace state; nothing changes when there is no storage or it lies
    /// outside any zone. ActiveOrganization must not be null, which RequireRelocation checks before
    /// calling.
    /// </summary>
    private void TryFindZoneLocationForCaravanMarketplaceZone()
    {
        if (zoneAssignState == ZoneAssignState.None)
        {
            StructureBehavior.CaravanStorageBehavior caravanStorage = ActiveOrganization.GetCaravanStorage();
            if (caravanStorage == null)
            {
                return;
            }
            Zone currentZone = caravanStorage.GetStructure().GetOwningZone();
            if (currentZone == null)
            {
                return;
            }
            Vector3Int currentZonePosition = GetPosInGrid();
            if (WorldManager.instance.mapData[currentZonePosition.x, currentZonePosition.y].zone == currentZone)
            {
                zoneAssignState = ZoneAssignState.Marketplace;
                zonePosition = currentZonePosition;
            }
            else
            {
                List<Vector3Int> tiles = currentZone.GetZoneTiles();
                int maxLength = tiles.Count;
                int tries = Mathf.Min(maxLength, 50);
                int firstWalkableTileIndex = -1;
                for (int i = 0; i < tries; i++)
                {
                    int randVal = Random.Range(0, maxLength);
                    Vector3Int candidate = tiles[randVal];
                    WorldManager.MapData mapData = WorldManager.instance.mapData[candidate.x, candidate.y];
                    if (mapData.IsAnimalWalkable())
                    {
                        firstWalkableTileIndex = randVal;
                        if (mapData.floor == null || mapData.floor.GetFloorAsset().floorType == FloorType.Outdoor)
                        {
                            zoneAssignState = ZoneAssignState.Marketplace;
                            zonePosition = candidate;
                            break;
                        }
                    }
                }
                if (firstWalkableTileIndex != -1)
                {
                    zoneAssignState = ZoneAssignState.Marketplace;
                    zonePosition = tiles[firstWalkableTileIndex];
                }
            }
        }
    }

    /// <summary>
    /// Revalidates the stand assignment and says whether the animal should be led back. The
    /// assignment is dropped when its cell is no longer walkable, has left its zone, or is no
    /// longer in the caravan storage zone; the feeder, zone and marketplace searches then run in
    /// that order. It returns true when the animal is farther than domesticatedRelocateMaxDistance
    /// from zonePosition, compared squared: a limit of 10 against an offset of (6, 9) gives 117
    /// &gt; 100.
    /// </summary>
    public bool RequireRelocation()
    {
        if ((zoneAssignState != ZoneAssignState.None && !WorldManager.instance.mapData[zonePosition.x, zonePosition.y].IsAnimalWalkable()) || 
            (zoneAssignState == ZoneAssignState.Zone && WorldManager.instance.mapData[zonePosition.x, zonePosition.y].zone != zone) ||
            (zoneAssignState == ZoneAssignState.Marketplace && ActiveOrganization != null && ActiveOrganization.baseOrganization.IsCaravanFamily() && (ActiveOrganization.GetCaravanStorage() == null || WorldManager.instance.mapData[zonePosition.x, zonePosition.y].zone != ActiveOrganization.GetCaravanStorage().GetStructure().GetOwningZone()))
            )
        {
            zoneAssignState = ZoneAssignState.None;
        }

        if (assignedFeeder != null && zoneAssignState != ZoneAssignState.Feeder)
        {
            TryFindZoneLocationForFeeder();
        }

        if (zoneAssignState == ZoneAssignState.None)
        {
            TryFindZoneLocationForZone();            
        }

        if (zoneAssignState == ZoneAssignState.None && ActiveOrganization != null && ActiveOrganization.baseOrganization.IsCaravanFamily())
        {
            TryFindZoneLocationForCaravanMarketplaceZone();
        }

        if (zoneAssignState != ZoneAssignState.None)
        {
            if ((GetPosInGrid() - zonePosition).sqrMagnitude > AnimalManager.instance.animalData.domesticatedRelocateMaxDistance * AnimalManager.instance.animalData.domesticatedRelocateMaxDistance)
            {
                return true;
            }
        }

        // A pending forced leash only yields true in Feeder state.
        if (zoneAssignState == ZoneAssignState.Feeder && tryForceLeash)
        {
            return true;
        }
        tryForceLeash = false;
        return false;
    }

    /// <summary>
    /// The value is the butcher price at 100% when the animal is available for butchering,
    /// otherwise the offspring price scaled by GetPricePercentageForNormal, each rounded up, plus
    /// the inventory's wealth value.
    /// </summary>
    public int GetWealthValue()
    {
        int valueFromEntityPersonalMarketValue = 0;
        if (AvailableForButchering())
        {
            valueFromEntityPersonalMarketValue += Mathf.CeilToInt(GetPricePercentageForButcherable() * MarketManager.instance.GetButcherableMarketPrice(animalName));
        }
        else
        {
            valueFromEntityPersonalMarketValue += Mathf.CeilToInt(GetPricePercentageForNormal() * MarketManager.instance.GetOffspringMarketPrice(animalName));
        }

        valueFromEntityPersonalMarketValue += AIAgent.inventory.GetWealthValue();
        return valueFromEntityPersonalMarketValue;
    }

    public void MarkInaccessible()
    {

    }

    public bool IsMarkedInaccessible(uint worldTime)
    {
        return false;
    }

    public bool TriggersNotificationNotReached()
    {
        return false;
    }

    public float GetPricePercentageForButcherable()
    {
        return 1f;
    }

    /// <summary>
    /// The price falls linearly with age from 100% at birth to animalAgePriceSellPercentage when
    /// the butcher-only age is reached, then stays there; pregnancy multiplies it by
    /// animalPregnantPricePercentage. With a floor of 0.4 and 60 days to that age, a 30-day animal
    /// gets 1 - 0.6 * 0.5 = 0.7.
    /// </summary>
    public float GetPricePercentageForNormal()
    {
        uint daysNeededForAdult = WorldTime.GetSeasonLengthInDays() * animalAsset.ageOnlySoldForButcheringInSeasons;
        return Mathf.Clamp(1 - (1 - AnimalManager.instance.animalData.animalAgePriceSellPercentage) * ((float)GetAgeInDays() / daysNeededForAdult), AnimalManager.instance.animalData.animalAgePriceSellPercentage, 1f) * (IsPregnant() ? AnimalManager.instance.animalData.animalPregnantPricePercentage : 1f);
    }

    /// <summary>
    /// Egg layers never count as pregnant even when isFertalized is set; for them the egg countdown
    /// applies instead.
    /// </summary>
    public bool IsPregnant()
    {
        return !animalAsset.layEggs && isFertalized;
    }

    /// <summary>
    /// Sums the tolerance shifts of every equipped item and, when the occupied targetable is a
    /// Structure, its occupied-tolerance change; the minute tick adds the result to the asset's min
    /// and max tolerance.
    /// </summary>
    private Vector2 GetTemperatureToleranceChangeByEquipmentAndOccupation()
    {
        Vector2 totalEquipmentTemperatureToleranceChange = Vector3.zero;
        foreach (var kvp in baseAnimal.equipments)
        {
            if(kvp.Value != null)
            {
                totalEquipmentTemperatureToleranceChange += kvp.Value.GetTemperatureToleranceChange();
            }
        }

        Vector2 totalOccupationStructureTemperatureToleranceChange = Vector3.zero;

        if(AIAgent.occupiedTargetable != null)
        {
            Structure occupiedStructure = AIAgent.occupiedTargetable as Structure;
            if(occupiedStructure != null)
            {
                totalOccupationStructureTemperatureToleranceChange += occupiedStructure.GetStructureAsset().occupiedTemperatureToleranceChange;
            }
        }

        return totalEquipmentTemperatureToleranceChange + totalOccupationStructureTemperatureToleranceChange;
    }

    /// <summary>
    /// Moves the grid entry only when the coarse cell changes, removing before adding so the animal
    /// stays in exactly one cell; with a factor of 8, a step from (15, 4) to (16, 4) moves it from
    /// cell (1, 0) to (2, 0).
    /// </summary>
    private void UpdateLowResMapMinuteTick()
    {
        Vector3Int posInGrid = AIAgent.GetPosInGrid();
        int gridScale = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        Vector3Int lowResCellID = posInGrid / gridScale;

        if(lowResCellID != lastLowResCellID)
        {
            if (animalAsset.carnivore)
            {
                WorldManager.instance.carnivoreGrid.RemoveFromCell(this, lastLowResCellID);
                WorldManager.instance.carnivoreGrid.AddToCell(this, lowResCellID);
            }
            else
            {
                WorldManager.instance.herbivoreGrid.RemoveFromCell(this, lastLowResCellID);
                WorldManager.instance.herbivoreGrid.AddToCell(this, lowResCellID);
            }
            lastLowResCellID = lowResCellID;
        }
    }

    public Vector3Int GetLowResCellID()
    {
        return lastLowResCellID;
    }

    /// <summary>
    /// Ignored while the agent is shutting down. Positive damage applies combat debuffs, damage and
    /// the hit sound; any hit, zero damage included, updates the dealer records and plays the hit
    /// animation. Only hunting-profession organisations become
    /// latestOwnerDamageDealerActiveOrganization, which decides who owns the corpse of an animal
    /// without an organisation.
    /// </summary>
    public void OnHit(AIAgent dealer, float damage)
    {
        if (AIAgent.IsShuttingDown())
        {
            return;
        }
        // The running hit animation is stopped before the new one starts, so each hit restarts it.
        visualAnimal.StopHitAnimation();

        if (damage > 0)
        {
            DebuffManager.instance.TryApplyCombatDebuffs(AIAgent, dealer, damage);
            AIAgent.ReceiveDamage(damage, AIAgentDamageType.Fight);
            PlayTakeDamageSound();
        }
        ActiveNPC dealerNPC = dealer.AIAgentType as ActiveNPC;
        if (dealerNPC != null)
        {
            latestDamageDealerActiveOrganization = dealerNPC.GetActiveOrganization();
            if(dealerNPC.GetActiveOrganization().GetFamilyProfession() == NPCProfessionName.Hunting)
            {
                latestOwnerDamageDealerActiveOrganization = dealerNPC.GetActiveOrganization();
            }
            else
            {
                latestOwnerDamageDealerActiveOrganization = null;
            }
        }
        else
        {
            latestOwnerDamageDealerActiveOrganization = null;
            latestDamageDealerActiveOrganization = null;
        }

        visualAnimal.StartHitAnimation(damage);
        AIAgent.OnHitByOtherAgent(dealer);
    }

    void PlayTakeDamageSound()
    {
        if (AIAgent.audioPlayer != null)
        {
            AIAgent.audioPlayer.PlaySFX(new SFXData(animalAsset.onHitSound));
        }
    }

    public bool IsWild()
    {
        return ActiveOrganization == null;
    }

    /// <summary>
    /// A wild animal that hunters hunt sets off a loaded trap on the cell it enters. A jump
    /// animation plays on animal-jumpable walls and on doors the animal does not open; &amp;&amp;
    /// binds tighter than || in that condition.
    /// </summary>
    public void OnWalkToNewCell(Vector3Int posInGrid)
    {
        Structure structure = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure;
        if(IsWild() && animalAsset.isHuntedByHunters && structure != null)
        {
            StructureBehavior.TrapBehavior trap = structure.GetStructureBehavior() as StructureBehavior.TrapBehavior;
            if(trap != null && trap.IsLoaded())
            {
                trap.Trigger(this);
            }
        }

        Wall wall = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].wall;
        StructureBehavior.DoorBehavior door = structure != null ? structure.GetStructureBehavior() as StructureBehavior.DoorBehavior : null;
        if (wall != null && wall.wallAsset.isAnimalJumpable || door != null && !ShouldOpenDoorOnWalking(door))
        {
            visualAnimal.StopJumpAnimation();
            visualAnimal.StartJumpAnimation();
        }
    }

    /// <summary>
    /// Only wild animals are kept from opening fence doors; owned animals open every door and wild
    /// ones every non-fence door.
    /// </summary>
    public bool ShouldOpenDoorOnWalking(StructureBehavior.DoorBehavior door)
    {
        return !door.IsFenceDoor() || !IsWild();
    }

    public bool HasOrchestrator()
    {
        return false;
    }

    public OrganizationAIOrchestrator GetOrchestrator()
    {
        return null;
    }

    public float GetFlatMeleeDamage()
    {
        return animalAsset.flatMeleeDamage;
    }

    public float GetFlatDefence()
    {
        return animalAsset.flatDefence;
    }

    /// <summary>
    /// The attack sound plays on about one melee use in ten.
    /// </summary>
    public void OnMeleeUsed()
    {
        if(Random.Range(0,10) == 0)
        {
            AIAgent.audioPlayer.PlaySFX(new SFXData(animalAsset.onAttackSound));
        }
    }

    public void OnDeflectedMelee()
    {

    }

    public void OnMeleeMissed()
    {

    }

    /// <summary>
    /// Max HP is recomputed from the current health condition debuffs.
    /// </summary>
    public void UpdateMaxHP()
    {
        AIAgent.SetMaxHP(CalculateMaxHP());
    }

    public float GetCurrentHP()
    {
        return AIAgent.HP;
    }

    public DebuffModule<AgentHealthConditionDebuffType> GetHealthConditionDebuffModule()
    {
        return worldAnimal.healthConditionDebuffModule;
    }

    public DebuffModule<AgentDebuffType> GetAgentDebuffModule()
    {
        return worldAnimal.debuffModule;
    }

    public DebuffModule<AnimalDebuffType> GetAnimalSpecificDebuffModule()
    {
        return worldAnimal.animalSpecificDebuffModule;
    }

    public int GetStrength()
    {
        return baseAnimal.STR;
    }

    public int GetDexterity()
    {
        return baseAnimal.DEX;
    }

    public IDebuffModuleOwner<AgentHealthConditionDebuffType> GetDebuffOwner()
    {
        return worldAnimal;
    }

    public void OnSuccessfulMelee()
    {

    }

    public void OnSuccessfulRanged()
    {

    }

    public void OnFainted()
    {
        worldAnimal.Unmount();
    }

    public void Unmount()
    {
        worldAnimal.Unmount();
    }

    public bool IsMounting()
    {
        return false;
    }

    public bool IsBeingMounted()
    {
        return worldAnimal.IsBeingMounted();
    }

    public bool IsMountingWithExperience()
    {
        return false;
    }

    public void OnExecutionPlanStart()
    {

    }

    public void OnExecutionPlanEnd(bool planSucceeded)
    {

    }

    /// <summary>
    /// The caller supplies position, grid cell, facing and animation frame; SetAnimationState then
    /// sets the matching state and shadow even when the state is unchanged.
    /// </summary>
    public void UpdateVisualsByMounted(Utils.FacingDirection facingDirection, AnimalAnimStates animalAnimStates, int currentKeyFrame, float currentFrameTimeCounter, Vector3Int posInGrid, Vector3 transPos)
    {
        AIAgent.posInGrid = posInGrid;
        transform.position = transPos;
        this.facingDirection = facingDirection;
        visualAnimal.animator.SetStateWithFrameAndCounter(animalAnimStates.ToString(), currentKeyFrame, currentFrameTimeCounter);
        SetAnimationState(animalAnimStates);
    }

    /// <summary>
    /// Snaps the animal to the trap's cell, interrupts its plan, immobilises it and deals 0.25
    /// fight damage, a quarter of the base 1 HP; SetReleased lifts the immobilisation.
    /// </summary>
    public void SetIsTrapped(StructureBehavior.TrapBehavior trapBehavior)
    {
        this.trapBehavior = trapBehavior;
        AIAgent.SetPositionByGrid(trapBehavior.parent.GetPosInGrid());
        AIAgent.InterruptCurrentPlan();
        AIAgent.SetImmobilized();
        PlayTakeDamageSound();
        AIAgent.ReceiveDamage(0.25f, AIAgentDamageType.Fight);
    }

    public void SetReleased()
    {
        trapBehavior = null;
        AIAgent.RemoveImmobilized();
    }

    public bool IsTacticalHunter()
    {
        return isTactical;
    }

    public void MarkAsTacticalHunter()
    {
        isTactical = true;
    }

    public void RemoveTactical()
    {
        isTactical = false;
        wasAssignedTacticalTarget = false;
    }

    public void MarkAsAssignedTacticalTarget()
    {
        wasAssignedTacticalTarget = true;
        AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.Wolf_TacticalHuntBegins));
    }

    /// <summary>
    /// The TacticalHunting debuff, which halves hunger growth in the minute tick, is added only
    /// when the animal both hunts tactically and was given a tactical target.
    /// </summary>
    public void TryAddDebuffForTacticalHuntingEating()
    {
        if(isTactical && wasAssignedTacticalTarget)
        {
            worldAnimal.animalSpecificDebuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AnimalDebuffType.TacticalHunting));
        }
    }

    /// <summary>
    /// Lifespan in days is maxAge times four seasons times daysInSeason, minus the age in days;
    /// maxAge 10 with 5-day seasons and an age of 30 days leaves 170, and the result goes negative
    /// past maxAge.
    /// </summary>
    public int GetEstimatedDaysLeft()
    {
        int daysPassed = (int)GetAgeInDays();
        return (int)GetAnimalAsset().maxAge * 4 * (int)WorldTime.daysInSeason - daysPassed;
    }

    public void SetShadowsByAgeGroup()
    {
        visualAnimal.shadow.Initialize(baseAnimal.animalAgeGroup == AnimalAgeGroup.Kid ? baseAnimal.animalAsset.shadowsYoung : baseAnimal.animalAsset.shadowsAdult);
    }

    public Vector3Int GetNotificationPosition()
    {
        return GetPosInGrid();
    }

    /// <summary>
    /// Returns null once the world animal link is cleared, which OnDestroyDBItem does at the end of
    /// teardown.
    /// </summary>
    public ISelectable GetSelectableFromTarget()
    {
        if (Exists())
        {
            return visualAnimal;
        }
        return null;
    }

    /// <summary>
    /// Keeps the back reference in step: a new world animal is linked to this instance, while null
    /// unlinks the current one, so a world animal must already be set when clearing. SetBaseAnimal
    /// and SetVisualNPC follow the same rule.
    /// </summary>
    public void SetWorldAnimal(WorldAnimal worldAnimal)
    {
        if (worldAnimal == null)
        {
            this.worldAnimal.activeAnimal = null;
        }
        else
        {
            worldAnimal.activeAnimal = this;
        }
        this.worldAnimal = worldAnimal;
    }

    public void SetBaseAnimal(BaseAnimal baseAnimal)
    {
        if (baseAnimal == null)
        {
            this.baseAnimal.activeAnimal = null;
        }
        else
        {
            baseAnimal.activeAnimal = this;
        }
        this.baseAnimal = baseAnimal;
    }

    public void SetVisualNPC(VisualAnimal visualNPC)
    {
        if(visualNPC == null)
        {
            visualAnimal.activeAnimal = null;
        }
        else
        {
            visualNPC.activeAnimal = this;
        }
        this.visualAnimal = visualNPC;
    }

    /// <summary>
    /// Keeps markedToBeKilled and WorldManager.deathMarkedAnimals in step by removing before
    /// re-adding, so calling it twice with true adds no second entry. Unmarking while the animal
    /// has no fighting target of its own makes every NPC that focuses it look for a new target. A
    /// kill mark clears a leash mark and the reverse, and each call back passes false, so the
    /// recursion stops after one step.
    /// </summary>
    public void MarkWildAnimalToBeKilled(bool val)
    {
        if (markedToBeKilled)
        {
            //Remove old cached reference
            WorldManager.instance.deathMarkedAnimals.Remove(this);
            markedToBeKilled = val;

            //If npc go after that animal because it was marked after, remove the npc reference
            if (!val && AIAgent.GetFightingTarget() == null)
            {
                List<AIAgent> opponents = new List<AIAgent>(AIAgent.GetFightersFocusedUs());
                foreach (AIAgent opponent in opponents)
                {
                    if (opponent.AIAgentType is ActiveNPC)
                    {
                        opponent.RemoveAndTryFindNewFightingTarget();
                    }
                }
            }
        }
        else
        {
            markedToBeKilled = val;
        }

        if (markedToBeKilled)
        {
            WorldManager.instance.deathMarkedAnimals.Add(this);
        }

        if (val && markedToBeLeashed)
        {
            MarkWildAnimalToBeLeashed(false);
        }
    }

    public bool IsMarkedWildAnimalToBeKilled()
    {
        return markedToBeKilled;
    }

    /// <summary>
    /// Same remove-then-add pattern, using the carnivore or herbivore list chosen by the asset.
    /// </summary>
    public void MarkWildAnimalToBeLeashed(bool val)
    {
        if (markedToBeLeashed)
        {
            if (animalAsset.carnivore)
            {
                WorldManager.instance.carnivoreLeashMarkedAnimals.Remove(this);
            }
            else
            {
                WorldManager.instance.herbivoreLeashMarkedAnimals.Remove(this);
            }
        }

        markedToBeLeashed = val;

        if (markedToBeLeashed)
        {
            if (animalAsset.carnivore)
            {
                WorldManager.instance.carnivoreLeashMarkedAnimals.Add(this);
            }
            else
            {
                WorldManager.instance.herbivoreLeashMarkedAnimals.Add(this);
            }
        }

        if (val && markedToBeKilled)
        {
            MarkWildAnimalToBeKilled(false);
        }
    }


    public bool IsMarkedWildAnimalToBeLeashed()
    {
        return markedToBeLeashed;
    }

    /// <summary>
    /// True only for a herd animal whose herd position lies outside any zone, whose herd cannot be
    /// scared away, that has failed to reach its herd position, and whose last wild leash passes
    /// WorldTime's cooldown check.
    /// </summary>
    public bool CanWildAnimalBeLeashedForRelocation(uint worldTime)
    {
        if (herd == null)
        {
            return false;
        }

        Vector3Int herdPosition = herd.herdPosition;
        if (WorldManager.instance.mapData[herdPosition.x, herdPosition.y].zone != null)
        {
            return false;
        }

        return !herd.CanScareAway() && failedMoveToHerdPosition && WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastWildLeashTimestamp, AnimalManager.instance.animalData.leashingWildAnimalCooldownSeconds);
    }

    public void MarkWildAnimalWasLeashed()
    {
        lastWildLeashTimestamp = GameManager.instance.GetWorldTime();
    }

    public void MarkedWildAnimalHuntFailed()
    {
        lastFailedMarkedHuntTimestamp = GameManager.instance.GetWorldTime();
    }

    public uint GetLastFailedMarkedHuntTimestamp()
    {
        return lastFailedMarkedHuntTimestamp;
    }

    public bool Exists()
    {
        return worldAnimal != null;
    }
    #region Procreation variables, methods
    /// <summary>
    /// For live-bearers this is pregnancy, with hoursTillBirth counting down each hour; egg layers
    /// use hoursTillNextEgg, which only counts down while an egg bed is assigned.
    /// </summary>
    public bool isFertalized = false;
    public uint hoursTillBirth;

    public uint hoursTillNextEgg;

    public BaseAnimal lastFather;
    /// <summary>
    /// Random value from 0 to 1 rolled at spawn and saved, read through
    /// GetProcreationThresholdRandomVal.
    /// </summary>
    private float procreationThresholdRandomVal;
    public float GetProcreationThresholdRandomVal()
    {
        return procreationThresholdRandomVal;
    }
    public void RollProcreationThresholdRandomVal()
    {
        procreationThresholdRandomVal = Random.Range(0, 1f);
    }
    #endregion

    private bool failedMoveToHerdPosition;

    public void ClearFailedMoveToHerdPosition()
    {
        failedMoveToHerdPosition = false;
    }

    public bool HaveFailedMoveToHerdPosition()
    {
        return failedMoveToHerdPosition;
    }


    #region equipments

    public List<ActiveNPC.EquipmentPriority> equipmentPriorities;
    public Dictionary<EquipmentName, int> equipmentPrioritiesLookup;
    public List<ActiveNPC.EquipmentPriorityCollection> equipmentPurchaseAndPriorityData;
    public bool hasBeenFullyEquipped = false;

    /// <summary>
    /// Builds the purchase groups (only horses have any: a saddle group and a horseshoe group),
    /// flattens them into one list sorted by descending priority, saddle 10 before horseshoe 5, and
    /// indexes that list by equipment name. Dictionary.Add throws on a repeated key, so each
    /// equipment may appear in only one entry.
    /// </summary>
    public void UpdateEquipmentPriorityByFamilyController()
    {
        //Define purchase preferences
        equipmentPurchaseAndPriorityData = new List<ActiveNPC.EquipmentPriorityCollection>();

        float autoRestockValue = 1.2f;
        float summativePercentage = 0f;

        if (animalName == AnimalName.Horse)
        {
            equipmentPurchaseAndPriorityData.Add(new ActiveNPC.EquipmentPriorityCollection(autoRestockValue, true, summativePercentage, new List<ActiveNPC.EquipmentPriorityData>() 
             {
                 new ActiveNPC.EquipmentPriorityData(EquipmentName.HorseSaddle, true, true, true, false, 10, false),
             }));

            equipmentPurchaseAndPriorityData.Add(new ActiveNPC.EquipmentPriorityCollection(autoRestockValue, true, summativePercentage, new List<ActiveNPC.EquipmentPriorityData>()
             {
                new ActiveNPC.EquipmentPriorityData(EquipmentName.Horseshoe, true, true, true, false, 5, false)
             }));
        }

        //Generate single list for priority
        equipmentPriorities = new List<ActiveNPC.EquipmentPriority>();
        foreach (ActiveNPC.EquipmentPriorityCollection equipmentPriorityCollection in equipmentPurchaseAndPriorityData)
        {
            foreach (ActiveNPC.EquipmentPriorityData itemData in equipmentPriorityCollection.equipmentData)
            {
                equipmentPriorities.Add(new ActiveNPC.EquipmentPriority(itemData.equipmentName, itemData.equipPriority, itemData.ignoreSeasonalEquipRequirement));
            }
        }

        // Subtracting A's priority from B's sorts higher priorities first.
        equipmentPriorities.Sort((ActiveNPC.EquipmentPriority itemA, ActiveNPC.EquipmentPriority itemB) =>
        {
            return itemB.priority - itemA.priority;
        });

        equipmentPrioritiesLookup = new Dictionary<EquipmentName, int>();
        foreach (ActiveNPC.EquipmentPriority priority in equipmentPriorities)
        {
            equipmentPrioritiesLookup.Add(priority.equipmentName, priority.priority);
        }
    }


    /// <summary>
    /// Ignores equipment whose slot is not a key of the slot dictionary. An occupied slot is
    /// salvaged through OnEquipmentLost before the new item replaces it. For horses the
    /// HorsesEquipped statistic is raised once, the first time both body and feet slots are filled.
    /// </summary>
    public void EquipEquipment(Equipment newEquipment)
    {
        EquipmentSlot slot = newEquipment.equipmentDefinition.equipmentSlot;
        if (equipments.ContainsKey(slot))
        {
            if (equipments[slot] != null)
            {
                OnEquipmentLost(slot);
            }
            equipments[slot] = newEquipment;
            AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);

            if(animalName == AnimalName.Horse && !hasBeenFullyEquipped)
            {
                if(equipments.TryGetValue(EquipmentSlot.Body, out Equipment body) && body != null)
                {
                    if (equipments.TryGetValue(EquipmentSlot.Feet, out Equipment feet) && feet != null)
                    {
                        AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.HorsesEquipped, 1);
                        hasBeenFullyEquipped = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the lost item's salvaging yield into resources, skipping missing resources and zero
    /// amounts; they go into the world animal's inventory, or to a trash pile at the animal's cell
    /// when the inventory does not take them. Visuals are refreshed only on request, as
    /// EquipEquipment refreshes them itself.
    /// </summary>
    private void OnEquipmentLost(EquipmentSlot slot, bool updateVisuals = false)
    {
        List<ResourceLinkWithAmount> yield = equipments[slot].equipmentDefinition.salvagingYield;
        List<ResourceCostTuple> salvagingCosts = new List<ResourceCostTuple>();
        for (int i = 0; i < yield.Count; i++)
        {
            if (yield[i].resource != null && yield[i].amount != 0)
            {
                salvagingCosts.Add(new ResourceCostTuple(yield[i].resource.resourceName, yield[i].amount));
            }
        }
        if (salvagingCosts.Count > 0)
        {
            if (!worldAnimal.inventory.AddResources(salvagingCosts))
            {
                EconomyManager.instance.DropTrashpile(salvagingCosts, null, GetPosInGrid(), GetActiveOrganization());
            }
        }
        AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.EquipmentLost));
        equipments[slot] = null;
        if(updateVisuals)
        {
            AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);
        }
    }

    /// <summary>
    /// Checks the one slot the named equipment belongs to and requires that exact item to be in it.
    /// </summary>
    public bool HasEquipment(EquipmentName equipmentName)
    {
        EquipmentSlot slot = EconomyManager.instance.GetEquipmentSlot(equipmentName);
        if(equipments.TryGetValue(slot, out Equipment equipment) && equipment != null && equipment.GetEquipmentName() == equipmentName)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keys are copied to an array so slots can be cleared during the loop. Each item wears by the
    /// minutes passed, and one for which PerMinuteUse returns true is removed from its slot.
    /// </summary>
    public void EquipmentOnMinuteTick(uint minutes)
    {
        foreach (EquipmentSlot slot in equipments.Keys.ToArray())
        {
            Equipment equipment = equipments[slot];
            if (equipment != null)
            {
                if (equipment.PerMinuteUse(minutes))
                {
                    AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);
                    equipments[slot] = null;
                }
            }
        }
    }

    /// <summary>
    /// Wears the named item by durabilityLossPercentage only if it is equipped; when Use returns
    /// true it is removed with a loss sound and, unlike OnEquipmentLost, yields no salvage.
    /// </summary>
    public void TryUseEquipment(EquipmentName equipmentName, float durabilityLossPercentage)
    {
        EquipmentSlot slot = EconomyManager.instance.GetEquipmentSlot(equipmentName);
        if (equipments.TryGetValue(slot, out Equipment equipment) && equipment != null && equipment.GetEquipmentName() == equipmentName)
        {
            if (equipment.Use(durabilityLossPercentage))
            {
                AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.EquipmentLost));
                AnimalManager.instance.UpdateAnimalVisuals(baseAnimal);
                equipments[slot] = null;
            }
        }
    }

    /// <summary>
    /// Sums the weight of every filled slot; empty slots add nothing.
    /// </summary>
    public int GetEquipmentTotalWeight()
    {
        int weight = 0;
        foreach (var kvp in equipments)
        {
            if(kvp.Value != null)
            {
                weight += kvp.Value.GetWeight();
            }
        }
        return weight;
    }

    public float GetEquipmentMeleeDamageBonus()
    {
        return 0;
    }

    public float GetEquipmentDefenceArmorBonus()
    {
        return 0;
    }

    public float GetEquipmentRangedDamageBonus()
    {
        return 0;
    }

    public void OnWeaponUsed(bool damageDeflected, float durabilityLossPercentage)
    {

    }

    public bool HasRangedWeaponEquipped()
    {
        return false;
    }

    public bool HasMeleeWeaponEquipped()
    {
        return false;
    }

    public bool HasAnyWeaponEquipped()
    {
        return false;
    }

    #endregion
}
