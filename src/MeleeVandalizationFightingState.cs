/*
 * Melee state for vandalizing a structure, a decoration or another targetable during the
 * ACCommitVandalization step of a GCommitCrime goal. Reach is tested against each cell of the
 * target's collision mask, so a large object can be hit from any side. The lunge aims at the first
 * adjacent mask cell. A blow lands only while deterioration still equals the level the step
 * started at and is not High.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeleeVandalizationFightingState : MeleeFightingState
{
    public MeleeVandalizationFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    public override bool IsValidState()
    {
        return AIAgent.currentGoal is GCommitCrime && AIAgent.IsExecutingActivity() && AIAgent.CAPlanStep.activity is ACCommitVandalization;
    }

    protected override bool CanMeleeTarget()
    {
        IAITargetable activityTarget = AIAgent.GetCurrentActivityTarget();
        if (activityTarget == null)
        {
            return false;
        }

        if (AIAgent.occupiedTargetable != null)
            return false;

        List<Vector3Int> collisionMask;

        // Copies the collision mask into a new list; a target that is neither a structure nor a
        // decoration uses only its own cell.
        if (activityTarget is Structure str)
            collisionMask = new List<Vector3Int>(str.GetCollisionMask());
        else if (activityTarget is Decoration dec)
            collisionMask = new List<Vector3Int>(dec.GetCollisionMask());
        else
            collisionMask = new List<Vector3Int>() { activityTarget.GetPosInGrid() };

        bool hasNeighbour = false;
        // One adjacent mask cell is enough to allow the swing.
        foreach (var maskItem in collisionMask)
        {
            if (GridObjectUtils.TestPositionIsNeighbour(AIAgent.posInGrid, maskItem))
            {
                hasNeighbour = true;
                break;
            }
        }

        if (!hasNeighbour)
            return false;

        return true;
    }

    protected override void PerformMelee()
    {
        // Checks the plan step again because it may have changed while the lunge played.
        if (AIAgent.IsExecutingActivity() && AIAgent.CAPlanStep.activity is ACCommitVandalization commitVandalization)
        {
            IAITargetable activityTarget = AIAgent.GetCurrentActivityTarget();
            var deteriorable = activityTarget as IDeteriorable;
            DamageLevel dStartDeterioriationLevel = commitVandalization.GetStartDeterioriationLevel();

            // If the step started below High, blows land only until deterioration leaves that
            // starting level; after that the cycle keeps animating without damage.
            if (deteriorable.GetDeterioration() == dStartDeterioriationLevel && deteriorable.GetDeterioration() != DamageLevel.High)
            {
                AIAgent.PerformMelee(activityTarget);
            }
        }
    }

    protected override Vector3 GetMeleeTargetPosition()
    {
        IAITargetable activityTarget = AIAgent.GetCurrentActivityTarget();
        List<Vector3Int> collisionMask;

        if (activityTarget is Structure str)
            collisionMask = new List<Vector3Int>(str.GetCollisionMask());
        else if (activityTarget is Decoration dec)
            collisionMask = new List<Vector3Int>(dec.GetCollisionMask());
        else
            collisionMask = new List<Vector3Int>() { activityTarget.GetPosInGrid() };

        // Falls back to the target's own cell when no mask cell is adjacent.
        Vector3Int bestPosInGrid = activityTarget.GetPosInGrid();
        foreach (var maskItem in collisionMask)
        {
            if (GridObjectUtils.TestPositionIsNeighbour(AIAgent.posInGrid, maskItem))
            {
                bestPosInGrid = maskItem;
                break;
            }
        }

        // Converts the chosen cell to world space and aims at its centre, half a unit in on x and
        // y, with z set to 0.
        Vector3 cellToWorld = WorldManager.instance.worldGrid.CellToWorld(bestPosInGrid);
        const float halfCell = 0.5f;
        var targetPosition = new Vector3(cellToWorld.x + halfCell, cellToWorld.y + halfCell, 0);
        return targetPosition;
    }
}
