using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton manager for theatre zones. Stage and chair lists are keyed by owning zone; actor and
/// visitor sets hold only the NPCs seen since the last day tick.
/// </summary>
public class TheatreManager : MonoBehaviour, ISerializable
{
    public TheatreData theatreData;
    public static TheatreManager instance;

    /// <summary>
    /// A zone key exists here only while it has at least one stage; removing the last stage drops
    /// the key.
    /// </summary>
    public Dictionary<Zone, List<Structure>> sceneStructures;
    public Dictionary<Zone, List<Structure>> chairStructuers;
    /// <summary>
    /// HashSet, so an NPC who acts several times in one zone on the same day is counted once.
    /// </summary>
    public Dictionary<Zone, HashSet<BaseNPC>> recentActorsInZone;  // The "performing" agents
    public Dictionary<Zone, HashSet<BaseNPC>> recentVisitorsInZone;  // The "recieving" agents

    // We mark the zones currently being managed as theatre on the map here
    private List<Zone> theatreZones;

    /// <summary>
    /// Sets singleton.
    /// </summary>
    private void Awake()
    {
        // Set before any other Awake or Start can reach TheatreManager.instance; a second instance
        // would replace the first.
        instance = this;
        sceneStructures = new Dictionary<Zone, List<Structure>>();
        chairStructuers = new Dictionary<Zone, List<Structure>>();
        recentActorsInZone = new Dictionary<Zone, HashSet<BaseNPC>>();
        recentVisitorsInZone = new Dictionary<Zone, HashSet<BaseNPC>>();
        theatreZones = new List<Zone>();

    }

    /// <summary>
    /// Serializes the Theatre Manager data into instance of ISerializableItem for reference.
    /// </summary>
    /// <returns>
    /// Subclass of ISerializableItem that stores the theatre scenes, chairs, recent actors and recent visitors.
    /// </returns>
    public ISerializableItem Serialize()
    {
        TheatreManagerSaveData managerSaveData = new TheatreManagerSaveData();
        managerSaveData.sceneStructures = new List<int>();
        // Zones are not written for stages or chairs; on load each structure's owning zone is
        // looked up again, so only structure IDs are kept.
        foreach (KeyValuePair<Zone, List<Structure>> kvp in sceneStructures)
        {
            foreach (Structure structure in kvp.Value)
            {
                managerSaveData.sceneStructures.Add(structure.GetNumID());
            }
        }

        managerSaveData.chairStructuers = new List<int>();
        foreach (KeyValuePair<Zone, List<Structure>> kvp in chairStructuers)
        {
            foreach (Structure structure in kvp.Value)
            {
                managerSaveData.chairStructuers.Add(structure.GetNumID());
            }
        }

        // Written as two parallel lists, one entry per (NPC, zone) pair. An NPC seen in two zones
        // gives two entries, e.g. NPC 7 in zones 3 and 5 gives NPC [7, 7] and Zone [3, 5].
        managerSaveData.recentActorsInZoneNPC = new List<int>();
        managerSaveData.recentActorsInZoneZone = new List<int>();
        foreach (KeyValuePair<Zone, HashSet<BaseNPC>> kvp in recentActorsInZone)
        {
            int zoneID = kvp.Key.GetNumID();
            foreach (BaseNPC actorNPC in kvp.Value)
            {
                managerSaveData.recentActorsInZoneNPC.Add(actorNPC.GetNumID());
                managerSaveData.recentActorsInZoneZone.Add(zoneID);
            }
        }

        managerSaveData.recentVisitorsInZoneNPC = new List<int>();
        managerSaveData.recentVisitorsInZoneZone = new List<int>();
        foreach (KeyValuePair<Zone, HashSet<BaseNPC>> kvp in recentVisitorsInZone)
        {
            int zoneID = kvp.Key.GetNumID();
            foreach (BaseNPC actorNPC in kvp.Value)
            {
                managerSaveData.recentVisitorsInZoneNPC.Add(actorNPC.GetNumID());
                managerSaveData.recentVisitorsInZoneZone.Add(zoneID);
            }
        }

        return managerSaveData;
    }

