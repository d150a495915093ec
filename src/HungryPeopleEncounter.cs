/*
 * A hungry family asks the ruler for meals. It can be requested when any active member's eat-need
 * deprivation is at least 0.25. The context asks for mealsPerMember normal meals per active
 * member. Resolution requires the ruling organization to be able to donate them, and then moves
 * them to the NPC's current organization.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "HungryPeopleEncounter", menuName = "PublicHearingEncounters/HungryPeopleEncounter")]
public class HungryPeopleEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public int mealsPerMember = 5;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        foreach(ActiveNPC activeMember in activeOrganization.GetActiveMembers())
        {
            // The first member at or above the 0.25 threshold ends the search.
            if(activeMember.AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDeprivationValue() >= 0.25f)
            {
                return true;
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // The amount is fixed here from the member count at context time.
        return new PublicHearingEncounterContextData()
        {
            transaction = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.NormalMeal, activeOrganization.GetActiveMembers().Count * mealsPerMember) },
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        PlayerManager.instance.playerInventory.GetInventory();
        return PlayerManager.instance.GetActiveRulingOrganization().CanDonateResources(context.transaction);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The donation target is the NPC's organization at resolution time; if that is null,
        // nothing is donated.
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
