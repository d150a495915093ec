/*
 * Public hearing encounter for stewardry zones whose seasonal salary is below a required amount.
 * That amount is members × days in season × 2 × the base price of NormalMeal. A request needs at
 * least one qualifying owned zone. The context picks one such zone at random and proposes the
 * required salary raised by a random fraction, and the pretext shows this as gold, silver and
 * copper. Resolving writes that amount as the zone's seasonal salary. CanResolveEncounter requires
 * the zone to still be owned by the organization and still be a stewardry.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "WeightlessWageEncounter", menuName = "PublicHearingEncounters/WeightlessWageEncounter")]
/// <summary>
/// This encounter is triggered if an organization is present that has a stewardry with a seasonal salary below what it requires. The encounter gives the player the option to raise the seasonal salary.
/// </summary>
public class WeightlessWageEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public Vector2 randomMinMaxStewardryIncreasePercentage;
    public override string ObtainEncounterPretext(PublicHearingEncounterContextData data)
    {
        // GetMoneyDistribution splits the proposed salary into coin counts, which are appended to
        // the localized pretext in gold, silver, copper order.
        var splitted = Utils.GetMoneyDistribution(data.intValue);
        return LocalizationManager.GetEncounterPretext(encounterName) + " " + splitted.gold + " " + LocalizationManager.GetDisplayName(ResourceName.GoldCoins) + ", " + splitted.silver + " " + LocalizationManager.GetDisplayName(ResourceName.SilverCoins) + ", " + splitted.copper + " " + LocalizationManager.GetDisplayName(ResourceName.CopperCoins);
    }

    int CalculateRequiredStewardrySalary(ActiveOrganization organization)
    {
        // For example, 3 members, 10 days per season and a meal price of 5 give 3 × 10 × 2 × 5 =
        // 300.
        return organization.GetActiveMembers().Count * (int)WorldTime.daysInSeason * 2 * EconomyManager.instance.GetResourceBasePrice(ResourceName.NormalMeal);
    }

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        int seasonalStewardrySalary = CalculateRequiredStewardrySalary(activeOrganization);
        foreach (var zone in activeOrganization.GetOwnedZones(false))
        {
            var tenure = zone.GetZoneTenure();
            if (tenure.GetTenureType() == ZoneTenure.TenureType.stewardry)
            {
                // The comparison is strict, so a salary exactly equal to the requirement does not
                // trigger the encounter.
                if (tenure.GetSewardrySeasonalSalary() < seasonalStewardrySalary)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        int seasonalStewardrySalary = CalculateRequiredStewardrySalary(activeOrganization);
        // If no zone qualifies, the context keeps a null zone and 0, and CanResolveEncounter then
        // returns false.
        Zone zone = null;
        int val = 0;
        // RandomizeList receives a copy, so the collection returned by GetOwnedZones is never
        // passed to it.
        var shuffledOwnedZones = new List<Zone>(activeOrganization.GetOwnedZones(false));
        Utils.RandomizeList(shuffledOwnedZones) ;
        foreach (var ownedZone in shuffledOwnedZones)
        {
            var tenure = ownedZone.GetZoneTenure();
            if (tenure.GetTenureType() == ZoneTenure.TenureType.stewardry)
            {
                var currentSeasonalPayment = tenure.GetSewardrySeasonalSalary();
                if (currentSeasonalPayment < seasonalStewardrySalary)
                {
                    zone = ownedZone;
                    // The range is a fraction, not a percent: (0.1, 0.3) gives a factor between
                    // 1.1 and 1.3, so a required 300 with a draw of 0.2 becomes 360 after
                    // rounding.
                    val = Mathf.RoundToInt(seasonalStewardrySalary * (1 + Random.Range(randomMinMaxStewardryIncreasePercentage.x, randomMinMaxStewardryIncreasePercentage.y)));
                    break;
                }
            }
        }


        return new PublicHearingEncounterContextData() { zone = zone, intValue = val };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        var affectedZone = context.zone;
        // If the tenure is null, the null-conditional yields null, which differs from the
        // organization, so resolution is refused. This also refuses a zone that changed owner
        // after the context was built.
        if (affectedZone == null || affectedZone.GetZoneTenure()?.GetOwner() != activeOrganization)
        {
            return false;
        }
        return affectedZone.GetZoneTenure().GetTenureType() == ZoneTenure.TenureType.stewardry;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        context.zone.GetZoneTenure().SetStewardrySeasonalSalary(context.intValue);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {


    }
}
