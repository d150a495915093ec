/*
 * Lets an NPC cool down after vandalism while returning. The NPC sits on an unreserved chair in a
 * zone its organization owns, or otherwise stands on a tile in its most important owned zone.
 * Planning favours the nearest free chair and falls back to an edge without a target only when the
 * organization owns zones. Target search appends up to five random walkable tiles to the
 * distance-sorted chairs. Execution lasts the scaled base time, restores comfort while on a chair,
 * and on success marks the criminal act as finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Timespan = System.TimeSpan;
using System;

public class ACTemperDown : ACFleeCrimeScene
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACTemperDown(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        this.baseExecutionTime = 1800; // 30 minutes
    }

    /// <summary>
    /// Accepts only non-prison chairs whose owning zone belongs to the agent's own organization.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // NPC can temper in chairs
        var structure = targetable as Structure;
        if (structure != null)
        {
            var chairBehavior = structure.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            if (chairBehavior != null && !chairBehavior.IsForPrison())
            {
                return structure.GetOwningZone().GetZoneOwner() == this.AIAgent.AIAgentType.GetActiveOrganization();
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var npc = (ActiveNPC)this.AIAgent.AIAgentType;
        var criminalAct = npc.GetCriminalAct();
        // All three conditions must hold: a criminal act exists, the NPC is in the Returning
        // state, and the act is vandalism.
        if (criminalAct == null || npc.GetCriminalActState() != ActiveNPC.CriminalActState.Returning || criminalAct.criminalActName != CriminalActName.Vandalism)
        {
            // Don't show this if not vandalism
            return null;
        }

        var agentPos = this.AIAgent.GetPosInGrid();
        var sortedTargets = AIActivity.SortTargetsByDistance(activityTargets, agentPos);
        // Checks chairs nearest first and returns an edge to the first one with no current or
        // planned reservers apart from this agent.
        foreach (var target in sortedTargets)
        {
            // Return the first chair that no other agent is reserving or plans to reserve (can still reserve if current reservers are at max)
            if (!target.IsOrHasPlannedReservers(this.AIAgent))
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, target);
        }

        // No chairs available, temper down in place (if there are any owned zones to temper down in)
        if (this.AIAgent.AIAgentType.GetActiveOrganization().GetOwnedZones(false).Count == 0)
            return null;

        // An edge with no target, so TryGetValidTargets supplies zone tiles at execution.
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Stand in the most important zone otherwise
        var agentPos = this.AIAgent.GetPosInGrid();
        var sortedTargets = AIActivity.SortTargetsByDistance(activityTargets, agentPos);

        // Get most important zone
        var ownedZones = this.AIAgent.AIAgentType.GetActiveOrganization().GetOwnedZones(false);
        Zone mostImportantZone = null;
        int closestZoneDistance = int.MaxValue;
        bool zoneIsHousehold = false;
        // A household zone always beats a non-household one, and between zones of the same kind
        // the nearer pivot wins. For example, a non-household zone at squared distance 4 loses to
        // a household zone at 100.
        foreach (var zone in ownedZones)
        {
            int zoneDistance = (zone.zonePivot - agentPos).sqrMagnitude;
            bool isHousehold = zone.GetZoneBehaviour() is ZoneBehaviors.HouseholdBehavior;
            if (mostImportantZone == null || (isHousehold && !zoneIsHousehold) ||
                (zoneDistance < closestZoneDistance && isHousehold == zoneIsHousehold))
            {
                mostImportantZone = zone;
                closestZoneDistance = zoneDistance;
                zoneIsHousehold = isHousehold;
            }
        }

        if (mostImportantZone != null)
        {
            // Don't invalidate, instead pick positions in the zone (at max 5) and add them to the sorted list, because there may be other people also in zone wanting to reserve a position in there
            var zoneTiles = mostImportantZone.GetZoneTiles();
            int tries = 0;
            var additionalTempTargets = new List<IAITargetable>();
            // Capped at 20 random draws and 5 accepted tiles, so a zone with few usable tiles
            // cannot loop forever.
            while (zoneTiles.Count != 0 && additionalTempTargets.Count < 5 && tries < 20)
            {
                // Try a random position in the zone
                tries++;
                var randomIndex = UnityEngine.Random.Range(0, zoneTiles.Count);
                var randomTile = zoneTiles[randomIndex];

                // A tile is accepted only if it is on the map, walkable by NPCs (non-zero
                // friction) and reservable.
                if (WorldManager.IsWithinMapBoundaries(randomTile) && WorldManager.instance.mapData[randomTile.x, randomTile.y].GetNPCFriction() != 0 && WorldManager.instance.mapData[randomTile.x, randomTile.y].locationTargetable.CanReserve())
                    additionalTempTargets.Add(WorldManager.instance.mapData[randomTile.x, randomTile.y].locationTargetable);
            }
            // Zone tiles go after the sorted chairs, so chairs are tried first.
            sortedTargets.AddRange(additionalTempTargets);
        }

        if (sortedTargets.Count == 0)
            return null;

        return sortedTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var structure = this.activityExecutionTarget as Structure;
        bool isChair = structure != null && structure.GetStructureBehavior() is StructureBehavior.ChairBehavior;

        // Occupy
        if (isChair)
        {
            // Only chairs are occupied. The Comfort need is switched off for the stay and switched
            // back on at the end.
            this.AIAgent.OccupyTargetable(this.activityExecutionTarget, true);
            this.AIAgent.ToggleNeed(Needs.AgentNeedName.Comfort, false);
        }

        float targetTime = this.CalculateTargetTime(this.baseExecutionTime);
        while (!this.executionInterrupted && this.timePassed < targetTime)
        {
            this.timePassed += GameManager.instance.GetGameTimeSecondsDelta();

            // Decrease need over time while occupying
            if (isChair)
            {
                // The decrease per step is the step's seconds divided by (durationMinutes × 60).
                // With a 60-minute regen time, 1800 seconds removes 0.5.
                this.AIAgent.DecreaseNeed(Needs.AgentNeedName.Comfort,
                    GameManager.instance.GetGameTimeSecondsDelta() * (1f/((Needs.AgentNeedWithRegenDefinition)this.AIAgent.needs[Needs.AgentNeedName.Comfort].GetNeedDefinition()).moodBufferRegenTime.durationMinutes) / 60f);
            }

            yield return 0;
        }

        // Only an uninterrupted run finishes the criminal act.
        if (!this.executionInterrupted)
        {
            this.executedSuccessfuly = true;
            ((ActiveNPC)this.AIAgent.AIAgentType).SetCriminalActStateFinished();
        }
        else
        {
            this.executedSuccessfuly = false;
        }

        // Runs on every path, including non-chair runs, so Comfort is always re-enabled.
        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Comfort, true);
        ResetTimePassed();
    }
}
