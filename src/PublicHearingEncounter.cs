/*
 * Saves and restores the data attached to a public hearing encounter.
 * PublicHearingEncounterContextData holds an NPC, world organizations, a resource transaction, a
 * zone and three free values. PublicHearingEncounter ties an active organization and an encounter
 * definition to that context. Both convert references to numeric IDs and back in two phases: plain
 * values in LoadSaveData, references in BindSaveData. The encounter runs each context phase by
 * calling MoveNext once on its coroutine. The context coroutines contain only yield break, so that
 * one call runs them to completion.
 */
using System.Collections;
using System.Collections.Generic;

public class PublicHearingEncounterContextDataSaveData : ISerializableItem
{
    /// <summary>
    /// Numeric ID of the NPC, or 0 when there is none.
    /// </summary>
    public int activeNPC;
    public List<int> worldOrganization;
    /// <summary>
    /// transactionIDs and transactionAmounts are parallel lists: each index pairs a resource with
    /// its amount.
    /// </summary>
    public List<int> transactionIDs;
    public List<int> transactionAmounts;
    public int zone;
    public int contextValue;
    public float floatValue;
    public int intValue;
}

public class PublicHearingEncounterContextData : ISerializable
{
    public ActiveNPC activeNPC;
    public List<WorldOrganization> worldOrganization;
    public List<ResourceCostTuple> transaction;
    public Zone zone;
    public int contextValue;
    public float floatValue;
    public int intValue;

    public ISerializableItem Serialize()
    {
        PublicHearingEncounterContextDataSaveData publicHearingEncounterContextDataSaveData = new PublicHearingEncounterContextDataSaveData();
        publicHearingEncounterContextDataSaveData.activeNPC = ((activeNPC != null) ? activeNPC.GetNumID() : 0);
        // A null organization list stays null in the save data instead of becoming an empty list.
        if (worldOrganization != null)
        {
            publicHearingEncounterContextDataSaveData.worldOrganization = new List<int>();
            foreach (WorldOrganization item in worldOrganization)
            {
                publicHearingEncounterContextDataSaveData.worldOrganization.Add(item.GetNumID());
            }
        }
        if (transaction != null)
        {
            publicHearingEncounterContextDataSaveData.transactionIDs = new List<int>();
            publicHearingEncounterContextDataSaveData.transactionAmounts = new List<int>();
            foreach (ResourceCostTuple resourceCost in transaction)
            {
                // The resource enum is stored as its integer value and cast back in LoadSaveData.
                publicHearingEncounterContextDataSaveData.transactionIDs.Add((int)resourceCost.first);
                publicHearingEncounterContextDataSaveData.transactionAmounts.Add(resourceCost.second);
            }
        }
        publicHearingEncounterContextDataSaveData.zone = ((zone != null) ? zone.GetNumID() : 0);
        publicHearingEncounterContextDataSaveData.contextValue = contextValue;
        publicHearingEncounterContextDataSaveData.floatValue = floatValue;
        publicHearingEncounterContextDataSaveData.intValue = intValue;
        return publicHearingEncounterContextDataSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        PublicHearingEncounterContextDataSaveData publicHearingEncounterContextDataSaveData = (PublicHearingEncounterContextDataSaveData)saveData;
        // Missing or empty transaction data leaves transaction untouched (null on a fresh
        // instance), not an empty list. Each entry reads transactionAmounts at the same index, so
        // both lists must be the same length.
        if (publicHearingEncounterContextDataSaveData.transactionIDs != null && publicHearingEncounterContextDataSaveData.transactionIDs.Count > 0)
        {
            transaction = new List<ResourceCostTuple>();
            for (int i = 0; i < publicHearingEncounterContextDataSaveData.transactionIDs.Count; i++)
            {
                transaction.Add(new ResourceCostTuple((ResourceName)publicHearingEncounterContextDataSaveData.transactionIDs[i], publicHearingEncounterContextDataSaveData.transactionAmounts[i]));
            }
        }
        contextValue = publicHearingEncounterContextDataSaveData.contextValue;
        floatValue = publicHearingEncounterContextDataSaveData.floatValue;
        intValue = publicHearingEncounterContextDataSaveData.intValue;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        PublicHearingEncounterContextDataSaveData publicHearingEncounterContextDataSaveData = (PublicHearingEncounterContextDataSaveData)saveData;
        activeNPC = NPCManager.instance.activeNPCDB.GetItemByID(publicHearingEncounterContextDataSaveData.activeNPC);
        // An empty list is treated like a missing one, and organization IDs that no longer resolve
        // are skipped.
        if (publicHearingEncounterContextDataSaveData.worldOrganization != null && publicHearingEncounterContextDataSaveData.worldOrganization.Count > 0)
        {
            worldOrganization = new List<WorldOrganization>();
            foreach (int item in publicHearingEncounterContextDataSaveData.worldOrganization)
            {
                WorldOrganization itemByID = NPCManager.instance.worldOrganizationDB.GetItemByID(item);
                if (itemByID != null)
                {
                    worldOrganization.Add(itemByID);
                }
            }
        }
        zone = BuildManager.instance.zoneDB.GetItemByID(publicHearingEncounterContextDataSaveData.zone);
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
}

public class PublicHearingEncounterSaveData : ISerializableItem
{
    public int activeOrganization;
    public int publicHearingEncounter;
    public PublicHearingEncounterContextDataSaveData publicHearingEncounterContextData;
}

public class PublicHearingEncounter : ISerializable
{
    public ActiveOrganization activeOrganization;
    public PublicHearingEncounterDefinition publicHearingEncounterDefinition;
    public PublicHearingEncounterContextData publicHearingEncounterContextData;

