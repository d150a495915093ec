/*
 * Arrow-firing state for combat goals. It counts as valid with no goal or during GMoveToFight or
 * GFight, and it can be entered only during those two goals and only when the base class also
 * allows it. The shooting check needs a target, an equipped ranged weapon, grid distance within
 * the configured range and line of sight, and then defers to ShouldContinueFighting.
 */
using UnityEngine;

public class FireArrowCombatFightingState : FireArrowFightingState
{
    public FireArrowCombatFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    public override bool IsValidState()
    {
        return AIAgent.currentGoal == null || AIAgent.currentGoal is GMoveToFight || AIAgent.currentGoal is GFight;
    }

    public override bool CanEnter()
    {
        return (AIAgent.currentGoal is GMoveToFight || AIAgent.currentGoal is GFight) && base.CanEnter();
    }

    protected override bool CanShootTarget()
    {
        return CanShootCurrentTarget(AIAgent);
    }

    public static bool CanShootCurrentTarget(AIAgent AIAgent)
    {
        var fightingTarget = AIAgent.GetFightingTarget();
        if (fightingTarget == null)
            return false;

        if (!AIAgent.AIAgentType.HasRangedWeaponEquipped())
            return false;

        Vector2 minMaxInPathfindingGridRange = AIManager.instance.fightingData.minMaxAttemptShootingRange;
        Vector3Int posInGrid = AIAgent.GetPosInGrid();
        var fightingTargetStructure = AIAgent.occupiedTargetable as Structure;
        // While the agent occupies an elevated observing station, range and sight are measured
        // from the station's cell, and the maximum range grows by hideoutExtraShootingRange.
        if (fightingTargetStructure != null)
        {
            var structureBehavior = fightingTargetStructure.GetStructureBehavior() as StructureBehavior.ObservingStationBehavior;

            if (structureBehavior != null && structureBehavior.HasElevatedBonus())
            {
                posInGrid = AIAgent.occupiedTargetable.GetPosInGrid();
                minMaxInPathfindingGridRange.y += AIManager.instance.fightingData.hideoutExtraShootingRange;
            }
        }

        Vector3Int targetPosInGrid = fightingTarget.GetPosInGrid();
        // A target inside a targetable is measured at its container's cell rather than at its own
        // position.
        if (fightingTarget.occupiedTargetable != null)
        {
            targetPosInGrid = fightingTarget.occupiedTargetable.GetPosInGrid();
        }

        if (!WithinRange(AIAgent, posInGrid, targetPosInGrid, minMaxInPathfindingGridRange) || !WorldManager.CanSeeOtherPoint(posInGrid, targetPosInGrid))
            return false;

        return AIAgent.ShouldContinueFighting();
    }

    /// <summary>
    /// Compares squared grid distances, so no square root is needed. With a minimum of 2 and a
    /// maximum of 6, a squared distance of 9 passes because 4 &lt; 9 &lt; 36, while a squared
    /// distance of 4 fails the strict lower bound. An agent occupying a targetable has no minimum
    /// distance.
    /// </summary>
    private static bool WithinRange(AIAgent AIAgent, Vector3Int startPos, Vector3Int endPos, Vector2 minMaxDistance)
    {
        int sqrDist = (startPos - endPos).sqrMagnitude;
        if (AIAgent.occupiedTargetable != null)
        {
            return sqrDist < minMaxDistance.y * minMaxDistance.y;
        }
        return sqrDist > minMaxDistance.x * minMaxDistance.x && sqrDist < minMaxDistance.y * minMaxDistance.y;
    }

    protected override void FireArrow()
    {
        var target = AIAgent.GetFightingTarget();
        Vector3 direction = GetFightingDirectionNormalized(target.transform.position);
        // The aim point lies one unit from the agent along the axis-snapped direction toward the
        // target.
        AIAgent.FireArrow(target.AIAgentType, AIAgent.transform.position + direction, 1f);
    }
}
