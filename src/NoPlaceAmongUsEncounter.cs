/*
 * Lets a settlement family ask for a disliked family of the same rank to be expelled. The request
 * scans the organization's relationships for one below relationshipThreshold whose target is a
 * settlement-owned family business with an active organization. That target must be of artisan
 * rank if the requester is artisan, and of peasant rank otherwise. CalculateEncounterContextData
 * picks one such target at random and stores it as the single entry of the context's organization
 * list, which resolution reads and expels.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NoPlaceAmongUsEncounter", menuName = "PublicHearingEncounters/NoPlaceAmongUsEncounter")]
public class NoPlaceAmongUsEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    [Range(-1.0f, 1.0f)]
    public float relationshipThreshold;

    /// <summary>
    /// checkNobles picks the valid rank: artisan family businesses when true, peasant family
    /// businesses when false. Both cases also require settlement ownership and an active
    /// organization.
    /// </summary>
    private bool IsValidOrganizationTargetType(bool checkNobles, WorldOrganization testOrganization)
    {
        return testOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement &&
                testOrganization.HasActiveOrganization() &&
                ((checkNobles && testOrganization.IsArtisanFamilyBusiness()) ||
                (!checkNobles && testOrganization.IsPeasantFamilyBusiness()));
    }

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        bool checkNobles = activeOrganization.worldOrganization.IsArtisanFamilyBusiness();
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> entry in activeOrganization.worldOrganization.organizationRelationships)
        {
            if (entry.Value.GetRelationshipValue() < relationshipThreshold &&
                IsValidOrganizationTargetType(checkNobles, entry.Key))
            {
                return true;
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        List<WorldOrganization> validOrgs = new List<WorldOrganization>();
        bool checkNobles = activeOrganization.worldOrganization.IsArtisanFamilyBusiness();
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> entry in activeOrganization.worldOrganization.organizationRelationships)
        {
            if (entry.Value.GetRelationshipValue() < relationshipThreshold &&
                IsValidOrganizationTargetType(checkNobles, entry.Key))
            {
                validOrgs.Add(entry.Key);
            }
        }

        // validOrgs has entries only when the identical loop in CanRequestEncounter would return
        // true. Integer Random.Range excludes its upper bound, so the index stays within
        // 0..Count-1.
        WorldOrganization orgToKick = validOrgs[UnityEngine.Random.Range(0, validOrgs.Count)];

        return new PublicHearingEncounterContextData { worldOrganization = new List<WorldOrganization> { orgToKick } };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        bool checkNobles = activeOrganization.worldOrganization.IsArtisanFamilyBusiness();
        // Only rank, ownership and active status are checked again here; the relationship
        // threshold is not.
        return IsValidOrganizationTargetType(checkNobles, context.worldOrganization[0]);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        NPCManager.instance.ExpelFamily(context.worldOrganization[0].activeOrganization, withDebuffs: true);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