    /// <summary>
    /// Load step for this manager; all data is restored in BindSaveData.
    /// </summary>
    /// <param name="saveData">
    /// Data used to populate this manager.
    /// </param>
    /// <returns></returns>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // Nothing loaded on this manager
        yield break;
    }

    /// <summary>
    /// Binds save data with other data on game state. Add respective references of structures and NPC's.
    /// </summary>
    /// <param name="saveData">
    /// The save data associated with the TheatreManagerSaveData.
    /// </param>
    /// <returns></returns>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        // A missing save record leaves every collection empty, as after Awake.
        if (saveData == null)
        {
            yield break;
        }
        // Throws InvalidCastException if given a save item of a different type.
        TheatreManagerSaveData managerSaveData = (TheatreManagerSaveData)saveData;

        foreach (int structureNumID in managerSaveData.sceneStructures)
        {
            // IDs that no longer resolve, or structures without an owning zone, are skipped rather
            // than failing the load.
            Structure structure = BuildManager.instance.structureDB.GetItemByID(structureNumID);
            if (structure != null)
            {
                Zone zone = structure.GetOwningZone();
                if (zone != null)
                {
                    AddTheatreSceneToTheatreZone(structure, zone);
                }
            }
        }


        foreach (int structureNumID in managerSaveData.chairStructuers)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(structureNumID);
            if (structure != null)
            {
                Zone zone = structure.GetOwningZone();
                if (zone != null)
                {
                    AddChairToTheatreZone(structure, zone);
                }
            }
        }

        // Walks both parallel lists by the same index; the zone list must be at least as long as
        // the NPC list.
        for (int i = 0; i < managerSaveData.recentActorsInZoneNPC.Count; i++)
        {
            BaseNPC actor = NPCManager.instance.baseNPCDB.GetItemByID(managerSaveData.recentActorsInZoneNPC[i]);
            Zone zone = BuildManager.instance.zoneDB.GetItemByID(managerSaveData.recentActorsInZoneZone[i]);
            if (actor != null && zone != null)
            {
                // Goes through the Mark methods so duplicates in the save data collapse into one
                // set entry.
                MarkActorPerformedOnScene(actor, zone);
            }
        }

        for (int i = 0; i < managerSaveData.recentVisitorsInZoneNPC.Count; i++)
        {
            BaseNPC actor = NPCManager.instance.baseNPCDB.GetItemByID(managerSaveData.recentVisitorsInZoneNPC[i]);
            Zone zone = BuildManager.instance.zoneDB.GetItemByID(managerSaveData.recentVisitorsInZoneZone[i]);
            if (actor != null && zone != null)
            {
                MarkVisitorAttendedTheatre(actor, zone);
            }
        }
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        // Subscribed only after loading, so the daily clear cannot wipe the restored actor and
        // visitor sets halfway through binding.
        GameManager.instance.onDayTick.AddListener(OnDayTick);
        yield return 0;
    }

    public void InitNewGameData()
    {
    }

    /// <summary>
    /// Registers a zone that was determined to be an active zone of Theatre.
    /// </summary>
    /// <param name="zone"></param>
    public void RegisterTheatreAdded(Zone zone)
    {
        // No duplicate check; registering the same zone twice lists it twice.
        theatreZones.Add(zone);
    }

    /// <summary>
    /// Unregisters a zone that was removed from the world.
    /// </summary>
    /// <param name="zon"></param>
    public void RegisterTheatreRemoved(Zone zon)
    {
        theatreZones.Remove(zon);
    }

    /// <summary>
    /// Gets a list of all active theatre zones in the world.
    /// </summary>
    /// <returns></returns>
    public List<Zone> GetTheatreZones()
    {
        // Returns the live list, so callers that change it change the manager's state.
        return theatreZones;
    }

    /// <summary>
    /// Add a theatre chair to a related theatre zone in the world.
    /// </summary>
    /// <param name="chair">Structure of type chair</param>
    /// <param name="zone">Theatre zone containing this chair</param>
    public void AddChairToTheatreZone(Structure chair, Zone zone)
    {
        if (!chairStructuers.ContainsKey(zone))
        {
            chairStructuers.Add(zone, new List<Structure>());
        }

        // A List, not a set; adding the same chair twice stores it twice and saves its ID twice.
        chairStructuers[zone].Add(chair);
    }

    /// <summary>
    /// Remove a theatre chair from a theatre zone in the world.
    /// </summary>
    /// <param name="chair">Structure of type chair</param>
    /// <param name="zone">Theatre zone that contains this chair</param>
    public void RemoveChairToTheatreZone(Structure chair, Zone zone)
    {
        if (chairStructuers.TryGetValue(zone, out var chairs))
        {
            chairs.Remove(chair);

            // Drops the empty entry so the zone key disappears once it has no chairs.
            if (chairs.Count == 0)
            {
                chairStructuers.Remove(zone);
            }
        }
    }

    /// <summary>
    /// Gets the list of all chairs in the given theatre zone.
    /// </summary>
    /// <param name="zone"></param>
    /// <returns></returns>
    public List<Structure> GetTheatreChairs(Zone zone)
    {
        if (chairStructuers.TryGetValue(zone, out var sceneChairs))
        {
            return sceneChairs;
        }
        // A new empty list for an unknown zone; adding to it does not register chairs.
        return new List<Structure>();
    }

    /// <summary>
    /// Add a theatre scene structure to a related theatre zone in the world.
    /// </summary>
    /// <param name="theatreScene">Structure of type Theatre Scene</param>
    /// <param name="zone">Theatre zone containing this scene</param>
    public void AddTheatreSceneToTheatreZone(Structure theatreScene, Zone zone)
    {
        if (!sceneStructures.ContainsKey(zone))
        {
            sceneStructures.Add(zone, new List<Structure>());
        }

        sceneStructures[zone].Add(theatreScene);
    }

    /// <summary>
    /// Remove a theatre scene from a theatre zone in the world.
    /// </summary>
    /// <param name="theatreScene">Structure of type Theatre Scene</param>
    /// <param name="zone">Theatre zone that contains this scene</param>
    public void RemoveTheatreSceneToTheatreZone(Structure theatreScene, Zone zone)
    {
        if (sceneStructures.TryGetValue(zone, out var scenes))
        {
            scenes.Remove(theatreScene);

            if (scenes.Count == 0)
            {
                sceneStructures.Remove(zone);
            }
        }
    }

    /// <summary>
    /// Gets the list of all scene in the given theatre zone.
    /// </summary>
    /// <param name="zone"></param>
    /// <returns></returns>
    public List<Structure> GetTheatreScenes(Zone zone)
    {
        if (sceneStructures.TryGetValue(zone, out var sceneScenes))
        {
            return sceneScenes;
        }
        return new List<Structure>();
    }

    /// <summary>
    /// Mark an NPC as one having recently acted in the given zone.
    /// </summary>
    /// <param name="npc"></param>
    /// <param name="zone"></param>
    public void MarkActorPerformedOnScene(BaseNPC npc, Zone zone)
    {
        if (!recentActorsInZone.ContainsKey(zone))
        {
            recentActorsInZone.Add(zone, new HashSet<BaseNPC>());
        }
        // The Contains check only skips a call; HashSet.Add already ignores duplicates.
        if (!recentActorsInZone[zone].Contains(npc))
        {
            recentActorsInZone[zone].Add(npc);
        }
    }

    /// <summary>
    /// Mark an NPC as one having visited the theatre zone.
    /// </summary>
    /// <param name="npc"></param>
    /// <param name="zone"></param>
    public void MarkVisitorAttendedTheatre(BaseNPC npc, Zone zone)
    {
        if (!recentVisitorsInZone.ContainsKey(zone))
        {
            recentVisitorsInZone.Add(zone, new HashSet<BaseNPC>());
        }
        if (!recentVisitorsInZone[zone].Contains(npc))
        {
            recentVisitorsInZone[zone].Add(npc);
        }
    }

    /// <summary>
    /// At each day tick, clears the boost lists from theatre management.
    /// </summary>
    /// <param name="day"></param>
    /// <param name="deltaDays"></param>
    private void OnDayTick(uint day, uint deltaDays)
    {
        // Clears every zone at once, whatever deltaDays is, so the counts always cover only the
        // current day.
        recentActorsInZone.Clear();
        recentVisitorsInZone.Clear();
    }


    /// <summary>
    /// Get the number of NPC's that visited the given Theatre scene, do not double count for multiple scene visits
    /// </summary>
    /// <param name="zone"></param>
    /// <returns></returns>
    public int GetRecentVisitors(Zone zone)
    {
        if (recentVisitorsInZone.TryGetValue(zone, out var visitors))
        {
            return visitors.Count;
        }
        return 0;
    }

    /// <summary>
    /// Get the average acting skill of NPC's that recently performed in the given Theatre zone
    /// </summary>
    /// <param name="zone"></param>
    /// <returns></returns>
    public float GetRecentActorAverageSkill(Zone zone)
    {
        if (recentActorsInZone.TryGetValue(zone, out var actors))
        {
            // Guards division by zero. Every code path that adds a zone key also adds an NPC, so
            // an empty set is not expected.
            if (actors.Count == 0)
            {
                return 0f;
            }
            int sumActorSkill = 0;
            foreach (BaseNPC actor in actors)
            {
                // NPCs without a world NPC add 0 but are still counted in the divisor. Example:
                // skills 4 and 6 plus one NPC without a world NPC gives 10 / 3 ≈ 3.33.
                if (actor.HasWorldNPC())
                {
                    sumActorSkill += actor.worldNPC.GetProfessionLevel(NPCProfessionName.Acting);
                }
            }
            return sumActorSkill/((float)actors.Count);
        }
        return 0f;
    }
}
