/*
 * Trains ranged skill by shooting at the agent's current activity target, and is valid only while
 * a GTrainFightingSkill goal is executing an activity.
 */
using UnityEngine;

public class FireArrowTrainFightingState : FireArrowFightingState
{
    public FireArrowTrainFightingState(AIAgent aiAgent, float weight) : base(aiAgent, weight)
    {
    }

    public override bool IsValidState()
    {
        return AIAgent.currentGoal is GTrainFightingSkill && AIAgent.IsExecutingActivity();
    }

    protected override bool CanShootTarget()
    {
        // A shot needs both an activity target and an equipped ranged weapon; the base state asks
        // this before drawing and again before firing.
        if (AIAgent.GetCurrentActivityTarget() == null)
        {
            return false;
        }

        var agentType = AIAgent.AIAgentType;
        if (!agentType.HasRangedWeaponEquipped())
        {
            return false;
        }

        return true;
    }

    protected override void FireArrow()
    {
        IAITargetable activityTarget = AIAgent.GetCurrentActivityTarget();
        Vector3 cellToWorld = WorldManager.instance.worldGrid.CellToWorld(activityTarget.GetPosInGrid());
        // Aims at the target cell's centre by adding half a unit on x and y to its world position,
        // with z flattened to 0. The normalized direction added to the agent's position gives a
        // point one unit toward the target.
        Vector3 fightingDirectionNormalized = GetFightingDirectionNormalized(new Vector3(cellToWorld.x + 0.5f, cellToWorld.y + 0.5f, 0));
        AIAgent.FireArrow(activityTarget, AIAgent.transform.position + fightingDirectionNormalized, AIManager.instance.fightingData.durabilityLossPercentageByTraining);
    }
}
