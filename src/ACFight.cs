/*
 * Keeps an agent fighting as a GOAP activity for as long as it can shoot or melee its current
 * target. Planning and target lookup both depend on those two checks and use the agent's own cell
 * as the target. Execution faces the fighting target once, then yields frame by frame until it is
 * interrupted, cannot attack, or ShouldContinueFighting returns false. It succeeds whenever it was
 * not interrupted.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACFight : AIActivity
    {
        public override bool ActivityIsPenalisable => false;

        public ACFight(
            AIAgent aiAgent,
            ActivitySFXData sfxData,
            List<EquipmentName> bonusEquipments
            ) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
        {
            AddStateEffect("Agent_fight", true);
            // Fixed planner weight for fighting.
            this.weight = 5;
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
            return false;
        }

        protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
        {
            if (FireArrowCombatFightingState.CanShootCurrentTarget(AIAgent) || MeleeCombatFightingState.CanMeleeCurrentTarget(AIAgent))
            {
                GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects,
                    statePreconditions, node, weight, null, null, null, null, null);

                return edge;
            }
            else
            {
                return null;
            }
        }

        protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
        {
            Vector3Int taskIniPos = AIAgent.GetPosInGrid();

            if (FireArrowCombatFightingState.CanShootCurrentTarget(AIAgent) || MeleeCombatFightingState.CanMeleeCurrentTarget(AIAgent))
            {
                // Fighting takes place where the agent already stands, so its own cell is the only
                // target.
                return new List<IAITargetable>() { WorldManager.instance.mapData[taskIniPos.x, taskIniPos.y].locationTargetable };
            }

            return null;
        }

        protected override System.Collections.IEnumerator ExecuteActivitySteps()
        {
            var target = AIAgent.GetFightingTarget();
            // Facing happens only when a fighting target exists; the wait loop runs either way.
            if (target != null)
            {
                var AIAgentType = AIAgent.AIAgentType;

                Vector3Int askerPos = AIAgent.GetPosInGrid();
                List<Vector3Int> reservedPos = new()
                    {
                        target.GetPosInGrid()
                    };

                AIAgentType.RotateToPositionIdle(askerPos, reservedPos);
            }

            while (!executionInterrupted && (FireArrowCombatFightingState.CanShootCurrentTarget(AIAgent) || MeleeCombatFightingState.CanMeleeCurrentTarget(AIAgent)) && AIAgent.ShouldContinueFighting())
            {
                // Yielding null waits one frame before rechecking the loop conditions.
                yield return null;
            }

            if (!executionInterrupted)
            {
                executedSuccessfuly = true;
            }
        }

        public override bool IsReservingAccessPoints(IAITargetable target)
        {
            return false;
        }

        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
            return null;
        }
    }
