/*
 * Lets a peasant family ask the ruler for money scaled to its size. The amount is
 * moneyPerMemberRequested times the organization's active member count; for example, 5 members at
 * 20 gives 100. Resolution needs the ruling organization to be able to donate the amount, then
 * donates each listed resource.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PovertyIsCrueltyEncounter", menuName = "PublicHearingEncounters/PovertyIsCrueltyEncounter")]
public class PovertyIsCrueltyEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public int moneyPerMemberRequested;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return activeNpc.GetWorldOrganization().IsPeasantFamilyBusiness();
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // The member count is read here, so members who join or leave later do not change the
        // requested sum.
        return new PublicHearingEncounterContextData
        {
            transaction = new List<ResourceCostTuple>()
            {
                new ResourceCostTuple(ResourceName.Money, activeOrganization.GetActiveMembers().Count * moneyPerMemberRequested),
            }
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        PlayerManager.instance.playerInventory.GetInventory();
        // Affordability is judged on the whole transaction list at once.
        return PlayerManager.instance.GetActiveRulingOrganization().CanDonateResources(context.transaction);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // If the NPC has no active organization by resolution time, nothing is donated.
        if (activeNpc.GetActiveOrganization() != null)
        {
            foreach (ResourceCostTuple resourceCost in context.transaction)
            {
                PlayerManager.instance.GetActiveRulingOrganization().DonateToOtherFamily(resourceCost.first, resourceCost.second, activeNpc.GetActiveOrganization(), true, true);
            }
        }
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Empty by design.
    }
}
