/*
 * A flee activity toward a nearby cell, driven by the flee-worthy agents near us. It filters and
 * sorts directions through the base class, then probes each one for the farthest resolved cell. It
 * stops early at the first cell that reaches the valid flee distance. If the best cell is closer
 * than the minimum flee distance, or no direction survives filtering, the agent is switched to
 * Fighting and no edge is returned. Execution only marks success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACFleeToNearbyLocation : ACFleeFromCombat
{
    public ACFleeToNearbyLocation(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) {
        this.weight = 10;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        List<AIAgent> targetUs = new List<AIAgent>(this.AIAgent.GetFleeWorthyNearbyAgents());
        if (targetUs.Count == 0) {
            return null;
        }

        Vector3 ourTrans = this.AIAgent.transform.position;
        List<Vector3> directions = GetValidDirectionsByFocusedUs(targetUs, ourTrans);

        if (directions.Count != 0) {
            SortBestFleeDirection(targetUs, directions, ourTrans);

            float tryStepDistance = AIManager.instance.fightingData.tryFleeStepDistance;
            float maxFleeDistanceSqr = AIManager.instance.fightingData.validFleeStepDistance;
            // Distances are compared squared. For example, a valid flee distance of 6 becomes 36.
            maxFleeDistanceSqr *= maxFleeDistanceSqr;
            float minFleeDistanceSqr = AIManager.instance.fightingData.minFleeStepDistance;
            minFleeDistanceSqr *= minFleeDistanceSqr;
            Vector3Int ourPos = this.AIAgent.GetPosInGrid();
            // Starting at float.MinValue ensures the first probed direction always becomes the
            // current best.
            float bestDistSqr = float.MinValue;
            Vector3Int bestFleePos = Vector3Int.zero;
            AgentType ourType = this.AIAgent.AIAgentType is ActiveNPC ? AgentType.NPC : AgentType.Animal;

            foreach (var dir in directions) {
                Vector3 lengthenedDir = ourPos + dir * tryStepDistance;
                Vector3Int newPoint = WorldManager.GetMaxSeeAndWalkOtherPoint(ourPos, new Vector3Int(Mathf.RoundToInt(lengthenedDir.x), Mathf.RoundToInt(lengthenedDir.y), 0), ourType);
                // Only x and y are compared, so z plays no part in the distance.
                var distSqr = (new Vector3(ourPos.x, ourPos.y) - new Vector3(newPoint.x, newPoint.y)).sqrMagnitude;
                if (distSqr >= maxFleeDistanceSqr) {
                    bestFleePos = newPoint;
                    bestDistSqr = distSqr;
                    break;
                }
                // Below the valid distance, the farthest cell seen so far is kept.
                if (distSqr > bestDistSqr) {
                    bestFleePos = newPoint;
                    bestDistSqr = distSqr;
                }
            }

            // For example, with a minimum of 2 (4 squared), a best cell offset by (1,1) gives a
            // squared distance of 2 and is rejected.
            if (bestDistSqr >= minFleeDistanceSqr) {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, WorldManager.instance.mapData[bestFleePos.x, bestFleePos.y].locationTargetable);
            }
        } 

        // This is reached when no direction survived or when the best cell was too close, but not
        // when there were no flee-worthy agents, since that case returns earlier.
        this.AIAgent.SetCombatState(AIAgent.CombatState.Fighting);
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps() {
        this.executedSuccessfuly = true; // marks task finished - even ExecuteForTime will not be called
        yield break;
    }
}
