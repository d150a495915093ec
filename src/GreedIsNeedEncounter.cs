/*
 * An artisan family asks the ruler for money. The amount is the organization's active member count
 * times moneyPerMemberRequested, fixed when the context is built. Resolution requires the ruling
 * organization to be able to donate that transaction, and then donates each entry to the NPC's
 * current organization.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GreedIsNeedEncounter", menuName = "PublicHearingEncounters/GreedIsNeedEncounter")]
public class GreedIsNeedEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public int moneyPerMemberRequested;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return activeNpc.GetWorldOrganization().IsArtisanFamilyBusiness();
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Example: 4 active members at 10 per member request 40 money; later changes in membership
        // do not alter this amount.
        return new PublicHearingEncounterContextData()
        {
            transaction = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, activeOrganization.GetActiveMembers().Count * moneyPerMemberRequested) },
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return PlayerManager.instance.GetActiveRulingOrganization().CanDonateResources(context.transaction);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // If the NPC no longer has an active organization, nothing is donated.
        if(activeNpc.GetActiveOrganization() != null)
        {
            foreach (var transactionEntry in context.transaction)
            {
                PlayerManager.instance.GetActiveRulingOrganization().DonateToOtherFamily(transactionEntry.first, transactionEntry.second, activeNpc.GetActiveOrganization(), true, true);
            }
        }
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
