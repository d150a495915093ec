/*
 * Public hearing encounter for an organization that is short on money. The player can pay
 * grantedMoneyPerFamilyMember for each family member from the active ruling organization.
 * Declining does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "WealthForTheHungryEncounter", menuName = "PublicHearingEncounters/WealthForTheHungryEncounter")]
/// <summary>
/// This encounter is triggered if an organization is present that is low on money. The encounter gives the player the option to give them money or decline.
/// </summary>
public class WealthForTheHungryEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public int grantedMoneyPerFamilyMember;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // The threshold is twice the low-on-money amount per member. With 4 members and 50 per
        // NPC, the threshold is 400, so 399 money qualifies and 400 does not. With zero members
        // the threshold is 0, and the encounter only fires if money is negative.
        return activeOrganization.allInventoryCollection.GetInventory().GetResourceAmount(ResourceName.Money) < activeOrganization.familyMembers.Count * NPCManager.instance.npcData.lowOnMoneyPerNPCAmount * 2;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData()
        {
            transaction = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, grantedMoneyPerFamilyMember * activeOrganization.familyMembers.Count) }
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Affordability is checked at resolution time, so money spent after the context was built
        // is counted.
        return PlayerManager.instance.GetActiveRulingOrganization().CanDonateResources(context.transaction);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        foreach (var t in context.transaction)
        {
            // The recipient is the NPC's own organization, taken from activeNpc rather than the
            // activeOrganization parameter. t.first is the resource and t.second is the amount.
            PlayerManager.instance.GetActiveRulingOrganization().DonateToOtherFamily(t.first,t.second, activeNpc.GetActiveOrganization(), true, true);
        }
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
