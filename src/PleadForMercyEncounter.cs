/*
 * Lets a family ask for one of its jailed members to be released early. A member qualifies while
 * in jail and not already due for release. The context stores one such member chosen at random,
 * and resolution checks the same condition again before setting their jail time to zero.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PleadForMercyEncounter", menuName = "PublicHearingEncounters/PleadForMercyEncounter")]
public class PleadForMercyEncounter : PublicHearingEncounterDefinition
{
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        foreach (ActiveNPC npc in activeOrganization.GetActiveMembers())
        {
            if (npc.IsInJail() && !npc.ShouldBeReleasedFromJail())
            {
                return true;
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        List<ActiveNPC> canBefreed = new List<ActiveNPC>();
        foreach (ActiveNPC npc in activeOrganization.GetActiveMembers())
        {
            if (npc.IsInJail() && !npc.ShouldBeReleasedFromJail())
            {
                canBefreed.Add(npc);
            }
        }

        // canBefreed is non-empty only when CanRequestEncounter would return true for this
        // organization; integer Random.Range excludes its upper bound.
        ActiveNPC freedNpc = canBefreed[UnityEngine.Random.Range(0, canBefreed.Count)];

        return new PublicHearingEncounterContextData { activeNPC = freedNpc };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return context.activeNPC.IsInJail() && !context.activeNPC.ShouldBeReleasedFromJail();
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Passing zero as the jail time is how the early release is granted here.
        context.activeNPC.UpdateJailTime(0);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
