/*
 * Sends an NPC to a Sunday service: nobles use chapel zones, everyone else church zones. A zone
 * qualifies when one of its speaker tables is reserved by an agent pursuing GHoldSundayService and
 * it has a reservable service chair. Targets are service chairs, grouped by speaker table with the
 * table nearest the agent first. During execution the NPC sits in the chair, waits for the start
 * hour and an active speaker, then counts time toward the stop hour while the speaker keeps going.
 * Ending near or after the stop hour applies the SpirituallyLifted debuff and marks the service
 * attended.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using StructureBehavior;
using UnityEngine;

public class ACAttendSundayService : AIActivity
{
    public ACAttendSundayService(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_attendSundayService", true, true);
        weight = 5;
    }

    public override bool ActivityIsNotDifficultyScalable => true;

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<Zone> validZones;
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        if (activeNPC.baseNPC.IsNobleClass())
        {
            validZones = ClergyManager.instance.GetChapelZones();
        }
        else
        {
            validZones = ClergyManager.instance.GetChurchZones();
        }

        foreach (Zone validZone in validZones)
        {
            Structure speakerTable;
            // The planning check only needs a reserving speaker, not an active one, and the edge
            // carries no target; the actual chair is picked later from TryGetValidTargets.
            if (IsSpeakerInZone(validZone, out speakerTable, false))
            {
                foreach (Structure structure in ClergyManager.instance.GetServiceChairs(validZone))
                {
                    // One reservable chair in any qualifying zone is enough to offer the edge.
                    if (structure.CanReserve())
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                }
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<Zone> validZones;
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        if (activeNPC.baseNPC.IsNobleClass())
        {
            validZones = ClergyManager.instance.GetChapelZones();
        }
        else
        {
            validZones = ClergyManager.instance.GetChurchZones();
        }

        List<Structure> speakerTables = new List<Structure>();
        foreach (Zone zone in validZones)
        {
            Structure speakerTable;
            if (IsSpeakerInZone(zone, out speakerTable, false))
            {
                speakerTables.Add(speakerTable);
            }

        }

        // Ordering example: with tables A at distance 3 and B at distance 8, all of A's chairs
        // come first, each group sorted by distance to its own table.
        List<IAITargetable> sortedSpeakerTables = SortTargetsByDistance(new List<IAITargetable>(speakerTables), AIAgent.posInGrid, 0f);
        List<IAITargetable> serviceChairs = new List<IAITargetable>();
        foreach (IAITargetable speakerTable in sortedSpeakerTables)
        {
            Structure structure = speakerTable as Structure;
            List<IAITargetable> sortedServiceChairs = SortTargetsByDistance(new List<IAITargetable>(ClergyManager.instance.GetServiceChairs(structure.GetOwningZone())), speakerTable.GetPosInGrid(), 0f);
            serviceChairs.AddRange(sortedServiceChairs);
        }

        // An empty list is turned into null, the same "no targets" result the other activities
        // return.
        if (serviceChairs.Count == 0)
        {
            return null;
        }
        return serviceChairs;
    }

    /// <summary>
    /// The zone comes from the chair being executed on, and here the speaker must actually be
    /// executing, not just holding the reservation.
    /// </summary>
    private bool IsSpeakerExecutingAtService()
    {
        if (activityExecutionTarget != null && !activityExecutionTarget.Equals(null))
        {
            Structure structure = activityExecutionTarget as Structure;
            if (structure != null)
            {
                Zone zone = structure.GetOwningZone();

                Structure speakerTable;
                if (IsSpeakerInZone(zone, out speakerTable, true))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first speaker table in the zone with a reserver whose current goal is
    /// GHoldSundayService; with requireExecuting false a bare reservation counts, and speakerTable
    /// is null when nothing matches.
    /// </summary>
    private bool IsSpeakerInZone(Zone zone, out Structure speakerTable, bool requireExecuting)
    {
        foreach (Structure structure in ClergyManager.instance.GetServiceSpeakerTables(zone))
        {
            foreach (AIAgent reserver in structure.GetReservers())
            {
                if (reserver.currentGoal is GHoldSundayService)
                {
                    if (requireExecuting == false || reserver.IsExecutingActivity())
                    {
                        speakerTable = structure;
                        return true;
                    }
                }
            }
        }

        speakerTable = null;
        return false;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Releases whatever the agent occupied before, then sits in the chair if the target is a
        // structure.
        if (AIAgent.IsOccupyingTargetable())
        {
            AIAgent.LeaveTargetable();
        }
        if (activityExecutionTarget is Structure)
        {
            AIAgent.OccupyTargetable(activityExecutionTarget, true);
        }
        // Waits until interrupted, until the start hour is reached with the speaker executing, or
        // until the stop hour arrives regardless of the speaker.
        while (!executionInterrupted
            && (WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < ClergyManager.instance.clergyData.sundayServiceStartHour || !IsSpeakerExecutingAtService())
            && WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < ClergyManager.instance.clergyData.sundayServiceStopHour)
        {
            yield return null;
        }

        if (executionInterrupted)
        {
            executedSuccessfuly = false;
            ResetTimePassed();
            yield break;
        }

        // The duration is set only when not already known: seconds left until the stop hour, e.g.
        // stop hour 11 and 10:30:00 (37800 s) gives 39600 − 37800 = 1800 s. If the wait ended
        // without an active speaker, attendance fails.
        if (targetTime <= 0)
        {
            if (!IsSpeakerExecutingAtService())
            {
                executedSuccessfuly = false;
                yield break;
            }

            uint worldSeconds = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
            targetTime = ClergyManager.instance.clergyData.sundayServiceStopHour * 60f * 60f - worldSeconds;
        }

        if (AIAgent.progressBar != null)
        {
            AIAgent.progressBar.Begin(targetTime, timePassed);
        }

        // Yields one frame after starting the progress bar before time is counted.
        yield return 0;

        // Time counts only while the speaker keeps executing; if the speaker stops, the loop ends
        // early and the time check below decides success.
        while (!executionInterrupted && IsSpeakerExecutingAtService())
        {
            float delta = GameManager.instance.GetGameTimeSecondsDelta();
            timePassed += delta;

            if (timePassed >= targetTime)
            {
                timePassed = 0;
                break;
            }

            yield return 0;
        }

        if (AIAgent.progressBar != null)
        {
            AIAgent.progressBar.End();
        }

        uint worldTime = GameManager.instance.GetWorldTime();
        uint hour = WorldTime.GetHourOfDay(worldTime);
        uint minutes = WorldTime.GetMinutesOfHour(worldTime);
        // Success window: at or past the stop hour, or in the final quarter hour before it; with
        // stop hour 11, 10:46 succeeds while 10:45 fails.
        if (executionInterrupted == false && (hour >= ClergyManager.instance.clergyData.sundayServiceStopHour || (hour == ClergyManager.instance.clergyData.sundayServiceStopHour - 1 && minutes > 45)))
        {
            executedSuccessfuly = true;
            AIAgent.GetDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.SpirituallyLifted));
            (AIAgent.AIAgentType as ActiveNPC).MarkAttendedSundayService();
        }
        ResetTimePassed();
    }

    /// <summary>
    /// Chairs are taken with OccupyTargetable rather than through reserved access points.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

}
