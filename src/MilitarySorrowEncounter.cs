/*
 * A family asks for one of its members serving in the ruler's military to come back. It can be
 * requested when a military worker of the ruling organization has this organization as their army
 * donation organization. The context picks one such worker at random. Resolving moves that worker
 * into the family as an initiated worker.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "MilitarySorrowEncounter", menuName = "PublicHearingEncounters/MilitarySorrowEncounter")]
public class MilitarySorrowEncounter : PublicHearingEncounterDefinition
{
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Returns at the first match; CalculateEncounterContextData repeats the same test to
        // collect every match.
        foreach(ActiveNPC worker in PlayerManager.instance.rulingActiveOrganization.GetActiveMembers())
        {
            if(worker.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Military  && worker.GetArmyDonationOrganization() == activeOrganization)
            {
                return true;
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        List<ActiveNPC>  activeNPCs = new List<ActiveNPC>();

        foreach (ActiveNPC worker in PlayerManager.instance.rulingActiveOrganization.GetActiveMembers())
        {
            if (worker.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Military && worker.GetArmyDonationOrganization() == activeOrganization)
            {
                activeNPCs.Add(worker);
            }
        }
        // Integer Random.Range excludes its upper bound, so any collected worker can be picked.
        return new PublicHearingEncounterContextData()
        {
            activeNPC = activeNPCs[UnityEngine.Random.Range(0, activeNPCs.Count)],
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        ActiveNPC activeNPC = context.activeNPC;
        // Checks again that the chosen worker is still in the ruling organization, still military,
        // and still donated by this family, since the choice was made when the context was built.
        return activeNPC.GetActiveOrganization().IsRulingOrganization() && activeNPC.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Military && activeNPC.GetArmyDonationOrganization() == activeOrganization;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        ActiveNPC activeNPC = context.activeNPC;
        // The worker always joins as an Worker with Initiated hierarchy, whatever their military
        // rank was.
        NPCManager.instance.JoinOrganizationAndLeaveBelongings(activeNPC, activeOrganization, WorkGroupCategory.Worker, WorkGroupHierarchyType.Initiated, false);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
