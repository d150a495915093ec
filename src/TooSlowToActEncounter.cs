/*
 * Public hearing encounter that can always be requested and resolved. Its context lists the world
 * organization of every Coup opposition group member, with each organization listed once.
 * Resolving raises, for each player-controlled or player-owned family business among the NPC's
 * opposition members, the relationship toward the player's ruling world organization, then tries
 * to dismantle the opposition. Neglecting tries the dismantle first and then expels those same
 * families.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TooSlowToActEncounter", menuName = "PublicHearingEncounters/TooSlowToActEncounter")]
/// <summary>
/// This is the encounter that biases the story to elaborate the Coup if everything is settled destiny
/// </summary>
public class TooSlowToActEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    [Range(0,1)]
    public float coupOrganizationRelationshipIncreaseOnPositive;
    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return true;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        var ret = new PublicHearingEncounterContextData();
        // The list is created up front, so the context holds an empty list rather than null when
        // the group has no members.
        ret.worldOrganization = new List<WorldOrganization>();
        // The HashSet ensures an organization with several opposition members is added only once.
        var allOrgs = new HashSet<ActiveOrganization>();
        foreach (var oppositionMember in OppositionManager.instance.oppositionGroups[OppositionGroupTypes.Coup].GetMembers())
        {
            allOrgs.Add(oppositionMember.GetActiveOrganization());
        }
        foreach (var org in allOrgs)
        {
            ret.worldOrganization.Add(org.worldOrganization);
        }
        return ret;
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return true;
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        var members = OppositionManager.instance.GetOppositionMembers(activeNpc);
        HashSet<ActiveOrganization> allOrgs = new HashSet<ActiveOrganization>();
        foreach (var member in members)
        {
            allOrgs.Add(member.GetActiveOrganization());
        }
        // The ruling organization is fetched once and used as the relationship target for every
        // qualifying organization.
        var worldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        foreach (var org in allOrgs)
        {
            if (org.IsControlledOrOwnedByPlayer() && org.worldOrganization.IsFamilyBusiness())
            {
                // The increase comes from a slider limited to 0 to 1.
                org.worldOrganization.ChangeRelationship(worldOrganization, coupOrganizationRelationshipIncreaseOnPositive);
            }
        }
        OppositionManager.instance.TryDismantleOpposition(activeNpc);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Organizations are collected before TryDismantleOpposition runs, so the expel loop uses
        // the membership as it was when the encounter was neglected.
        var members = OppositionManager.instance.GetOppositionMembers(activeNpc);
        HashSet<ActiveOrganization> allOrgs = new HashSet<ActiveOrganization>();
        foreach (var member in members)
        {
            allOrgs.Add(member.GetActiveOrganization());
        }
        OppositionManager.instance.TryDismantleOpposition(activeNpc);
        foreach (var org in allOrgs)
        {
            if (org.IsControlledOrOwnedByPlayer() && org.worldOrganization.IsFamilyBusiness())
            {
                NPCManager.instance.ExpelFamily(org, false);
            }
        }
    }
}
