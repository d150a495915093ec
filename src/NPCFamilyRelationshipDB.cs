/*
 * Keeps OrganizationRelationship objects in an ObjectDB, rebuilding each saved entry through
 * NPCManager.RestoreOrganizationRelationship.
 */
using UnityEngine;

public class NPCFamilyRelationshipDB : ObjectDB<OrganizationRelationship, OrganizationRelationshipSaveData>
{
    protected override OrganizationRelationship RestoreObject(OrganizationRelationshipSaveData saveData)
    {
        return NPCManager.instance.RestoreOrganizationRelationship(saveData);
    }
}
