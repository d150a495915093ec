/*
 * Keeps an NPC within two tiles of its stayCloseToTarget NPC. Planning adds an edge only when the
 * target is more than two tiles away on either axis. Target selection offers location tiles around
 * the target's position, and execution succeeds at once, so walking to the tile is the whole
 * activity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACStayCloseToNPC : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACStayCloseToNPC(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_stayCloseToNPC", true);
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) => false;

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // No edge when the NPC has no target or the target has no active NPC.
        ActiveNPC targetNPC = (AIAgent.AIAgentType as ActiveNPC).worldNPC.stayCloseToTarget?.activeNPC;
        if (targetNPC == null) return null;

        Vector3Int targetNpcPos = targetNPC.GetPosInGrid();
        Vector3Int pos = AIAgent.GetPosInGrid();
        // Example: an offset of (3,0) gives an edge, while (2,2) does not.
        if (Mathf.Abs(targetNpcPos.x - pos.x) > 2 || Mathf.Abs(targetNpcPos.y - pos.y) > 2)
        {
            return new GOAPPlanner.GOAPEdge(
                this, AIAgent, null, null, stateEffects, statePreconditions,
                node, weight,
                null, null, null, null, null
                );
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveNPC targetNPC = (AIAgent.AIAgentType as ActiveNPC).worldNPC.stayCloseToTarget?.activeNPC;
        if (targetNPC == null) return null;

        Vector3Int npcPos = targetNPC.GetPosInGrid();

        // While the target NPC pursues a goal and has an access point, that access point replaces
        // its own position.
        if (targetNPC.AIAgent.currentGoal != null && targetNPC.AIAgent.GetCurrentAccessPoint() != null)
            npcPos = targetNPC.AIAgent.GetCurrentAccessPoint().PosInGrid;

        List<IGridObject> filtered = GridObjectUtils.FilterValidGridObjects(GridObjectUtils.GetSurroundingPositions(npcPos, true, true), true);

        // Shuffled so the tile order differs between calls.
        Utils.RandomizeList(filtered);

        List<IAITargetable> tgs = new List<IAITargetable>();
        foreach (var o in filtered)
        {
            Vector3Int pos = o.GetPosInGrid();
            tgs.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        }

        if (tgs.Count == 0) return null;

        return tgs;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Succeeds at once, because reaching the chosen tile already fulfils the activity.
        executedSuccessfuly = true;
        yield break;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => true;
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;
}
