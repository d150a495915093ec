/*
 * Public hearing encounter for an organization owned by the settlement that has kept that owner
 * for seasonsBeforeRequest seasons. Resolving it makes the organization its own owner and sets
 * decidedToLeaveVillage. Neglecting it changes nothing. The context carries no data, and
 * resolution only checks again that the settlement is still the owner.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TimeToMoveOnEncounter", menuName = "PublicHearingEncounters/TimeToMoveOnEncounter")]
/// <summary>
/// This encounter is triggered if an organization is present that is a Vassalage with a settlment ruler. The encounter gives the player the option to free this organization.
/// </summary>
public class TimeToMoveOnEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public uint seasonsBeforeRequest;
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // The season count is turned into seconds (seasons × daysInSeason × 24 × 60 × 60). For
        // example, one season of 10 days passes a delta of 864,000 seconds.
        return activeOrganization.worldOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement
            && WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), activeOrganization.worldOrganization.GetLastSetOrganizationOwnerTimestamp(), seasonsBeforeRequest* WorldTime.daysInSeason*24*60*60);
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData() { };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return activeOrganization.worldOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        WorldOrganization worldOrganization = activeOrganization.worldOrganization;
        // Once the owner is Self, both CanRequestEncounter and CanResolveEncounter are false for
        // this organization, because each requires the Settlement owner.
        worldOrganization.SetOrganizationOwner(OrganizationOwner.Self);
        activeOrganization.decidedToLeaveVillage = true;
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }

}
