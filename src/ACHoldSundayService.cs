/*
 * Plans and runs a Sunday service for clergy NPCs. The agent's role picks the candidate zones: the
 * minister uses church zones and the organization's active bishop uses chapel zones. A monk uses
 * church zones only while the minister's current goal is a GHoldSundayService, and anyone else
 * gets no plan. A zone qualifies when it has service chairs and speaker tables and none of those
 * tables is reserved. Planning only checks that some zone qualifies, target selection returns the
 * speaker tables of the nearest qualifying zone, and execution waits for the configured start hour
 * and then runs until the stop hour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACHoldSundayService : AIActivity
{
    public ACHoldSundayService(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_holdSundayService", true);
        // The weight is passed into each GOAPEdge this class builds.
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // No targetable passes validation here; this class supplies its targets through the zone
        // search in TryGetValidTargets.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeAgent = (ActiveNPC)AIAgent.AIAgentType;
        ActiveOrganization activeOrg = activeAgent.GetActiveOrganization();

        ActiveNPC activeMinister = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister);
        
        List<Zone> zones = null;
        // The branches are checked in order, so an agent who is both minister and bishop gets
        // church zones.
        if (activeAgent == activeMinister)
        {
            zones = ClergyManager.instance.GetChurchZones();
        }
        else if (activeAgent == activeOrg.GetActiveBishop())
        {
            zones = ClergyManager.instance.GetChapelZones();
        }
        else if ((activeMinister?.AIAgent.currentGoal as GHoldSundayService) != null && activeAgent.GetAssignedWorkGroupName() == WorkGroupName.Monks)
        {
            zones = ClergyManager.instance.GetChurchZones();
        }
        else
        {
            return null;
        }

        foreach (Zone zone in zones) 
        {
            List<Structure> chairs = ClergyManager.instance.GetServiceChairs(zone);
            List<Structure> speakerTables = ClergyManager.instance.GetServiceSpeakerTables(zone);
            // One reserved speaker table disqualifies the whole zone, even if other tables in it
            // are free.
            bool speakerTableUnavailable = false;

            foreach (Structure speakerTable in speakerTables) 
            {
                if (speakerTable.IsReserved()) 
                {
                    speakerTableUnavailable = true;
                    break;
                }
            }

            if (chairs.Count > 0 && speakerTables.Count > 0 && !speakerTableUnavailable)
            {
                // The edge carries no target and no cost; the concrete speaker tables are chosen
                // later by TryGetValidTargets.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }
        
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveNPC activeAgent = (ActiveNPC)AIAgent.AIAgentType;
        ActiveOrganization activeOrg = activeAgent.GetActiveOrganization();

        ActiveNPC activeMinister = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister);

        List<Zone> zones;
        if (activeAgent == activeMinister)
        {
            zones = new List<Zone>(ClergyManager.instance.GetChurchZones());
        }
        else if (activeAgent == activeOrg.GetActiveBishop())
        {
            zones = new List<Zone>(ClergyManager.instance.GetChapelZones());
        }
        else if ((activeMinister?.AIAgent.currentGoal as GHoldSundayService) != null && activeAgent.GetAssignedWorkGroupName() == WorkGroupName.Monks)
        {
            zones = ClergyManager.instance.GetChurchZones();
        }
        else
        {
            return null;
        }

        Vector3Int pos = AIAgent.GetPosInGrid();
        // Sorts the zones in place by squared grid distance from each zone pivot to the agent,
        // nearest first, so the first qualifying zone found below is the closest one.
        zones.Sort((zoneA, zoneB) => (zoneA.zonePivot - pos).sqrMagnitude - (zoneB.zonePivot - pos).sqrMagnitude);

        foreach (Zone zone in zones)
        {
            List<Structure> chairs = ClergyManager.instance.GetServiceChairs(zone);
            List<Structure> speakerTables = ClergyManager.instance.GetServiceSpeakerTables(zone);
            bool speakerTableUnavailable = false;

            foreach (Structure speakerTable in speakerTables)
            {
                if (speakerTable.IsReserved())
                {
                    speakerTableUnavailable = true;
                    break;
                }
            }

            if (chairs.Count > 0 && speakerTables.Count > 0 && !speakerTableUnavailable)
            {
                // Returns every speaker table of that zone ordered by distance, not only the
                // nearest one.
                return SortTargetsByDistance(new List<IAITargetable>(speakerTables), AIAgent.GetPosInGrid());
            }
        }
        
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Polls once per frame until the world hour reaches the configured start hour; an
        // interruption ends the wait early and fails the activity.
        while (!executionInterrupted && WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < ClergyManager.instance.clergyData.sundayServiceStartHour)
        {
            yield return null;
        }
        
        if (executionInterrupted) 
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The duration is computed only when none is pending, as seconds left until the stop hour:
        // with a stop hour of 12 at 10:00 (36000 seconds into the day), targetTime is 43200 -
        // 36000 = 7200.
        if (targetTime <= 0)
        {
            uint currSecond = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
            targetTime = ClergyManager.instance.clergyData.sundayServiceStopHour * 60f * 60f - currSecond;
        }

        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        // Resetting to -1 makes the next run recompute the duration from the clock instead of
        // reusing this one.
        targetTime = -1f;
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
