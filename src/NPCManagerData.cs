/*
 * Holds the data types that NPCManager saves, queues and raises events with, plus ProfessionGroup,
 * a score-ordered queue that decides which profession comes next. AgentDelayedSpawnData stores
 * queued agents as IDs when saving and turns them back into database items in BindSaveData,
 * dropping any ID that no longer resolves. ProfessionGroup keeps its professions sorted by
 * descending score. Each pop takes the top entry, raises the rest by a fixed step and reinserts
 * the popped profession with a new random score from its tier's range. Only the stack's names and
 * scores are saved; the definitions are supplied again by whoever rebuilds the group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Serializable mirror of AgentDelayedSpawnData with agents reduced to their IDs.
/// </summary>
[Serializable]
public class AgentDelayedSpawnDataSaveData : ISerializableItem
{
    public List<string> remainingNPCsIDs;
    public Vector3Int spawnPosition;
    public int minuteTimerToNextSpawn;
}
/// <summary>
/// One queued group of agents entering the map: the agents still waiting, the cell they enter at
/// and the minutes until the next one appears.
/// </summary>
public class AgentDelayedSpawnData : ISerializable
{
    public List<IDBItem> remainingAgents;
    public Vector3Int spawnPosition;
    public int minuteTimerToNextSpawn;

    public AgentDelayedSpawnData()
    {
        remainingAgents = new List<IDBItem>();
    }

    /// <summary>
    /// Stores the ID of each remaining agent, NPC or animal, in queue order.
    /// </summary>
    public ISerializableItem Serialize()
    {
        AgentDelayedSpawnDataSaveData saveData = new();

        saveData.remainingNPCsIDs = new List<string>(remainingAgents.Count);
        foreach (IDBItem npc in remainingAgents)
        {
            saveData.remainingNPCsIDs.Add(npc.GetID());
        }

        saveData.spawnPosition = spawnPosition;
        saveData.minuteTimerToNextSpawn = minuteTimerToNextSpawn;

        return saveData;
    }

    /// <summary>
    /// Restores only position and timer; the agent list stays empty until BindSaveData, when every
    /// database item exists.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        AgentDelayedSpawnDataSaveData data = (AgentDelayedSpawnDataSaveData)saveData;

        spawnPosition = data.spawnPosition;
        minuteTimerToNextSpawn = data.minuteTimerToNextSpawn;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        AgentDelayedSpawnDataSaveData data = (AgentDelayedSpawnDataSaveData)saveData;

        foreach (string npcID in data.remainingNPCsIDs)
        {
            // An ID that no longer resolves is skipped, so the restored queue can be shorter than
            // the saved one.
            IDBItem npc = Utils.GetDBItemByID(npcID);
            if(npc != null)
            {
                remainingAgents.Add(npc);
            }
        }

        yield break;
    }
    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
}

/// <summary>
/// Concrete UnityEvent subclasses, one per payload, used for NPCManager's events and listened to by
/// other managers.
/// </summary>
public class OnActiveNPCChange : UnityEvent<ActiveNPC> { }

public class OnWorldNPCChange : UnityEvent<WorldNPC> { }

public class OnActiveNPCChangeWithDamage : UnityEvent<ActiveNPC, AIAgentDamageType> { }

public class OnWorldNPCChangeWithDamage : UnityEvent<WorldNPC, AIAgentDamageType> { }

public class OnWorldOrganizationChange : UnityEvent<WorldOrganization> { }

public class OnBaseOrganizationChange : UnityEvent<BaseOrganization> { }

public class OnActiveOrganizationChange : UnityEvent<ActiveOrganization> { }

public class OnActiveOrganizationWithActiveNPCChange : UnityEvent<ActiveOrganization, ActiveNPC> { }

public class OnWorldOrganizationWithWorldNPCChange : UnityEvent<WorldOrganization, WorldNPC> { }

public class OnWorkGroupChange : UnityEvent<WorkGroup> { }

public class OnSkillAddedToNPC : UnityEvent<WorldNPC, Skills.SkillName> { }

public class OnOrganizationControllerChange : UnityEvent<ActiveOrganization, OrganizationOwner, OrganizationOwner> { }

[Serializable]
public class NPCManagerSaveData : ISerializableItem
{
    public WeakReferenceDBSaveData<BaseNPCSaveData> baseNPCDB;
    public ObjectDBSaveData<WorldNPCSaveData> worldNPCDB;
    public ObjectDBSaveData<ActiveNPCSaveData> activeNPCDB;

    public WeakReferenceDBSaveData<BaseOrganizationSaveData> baseOrganizationDB;
    public ObjectDBSaveData<WorldOrganizationSaveData> worldOrganizationDB;
    public ObjectDBSaveData<OrganizationSaveData> organizationDB;

    /// <summary>
    /// Unity's FormerlySerializedAs also fills this field from data stored under the name
    /// NPCRelationshipDB.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("NPCRelationshipDB")]
    public WeakReferenceDBSaveData<PersonalRelationshipSaveData> personalRelationshipDB;
    public ObjectDBSaveData<OrganizationRelationshipSaveData> organizationRelationshipDB;

    public ObjectDBSaveData<ArrowSaveData> arrowDB;
    public ObjectDBSaveData<WorkGroupSaveData> workGroupDB;
    public ObjectDBSaveData<QuestSaveData> questDB;

    public List<AgentDelayedSpawnDataSaveData> delayedSpawns;

    public ProfessionSpawningStackSaveData peasantProfessions;
    public ProfessionSpawningStackSaveData artisanProfessions;

    public uint NPCMaxAge;
}

//ONLY CONTAINS INFORMATION ABOUT WHERE THE CURRENT STACK IS
//Does not savegame details about the professions themselves
public class ProfessionSpawningStackSaveData : ISerializableItem
{
    /// <summary>
    /// Parallel arrays: entry i of scores belongs to the profession whose enum value is stored at
    /// entry i of professions, both in stack order.
    /// </summary>
    public int[] professions;
    public int[] scores;


}

/// <summary>
/// Maintains a list of professions in a particular class
/// Provides randomized selection of profession from the list for the profession assigner
/// </summary>
public class ProfessionGroup : ISerializable
{
    //all possible professions
    private Dictionary<NPCProfessionName, ProfessionDefinition> professions;

    //How the different tiers of professions are expected to be assigned
    Dictionary<NPCProfessionTier, Vector2Int> tierMinMaxRanges = new()
    {
        { NPCProfessionTier.Basic, new Vector2Int(90, 100) },
        { NPCProfessionTier.Manufacturing, new Vector2Int(60, 100) },
        { NPCProfessionTier.Crafting, new Vector2Int(30, 100) },
        { NPCProfessionTier.SkilledLabor, new Vector2Int(10, 100) },
        { NPCProfessionTier.Luxury, new Vector2Int(0, 100) },
    };

    //number of pops before a new pop takes a spot in the queue
    int incrementPerPop = 5;

    //current queue
    private List<Tuple<NPCProfessionName, int>> professionStack;

    /// <summary>
    /// Writes the stack front to back, each profession as its integer enum value next to its score.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ProfessionSpawningStackSaveData saveData = new();

        saveData.professions = new int[professionStack.Count];
        saveData.scores = new int[professionStack.Count];

        for (int i = 0; i < professionStack.Count; i++)
        {
            saveData.professions[i] = (int)professionStack[i].first;
            saveData.scores[i]      = professionStack[i].second;
        }

        return saveData;
    }

    /// <summary>
    /// Applies saved scores onto a stack the constructor already built. Professions in the stack
    /// but not in the save keep their random constructor score, and saved professions absent from
    /// the stack are ignored.
    /// </summary>
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ProfessionSpawningStackSaveData data = (ProfessionSpawningStackSaveData)saveData;

        //check that we have indexes for all professions

        for (int i = 0; i < data.professions.Length; i++)
        {
            for (int j = 0; j < professionStack.Count; j++)
            {
                // Each saved integer goes through VersionPatchUtilities before being compared with
                // the stack's profession name.
                if (professionStack[j].first == VersionPatchUtilities.LoadNPCProfessionNameValue(data.professions[i]))
                {
                    professionStack[j].second = data.scores[i];
                }
            }
        }

        //check to make sure the scores are sorted correctly in the stack

        professionStack.Sort((Tuple<NPCProfessionName, int> itemA, Tuple<NPCProfessionName, int> itemB) =>
        {
            // Sorts by descending score so the front is again the highest score. List.Sort is not
            // stable, so equal scores may swap places.
            return itemB.second - itemA.second;
        });

        yield break;
    }

    /// <summary>
    /// Both passes are no-ops, which is why NPCManager can pass them data without null checks.
    /// </summary>
    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData) { yield break; }
    public System.Collections.IEnumerator AfterLoadingFinished() { yield break; }


    //on load, professions get updated, everything else should already be saved since the queue doesnt know about profession information
    public void UpdateProfessions(Dictionary<NPCProfessionName, ProfessionDefinition> professions)
    {
        // Replaces the definitions that Pop and the random pickers read; the stack keeps its
        // entries and scores.
        this.professions = professions;
    }

    /// <summary>
    /// Every profession enters the stack once with a random score from its tier's range. A Crafting
    /// profession, drawing from 30 to 100, gets 30 to 99 because the integer Random.Range excludes
    /// the maximum.
    /// </summary>
    public ProfessionGroup(SocialClassType classType, Dictionary<NPCProfessionName, ProfessionDefinition> professions)
    {
        this.professions = professions;

        professionStack = new List<Tuple<NPCProfessionName, int>>();

        foreach(KeyValuePair<NPCProfessionName, ProfessionDefinition> kvp in professions)
        {
            Vector2Int range = tierMinMaxRanges[kvp.Value.tier];

            Insert(kvp.Value.professionName, UnityEngine.Random.Range(range.x, range.y));
        }
    }

    /// <summary>
    /// Keeps the stack sorted by descending score by inserting before the first entry with a lower
    /// score. Equal scores go after existing ones: inserting 80 into 95, 80, 40 gives 95, 80, the
    /// new 80, 40.
    /// </summary>
    public void Insert(NPCProfessionName profession, int score)
    {
        if(professionStack.Count == 0)
        {
            professionStack.Add(new Tuple<NPCProfessionName, int>(profession, score));
            return;
        }

        int index = 0;
        for(; index < professionStack.Count; index++)
        {
            if(professionStack[index].second < score)
            {
                break;
            }
        }

        professionStack.Insert(index, new Tuple<NPCProfessionName, int>(profession, score));
    }

    /// <summary>
    /// An empty or missing stack yields Undefined. Otherwise the top entry is removed, every
    /// remaining entry gains incrementPerPop, and the popped profession is reinserted.
    /// </summary>
    public NPCProfessionName Pop()
    {
        if (professionStack == null || professionStack.Count == 0)
        {
            return NPCProfessionName.Undefined;
        }

        NPCProfessionName poppedProfession = professionStack[0].first;
        professionStack.RemoveAt(0);


        // The step lets low-scored professions climb over repeated pops. From A 95, B 70, C 40,
        // popping A leaves B 75 and C 45; A redrawn as 20 then goes last, giving B 75, C 45, A 20.
        for (int i = 0; i < professionStack.Count; i++)
        {
            professionStack[i].second = professionStack[i].second + incrementPerPop;
        }

        // The popped profession goes back in with a fresh score drawn from its tier's range.
        // Random.Range with ints excludes the maximum, so Basic draws from 90 to 99 and usually
        // returns near the front, while Luxury draws from 0 to 99. This throws if poppedProfession is not
        // in professions.
        Vector2Int range = tierMinMaxRanges[professions[poppedProfession].tier];
        Insert(poppedProfession, UnityEngine.Random.Range(range.x, range.y));

        return poppedProfession;
    }

    /// <summary>
    /// Picks uniformly among definitions of the tier, optionally only those suppliable in favors;
    /// the stack and its scores are not used or changed.
    /// </summary>
    public NPCProfessionName GetRandomProfessionOutOfStack(NPCProfessionTier tier, bool onlySuppliedByFavors = false)
    {
        List<NPCProfessionName> profs = new List<NPCProfessionName>();

        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> kvp in professions)
        {
            if (kvp.Value.tier == tier)
            {
                if(!onlySuppliedByFavors || kvp.Value.canBeSuppliedInFavors)
                    profs.Add(kvp.Key);
            }
        }

        // With no match, Random.Range(0, 0) returns 0 and indexing the empty list throws
        // ArgumentOutOfRangeException.
        return profs[UnityEngine.Random.Range(0, profs.Count)];
    }

    public NPCProfessionName GetRandomProfessionOutOfStackAnyTier(bool onlySuppliedByFavors = false)
    {
        List<NPCProfessionName> profs = new List<NPCProfessionName>();

        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> kvp in professions)
        {
            if (!onlySuppliedByFavors || kvp.Value.canBeSuppliedInFavors)
                profs.Add(kvp.Key);
        }


        return profs[UnityEngine.Random.Range(0, profs.Count)];
    }

    /// <summary>
    /// Scans the definitions linearly and falls back to Basic for a profession not in this group.
    /// </summary>
    public NPCProfessionTier GetProfessionTier(NPCProfessionName profession)
    {
        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> kvp in professions)
        {
            if(kvp.Key == profession)
            {
                return kvp.Value.tier;
            }
        }

        return NPCProfessionTier.Basic;
    }

    public Dictionary<NPCProfessionName, ProfessionDefinition> GetProfessionList()
    {
        return professions;
    }

    /// <summary>
    /// Returns the live list, so callers that change it change the group's ordering.
    /// </summary>
    public List<Tuple<NPCProfessionName, int>> GetProfessionStack()
    {
        return professionStack;
    }

    public bool ContainsProfession(NPCProfessionName prof)
    {
        return professions.ContainsKey(prof);
    }
}
