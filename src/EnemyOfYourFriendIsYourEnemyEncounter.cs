/*
 * An artisan family asks the ruler to side against a rival. It can be requested when the
 * requesting artisan organization has a negative relationship with another artisan family business
 * owned by the settlement. The context picks one such rival at random. Resolving changes the
 * ruling organization's relationship with that rival by the configured amount, which the pretext
 * also shows. Neglect adds nothing beyond the base class penalty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyOfYourFriendIsYourEnemyEncounter", menuName = "PublicHearingEncounters/EnemyOfYourFriendIsYourEnemyEncounter")]
public class EnemyOfYourFriendIsYourEnemyEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public float relationshipDecreaseWithTargetFamily;

    public override string ObtainEncounterPretext(PublicHearingEncounterContextData data)
    {
        // F2 formats with two decimals in the current culture, so -0.5 is appended as " -0.50"
        // followed by a period.
        return LocalizationManager.GetEncounterPretext(encounterName) + " " + relationshipDecreaseWithTargetFamily.ToString("F2") + ".";
    }

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Only artisan organizations qualify, and the loop returns at the first rival that
        // matches.
        if(activeOrganization.worldOrganization.IsArtisanFamilyBusiness())
        {
            foreach(var entry in activeOrganization.worldOrganization.organizationRelationships)
            {
                if(entry.Value.GetRelationshipValue() < 0 &&  entry.Key.IsArtisanFamilyBusiness() && entry.Key.GetOrganizationOwner() == OrganizationOwner.Settlement)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        Dictionary<WorldOrganization, OrganizationRelationship> organizationRelationships = activeOrganization.worldOrganization.organizationRelationships;
        List<WorldOrganization> negativeRelationships = new List<WorldOrganization>();
        // Collects every rival that meets the same test as CanRequestEncounter, so the random pick
        // below draws only from those candidates.
        foreach (var entry in organizationRelationships)
        {
            if (entry.Value.GetRelationshipValue() < 0 && entry.Key.IsArtisanFamilyBusiness() && entry.Value.GetRelationshipValue() < 0 
                && entry.Key.IsArtisanFamilyBusiness() && entry.Key.GetOrganizationOwner() == OrganizationOwner.Settlement)
            {
                negativeRelationships.Add(entry.Key);
            }
        }

        // Integer Random.Range excludes its upper bound, so any index from 0 to Count - 1 can be
        // chosen.
        WorldOrganization selectedOrganization = negativeRelationships[UnityEngine.Random.Range( 0 , negativeRelationships.Count)];

        return new PublicHearingEncounterContextData()
        {
            worldOrganization = new List<WorldOrganization> { selectedOrganization }
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // At resolution only the rival's settlement ownership is checked again; the relationship
        // value is not.
        return context.worldOrganization[0].GetOrganizationOwner() == OrganizationOwner.Settlement;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        PlayerManager.instance.GetWorldRulingOrganization().ChangeRelationship(context.worldOrganization[0], relationshipDecreaseWithTargetFamily);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
