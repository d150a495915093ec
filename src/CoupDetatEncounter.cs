/*
 * A coup encounter that can always be requested and always be resolved. Its context names the
 * ruling world organization. Resolving it ends the game with the coup trigger, while neglecting it
 * activates the coup opposition group.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CoupDetatEncounter", menuName = "PublicHearingEncounters/CoupDetatEncounter")]
public class CoupDetatEncounter : PublicHearingEncounterDefinition
{
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return true;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // The context carries only the ruling organization, read at the moment the context is
        // built.
        return new PublicHearingEncounterContextData()
        {
            worldOrganization = new List<WorldOrganization> { PlayerManager.instance.GetWorldRulingOrganization() }
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return true;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        GameManager.instance.SetGameOver(GameOverTrigger.CoupDetat);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Neglect is the branch of this class that keeps the game running, passing the coup on to
        // the opposition system instead.
        OppositionManager.instance.SetOppositionGroupActive(OppositionGroupTypes.Coup);
    }
}
