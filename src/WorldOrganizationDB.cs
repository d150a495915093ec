/*
 * Holds every world organization in an ObjectDB, restored through NPCManager, with filter queries
 * by owner, type and social class. Some queries take onlyActive, which keeps only organizations
 * that currently have an activeOrganization. Every query scans a snapshot from GetAllItems and
 * returns a new list, empty when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldOrganizationDB : ObjectDB<WorldOrganization, WorldOrganizationSaveData>
{
    protected override WorldOrganization RestoreObject(WorldOrganizationSaveData saveData)
    {
        return NPCManager.instance.RestoreWorldOrganization(saveData);
    }

    /// <summary>
    /// Undefined for owner or type matches anything. With onlyActive false, the active check is
    /// skipped entirely.
    /// </summary>
    public List<WorldOrganization> GetAllOrganizationsOfOwnerAndType(OrganizationOwner owner, OrganizationType type, bool onlyActive = false)
    {
        List<WorldOrganization> result = new List<WorldOrganization>();

        foreach (var organization in GetAllItems())
        {
            // Passes when onlyActive is false, or when the organization has a live active
            // counterpart.
            if (organization.activeOrganization != null || !onlyActive)
            {
                if (owner == OrganizationOwner.Undefined || organization.GetOrganizationOwner() == owner)
                {
                    if (type == OrganizationType.Undefined || organization.GetOrganizationType() == type)
                    {
                        result.Add(organization);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the same settlement-owned family businesses as GetFamilyBusinessOfSocialClass, but
    /// can also drop inactive ones. Only Peasant and Artisan can match, so any other class gives an
    /// empty list.
    /// </summary>
    public List<WorldOrganization> GetFamilyBusinessofType(SocialClassType socialClass, bool onlyActive= false)
    {
        List<WorldOrganization> result = new List<WorldOrganization>();

        foreach (var organization in GetAllItems())
        {
            if (organization.activeOrganization != null || !onlyActive)
            {
                // The class test runs before the owner and type test, unlike
                // GetFamilyBusinessOfSocialClass, but both tests must pass either way.
                if ((organization.IsPeasantFamilyBusiness() && socialClass==SocialClassType.Peasant)
                    || (organization.IsArtisanFamilyBusiness() && socialClass == SocialClassType.Artisan))
                {
                    if (organization.GetOrganizationOwner() == OrganizationOwner.Settlement && organization.GetOrganizationType() == OrganizationType.FamilyBusiness)
                    {
                        result.Add(organization);
                    }
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Filters by owner alone, with Undefined matching every organization and no active filter.
    /// </summary>
    public List<WorldOrganization> GetAllOrganizationsOfOwner(OrganizationOwner owner)
    {
        List<WorldOrganization> result = new List<WorldOrganization>();

        foreach (var organization in GetAllItems())
        {
            if (owner == OrganizationOwner.Undefined || organization.GetOrganizationOwner() == owner)
            {
                result.Add(organization);
            }
        }

        return result;
    }

    /// <summary>
    /// Builds on GetAllOrganizationsOfOwnerAndType with onlyActive false, so inactive organizations
    /// are included. For example, Peasant returns every settlement family business that reports
    /// IsPeasantFamilyBusiness.
    /// </summary>
    public List<WorldOrganization> GetFamilyBusinessOfSocialClass(SocialClassType classType)
    {
        List<WorldOrganization> output = new List<WorldOrganization>();

        //Get all family businesses of peasants and artisans
        foreach(var organization in GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness))
        {
            if((organization.IsPeasantFamilyBusiness() && classType == SocialClassType.Peasant) 
                || (organization.IsArtisanFamilyBusiness() && classType == SocialClassType.Artisan))
            {
                output.Add(organization);
            }
        }

        return output;
    }
}