    public void GenerateContextData(ActiveNPC npc)
    {
        // Without a definition the existing context is left unchanged.
        if (publicHearingEncounterDefinition != null)
        {
            publicHearingEncounterContextData = publicHearingEncounterDefinition.CalculateEncounterContextData(npc, activeOrganization);
        }
    }

    public ISerializableItem Serialize()
    {
        PublicHearingEncounterSaveData publicHearingEncounterSaveData = new PublicHearingEncounterSaveData();
        publicHearingEncounterSaveData.activeOrganization = ((activeOrganization != null) ? activeOrganization.GetNumID() : 0);
        // The definition is saved by its encounter name, so the definition must be non-null to
        // serialize.
        publicHearingEncounterSaveData.publicHearingEncounter = (int)publicHearingEncounterDefinition.encounterName;
        publicHearingEncounterSaveData.publicHearingEncounterContextData = ((publicHearingEncounterContextData != null) ? ((PublicHearingEncounterContextDataSaveData)publicHearingEncounterContextData.Serialize()) : null);
        return publicHearingEncounterSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        PublicHearingEncounterSaveData publicHearingEncounterSaveData = (PublicHearingEncounterSaveData)saveData;
        activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(publicHearingEncounterSaveData.activeOrganization);
        // The definition is found by name in PublicHearingManager's dictionary; a name missing
        // from it makes the indexer throw.
        publicHearingEncounterDefinition = PublicHearingManager.instance.publicHearingEncounterDict[(PublicHearingEncounterName)publicHearingEncounterSaveData.publicHearingEncounter];
        if (publicHearingEncounterSaveData.publicHearingEncounterContextData != null)
        {
            // The context object is created in this phase so that BindSaveData and
            // AfterLoadingFinished have an instance to work on.
            publicHearingEncounterContextData = new PublicHearingEncounterContextData();
            publicHearingEncounterContextData.LoadSaveData(publicHearingEncounterSaveData.publicHearingEncounterContextData).MoveNext();
        }
        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        PublicHearingEncounterSaveData publicHearingEncounterSaveData = (PublicHearingEncounterSaveData)saveData;
        // The organization is resolved again at bind time, after the organization database has
        // been loaded.
        activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(publicHearingEncounterSaveData.activeOrganization);
        if (publicHearingEncounterSaveData.publicHearingEncounterContextData != null)
        {
            // This relies on LoadSaveData having created the context whenever the save holds
            // context data.
            publicHearingEncounterContextData.BindSaveData(publicHearingEncounterSaveData.publicHearingEncounterContextData).MoveNext();
        }
        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        if (publicHearingEncounterContextData != null)
        {
            publicHearingEncounterContextData.AfterLoadingFinished().MoveNext();
        }
        yield return 0;
    }
}
