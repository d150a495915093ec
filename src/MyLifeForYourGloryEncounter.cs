/*
 * Lets an NPC ask at a public hearing to join the military, and enlists them when the request is
 * granted. The request needs the NPC's state to permit servant or military service, plus either a
 * peasant family business as the organization or a servant as the NPC. No context data is needed,
 * and neglecting the request changes nothing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MyLifeForYourGloryEncounter", menuName = "PublicHearingEncounters/MyLifeForYourGloryEncounter")]
public class MyLifeForYourGloryEncounter : PublicHearingEncounterDefinition
{
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return activeNpc.NPCStateAllowsToJoinServantOrMilitary()
            && (activeOrganization.worldOrganization.IsPeasantFamilyBusiness()
            || activeNpc.baseNPC.IsServant());
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData();
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The same test runs again at resolution, so an NPC who no longer qualifies is not
        // enlisted.
        return CanRequestEncounter(activeNpc, activeOrganization);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        MilitaryManager.instance.JoinMilitary(activeNpc);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
