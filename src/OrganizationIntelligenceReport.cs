/*
 * Holds a snapshot report about an organization: a timestamp, averages and counters, a set of
 * deprived needs, and references to relationships, organizations and NPCs, all round-tripped
 * through OrganizationIntelligenceReportSaveData. References are saved as numeric ids.
 * LoadSaveData restores only the plain values and need enums. BindSaveData later resolves the ids
 * through NPCManager's databases and drops any id that no longer resolves, so it must run after
 * those databases hold their loaded items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class OrganizationIntelligenceReportSaveData : ISerializableItem
{
    public uint generateTimestmap;

    public List<int> romanticRelationships;

    public float averageHappiness;
    public List<int> deprivedNeedsSet;

    public List<int> badRelationshipOrganizations;

    public int totalAvoidedCrimes;

    public float averageSundayServiceAttendence;

    public float clergyRelationshipValue;
    public float targetClergyRelationshipValue;

    public int organizationWealth;
    public int organizationMoney;

    public List<int> oppositionInvolvedNPCs;
    public int highestOppositionInvolvementLevel;
    public int oppositionOrganizationHint;
}

public class OrganizationIntelligenceReport : ISerializable
{
    public uint generateTimestmap;
    /// <summary>
    /// Using HashSets means adding the same relationship or need twice keeps a single entry.
    /// </summary>
    public HashSet<PersonalRelationship> romanticRelationships = new HashSet<PersonalRelationship>();

    public float averageHappiness;
    public HashSet<Needs.AgentNeedName> deprivedNeedsSet = new HashSet<Needs.AgentNeedName>();

    public List<BaseOrganization> badRelationshipOrganizations = new List<BaseOrganization>();

    public int totalAvoidedCrimes;

    public float averageSundayServiceAttendence;

    public int organizationWealth;
    public int organizationMoney;

    public List<BaseNPC> oppositionInvolvedNPCs = new List<BaseNPC>();

    public int highestOppositionInvolvementLevel;
    public BaseOrganization oppositionOrganizationHint;

    #region Save/Load
    public ISerializableItem Serialize()
    {
        OrganizationIntelligenceReportSaveData saveData = new OrganizationIntelligenceReportSaveData();

        saveData.generateTimestmap = generateTimestmap;

        saveData.romanticRelationships = new List<int>();
        foreach (PersonalRelationship personalRelationship in romanticRelationships)
        {
            // Relationships are saved by their public id field, and organizations below by id as
            // well, while NPCs use GetNumID.
            saveData.romanticRelationships.Add(personalRelationship.id);
        }

        saveData.averageHappiness = averageHappiness;
        saveData.deprivedNeedsSet = new List<int>();
        foreach (Needs.AgentNeedName needName in deprivedNeedsSet)
        {
            saveData.deprivedNeedsSet.Add((int)needName);
        }

        saveData.badRelationshipOrganizations = new List<int>();
        foreach (BaseOrganization baseOrganization in badRelationshipOrganizations)
        {
            saveData.badRelationshipOrganizations.Add(baseOrganization.id);
        }

        saveData.totalAvoidedCrimes = totalAvoidedCrimes;

        saveData.averageSundayServiceAttendence = averageSundayServiceAttendence;

        saveData.organizationWealth = organizationWealth;
        saveData.organizationMoney = organizationMoney;

        saveData.highestOppositionInvolvementLevel = highestOppositionInvolvementLevel;
        saveData.oppositionInvolvedNPCs = new List<int>();
        foreach (BaseNPC npc in oppositionInvolvedNPCs)
        {
            saveData.oppositionInvolvedNPCs.Add(npc.GetNumID());
        }
        // When there is no hint, 0 is written; BindSaveData looks 0 up like any other id, so the
        // restored hint depends on what the organization database returns for 0.
        saveData.oppositionOrganizationHint = oppositionOrganizationHint?.GetNumID() ?? 0;

        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        OrganizationIntelligenceReportSaveData organizationIntelligenceReportSaveData = (OrganizationIntelligenceReportSaveData)saveData;

        generateTimestmap = organizationIntelligenceReportSaveData.generateTimestmap;

        averageHappiness = organizationIntelligenceReportSaveData.averageHappiness;
        // This loop has no null check, so the saved needs list must be present; repeated ids
        // collapse into one set entry.
        foreach (int needName in organizationIntelligenceReportSaveData.deprivedNeedsSet)
        {
            deprivedNeedsSet.Add((Needs.AgentNeedName)needName);
        }

        totalAvoidedCrimes = organizationIntelligenceReportSaveData.totalAvoidedCrimes;

        averageSundayServiceAttendence = organizationIntelligenceReportSaveData.averageSundayServiceAttendence;

        organizationWealth = organizationIntelligenceReportSaveData.organizationWealth;
        organizationMoney = organizationIntelligenceReportSaveData.organizationMoney;

        highestOppositionInvolvementLevel = organizationIntelligenceReportSaveData.highestOppositionInvolvementLevel;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        OrganizationIntelligenceReportSaveData organizationIntelligenceReportSaveData = (OrganizationIntelligenceReportSaveData)saveData;

        // This list and the bad-organization list are read without a null check, unlike
        // oppositionInvolvedNPCs below, which tolerates save data that lacks it.
        foreach (int personalRelationshipID in organizationIntelligenceReportSaveData.romanticRelationships)
        {
            PersonalRelationship personalRelationship = NPCManager.instance.relationshipDB.GetItemByID(personalRelationshipID);
            // An unresolved id is skipped silently, so a restored collection can be shorter than
            // its saved id list.
            if (personalRelationship != null)
            {
                romanticRelationships.Add(personalRelationship);
            }
        }

        foreach (int badOrganizationID in organizationIntelligenceReportSaveData.badRelationshipOrganizations)
        {
            BaseOrganization baseOrganization = NPCManager.instance.baseOrganizationDB.GetItemByID(badOrganizationID);
            if (baseOrganization != null)
            {
                badRelationshipOrganizations.Add(baseOrganization);
            }
        }

        if (organizationIntelligenceReportSaveData.oppositionInvolvedNPCs != null)
        {
            foreach (int npcID in organizationIntelligenceReportSaveData.oppositionInvolvedNPCs)
            {
                BaseNPC baseNPC = NPCManager.instance.baseNPCDB.GetItemByID(npcID);
                if (baseNPC != null)
                {
                    oppositionInvolvedNPCs.Add(baseNPC);
                }
            }
        }

        // The lookup result is assigned without a null check, so an unresolved id leaves the hint
        // null.
        oppositionOrganizationHint = NPCManager.instance.baseOrganizationDB.GetItemByID(organizationIntelligenceReportSaveData.oppositionOrganizationHint);
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    #endregion
}
