/// <summary>
/// Creates and restores relationships between two NPCs or between two world organizations. A new
/// relationship takes an ID from its database and is initialized with both parties. It is stored in
/// each party's relationship dictionary under the other party, registered in the database, and then
/// AfterLoadingFinished is stepped once. Restored relationships come only from LoadSaveData and are
/// added to no dictionary or database here.
/// </summary>
public class RelationshipFactory {
    public PersonalRelationship CreatePersonalRelationship(WorldNPC npcA, WorldNPC npcB){
        int newRelID = NPCManager.instance.relationshipDB.GetNewID();
        PersonalRelationship newPersonalRelationship = new PersonalRelationship();
        newPersonalRelationship.id = newRelID;

        newPersonalRelationship.InitializePersonalRelationship(npcA, npcB);

        // Both NPCs hold the same object, keyed by the other NPC's baseNPC. Dictionary.Add throws
        // ArgumentException if either side already has an entry for the other.
        npcA.baseNPC.personalRelationships.Add(npcB.baseNPC, newPersonalRelationship);
        npcB.baseNPC.personalRelationships.Add(npcA.baseNPC, newPersonalRelationship);
        NPCManager.instance.relationshipDB.AddToDB(newRelID, newPersonalRelationship);

        // This runs only after both dictionaries and the database hold the relationship.
        newPersonalRelationship.AfterLoadingFinished().MoveNext();

        return newPersonalRelationship;
    }

    public PersonalRelationship RestorePresonalRelationship(PersonalRelationshipSaveData personalRelationshipSaveData){
        PersonalRelationship newPersonalRelationship = new PersonalRelationship();

        newPersonalRelationship.LoadSaveData(personalRelationshipSaveData).MoveNext();

        return newPersonalRelationship;
    }

    public OrganizationRelationship CreateOrganizationRelationship(WorldOrganization activeOrganizationA, WorldOrganization activeOrganizationB){
        int newRelID = NPCManager.instance.organizationRelationshipDB.GetNewID();
        OrganizationRelationship newOrganizationRelationship = new OrganizationRelationship();
        newOrganizationRelationship.id = newRelID;

        newOrganizationRelationship.InitializeOrganizationRelationship(activeOrganizationA, activeOrganizationB);

        // As with NPCs, one shared object is keyed by the other organization. A second
        // relationship for the same pair makes Add throw.
        activeOrganizationA.organizationRelationships.Add(activeOrganizationB, newOrganizationRelationship);
        activeOrganizationB.organizationRelationships.Add(activeOrganizationA, newOrganizationRelationship);
        NPCManager.instance.organizationRelationshipDB.AddToDB(newRelID, newOrganizationRelationship);

        // Stepped once, after the relationship is reachable from both organizations and from
        // organizationRelationshipDB.
        newOrganizationRelationship.AfterLoadingFinished().MoveNext();

        return newOrganizationRelationship;
    }

    public OrganizationRelationship RestoreOrganizationRelationship(OrganizationRelationshipSaveData organizationRelationshipSaveData){
        OrganizationRelationship newOrganizationRelationship = new OrganizationRelationship();

        newOrganizationRelationship.LoadSaveData(organizationRelationshipSaveData).MoveNext();

        return newOrganizationRelationship;
    }
}
