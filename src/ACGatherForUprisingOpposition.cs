/*
 * Gathering toward an uprising for an NPC that follows an opposition leader. An edge exists only
 * when OppositionManager says the NPC should take part in an offensive uprising and the NPC has an
 * opposition leader. Targets are tried in order: a random spot in the largest zone with public
 * structures, then in the largest zone the leader's organization owns, then the NPC's own cell if
 * it is the leader, and finally random positions around it. Execution faces the leader and then
 * turns toward them at random until interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class ACGatherForUprisingOpposition : ACGatherForUprising
{
    public ACGatherForUprisingOpposition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) { }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        if (!OppositionManager.instance.ShouldParticipateInUprisingInOffence(npc)) {
            return null;
        }
        if (OppositionManager.instance.GetOppositionLeaderForNPC(npc) == null) {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        ActiveNPC oppositionLeader = OppositionManager.instance.GetOppositionLeaderForNPC(npc);
        if (oppositionLeader == null) {
            return null;
        }
        List<Zone> publicZones = new List<Zone>(WorldManager.instance.zonesWithPublicStructures);
        // The zones are sorted by tile count in descending order, so index 0 is the largest. For
        // example, zones of 25 and 40 tiles end up ordered 40, 25.
        publicZones.Sort((Zone zoneA, Zone zoneB) => {
            return zoneB.GetZoneTilesCount() - zoneA.GetZoneTilesCount();
        });

        // Once any public zone exists, only the largest one is tried. If it yields no random
        // target, null is returned and the leader's zones are never considered.
        if (publicZones.Count > 0) {
            var targets = ACWalkToRandomZonePosition.GetRandomTargetsFromZoneTiles(publicZones[0]);
            if (targets.Count > 0) {
                return targets;
            } else {
                return null;
            }
        }
        List<Zone> oppositionLeaderZones = new List<Zone>(oppositionLeader.GetActiveOrganization().GetOwnedZones(false));
        oppositionLeaderZones.Sort((Zone zoneA, Zone zoneB) => {
            return zoneB.GetZoneTilesCount() - zoneA.GetZoneTilesCount();
        });
        if (oppositionLeaderZones.Count > 0) {
            var targets = ACWalkToRandomZonePosition.GetRandomTargetsFromZoneTiles(oppositionLeaderZones[0]);
            if (targets.Count > 0) {
                return targets;
            } else {
                return null;
            }
        }

        Vector3Int ourPos = this.AIAgent.GetPosInGrid();
        // The leader targets its own current cell, so it stays where it is.
        if (npc == oppositionLeader) {
            return new List<IAITargetable>() { WorldManager.instance.mapData[ourPos.x, ourPos.y].locationTargetable };
        }
        // lastPos is passed by ref, so the helper can update the value kept on this activity.
        var targetList = ACWalkToRandomPosition.GetValidTargetsAroundArea(ourPos, this.AIAgent, ref this.lastPos, new HashSet<Zone>(), false, true, true);

        if (targetList.Count > 0) {
            return targetList;
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps() {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        ActiveNPC oppositionLeader = OppositionManager.instance.GetOppositionLeaderForNPC(npc);
        if (oppositionLeader != null) {
            npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { oppositionLeader.GetPosInGrid() });
        }
        while (!this.executionInterrupted) {
            float deltaTimeSeconds = GameManager.instance.GetGameTimeSecondsDelta();
            ActiveNPC oppositionLeaderAtMoment = OppositionManager.instance.GetOppositionLeaderForNPC(npc);
            // The exponent makes the chance depend on elapsed game time rather than on frame
            // count. Two frames of 0.5 s give the same combined chance of no turn as one frame of
            // 1 s, since 0.99972224^0.5 squared equals 0.99972224^1.
            float rotateChance = 1 - Mathf.Pow(0.99972224f, deltaTimeSeconds);
            if (oppositionLeaderAtMoment != null && MathUtils.RollChance(rotateChance)) {
                npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { oppositionLeaderAtMoment.GetPosInGrid() });
            }
            yield return null;
        }
        // Success is reported once the loop is interrupted, which is the only way it ends.
        this.executedSuccessfuly = true;
    }
}
