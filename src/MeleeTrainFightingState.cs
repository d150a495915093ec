/*
 * Training melee that strikes the structure set as the current activity target. It is valid only
 * while a GTrainFightingSkill goal is executing an activity, and it is scored with the training
 * durability loss.
 */
using UnityEngine;

public class MeleeTrainFightingState : MeleeFightingState
{
    public MeleeTrainFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    public override bool IsValidState()
    {
        return AIAgent.currentGoal is GTrainFightingSkill && AIAgent.IsExecutingActivity();
    }

    protected override bool CanMeleeTarget()
    {
        var activityTarget = AIAgent.GetCurrentActivityTarget();
        // Only structures qualify; any other target ends the cycle at Prepare.
        if (!(activityTarget is Structure activityTargetStructure))
            return false;

        if (AIAgent.occupiedTargetable != null)
            return false;

        // Requires a free agent in a cell next to the target's but not the same cell, as in combat
        // melee.
        var targetPosInGrid = activityTarget.GetPosInGrid();
        if (!GridObjectUtils.TestPositionIsNeighbour(AIAgent.posInGrid, targetPosInGrid))
            return false;
        if (AIAgent.posInGrid == targetPosInGrid)
            return false;

        // A structure at 0 HP stops the cycle at the next Prepare.
        return activityTargetStructure.GetHP() > 0;
    }

    protected override void PerformMelee()
    {
        IAITargetable activityTarget = AIAgent.GetCurrentActivityTarget();
        AIAgent.PerformMelee(activityTarget, AIManager.instance.fightingData.durabilityLossPercentageByTraining);
    }

    protected override Vector3 GetMeleeTargetPosition()
    {
        IAITargetable activityTarget = AIAgent.GetCurrentActivityTarget();
        Vector3 cellToWorld = WorldManager.instance.worldGrid.CellToWorld(activityTarget.GetPosInGrid());
        const float halfCell = 0.5f;
        // Aims at the structure's cell centre, half a unit in from its world position, with z set
        // to 0.
        var targetPosition = new Vector3(cellToWorld.x + halfCell, cellToWorld.y + halfCell, 0);
        return targetPosition;
    }
}
