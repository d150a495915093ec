/*
 * Lets an NPC ask for a public celebration, which resolution schedules triggerCelebrationInDays
 * ahead. It takes place in a randomly chosen valid public area of the ruling organization, hosted
 * by a randomly chosen settlement family business that owns an inn. Requests are possible only
 * while no celebration day is set. Resolution also needs such a zone and such a host to exist, and
 * a Master of Affairs to be present. No context data is used.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RejoiceTogetherEncounter", menuName = "PublicHearingEncounters/RejoiceTogetherEncounter")]
public class RejoiceTogetherEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public int triggerCelebrationInDays;

    /// <summary>
    /// Pairs the host organization with the zone picked for the celebration.
    /// </summary>
    private class CelebrationPair
    {
        public ActiveOrganization organizer;
        public Zone celebrationZone;
        public CelebrationPair(ActiveOrganization organizer, Zone celebrationZone)
        {
            this.organizer = organizer;
            this.celebrationZone = celebrationZone;
        }
    }

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return !PublicCelebrationManager.instance.IsPublicCelebrationDaySet();
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // nothing needed really
        return new PublicHearingEncounterContextData();
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        bool hasNobleZone = false;
        // Only the ruling organization's own zones are considered, with assigned villa filtering.
        // Of those, only a public area that the celebration manager accepts counts.
        foreach (Zone zone in PlayerManager.instance.rulingActiveOrganization.GetOwnedZones(filterAssignedVilla: true))
        {
            if (zone.GetZoneAsset().zoneName == ZoneName.PublicArea)
            {
                if (PublicCelebrationManager.instance.IsValidCelebrationZone(zone))
                {
                    hasNobleZone = true;
                    break;
                }
            }
        }

        bool hasCommonerZone = false;
        // Any settlement-owned family business that owns at least one inn zone counts as a
        // possible host; the loop stops at the first one found.
        List<ActiveOrganization> innkeeperOrganizations = NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness);
        foreach (ActiveOrganization innkeeperOrganization in innkeeperOrganizations)
        {
            if (innkeeperOrganization.GetOwnedZones(ZoneName.Inn).Count > 0)
            {
                hasCommonerZone = true;
                break;
            }
        }

        return hasNobleZone && hasCommonerZone && !PublicCelebrationManager.instance.IsPublicCelebrationDaySet() && ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfAffairs);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        List<Zone> celebrationZoneSelection = new List<Zone>();
        // Zones here come from the ZoneName.PublicArea overload of GetOwnedZones and are then
        // filtered by the celebration manager's validity check.
        foreach (Zone zone in PlayerManager.instance.rulingActiveOrganization.GetOwnedZones(ZoneName.PublicArea))
        {
            if (PublicCelebrationManager.instance.IsValidCelebrationZone(zone))
            {
                celebrationZoneSelection.Add(zone);
            }            
        }

        List<ActiveOrganization> innkeeperOrganizations = new List<ActiveOrganization>();
        foreach (ActiveOrganization innkeeperOrganization in NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness))
        {
            if (innkeeperOrganization.GetOwnedZones(ZoneName.Inn).Count > 0)
            {
                innkeeperOrganizations.Add(innkeeperOrganization);
            }
        }

        // Both lists are rebuilt at resolution time; if either is empty, nothing is scheduled.
        if (innkeeperOrganizations.Count == 0 || celebrationZoneSelection.Count == 0) return;

        CelebrationPair celebrationZonePair = null;
        celebrationZonePair = RollKeeperAndZone(innkeeperOrganizations, celebrationZoneSelection);
        celebrationZoneSelection.Remove(celebrationZonePair.celebrationZone);

        PublicCelebrationManager.instance.ScheduleNextCelebration(celebrationZonePair.celebrationZone, celebrationZonePair.organizer, (uint) triggerCelebrationInDays);
    }

    /// <summary>
    /// Picks one host and one zone independently and uniformly at random, and removes the chosen
    /// zone from the caller's list. With an empty input list it returns a pair of nulls.
    /// </summary>
    private CelebrationPair RollKeeperAndZone(List<ActiveOrganization> keeperOrganizations, List<Zone> zones)
    {
        if (keeperOrganizations.Count == 0 || zones.Count == 0)
        {
            return new CelebrationPair(null, null);
        }

        ActiveOrganization keeperOrganization = keeperOrganizations[UnityEngine.Random.Range(0, keeperOrganizations.Count)];
        Zone zone = zones[UnityEngine.Random.Range(0, zones.Count)];
        zones.Remove(zone);

        return new CelebrationPair(keeperOrganization, zone);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
