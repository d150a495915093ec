/*
 * Lets an organization plead for lower taxes on one of its zones. A socage zone qualifies when its
 * land rate exceeds socagePercentageRequestThreshold, with the clergy rate added if the clergy tax
 * can be paid. A fee farm zone qualifies when its seasonal fee exceeds
 * feeFarmProducedResourcePercentage of the zone's net production value, with the clergy fee added
 * likewise. The context records a randomly chosen qualifying zone, which of the four levies to
 * cut, and the reduced value in floatValue or intValue. The pretext text and resolution both
 * switch on that choice.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TaxMeGentlyEncounter", menuName = "PublicHearingEncounters/TaxMeGentlyEncounter")]
public class TaxMeGentlyEncounter : PublicHearingEncounterDefinition
{
    /// <summary>
    /// Stored as an int in contextValue and cast back in ObtainEncounterPretext and
    /// OnResolveEncounter, so both read the same numbering.
    /// </summary>
    public enum Context
    {
        SocageLand,
        SocageClergy,
        FeeFarmLand,
        FeeFarmClergy
    }

    [Header("Specific")]
    [Range(0.0f, 1.0f)]
    public float socagePercentageRequestThreshold;
    [Range(0.0f, 1.0f)]
    public float feeFarmProducedResourcePercentage;
    [MinMaxSlider(0.0f, 1.0f)]
    public Vector2 minMaxSocageTaxPercentageReduction;
    [MinMaxSlider(0.0f, 1.0f)]
    public Vector2 minMaxOfFeeFarmTaxReduction;

    public override string ObtainEncounterPretext(PublicHearingEncounterContextData data)
    {
        Context context = (Context)data.contextValue;

        switch (context)
        {
            case Context.SocageLand:
                // floatValue is a fraction shown as a rounded percentage; for example, 0.24
                // displays as 24%.
                return LocalizationManager.GetEncounterPretext(this.encounterName) + ' ' + Mathf.RoundToInt(data.floatValue * 100.0f) + "% " + LocalizationManager.GetUIText("UI_forRuler");
            case Context.SocageClergy:
                return LocalizationManager.GetEncounterPretext(this.encounterName) + ' ' + Mathf.RoundToInt(data.floatValue * 100.0f) + "% " + LocalizationManager.GetUIText("UI_forClergy");
            case Context.FeeFarmClergy:
            {
                // intValue is the requested seasonal fee, split into gold, silver and copper parts
                // by Utils.GetMoneyDistribution for display.
                MoneyDistribution distribution = Utils.GetMoneyDistribution(data.intValue);
                return LocalizationManager.GetEncounterPretext(this.encounterName) + ' ' + distribution.gold + ' ' + LocalizationManager.GetDisplayName(ResourceName.GoldCoins) + ", " + distribution.silver + ' ' + LocalizationManager.GetDisplayName(ResourceName.SilverCoins) + ", " + distribution.copper + ' ' + LocalizationManager.GetDisplayName(ResourceName.CopperCoins) + ' ' + LocalizationManager.GetUIText("UI_forClergy");
            }
            // The default case covers FeeFarmLand and any other value, labelled as owed to the
            // ruler.
            default:
            {
                MoneyDistribution distribution = Utils.GetMoneyDistribution(data.intValue);
                return LocalizationManager.GetEncounterPretext(this.encounterName) + ' ' + distribution.gold + ' ' + LocalizationManager.GetDisplayName(ResourceName.GoldCoins) + ", " + distribution.silver + ' ' + LocalizationManager.GetDisplayName(ResourceName.SilverCoins) + ", " + distribution.copper + ' ' + LocalizationManager.GetDisplayName(ResourceName.CopperCoins) + ' ' + LocalizationManager.GetUIText("UI_forRuler");
            }
        }
    }

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Clergy levies count toward the thresholds only when the clergy tax can currently be
        // paid.
        bool obtainClergy = ClergyManager.instance.CanPayClergyTax();

        foreach (Zone zone in activeOrganization.GetOwnedZones(filterAssignedVilla: true))
        {
            ZoneTenure zoneTenure = zone.GetZoneTenure();

            float socagePercentage = zoneTenure.GetSocagePercentage();
            if (obtainClergy)
            {
                socagePercentage += zoneTenure.GetSocageClergyPercentage();
            }

            // Zones of other tenure types fall through both branches and never qualify.
            if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.socage && socagePercentage > this.socagePercentageRequestThreshold)
            {
                return true;
            }
            else if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.feefarm)
            {
                SeasonedTaxData zoneProductionAndConsumption = zone.GetLatestSeasonedTaxData();
                int zoneProduction = 0;
                // Without seasoned tax data, the production value stays 0, so any positive fee
                // qualifies.
                if (zoneProductionAndConsumption != null)
                {
                    // Net value sums (produced - consumed) × market price for each produced
                    // resource, ignoring consumption of resources that are not produced. For
                    // example, 10 produced and 4 consumed at price 5 adds 30.
                    foreach (KeyValuePair<ResourceName, int> resourceProduction in zoneProductionAndConsumption.resourcesProduced)
                    {
                        zoneProductionAndConsumption.resourcesConsumed.TryGetValue(resourceProduction.Key, out int consumedResources);
                        zoneProduction += (resourceProduction.Value - consumedResources) * MarketManager.instance.GetMarketPrice(resourceProduction.Key);
                    }
                }

                int liegeFee = zoneTenure.GetFeefarmSeasonalFee();
                if (obtainClergy)
                {
                    liegeFee += zoneTenure.GetFeefarmSeasonalClergyFee();
                }

                // For example, a fee of 20 against production worth 30 at percentage 0.5 gives 20
                // > 15, so the zone qualifies.
                if (liegeFee > zoneProduction * this.feeFarmProducedResourcePercentage)
                {
                    return true;
                }
            }

        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        bool obtainClergy = ClergyManager.instance.CanPayClergyTax();
        Zone selectedZone = null;
        float socagePercentageRequested = 0.0f;
        int seasonalFeefarmFeeRequested = 0;

        // These defaults remain if no zone qualifies, leaving zone null, which CanResolveEncounter
        // rejects.
        TaxMeGentlyEncounter.Context seasonContext = TaxMeGentlyEncounter.Context.SocageLand;

        // The first qualifying zone in a shuffled copy is taken, so the choice is random among
        // qualifying zones.
        List<Zone> ownedZones = new List<Zone>(activeOrganization.GetOwnedZones(filterAssignedVilla: true));
        Utils.RandomizeList(ownedZones);
        foreach (Zone zone in ownedZones)
        {
            ZoneTenure zoneTenure = zone.GetZoneTenure();

            float socagePercentage = zoneTenure.GetSocagePercentage();
            float socageClergyPercentage = zoneTenure.GetSocageClergyPercentage();
            float socageTotalPercentage = socagePercentage;
            if (obtainClergy)
            {
                socageTotalPercentage += socageClergyPercentage;
            }

            if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.socage && socageTotalPercentage > this.socagePercentageRequestThreshold)
            {
                selectedZone = zone;
                // The larger of the land and clergy rates is the one reduced; a tie, with clergy
                // payable, goes to the clergy rate.
                if (socagePercentage > socageClergyPercentage || !obtainClergy)
                {
                    seasonContext = TaxMeGentlyEncounter.Context.SocageLand;
                    // The reduced rate is the old rate times (1 - r), with r drawn from the
                    // configured range; for example, 0.3 with r = 0.2 gives 0.24. Mathf.Max keeps
                    // it at 0 or above.
                    socagePercentageRequested = Mathf.Max(0.0f, socagePercentage * (1.0f - Random.Range(this.minMaxSocageTaxPercentageReduction.x, this.minMaxSocageTaxPercentageReduction.y)));
                }
                else
                {
                    seasonContext = TaxMeGentlyEncounter.Context.SocageClergy;
                    socagePercentageRequested = Mathf.Max(0.0f, socageClergyPercentage * (1.0f - Random.Range(this.minMaxSocageTaxPercentageReduction.x, this.minMaxSocageTaxPercentageReduction.y)));
                }
                break;
            }
            else if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.feefarm)
            {
                SeasonedTaxData zoneProductionAndConsumption = zone.GetLatestSeasonedTaxData();
                int zoneProduction = 0;
                if (zoneProductionAndConsumption != null)
                {
                    foreach (KeyValuePair<ResourceName, int> resourceProduction in zoneProductionAndConsumption.resourcesProduced)
                    {
                        zoneProductionAndConsumption.resourcesConsumed.TryGetValue(resourceProduction.Key, out int consumedResources);
                        zoneProduction += (resourceProduction.Value - consumedResources) * MarketManager.instance.GetMarketPrice(resourceProduction.Key);
                    }
                }


                int feeFarmSeasonalFee = zoneTenure.GetFeefarmSeasonalFee();
                int feeFarmSeasonalClergyFee = zoneTenure.GetFeefarmSeasonalClergyFee();
                int liegeFee = feeFarmSeasonalFee;
                if (obtainClergy)
                {
                    liegeFee += feeFarmSeasonalClergyFee;
                }

                if (liegeFee > zoneProduction * this.feeFarmProducedResourcePercentage)
                {
                    selectedZone = zone;
                    // The choice mirrors socage: the larger fee is cut, and a tie with clergy
                    // payable cuts the clergy fee.
                    if (feeFarmSeasonalFee > feeFarmSeasonalClergyFee || !obtainClergy)
                    {
                        seasonContext = TaxMeGentlyEncounter.Context.FeeFarmLand;
                        // The result is rounded to whole money units; for example, a fee of 50
                        // with r = 0.3 gives 35.
                        seasonalFeefarmFeeRequested = Mathf.RoundToInt(feeFarmSeasonalFee * (1.0f - Random.Range(this.minMaxOfFeeFarmTaxReduction.x, this.minMaxOfFeeFarmTaxReduction.y)));
                    }
                    else
                    {
                        seasonContext = TaxMeGentlyEncounter.Context.FeeFarmClergy;
                        seasonalFeefarmFeeRequested = Mathf.RoundToInt(feeFarmSeasonalClergyFee * (1.0f - Random.Range(this.minMaxOfFeeFarmTaxReduction.x, this.minMaxOfFeeFarmTaxReduction.y)));
                    }
                    break;
                }
            }
        }

        return new PublicHearingEncounterContextData
        {
            zone = selectedZone,
            floatValue = socagePercentageRequested,
            intValue = seasonalFeefarmFeeRequested,
            contextValue = (int) seasonContext
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        Zone selectedZone = context.zone;
        // The zone must still exist and belong to the requesting organization; the
        // null-conditional treats a zone without tenure as not owned.
        if (selectedZone == null || selectedZone.GetZoneTenure()?.GetOwner() != activeOrganization)
        {
            return false;
        }
        ZoneTenure.TenureType zoneTenureType = selectedZone.GetZoneTenure().GetTenureType();
        // Only the tenure type is checked again, so a zone that switched between socage and fee
        // farm still passes. Resolution then sets whichever levy contextValue recorded.
        return zoneTenureType == ZoneTenure.TenureType.socage || zoneTenureType == ZoneTenure.TenureType.feefarm;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The stored value replaces the current rate or fee with the reduced one computed in the
        // context, rather than reducing it again.
        ZoneTenure zoneTenure = context.zone.GetZoneTenure();
        switch ((Context) context.contextValue)
        {
            case Context.SocageLand:
                zoneTenure.SetSocageLandPercentage(context.floatValue);
                break;
            case Context.SocageClergy:
                zoneTenure.SetSocageClergyPercentage(context.floatValue);
                break;
            case Context.FeeFarmLand:
                zoneTenure.SetFeefarmSeasonalFee(context.intValue);
                break;
            case Context.FeeFarmClergy:
                zoneTenure.SetFeefarmClergySeasonalFee(context.intValue);
                break;
        }
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
