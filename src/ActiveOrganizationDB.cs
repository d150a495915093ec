/*
 * Holds active organizations in an ObjectDB, restored through NPCManager.RestoreNPCFamily, and
 * adds filter queries by owner, type and social class. Every query walks a fresh snapshot from
 * GetAllItems and returns a new list, so callers may change the database while they use the
 * result. An empty database or no match gives an empty list, never null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActiveOrganizationDB : ObjectDB<ActiveOrganization, OrganizationSaveData>
{
    protected override ActiveOrganization RestoreObject(OrganizationSaveData saveData)
    {
        return NPCManager.instance.RestoreNPCFamily(saveData);
    }

    /// <summary>
    /// Undefined acts as a wildcard for either argument: passing Undefined for both returns every
    /// organization, and passing Undefined only for the type returns the same set as
    /// GetAllOrganizationsOfOwner.
    /// </summary>
    public List<ActiveOrganization> GetAllOrganizationsOfOwnerAndType(OrganizationOwner owner, OrganizationType type)
    {
        List<ActiveOrganization> result = new List<ActiveOrganization>();

        foreach (var organization in this.GetAllItems())
        {
            // The owner test runs first, so GetOrganizationType is only called for organizations
            // that pass it.
            if (owner == OrganizationOwner.Undefined || organization.GetOrganizationOwner() == owner)
            {
                if (type == OrganizationType.Undefined || organization.GetOrganizationType() == type)
                {
                    result.Add(organization);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Filters by owner alone; Undefined matches every organization.
    /// </summary>
    public List<ActiveOrganization> GetAllOrganizationsOfOwner(OrganizationOwner owner)
    {
        List<ActiveOrganization> result = new List<ActiveOrganization>();

        foreach (var organization in this.GetAllItems())
        {
            if (owner == OrganizationOwner.Undefined || organization.GetOrganizationOwner() == owner)
            {
                result.Add(organization);
            }
        }

        return result;
    }

    /// <summary>
    /// Only the Peasant and Artisan classes can match, so any other SocialClassType yields an empty
    /// list.
    /// </summary>
    public List<ActiveOrganization> GetFamilyBusinessOfSocialClass(SocialClassType classType)
    {
        List<ActiveOrganization> output = new List<ActiveOrganization>();

        //Get all family businesses of peasants and artisans
        foreach (var organization in GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness))
        {
            // Candidates are already limited to settlement-owned family businesses. For example,
            // with classType Artisan, a peasant family business fails both branches and is
            // skipped.
            if ((organization.worldOrganization.IsPeasantFamilyBusiness() && classType == SocialClassType.Peasant)
                || (organization.worldOrganization.IsArtisanFamilyBusiness() && classType == SocialClassType.Artisan))
            {
                output.Add(organization);
            }
        }

        return output;
    }
}
