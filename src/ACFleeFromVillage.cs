/*
 * A flee activity that takes an agent off the map. It runs only while fighters are focused on the
 * agent. It probes the sorted flee directions in order and plans toward the first resolved cell
 * that lies on the map boundary, using that cell's location targetable. Execution marks the NPC or
 * animal as leaving the map, shuts the agent down and reports success. If no direction resolves to
 * a boundary cell, no edge is returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACFleeFromVillage : ACFleeFromCombat
{
    public ACFleeFromVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) {
        this.weight = 5;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        List<AIAgent> targetUs = this.AIAgent.GetFightersFocusedUs();
        if (targetUs.Count == 0) {
            return null;
        }

        Vector3 ourTrans = this.AIAgent.transform.position;
        List<Vector3> directions = GetValidDirectionsByFocusedUs(targetUs, ourTrans);

        if (directions.Count != 0) {
            SortBestFleeDirection(targetUs, directions, ourTrans);
            float tryStepDistance = AIManager.instance.fightingData.tryFleeStepDistance;
            Vector3Int ourPos = this.AIAgent.GetPosInGrid();
            // For the walkability query, any agent that is not an ActiveNPC is treated as an
            // animal.
            AgentType ourType = this.AIAgent.AIAgentType is ActiveNPC ? AgentType.NPC : AgentType.Animal;

            foreach (var dir in directions) {
                // The probe point lies tryStepDistance along dir from our grid cell and is rounded
                // to the nearest cell. For example, from (10,10) with dir (0.7071, 0.7071) and a
                // distance of 5, it reaches (13.54, 13.54), which rounds to (14,14).
                Vector3 lengthenedDir = ourPos + dir * tryStepDistance;
                Vector3Int newPoint = WorldManager.GetMaxSeeAndWalkOtherPoint(ourPos, new Vector3Int(Mathf.RoundToInt(lengthenedDir.x),
                    Mathf.RoundToInt(lengthenedDir.y), 0), ourType);
                // Only the first direction, in best-first order, whose resolved cell is on the
                // boundary is accepted. Later directions are not tried.
                if (WorldManager.IsOnMapBoundary(newPoint)) {
                    return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, WorldManager.instance.mapData[newPoint.x, newPoint.y].locationTargetable);
                }
            }
        } 

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps() {
        yield return null;
        if (this.AIAgent.AIAgentType is ActiveNPC npc) {
            npc.MarkIsLeavingMap();
        } else if (this.AIAgent.AIAgentType is ActiveAnimal animal) {
            animal.MarkIsLeavingMap();
        }
        this.AIAgent.Shutdown();
        this.executedSuccessfuly = true;
    }
}
