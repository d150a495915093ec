/*
 * A marriage request between an NPC and their romance. It is offered when neither side has a
 * partner, the romance has an active NPC, and both families are peasant family businesses.
 * Resolving marries the two NPCs with resources inherited and sends a notification. Neglecting
 * flags the marriage as neglected on both sides, may break up the romance, and counts a refusal
 * stat. That flag later makes GetRequestProbabilityReduction return a reduction for the same NPC.
 */
using Achievements;
using Needs;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DeeplyInLoveEncounter", menuName = "PublicHearingEncounters/DeeplyInLoveEncounter")]
public class DeeplyInLoveEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    [Range(0, 1)]
    public float breakUpChanceOnNeglected;
    [Range(-2f, 0)]
    public float breakUpRelationshipChange;
    /// <summary>
    /// Returned as the request probability reduction once this NPC's marriage has been flagged as
    /// neglected; otherwise the reduction is zero.
    /// </summary>
    public float requestProbabilityReductionByNeglection;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return activeNpc.worldNPC.IsEngagedWithRomance()
            && activeNpc.worldNPC.GetPartner() == null
            && activeNpc.GetRomance().HasActiveNPC()
            && activeNpc.GetRomance().activeNPC.GetPartner() == null
            && activeOrganization.worldOrganization.IsPeasantFamilyBusiness()
            && activeNpc.GetRomance().GetWorldOrganization().IsPeasantFamilyBusiness();
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData()
        {
            activeNPC = activeNpc.GetRomance().activeNPC,
            worldOrganization = new List<WorldOrganization> { activeNpc.GetRomance().GetWorldOrganization() }
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        return CanRequestEncounter(activeNpc, activeOrganization);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The partner is read again from the current romance rather than from the context data.
        ActiveNPC initialActiveNPC = activeNpc;
        ActiveNPC encounteredActiveNPC = activeNpc.GetRomance().activeNPC;

        ActiveOrganization initialOrganization = initialActiveNPC.GetActiveOrganization();
        ActiveOrganization encounteredOrganization = encounteredActiveNPC.GetActiveOrganization();
        ActiveOrganization.GetMarried(initialActiveNPC, encounteredActiveNPC, initialOrganization, encounteredOrganization, inheritResources: true);

        NotificationManager.instance.TriggerNotification(NotificationName.VillagersMarried, NotificationContextTypeName.ActiveNPC, null, new List<INotificationTarget>() { initialActiveNPC, encounteredActiveNPC});
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Skips the flags and the break-up roll if the romance is gone or has no active NPC; the
        // refusal stat below is counted in either case.
        if (activeNpc.worldNPC.IsEngagedWithRomance() && activeNpc.GetRomance().HasActiveNPC())
        {
            activeNpc.worldNPC.SetMarriageWasNeglected();
            activeNpc.GetRomance().SetMarriageWasNeglected();

            if(MathUtils.RollChance(breakUpChanceOnNeglected))
            {
                activeNpc.worldNPC.ChangeRelationship(activeNpc.GetRomance(), breakUpRelationshipChange);
                activeNpc.worldNPC.TryBreakUpRomance();
            }
        }

        AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.MarriageRefusalMade, 1);
    }

    public override float GetRequestProbabilityReduction(ActiveNPC activeNpc)
    {
        if(activeNpc.worldNPC.GetMarriageWasNeglected() == false)
        {
            return 0;
        }

        return requestProbabilityReductionByNeglection;
    }
}
