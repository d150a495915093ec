/*
 * Offers an NPC a place in service. It can be requested when the NPC's state allows joining
 * servants or military, and either the organization is a peasant family business or the NPC is
 * military and is the General or no important person at all. Resolving adds the NPC to the
 * demesne's servants. Neglecting adds nothing beyond the base class relationship penalty.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AtYourServiceEncounter", menuName = "PublicHearingEncounters/AtYourServiceEncounter")]
public class AtYourServiceEncounter : PublicHearingEncounterDefinition
{
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Example: a military General from an artisan family passes, while a military important
        // person of any other type fails.
        return activeNpc.NPCStateAllowsToJoinServantOrMilitary()
            && (activeOrganization.worldOrganization.IsPeasantFamilyBusiness()
            || (activeNpc.baseNPC.IsMilitary()
            && (!activeNpc.baseNPC.IsImportantPerson()
            || activeNpc.baseNPC.GetImportantPersonType() == ImportantPersonType.General)));
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData();
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Resolution is allowed only while the request conditions still hold when the answer is
        // given.
        return CanRequestEncounter(activeNpc, activeOrganization);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        DemesneManager.instance.JoinServant(activeNpc);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
