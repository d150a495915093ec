/*
 * Lets a family that suffered a recent unpunished crime ask for the culprit to be arrested. The
 * culprit must come from a player-controlled or player-owned family business. The request needs a
 * crime within the configured number of days whose criminal is still active and got away. The
 * context holds the NPC to arrest, and with chanceToAccuseWrongOrganizationMember this may be
 * another eligible member of the criminal's organization. Resolution marks that NPC for arrest.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NoPlaceToHideEncounter", menuName = "PublicHearingEncounters/NoPlaceToHideEncounter")]
public class NoPlaceToHideEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    public uint considerdCriminalActsWithinDays;
    [Range(0.0f, 1.0f)]
    public float chanceToAccuseWrongOrganizationMember;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Days are converted to seconds before the check; for example, 3 days gives 3 × 86400 =
        // 259200.
        if (activeOrganization.HadCrimeAgainstFamilyWithinTime(considerdCriminalActsWithinDays * 24u * 60u * 60u))
        {
            if (activeOrganization.CrimeAgainstFamilyCriminalIsActiveAndGotAway())
            {
                ActiveNPC crimeCriminal = activeOrganization.GetLastCrimeAgainstFamilyCriminal().activeNPC;
                if (crimeCriminal != null && crimeCriminal.GetActiveOrganization().IsControlledOrOwnedByPlayer() && crimeCriminal.GetActiveOrganization().worldOrganization.IsFamilyBusiness())
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        ActiveNPC acusedNpc = activeOrganization.GetLastCrimeAgainstFamilyCriminal().activeNPC;
        ActiveNPC npcToArrest = acusedNpc;

        if (MathUtils.RollChance(chanceToAccuseWrongOrganizationMember))
        {
            // Candidates come from every work group whose group name allows crime. Each candidate
            // must also have an occupation that allows crime, be out of jail and differ from the
            // real criminal.
            List<ActiveNPC> potentialCrimFellows = new List<ActiveNPC>();
            foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> entry in npcToArrest.GetActiveOrganization().worldOrganization.GetWorkGroups())
            {
                if (NPCManager.instance.CanWorkGroupMemberCommitCrime(entry.Key))
                {
                    foreach (WorkGroup workGroup in entry.Value)
                    {
                        foreach (ActiveNPC member in workGroup.GetActiveMembers())
                        {
                            if (member.CanNPCOccupationCommitCrime() && !member.IsInJail() && member != acusedNpc)
                            {
                                potentialCrimFellows.Add(member);
                            }
                        }
                    }
                }
            }

            // With no candidate, the real criminal stays the one to arrest, so a successful roll
            // does not always produce a wrong accusation.
            if (potentialCrimFellows.Count > 0)
            {
                npcToArrest = potentialCrimFellows[UnityEngine.Random.Range(0, potentialCrimFellows.Count)];
            }
        }

        return new PublicHearingEncounterContextData { activeNPC = npcToArrest };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The stored NPC is checked again at resolution. They must still have a world NPC, be
        // free, and belong to a player-controlled or player-owned family business, and a prisoner
        // seat must be free.
        return context.activeNPC.worldNPC != null &&
                !context.activeNPC.IsInJail() &&
                context.activeNPC.GetActiveOrganization().IsControlledOrOwnedByPlayer() &&
                context.activeNPC.GetActiveOrganization().worldOrganization.IsFamilyBusiness() &&
                CriminalityManager.instance.HasFreePrisonerSeat();
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        CriminalityManager.instance.MarkNPCForArresting(context.activeNPC, null);
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}
