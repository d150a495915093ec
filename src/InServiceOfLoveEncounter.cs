/*
 * A peasant family asks to bring in the NPC's partner, who is a servant. It can be requested when
 * the partner has an active NPC whose base NPC is a servant. The context stores that partner.
 * Resolving moves the partner into the requesting organization with the requesting NPC's work
 * group category and hierarchy type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InServiceOfLoveEncounter", menuName = "PublicHearingEncounters/InServiceOfLoveEncounter")]
public class InServiceOfLoveEncounter : PublicHearingEncounterDefinition
{
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return activeOrganization.worldOrganization.IsPeasantFamilyBusiness() && activeNpc.GetPartner() != null && activeNpc.GetPartner().HasActiveNPC()
            && activeNpc.GetPartner().baseNPC.IsServant();
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData()
        {
            activeNPC = activeNpc.GetPartner().activeNPC,
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Only servant status is checked again at resolution, using the partner captured in the
        // context.
        return context.activeNPC.baseNPC.IsServant();
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The partner takes the requesting NPC's category and hierarchy, not their own.
        NPCManager.instance.JoinOrganizationAndLeaveBelongings(context.activeNPC, activeOrganization, activeNpc.baseNPC.GetWorkGroupCategory(), activeNpc.baseNPC.GetWorkGroupHierarchyType(), false);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
