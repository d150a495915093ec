/*
 * Melee attack state for real fights against the agent's fighting target, built on the timed cycle
 * of MeleeFightingState. It stays valid with no goal but can only be entered under GMoveToFight or
 * GFight. The public static check lets other code test whether an agent can hit its current target
 * right now.
 */
using UnityEngine;

public class MeleeCombatFightingState : MeleeFightingState
{
    public MeleeCombatFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    public override bool IsValidState()
    {
        return AIAgent.currentGoal == null || AIAgent.currentGoal is GMoveToFight || AIAgent.currentGoal is GFight;
    }

    public override bool CanEnter()
    {
        if (!(AIAgent.currentGoal is GMoveToFight) && !(AIAgent.currentGoal is GFight))
            return false;
        return base.CanEnter();
    }

    protected override bool CanMeleeTarget()
    {
        return CanMeleeCurrentTarget(AIAgent);
    }

    public static bool CanMeleeCurrentTarget(AIAgent AIAgent)
    {
        AIAgent target = AIAgent.GetFightingTarget();
        if (target == null || target.IsShuttingDown())
            return false;

        // An agent that is occupying a targetable cannot swing.
        if (AIAgent.occupiedTargetable != null)
            return false;

        Vector3Int targetPosInGrid = target.posInGrid;
        // A target that occupies something is measured at that object's cell instead of its own.
        if (target.occupiedTargetable != null)
            targetPosInGrid = target.occupiedTargetable.GetPosInGrid();
        if (!GridObjectUtils.TestPositionIsNeighbour(AIAgent.posInGrid, targetPosInGrid))
            return false;
        // Sharing the target's cell is rejected as well.
        if (AIAgent.posInGrid == targetPosInGrid)
            return false;

        return AIAgent.ShouldContinueFighting();
    }

    protected override void PerformMelee()
    {
        AIAgent fightingTarget = AIAgent.GetFightingTarget();
        AIAgent.PerformMelee(fightingTarget.AIAgentType);
    }

    protected override Vector3 GetMeleeTargetPosition()
    {
        AIAgent fightingTarget = AIAgent.GetFightingTarget();
        // When the transform is gone, the swing aims at the target's grid cell plus half a unit on
        // x and y.
        if (fightingTarget.transform == null || fightingTarget.transform.Equals(null))
        {
            return (Vector3)fightingTarget.GetPosInGrid() + new Vector3(0.5f, 0.5f);
        }

        return fightingTarget.transform.position;
    }
}
