/*
 * Runs the settlement's public hearings, on which chosen NPCs bring requests to the ruler. On each
 * morning tick it first expires overdue postponed requests. On a hearing day it then rolls new
 * requests per organization into the unresolved table, and records who received one as presenters.
 * A presented request opens a dialogue and pauses the game; the player's answer resolves it,
 * neglects it, or moves it into the delayed table. Event handlers drop requests whose NPC,
 * organization or zone no longer qualifies. Saving stores numeric IDs, and loading must run
 * LoadSaveData, then BindSaveData, then AfterLoadingFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Achievements;
using UnityEngine;

public class PublicHearingManager :MonoBehaviour, ISerializable
{
    
    /// <summary>
    /// Singleton reference, overwritten by whichever instance runs Awake last.
    /// </summary>
    public static PublicHearingManager instance;
    /// <summary>
    /// Configuration asset that supplies the two hearing day indices, the walk, start and stop
    /// hours, the min/max encounter count and the delayed-encounter expiration days.
    /// </summary>
    public PublicHearingData publicHearingData;
    
    /// <summary>
    /// Every loaded definition grouped by its encounterType. Each enum value gets a list in Awake,
    /// even an empty one, so indexing by any type never misses.
    /// </summary>
    private Dictionary<PublicHearingEncounterType, List<PublicHearingEncounterDefinition>> possiblePublicHearingEncounters;
    /// <summary>
    /// Lookup by encounterName, used when a request is presented by name. Names must be unique, or
    /// Awake throws on the duplicate Add.
    /// </summary>
    public Dictionary<PublicHearingEncounterName, PublicHearingEncounterDefinition> publicHearingEncounterDict;

    
    /// <summary>
    /// Rebuilt from unresolvedEncounters' keys after each generation. It shrinks only when an NPC
    /// dies, leaves or quits its organization, so it still lists NPCs whose request was already
    /// answered.
    /// </summary>
    private HashSet<ActiveNPC> presenters; // These are the npcs that were available to make encounters at the start of the public hearing.
    /// <summary>
    /// At most one pending request per NPC for the current hearing. The table is cleared, without
    /// neglect effects, whenever a new hearing generates requests.
    /// </summary>
    private Dictionary<ActiveNPC, PublicHearingEncounter> unresolvedEncounters;
    /// <summary>
    /// Requests the player postponed. Each entry has a UI item, and all entries are neglected when
    /// an expiration day arrives.
    /// </summary>
    private Dictionary<ActiveNPC, PublicHearingEncounter> delayedEncounters;

    /// <summary>
    /// Registered hearing furniture, kept current by the Add/Remove methods below and saved as
    /// numeric IDs. The lists do not reject duplicates.
    /// </summary>
    private List<Structure> publicHearingCouncilorChairs;
    private List<Structure> publicHearingChairs;
    private List<Structure> publicHearingThrones;
    private List<Structure> publicHearingSpeakingTables;

    private void Awake() {
        instance = this;
        presenters = new HashSet<ActiveNPC>();
        unresolvedEncounters = new Dictionary<ActiveNPC, PublicHearingEncounter>();
        delayedEncounters = new Dictionary<ActiveNPC, PublicHearingEncounter>();
        publicHearingCouncilorChairs = new List<Structure>();
        publicHearingChairs = new List<Structure>();
        publicHearingThrones = new List<Structure>();
        publicHearingSpeakingTables = new List<Structure>();

        possiblePublicHearingEncounters = new Dictionary<PublicHearingEncounterType, List<PublicHearingEncounterDefinition>>();
        publicHearingEncounterDict = new Dictionary<PublicHearingEncounterName, PublicHearingEncounterDefinition>();

        // Pre-creates one list per encounter type so the grouping step below can index directly.
        foreach (PublicHearingEncounterType type in Enum.GetValues(typeof(PublicHearingEncounterType)))
        {
            possiblePublicHearingEncounters.Add(type, new List<PublicHearingEncounterDefinition>());
        }

        // Loads every definition asset under this Resources folder once at startup.
        foreach (PublicHearingEncounterDefinition encounter in Resources.LoadAll<PublicHearingEncounterDefinition>("ScriptableObjects/PublicHearingEncounters/"))
        {
            possiblePublicHearingEncounters[encounter.encounterType].Add(encounter);
            publicHearingEncounterDict.Add(encounter.encounterName, encounter);
        }
    }

    #region SaveLoad

    /// <summary>
    /// Writes NPCs and structures as numeric IDs. Encounters go into two parallel lists, NPC IDs
    /// and encounter save data, that share an index, so entry i of one belongs to entry i of the
    /// other.
    /// </summary>
    public ISerializableItem Serialize()
    {
        PublicHearingManagerSaveData _data = new PublicHearingManagerSaveData();

        _data.publicHearingChairs = new List<int>();
        foreach (Structure publicHearingChair in publicHearingChairs)
        {
            _data.publicHearingChairs.Add(publicHearingChair.GetNumID());
        }

        _data.publicHearingCouncilorChairs = new List<int>();
        foreach (Structure publicHearingCouncilorChair in publicHearingCouncilorChairs)
        {
            _data.publicHearingCouncilorChairs.Add(publicHearingCouncilorChair.GetNumID());
        }

        _data.publicHearingThrones = new List<int>();
        foreach (Structure publicHearingThrone in publicHearingThrones)
        {
            _data.publicHearingThrones.Add(publicHearingThrone.GetNumID());
        }

        _data.publicHearingSpeakingTables = new List<int>();
        foreach (Structure publicHearingSpeakingTable in publicHearingSpeakingTables)
        {
            _data.publicHearingSpeakingTables.Add(publicHearingSpeakingTable.GetNumID());
        }

        _data.presenters = new List<int>();
        foreach (ActiveNPC presenter in presenters)
        {
            _data.presenters.Add(presenter.GetNumID());
        }
        
        _data.unresolvedEncountersNPCs = new List<int>();
        _data.unresolvedEncountersData = new List<PublicHearingEncounterSaveData>();
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in unresolvedEncounters)
        {
            _data.unresolvedEncountersNPCs.Add(keyValuePair.Key.GetNumID());
            // The cast assumes PublicHearingEncounter.Serialize returns a
            // PublicHearingEncounterSaveData.
            _data.unresolvedEncountersData.Add((PublicHearingEncounterSaveData) keyValuePair.Value.Serialize());
        }

        _data.delayedEncountersNPCs = new List<int>();
        _data.delayedEncountersData = new List<PublicHearingEncounterSaveData>();
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in delayedEncounters)
        {
            _data.delayedEncountersNPCs.Add(keyValuePair.Key.GetNumID());
            _data.delayedEncountersData.Add((PublicHearingEncounterSaveData) keyValuePair.Value.Serialize());
        }

        return _data;
    }

    /// <summary>
    /// Hold encounters between LoadSaveData and BindSaveData, keyed by NPC numeric ID, because NPC
    /// objects cannot be resolved until binding. BindSaveData sets both to null after use.
    /// </summary>
    private Dictionary<int,PublicHearingEncounter> unresolvedEncountersLoadedTemp = new Dictionary<int, PublicHearingEncounter>();
    private Dictionary<int,PublicHearingEncounter> delayedEncountersLoadedTemp = new Dictionary<int, PublicHearingEncounter>();
    
    /// <summary>
    /// First load phase. It rebuilds encounter objects from the parallel lists without touching
    /// NPCs or structures. A null save leaves everything untouched, and a repeated NPC ID throws on
    /// the dictionary Add.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        if (saveData == null)
        {
            yield break;
        }
        PublicHearingManagerSaveData saveDataT = (PublicHearingManagerSaveData) saveData;

        for (int i = 0; i < saveDataT.unresolvedEncountersNPCs.Count; i++)
        {
            PublicHearingEncounter encounter = new PublicHearingEncounter();
            // Only the first step of the encounter's own loader runs, because MoveNext is called
            // once.
            encounter.LoadSaveData(saveDataT.unresolvedEncountersData[i]).MoveNext();
            unresolvedEncountersLoadedTemp.Add(saveDataT.unresolvedEncountersNPCs[i],encounter);
        }
        // Each yield splits the work across frames for the loading coroutine that drives this
        // method.
        yield return 0;
        
        for (int i = 0; i < saveDataT.delayedEncountersNPCs.Count; i++)
        {
            PublicHearingEncounter encounter = new PublicHearingEncounter();
            encounter.LoadSaveData(saveDataT.delayedEncountersData[i]).MoveNext();
            delayedEncountersLoadedTemp.Add(saveDataT.delayedEncountersNPCs[i],encounter);
        }
        yield return 0;
    }

    

    /// <summary>
    /// Second load phase. It resolves saved IDs through the structure and NPC databases and
    /// silently skips any ID that no longer resolves. It needs LoadSaveData to have filled the
    /// temporary dictionaries first; otherwise the lookups below throw.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        if (saveData == null)
        {
            yield break;
        }
        PublicHearingManagerSaveData saveDataT = (PublicHearingManagerSaveData) saveData;

        foreach (int publicHearingChair in saveDataT.publicHearingChairs)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(publicHearingChair);
            if (structure != null)
            {
                publicHearingChairs.Add(structure);
            }
        }
        yield return 0;
        foreach (int publicHearingCouncilorChair in saveDataT.publicHearingCouncilorChairs)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(publicHearingCouncilorChair);
            if (structure != null)
            {
                publicHearingCouncilorChairs.Add(structure);
            }
        }
        yield return 0;
        foreach (int publicHearingThrone in saveDataT.publicHearingThrones)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(publicHearingThrone);
            if (structure != null)
            {
                publicHearingThrones.Add(structure);
            }
        }

        yield return 0;
        foreach (int publicHearingSpeakingTable in saveDataT.publicHearingSpeakingTables)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(publicHearingSpeakingTable);
            if (structure != null)
            {
                publicHearingSpeakingTables.Add(structure);
            }
        }

        yield return 0;
        
        foreach (int presenterNumID in saveDataT.presenters)
        {
            ActiveNPC presenter = NPCManager.instance.activeNPCDB.GetItemByID(presenterNumID);
            if (presenter != null)
            {
                presenters.Add(presenter);
            }
        }

        yield return 0;
        
        for (int i = 0; i < saveDataT.unresolvedEncountersNPCs.Count; i++)
        {
            ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(saveDataT.unresolvedEncountersNPCs[i]);
            // The encounter is fetched and bound even when the NPC lookup fails. It is only added
            // to the live table when the NPC exists.
            PublicHearingEncounter encounter = unresolvedEncountersLoadedTemp[saveDataT.unresolvedEncountersNPCs[i]];
            encounter.BindSaveData(saveDataT.unresolvedEncountersData[i]).MoveNext();
            if (npc != null)
            {
                unresolvedEncounters.Add(npc, encounter);
            }
        }

        // After this, a second BindSaveData or LoadSaveData call on this instance would
        // dereference null.
        unresolvedEncountersLoadedTemp = null;
        yield return 0;
        
        for (int i = 0; i < saveDataT.delayedEncountersNPCs.Count; i++)
        {
            ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(saveDataT.delayedEncountersNPCs[i]);
            PublicHearingEncounter encounter = delayedEncountersLoadedTemp[saveDataT.delayedEncountersNPCs[i]];
            encounter.BindSaveData(saveDataT.delayedEncountersData[i]).MoveNext();
            if (npc != null)
            {
                delayedEncounters.Add(npc, encounter);
            }
        }
        delayedEncountersLoadedTemp = null;
        yield return 0;
    }

    /// <summary>
    /// Final load phase. It lets each encounter finish loading, then recreates the UI items for
    /// delayed encounters, because those items are not saved. It also subscribes the handlers that
    /// drive hearings and cleanup; they are registered only here.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in unresolvedEncounters)
        {
            keyValuePair.Value.AfterLoadingFinished().MoveNext();
        }
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in delayedEncounters)
        {
            keyValuePair.Value.AfterLoadingFinished().MoveNext();
            UIManager.instance.CreateDelayedEncounterItem(keyValuePair.Key,keyValuePair.Value);
        }
        
        // Morning ticks drive expiration and generation of requests. See OnMorningTick.
        GameManager.instance.onMorningStartTick.AddListener(OnMorningTick);
        NPCManager.instance.OnActiveNPCDeathWithFamily.AddListener(OnActiveNPCDeathWithFamily);
        NPCManager.instance.OnActiveNPCLeftMap.AddListener(OnActiveNPCLeftMap);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.AddListener(OnActiveOrganizationMemberRemoved);
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnOrganizationOwnerChanged);
        BuildManager.instance.zoneRemovedEvent.AddListener(OnZoneRemovedEvent);
        yield return 0;
    }

    #endregion

    public void InitNewGameData()
    {
    }

    /// <summary>
    /// Death, leaving the map and leaving an organization all end an NPC's requests the same way.
    /// </summary>
    private void OnActiveNPCDeathWithFamily(ActiveNPC activeNpc, AIAgentDamageType deathType)
    {
        TryRemoveRequests(activeNpc);
    }

    private void OnActiveNPCLeftMap(ActiveNPC activeNpc)
    {
        TryRemoveRequests(activeNpc);
    }
    private void OnActiveOrganizationMemberRemoved(ActiveOrganization organization, ActiveNPC activeNpc)
    {
        TryRemoveRequests(activeNpc);
    }

    /// <summary>
    /// Clears every trace of an NPC. A postponed request of theirs is neglected first, so its
    /// neglect consequences still apply; an unresolved one is just dropped. Other NPCs' requests
    /// whose context data points at this NPC are also dropped, without neglect effects.
    /// </summary>
    private void TryRemoveRequests(ActiveNPC activeNpc)
    {
        if (delayedEncounters.TryGetValue(activeNpc, out PublicHearingEncounter encounter))
        {
            encounter.publicHearingEncounterDefinition.TriggerNeglectEncounter(activeNpc,encounter.activeOrganization,encounter.publicHearingEncounterContextData);
        }
        presenters.Remove(activeNpc);
        unresolvedEncounters.Remove(activeNpc);
        RemoveDelayedEncounter(activeNpc);

        // Matching keys are collected first and removed afterwards, since a Dictionary cannot be
        // modified while it is enumerated.
        foreach (ActiveNPC actor in RemoveEncounterByRemovedNPCContext(unresolvedEncounters,activeNpc))
        {
            unresolvedEncounters.Remove(actor);
        }
        foreach (ActiveNPC actor in RemoveEncounterByRemovedNPCContext(delayedEncounters,activeNpc))
        {
            RemoveDelayedEncounter(actor);
        }
    }
    /// <summary>
    /// Returns the presenters whose encounter context names this NPC. Encounters without context
    /// data never match, because of the null-conditional access.
    /// </summary>
    private HashSet<ActiveNPC> RemoveEncounterByRemovedNPCContext(Dictionary<ActiveNPC, PublicHearingEncounter> encounters, ActiveNPC checkNPC)
    {
        HashSet<ActiveNPC> removedNPCs = new HashSet<ActiveNPC>();
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in encounters)
        {
            if (keyValuePair.Value.publicHearingEncounterContextData?.activeNPC == checkNPC)
            {
                removedNPCs.Add(keyValuePair.Key);
            }
        }

        return removedNPCs;
    }
    /// <summary>
    /// Matches encounters whose context has a worldOrganization collection that contains the given
    /// organization. Missing context or a missing collection counts as no match.
    /// </summary>
    private HashSet<ActiveNPC> RemoveEncounterByRemovedNPCContext(Dictionary<ActiveNPC, PublicHearingEncounter> encounters, WorldOrganization checkOrganization)
    {
        HashSet<ActiveNPC> removedNPCs = new HashSet<ActiveNPC>();
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in encounters)
        {
            if (keyValuePair.Value.publicHearingEncounterContextData != null && keyValuePair.Value.publicHearingEncounterContextData.worldOrganization != null && keyValuePair.Value.publicHearingEncounterContextData.worldOrganization.Contains(checkOrganization))
            {
                removedNPCs.Add(keyValuePair.Key);
            }
        }

        return removedNPCs;
    }
    /// <summary>
    /// Matches encounters whose context zone is the given zone. Encounters with no context data
    /// yield null, which differs from any non-null zone.
    /// </summary>
    private HashSet<ActiveNPC> RemoveEncounterByRemovedNPCContext(Dictionary<ActiveNPC, PublicHearingEncounter> encounters, Zone checkZone)
    {
        HashSet<ActiveNPC> removedNPCs = new HashSet<ActiveNPC>();
        foreach (KeyValuePair<ActiveNPC,PublicHearingEncounter> keyValuePair in encounters)
        {
            if (keyValuePair.Value.publicHearingEncounterContextData?.zone == checkZone)
            {
                removedNPCs.Add(keyValuePair.Key);
            }
        }

        return removedNPCs;
    }
    /// <summary>
    /// No-op for an NPC without a delayed encounter. Otherwise the UI item is removed together with
    /// the entry, so the two stay in step.
    /// </summary>
    private void RemoveDelayedEncounter(ActiveNPC npc)
    {
        if (delayedEncounters.ContainsKey(npc))
        {
            UIManager.instance.RemoveDelayedEncounterItem(npc);
            delayedEncounters.Remove(npc);
        }
    }
    
    /// <summary>
    /// Only a move away from Settlement ownership invalidates requests tied to that organization.
    /// Requests are dropped without neglect effects.
    /// </summary>
    private void OnOrganizationOwnerChanged(WorldOrganization organization)
    {
        if (organization.GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            foreach (ActiveNPC actor in RemoveEncounterByRemovedNPCContext(unresolvedEncounters,organization))
            {
                unresolvedEncounters.Remove(actor);
            }
            foreach (ActiveNPC actor in RemoveEncounterByRemovedNPCContext(delayedEncounters,organization))
            {
                RemoveDelayedEncounter(actor);
            }
        }
    }

    /// <summary>
    /// Drops every unresolved or delayed request whose context refers to the removed zone.
    /// </summary>
    private void OnZoneRemovedEvent(Zone zone)
    {
        foreach (ActiveNPC actor in RemoveEncounterByRemovedNPCContext(unresolvedEncounters,zone))
        {
            unresolvedEncounters.Remove(actor);
        }
        foreach (ActiveNPC actor in RemoveEncounterByRemovedNPCContext(delayedEncounters,zone))
        {
            RemoveDelayedEncounter(actor);
        }
    }
    
    /// <summary>
    /// Expiration runs before generation. This way a day that is both an expiry day and a hearing
    /// day neglects old postponed requests before new ones are rolled.
    /// </summary>
    private void OnMorningTick(uint day, uint deltaDays)
    {
        TryRemoveExpiredEncounters(day);
        if (IsPublicHearingDay())
        {
            CreatePublicHearingEncounters();
        }
    }

    /// <summary>
    /// A season has two hearing days, given as day-of-season indices in the configuration.
    /// </summary>
    public bool IsPublicHearingDay()
    {
        uint todaySeasonIndex = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        return publicHearingData.publicHearingDayOneIndex == todaySeasonIndex || publicHearingData.publicHearingDayTwoIndex == todaySeasonIndex;
    }

    /// <summary>
    /// Both the Ruler and the Master of Affairs must exist for a hearing to run.
    /// </summary>
    private bool HasPersonalForPublicHearing()
    {
        // Public hearing can only start when these are present
        return ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.Ruler) && ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfAffairs);
    }
    public bool IsPublicHearingImportantPerson(ActiveNPC npc)
    {
        return npc.baseNPC.GetImportantPersonType() == ImportantPersonType.Ruler || npc.baseNPC.GetImportantPersonType() == ImportantPersonType.MasterOfAffairs;
    }

    public bool HasStructuresForPublicHearing()
    {
        // Public hearing can only start when atleast one throne and speaking table are placed
        return publicHearingThrones.Count > 0 && publicHearingSpeakingTables.Count > 0;
    }

    /// <summary>
    /// Counts days to the next hearing day, assuming day one's index is lower than day two's. With
    /// indices 3 and 10 in a 28-day season: today 2 gives 1, today 5 gives 5, and today 12 wraps to
    /// the next season's day one, 3 + 28 - 12 = 19. On a hearing day the result is 0.
    /// </summary>
    public int GetDaysUntilPublicHearing()
    {
        int todaySeasonIndex = (int) WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        if (todaySeasonIndex <= publicHearingData.publicHearingDayOneIndex)
        {
            return publicHearingData.publicHearingDayOneIndex - todaySeasonIndex;
        }
        if (todaySeasonIndex <= publicHearingData.publicHearingDayTwoIndex)
        {
            return publicHearingData.publicHearingDayTwoIndex - todaySeasonIndex;
        }
        return publicHearingData.publicHearingDayOneIndex + (int) WorldTime.daysInSeason - todaySeasonIndex;
    }

    /// <summary>
    /// Same conditions as PublicHearingShouldBeActive, but the window opens at the earlier walk
    /// hour so participants can travel. Both windows end before the stop hour.
    /// </summary>
    public bool ShouldPrepareForPublicHearing()
    {
        uint hour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        return IsPublicHearingDay() && HasPersonalForPublicHearing() && HasStructuresForPublicHearing() && hour >= publicHearingData.publicHearingStartWalkHour && hour < publicHearingData.publicHearingStopHour;
    }

    public bool PublicHearingShouldBeActive()
    {
        uint hour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        return IsPublicHearingDay() && HasPersonalForPublicHearing() && HasStructuresForPublicHearing() && hour >= publicHearingData.publicHearingStartHour && hour < publicHearingData.publicHearingStopHour;
    }

    /// <summary>
    /// Builds candidates per organization as a map from definition to the NPCs who rolled it.
    /// Prioritized definitions are assigned first, then a capped random draw adds the rest. Any
    /// unresolved requests from the previous hearing are discarded here, without neglect effects.
    /// </summary>
    private void CreatePublicHearingEncounters()
    {
        // Get encounters available for heads of organizations
        List<PublicHearingEncounterDefinition> universalPublicHearings = possiblePublicHearingEncounters[PublicHearingEncounterType.Organization];
        
        // Get encounters available for individual members
        List<PublicHearingEncounterDefinition> familyPublicHearings = possiblePublicHearingEncounters[PublicHearingEncounterType.Personal];

        // Organization -> (definition -> NPCs that rolled it). This candidate pool is consumed
        // destructively by RandomizeEncounters.
        Dictionary<ActiveOrganization, Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>>> encountersPerOrganization = new Dictionary<ActiveOrganization, Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>>>();

        foreach (ActiveOrganization organization in NPCManager.instance.activeOrganizationDB.GetAllItems())
        {
            // Only family businesses owned by the settlement present encounters
            if (organization.baseOrganization.GetOrganizationType() != OrganizationType.FamilyBusiness || organization.worldOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement) continue;
            
            Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>> encounterDict = new Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>>();
            
            // Make encounters for family business
            ActiveNPC head = organization.GetActiveHeadOfOrganization();
            if (head != null)
            {
                // The head rolls Organization-type definitions. Every active member then rolls
                // Personal ones, so an NPC can end up listed under several definitions.
                AddEncounterForNPC(encounterDict,universalPublicHearings,head,organization);
            }

            foreach (ActiveNPC member in organization.GetActiveMembers())
            {
                AddEncounterForNPC(encounterDict,familyPublicHearings,member,organization);
            }
            
            encountersPerOrganization.Add(organization, encounterDict);
        }
        {
            // Then we deal with the ruling organization
            Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>> encounterDict = new Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>>();
            ActiveOrganization rulingOrganization = PlayerManager.instance.GetActiveRulingOrganization();
            foreach (ActiveNPC member in rulingOrganization.GetActiveMembers())
            {
                // Only servants and military of the ruling organization, except the master of affairs, can present personal encounters
                if (member.baseNPC.IsServant() || member.baseNPC.IsMilitary())
                {
                    if (member.baseNPC.GetImportantPersonType() != ImportantPersonType.MasterOfAffairs)
                    {
                        AddEncounterForNPC(encounterDict, familyPublicHearings, member, rulingOrganization);
                    }
                }
            }
            encountersPerOrganization.Add(rulingOrganization, encounterDict);

            // Clearing happens only after every roll is done, right before assignment begins.
            unresolvedEncounters.Clear();
            // Shared by both assignment passes, so that no NPC receives more than one request.
            HashSet<ActiveNPC> apparedNPCs = new HashSet<ActiveNPC>();
            
            RollNonUniquePrioritizedEncounters(encountersPerOrganization, apparedNPCs);
            
            RandomizeEncounters(encountersPerOrganization,apparedNPCs);
            
            // Presenters become exactly the NPCs that received a request this time.
            presenters = new HashSet<ActiveNPC>(unresolvedEncounters.Keys);
        }
    }
    /// <summary>
    /// Each definition is rolled independently for this NPC. The chance is the base request
    /// probability minus the NPC-specific reduction. CanRequestEncounter is evaluated only when the
    /// roll succeeds, because of short-circuit &amp;&amp;.
    /// </summary>
    private void AddEncounterForNPC(Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>> organizationEncounterDict, List<PublicHearingEncounterDefinition> hearingEncounters, ActiveNPC npc, ActiveOrganization organization)
    {
        foreach (PublicHearingEncounterDefinition hearingEncounter in hearingEncounters)
        {
            if (MathUtils.RollChance(hearingEncounter.requestProbability - hearingEncounter.GetRequestProbabilityReduction(npc)) && hearingEncounter.CanRequestEncounter(npc,organization))
            {
                if (!organizationEncounterDict.ContainsKey(hearingEncounter))
                {
                    organizationEncounterDict.Add(hearingEncounter,new List<ActiveNPC>());
                }
                organizationEncounterDict[hearingEncounter].Add(npc);
            }
        }
    }

    /// <summary>
    /// Gives every NPC that rolled at least one prioritized definition exactly one of them, chosen
    /// uniformly. This holds regardless of organization, and these requests do not count toward the
    /// encounter cap in RandomizeEncounters. Example: an NPC listed under two prioritized
    /// definitions gets each with probability 1/2.
    /// </summary>
    private void RollNonUniquePrioritizedEncounters(Dictionary<ActiveOrganization, Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>>> encountersPerOrganization, HashSet<ActiveNPC> apparedNPCs)
    {
        // First prepare a dictionary to guarantee even distribution of the encounters per NPC
        Dictionary<ActiveNPC, List<PublicHearingEncounterDefinition>> allNonUniquePrioritizedEncounters = new Dictionary<ActiveNPC, List<PublicHearingEncounterDefinition>>();
        foreach (KeyValuePair<ActiveOrganization,Dictionary<PublicHearingEncounterDefinition,List<ActiveNPC>>> encounter in encountersPerOrganization)
        {
            foreach (KeyValuePair<PublicHearingEncounterDefinition,List<ActiveNPC>> definition in encounter.Value)
            {
                if (definition.Key.nonUniquePrioritizedEncounter)
                {
                    foreach (ActiveNPC npc in definition.Value)
                    {
                        if (!allNonUniquePrioritizedEncounters.ContainsKey(npc))
                        {
                            allNonUniquePrioritizedEncounters.Add(npc, new List<PublicHearingEncounterDefinition>());
                        }
                        // The same definition may appear twice for one NPC if it was rolled under
                        // two organizations, which doubles its weight.
                        allNonUniquePrioritizedEncounters[npc].Add(definition.Key);
                    }
                }
            }
        }
        
        // Here we assign for each npc one encounter, at random
        foreach (KeyValuePair<ActiveNPC, List<PublicHearingEncounterDefinition>> keyValuePair in allNonUniquePrioritizedEncounters)
        {
            if (!apparedNPCs.Contains(keyValuePair.Key))
            {
                PublicHearingEncounterDefinition chosenDefinition = keyValuePair.Value[UnityEngine.Random.Range(0, keyValuePair.Value.Count)];
                unresolvedEncounters.Add(keyValuePair.Key,new PublicHearingEncounter()
                {
                    activeOrganization = keyValuePair.Key.GetActiveOrganization(),
                    publicHearingEncounterDefinition = chosenDefinition
                });
                apparedNPCs.Add(keyValuePair.Key);
            }
        }
    }
    /// <summary>
    /// Adds non-prioritized requests until a random cap is reached or no organization has
    /// candidates left. Every definition is used at most once across the whole hearing, and each
    /// NPC is used at most once. The loop always ends, because every visit to an organization
    /// either removes at least one definition from its pool or removes the organization.
    /// </summary>
    private void RandomizeEncounters(Dictionary<ActiveOrganization, Dictionary<PublicHearingEncounterDefinition, List<ActiveNPC>>> encountersPerOrganization, HashSet<ActiveNPC> apparedNPCs)
    {
        Vector2Int minMaxPublicHearingEncounter = publicHearingData.minMaxPublicHearingEncounters;
        // Random.Range with ints excludes the upper bound. For (2, 5) the cap is 2, 3 or 4; if x
        // equals y the cap is x.
        int encounterCap = UnityEngine.Random.Range(minMaxPublicHearingEncounter.x, minMaxPublicHearingEncounter.y);
        
        // We want a list here as the order of removals is the important factor here, not what ActiveOrganization is first accessed
        List<ActiveOrganization> organizations = new List<ActiveOrganization>(encountersPerOrganization.Keys);
        HashSet<PublicHearingEncounterDefinition> addedDefinitions = new HashSet<PublicHearingEncounterDefinition>();
        
        // We keep adding encounters until we reach the max amount or the organization runs out of npcs.
        int crt = 0;
        // Each outer pass is a round that visits every remaining organization once, in random
        // order. An organization gains at most one request per round, which spreads requests
        // across organizations.
        while (crt < encounterCap && organizations.Count > 0)
        {
            // Make a temp list of random organizations to increase randomness
            List<ActiveOrganization> randomOrganizations = new List<ActiveOrganization>(organizations);
            while (randomOrganizations.Count > 0 && crt < encounterCap)
            {
                // Pick a random organization from the ".Keys" dictionary to use and remove it from the pool where we pick random organizations
                int organizationIndex =  UnityEngine.Random.Range(0, randomOrganizations.Count);
                ActiveOrganization organization = randomOrganizations[organizationIndex];
                randomOrganizations.RemoveAt(organizationIndex);
                
                // Get all encounters of an organization
                List<PublicHearingEncounterDefinition> orgDefinitions = new List<PublicHearingEncounterDefinition>();
                // Iterates over a copy of the keys because definitions are removed from the same
                // dictionary inside the loop.
                foreach (PublicHearingEncounterDefinition definition in
                         new HashSet<PublicHearingEncounterDefinition>(
                             encountersPerOrganization[organization].Keys))
                {
                    // We don't want to favorize something because it was checked first, that's why we remove the organization's encounters that already exist
                    // Same goes for nonUniquePrioritizedEncounters because these NPCs don't only have these encounters and we only want these occurring when the player is actually busy with one of these events
                    // If all NPCs have opened one of these events, and the player is not busy, they will stack up in the public hearing and will make the player notice they need to action on things
                    if (addedDefinitions.Contains(definition) || definition.nonUniquePrioritizedEncounter)
                    {
                        // Removal is permanent, so later rounds do not reconsider a definition
                        // already used by another organization or handled by the prioritized pass.
                        encountersPerOrganization[organization].Remove(definition);
                    }
                    else
                    {
                        orgDefinitions.Add(definition);
                    }
                }
                
                while (orgDefinitions.Count > 0)
                {
                    int definitionIndex = UnityEngine.Random.Range(0, orgDefinitions.Count);
                    PublicHearingEncounterDefinition definition = orgDefinitions[definitionIndex];
                    orgDefinitions.RemoveAt(definitionIndex);
                    // The definition leaves the pool even when none of its NPCs remain usable, so
                    // each definition is tried at most once per organization.
                    HashSet<ActiveNPC> npcs = new HashSet<ActiveNPC>(encountersPerOrganization[organization][definition]);
                    encountersPerOrganization[organization].Remove(definition);
                    
                    // We don't want to use NPCs that are already used for encounters
                    npcs.ExceptWith(apparedNPCs);
                    
                    if (npcs.Count > 0)
                    {
                        // NPCs that have no encounter yet are left now, we pick one at random and put it in the unresolvedEncounters
                        List<ActiveNPC> npcRemovedUsedNPCs = new List<ActiveNPC>(npcs);
                        ActiveNPC npc = npcRemovedUsedNPCs[UnityEngine.Random.Range(0, npcRemovedUsedNPCs.Count)];
                        unresolvedEncounters.Add(npc,new PublicHearingEncounter()
                        {
                            activeOrganization = organization,
                            publicHearingEncounterDefinition = definition
                        });
                        crt++;
                        addedDefinitions.Add(definition);
                        apparedNPCs.Add(npc);
                        // One request per organization per round, so untried definitions stay in
                        // the pool for the next round.
                        break;
                    }
                }

                // An empty list here means this organization's pool has no candidate definitions
                // left, so it leaves the rotation.
                if (orgDefinitions.Count == 0)
                {
                    organizations.Remove(organization);
                }
            }
        }
    }
    
    /// <summary>
    /// Days a postponed request has left. Each hearing's expiry index is its day index plus the
    /// expiration days, wrapped by season length. With hearings at 3 and 10, 5 expiration days and
    /// a 28-day season, the expiry indices are 8 and 15. Today 3 or 10 gives 5, today 6 gives 8 - 6
    /// = 2, and today 12 gives 5 - (12 - 10) = 3. Before day one, the result is day two's expiry
    /// index minus today.
    /// </summary>
    public int GetDaysUntilExpiration()
    {
        int day1Stop = publicHearingData.publicHearingDayOneIndex;
        int day2Stop = publicHearingData.publicHearingDayTwoIndex;
        float totalExpirationDays = publicHearingData.delayedEncounterExpirationDays;
        long day1Expire = (publicHearingData.publicHearingDayOneIndex + publicHearingData.delayedEncounterExpirationDays) % WorldTime.daysInSeason;
        long day2Expire = (publicHearingData.publicHearingDayTwoIndex + publicHearingData.delayedEncounterExpirationDays) % WorldTime.daysInSeason;
        
        uint todaySeasonIndex = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        // Day of Hearing
        if (todaySeasonIndex == day1Stop || todaySeasonIndex == day2Stop)
        {
            return (int) totalExpirationDays;
        }
        
        // Between hearings
        if (todaySeasonIndex > day1Stop && todaySeasonIndex < day2Stop)
        {
            return (int) (day1Expire - todaySeasonIndex);
        }

        // After hearings
        if (todaySeasonIndex > day2Stop)
        {
            return (int) (totalExpirationDays - (todaySeasonIndex - day2Stop));
        }

        // Before hearings and probably unexpired
        if (todaySeasonIndex < day1Stop)
        {
            return (int) (day2Expire - todaySeasonIndex);
        }
        return (int) totalExpirationDays;
    }
    /// <summary>
    /// Remaining days as a fraction of the full expiration period. For example, 2 of 5 days gives
    /// 0.4.
    /// </summary>
    public float GetPercentageToEncounterExpiration()
    {
        return GetDaysUntilExpiration() / (float) publicHearingData.delayedEncounterExpirationDays;
    }

    /// <summary>
    /// On either expiry index, every delayed request is neglected, not only those postponed at the
    /// matching hearing. With day two at 26, 5 expiration days and a 28-day season, the expiry
    /// index is 31 % 28 = 3.
    /// </summary>
    private void TryRemoveExpiredEncounters(uint day)
    {
        long day1Expire = (publicHearingData.publicHearingDayOneIndex + publicHearingData.delayedEncounterExpirationDays) % WorldTime.daysInSeason;
        long day2Expire = (publicHearingData.publicHearingDayTwoIndex + publicHearingData.delayedEncounterExpirationDays) % WorldTime.daysInSeason;
        if (day == day1Expire || day == day2Expire)
        {
            // Iterates over a snapshot of the keys because RemoveDelayedEncounter removes entries
            // from the dictionary.
            foreach (ActiveNPC npc in delayedEncounters.Keys.ToList())
            {
                PublicHearingEncounter encounter = delayedEncounters[npc];
                encounter.publicHearingEncounterDefinition.TriggerNeglectEncounter(npc,encounter.activeOrganization,encounter.publicHearingEncounterContextData);
                RemoveDelayedEncounter(npc);
            }
            delayedEncounters.Clear();
        }
    }

    public bool RemainingEncountersExist()
    {
        return unresolvedEncounters.Count != 0;
    }

    /// <summary>
    /// True for anyone given a request at the latest hearing, even after it was answered or
    /// postponed.
    /// </summary>
    public bool HaveOrHadEncounterForPublicHearing(ActiveNPC npc)
    {
        return presenters.Contains(npc);
    }

    public bool HasUnresolvedEncounter(ActiveNPC npc)
    {
        return unresolvedEncounters.ContainsKey(npc);
    }

    /// <summary>
    /// Returns councilor chairs sorted nearest-first to the ruler, but only while the ruler
    /// occupies a throne chair structure. Otherwise the list is empty, which keeps attendees from
    /// gathering before the ruler is seated.
    /// </summary>
    public List<IAITargetable> GetCouncilerChairsForPublicHearingAttenders()
    {
        ActiveNPC ruler = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler)?.activeNPC;
        if (publicHearingCouncilorChairs.Count == 0 || ruler == null || !(ruler.AIAgent.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior && chairBehavior.IsThrone()))
        {
            return new List<IAITargetable>();
        }
            
        return AIActivity.SortTargetsByDistance(new List<IAITargetable>(publicHearingCouncilorChairs), ruler.GetPosInGrid(), 0.0f);
    }
    
    public List<IAITargetable> GetChairsForPublicHearingAttenders()
    {
        ActiveNPC ruler = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler)?.activeNPC;
        if (publicHearingChairs.Count == 0 || ruler == null || !(ruler.AIAgent.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior && chairBehavior.IsThrone()))
        {
            return new List<IAITargetable>();
        }
        
        return AIActivity.SortTargetsByDistance(new List<IAITargetable>(publicHearingChairs), ruler.GetPosInGrid(), 0.0f);
    }
    
    /// <summary>
    /// Requires the ruler to be seated on a throne, like the chair getters. If any table returns
    /// true from IsOrHasPlannedReservers for this agent, the result is null. Otherwise it is the
    /// table nearest the ruler.
    /// </summary>
    public IAITargetable GetFreeSpeakingTableForPublicHearingIssue(AIAgent AIAgent)
    {
        ActiveNPC ruler = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler)?.activeNPC;
        if (publicHearingSpeakingTables.Count == 0 || ruler == null || !(ruler.AIAgent.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior && chairBehavior.IsThrone()))
        {
            return null;
        }
        
        List<IAITargetable> orderedSpeakingTables = AIActivity.SortTargetsByDistance(new List<IAITargetable>(publicHearingSpeakingTables), ruler.GetPosInGrid(), 0.0f);
        foreach (IAITargetable orderedSpeakingTable in orderedSpeakingTables)
        {
            if (orderedSpeakingTable.IsOrHasPlannedReservers(AIAgent))
            {
                return null;
            }
        }

        return orderedSpeakingTables[0];
    }

    /// <summary>
    /// The zone is that of the throne the ruler sits on, and only when it has city hall behaviour;
    /// otherwise null. It also returns null when no attendee chairs are registered.
    /// </summary>
    public Zone GetZoneForPublicHearingAttenders()
    {
        ActiveNPC ruler = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler)?.activeNPC;
        if (publicHearingChairs.Count == 0 || ruler == null || !(ruler.AIAgent.occupiedTargetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.ChairBehavior structureBehavior && structureBehavior.IsThrone()))
        {
            return null;
        }

        Zone zone = structureBehavior.GetStructure().GetOwningZone();
        return zone != null && zone.GetZoneBehaviour() is ZoneBehaviors.CityHallBehavior ? zone : null;
    }

    /// <summary>
    /// Rechecks eligibility against the NPC's current organization at presentation time. A request
    /// that no longer qualifies is dropped silently, without neglect effects.
    /// </summary>
    public bool ValidateCanPresentIssue(ActiveNPC npc)
    {
        if (unresolvedEncounters.TryGetValue(npc, out PublicHearingEncounter encounter))
        {
            if (!encounter.publicHearingEncounterDefinition.CanRequestEncounter(npc,npc.GetActiveOrganization()))
            {
                unresolvedEncounters.Remove(npc);
                return false;
            }
            
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Presents the NPC's pending request. An NPC without one only logs an error.
    /// </summary>
    public void PresentPublicHearingIssue(ActiveNPC npc)
    {
        if (unresolvedEncounters.ContainsKey(npc))
        {
            PublicHearingEncounter encounter = unresolvedEncounters[npc];
            PresentPublicHearingIssue(npc,encounter);
        }
        else
        {
            Logger.LogAllError("NPC should present issue but it is not generated: " + npc.baseNPC.GetFullName());
        }
    }
    /// <summary>
    /// Forces a specific definition, replacing any pending request of this NPC with a fresh one. An
    /// unknown name throws KeyNotFoundException from the dictionary lookup.
    /// </summary>
    public void PresentPublicHearingIssue(ActiveNPC npc, PublicHearingEncounterName publicHearingEncounterName)
    {
        PublicHearingEncounter encounter = new PublicHearingEncounter()
        {
            activeOrganization = npc.GetActiveOrganization(),
            publicHearingEncounterDefinition = publicHearingEncounterDict[publicHearingEncounterName]
        };
        if (unresolvedEncounters.ContainsKey(npc))
        {
            unresolvedEncounters.Remove(npc);
        }
        unresolvedEncounters.Add(npc,encounter);
        PresentPublicHearingIssue(npc,encounter);
    }

    /// <summary>
    /// Outside the main menu, it generates context data before initialising the dialogue, then
    /// pauses. While in the main menu, the request goes straight to the delayed table instead.
    /// </summary>
    public void PresentPublicHearingIssue(ActiveNPC npc, PublicHearingEncounter encounter)
    {
        if (!LoadingManager.instance.IsInMainMenu())
        {
            UICityHallEncounterDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CityHallEncounter, false) as UICityHallEncounterDialogue;
            encounter.GenerateContextData(npc);
            dialogue.Init(npc,encounter);
            dialogue.Open();
            PauseGameForPresentIssue();
        }
        else
        {
            DelayEncounter(npc,encounter);
        }
    }
    /// <summary>
    /// Reopens a request without regenerating context data, so its existing context is kept.
    /// </summary>
    public void PresentPreviousPublicHearingIssue(ActiveNPC npc, PublicHearingEncounter encounter)
    {
        UICityHallEncounterDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CityHallEncounter, false) as UICityHallEncounterDialogue;
        dialogue.Init(npc,encounter);
        dialogue.Open();
        PauseGameForPresentIssue();
    }
    /// <summary>
    /// Pauses time and locks the camera and global map while the dialogue is open.
    /// UnPauseGameForPresentIssue reverses exactly these three steps.
    /// </summary>
    private void PauseGameForPresentIssue()
    {
        GameManager.instance.PauseGameFromUI(true);
        CameraManager.instance.ToggleMovement(false);
        PlayerManager.instance.ToggleGlobalMap(false);
    }

    private void UnPauseGameForPresentIssue()
    {
        GameManager.instance.PauseGameFromUI(false);
        CameraManager.instance.ToggleMovement(true);
        PlayerManager.instance.ToggleGlobalMap(true);
    }

    /// <summary>
    /// Applies the resolve effects, removes the request from both tables, unpauses and adds one to
    /// the positive-response stat. NeglectEncounter mirrors this with neglect effects and the
    /// negative stat.
    /// </summary>
    public void ResolveEncounter(ActiveNPC presenter, PublicHearingEncounter encounter)
    {
        encounter.publicHearingEncounterDefinition.TriggerResolveEncounter(presenter,encounter.activeOrganization,encounter.publicHearingEncounterContextData);
        unresolvedEncounters.Remove(presenter);
        RemoveDelayedEncounter(presenter);
        UnPauseGameForPresentIssue();
        AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.PositiveResponses, 1);
    }
    public void NeglectEncounter(ActiveNPC presenter, PublicHearingEncounter encounter)
    {
        encounter.publicHearingEncounterDefinition.TriggerNeglectEncounter(presenter,encounter.activeOrganization,encounter.publicHearingEncounterContextData);
        unresolvedEncounters.Remove(presenter);
        RemoveDelayedEncounter(presenter);
        UnPauseGameForPresentIssue();
        AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.NegativeResponses, 1);
    }
    /// <summary>
    /// Moves the request from unresolved to delayed and adds its UI item, unless the NPC already
    /// has a delayed one; in that case both tables are left as they are. The game is unpaused
    /// either way, except in the main menu.
    /// </summary>
    public void DelayEncounter(ActiveNPC presenter, PublicHearingEncounter encounter)
    {
        if (!delayedEncounters.ContainsKey(presenter))
        {
            unresolvedEncounters.Remove(presenter);
            delayedEncounters.Add(presenter,encounter);
            UIManager.instance.CreateDelayedEncounterItem(presenter,encounter);
        }
        if (!LoadingManager.instance.IsInMainMenu())
        {
            UnPauseGameForPresentIssue();
        }
    }

    /// <summary>
    /// Registration is what HasStructuresForPublicHearing and the seating getters read. Remove only
    /// takes out the first matching entry.
    /// </summary>
    public void AddPublicHearingThrone(Structure structure)
    {
        publicHearingThrones.Add(structure);
    }

    public void RemovePublicHearingThrone(Structure structure)
    {
        publicHearingThrones.Remove(structure);
    }

    public void AddPublicHearingChair(Structure structure)
    {
        publicHearingChairs.Add(structure);
    }

    public void RemovePublicHearingChair(Structure structure)
    {
        publicHearingChairs.Remove(structure);
    }

    public void AddPublicHearingCouncilorChair(Structure structure)
    {
        publicHearingCouncilorChairs.Add(structure);
    }

    public void RemovePublicHearingCouncilorChair(Structure structure)
    {
        publicHearingCouncilorChairs.Remove(structure);
    }
    
    public void AddPublicHearingSpeakingTable(Structure structure)
    {
        publicHearingSpeakingTables.Add(structure);
    }

    public void RemovePublicHearingSpeakingTable(Structure structure)
    {
        publicHearingSpeakingTables.Remove(structure);
    }

    /// <summary>
    /// Six important-person types sit on councilor chairs; anyone else, including non-important
    /// NPCs, returns false. The set is rebuilt on every call.
    /// </summary>
    public bool UsesCouncilerChair(ActiveNPC npc)
    {
        if (!npc.baseNPC.IsImportantPerson())
        {
            return false;
        }
        ImportantPersonType importantPersonType = npc.baseNPC.GetImportantPersonType();
        // Hardcoded list of important persons that sit on councilor chairs
        HashSet<ImportantPersonType> councilorTypes = new HashSet<ImportantPersonType>();
        councilorTypes.Add(ImportantPersonType.Bishop);
        councilorTypes.Add(ImportantPersonType.Minister);
        councilorTypes.Add(ImportantPersonType.MasterOfCoin);
        councilorTypes.Add(ImportantPersonType.MasterOfLaw);
        councilorTypes.Add(ImportantPersonType.Marshal);
        councilorTypes.Add(ImportantPersonType.RulerPartner);
        return councilorTypes.Contains(importantPersonType);
    }
}
