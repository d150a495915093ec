/*
 * Runs one fishing attempt by an NPC with the Fishing profession, at a rod structure that is next
 * to water, using the "CatchFish" recipe. Execution stores the rod and NPC in fields, faces the
 * rod, puts it in the water and runs a timed phase. The TakeOutRod checkpoint rolls for a catch
 * using the NPC's fishing level and sets the rod's state and hasFish. After an uninterrupted
 * phase, the recipe's production is granted only if a fish was caught, but the attempt counts as
 * successful either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCatchFish : AIActivity
{
        public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
        public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

        /// <summary>
        /// These fields are set at the start of execution for the TakeOutRod checkpoint. hasFish
        /// carries that roll's outcome back to ExecuteActivitySteps.
        /// </summary>
        private StructureBehavior.FishingRodBehavior fishingRod;
        private bool hasFish;
        private ActiveNPC npc;

        
        public ACCatchFish(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
        {
                ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CatchFish"]);
                weight = 3;
                requiresProfession = true;
                requiredProfession = NPCProfessionName.Fishing;
                // TakeOutRod is registered as a checkpoint at 0.7, so fishingRod and npc must
                // already be set by ExecuteActivitySteps when it runs.
                checkpoints = new() {
                                new (0.7f, TakeOutRod)
                        };
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                Structure structure = targetable as Structure;
                // A rod that is not next to water is never a target.
                if (structure != null && structure.GetStructureBehavior() is StructureBehavior.FishingRodBehavior fishingRodBehavior && fishingRodBehavior.IsAdjacentToWater())
                {
                        return true;
                }

                return false;
        }

        /// <summary>
        /// Any valid rod is enough to offer the recipe transaction; no particular rod is chosen at
        /// planning time.
        /// </summary>
        protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
        {
                if (activityTargets.Count == 0)
                {
                        return null;
                }

                return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
        }

        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
                return null;
        }

        protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
        {
                if (activityTargets.Count == 0)
                {
                        return null;
                }
                // Valid rods are returned nearest first from the agent's cell.
                return SortTargetsByDistance(activityTargets, AIAgent.posInGrid, 0f);
        }

        protected override IEnumerator ExecuteActivitySteps()
        {
                Structure structure = activityExecutionTarget as Structure;
                fishingRod = structure.GetStructureBehavior() as StructureBehavior.FishingRodBehavior;
                npc = AIAgent.AIAgentType as ActiveNPC;
                
                // submerge rod
                Vector3Int npcPos = npc.GetPosInGrid();
                // All of the rod's cells except the NPC's own are collected so the NPC turns
                // toward the rod.
                List<Vector3Int> structPositions = new();
                foreach (Vector3Int pos in structure.GetCollisionMask())
                {
                        if (pos != npcPos)
                        {
                                structPositions.Add(pos);
                        }
                }
                npc.RotateToPositionIdle(npcPos, structPositions);
                fishingRod.SetState(StructureBehavior.FishingRodState.InWater);

                targetTime = CalculateTargetTime(baseExecutionTime);
                yield return ExecuteForTime(targetTime, true, null, true);
                if (!executionInterrupted)
                {
                        // Production is granted only on a catch, while a missed catch still counts
                        // as a successful execution.
                        if (hasFish)
                        {
                                AIAgent.ProcessProduction(transaction.production);
                        }
                        executedSuccessfuly = true;
                }
                // The rod is reset to empty and the target's time is cleared even when execution
                // was interrupted.
                fishingRod.SetState(StructureBehavior.FishingRodState.Empty);
                activityExecutionTarget.SetTimePassed(0);
        }
        public override bool IsReservingAccessPoints(IAITargetable target)
        {
                return true;
        }

        public void TakeOutRod()
        {
                // The chance grows linearly with fishing level, truncated to an integer; level 5
                // gives 35 + 20 = 55, and level 10 gives 75.
                int successRate = 35 + (int)((npc.professions[NPCProfessionName.Fishing].GetProfessionLvl() / 10f) * 40);
                // The integer Range excludes 100, so values 0 to 99 are possible and <= lets
                // successRate + 1 of them pass; a rate of 55 succeeds 56 times in 100.
                if (UnityEngine.Random.Range(0, 100) <= successRate)
                {
                        fishingRod.SetState(StructureBehavior.FishingRodState.WithFish);
                        hasFish = true;
                }
                else
                {
                        fishingRod.SetState(StructureBehavior.FishingRodState.Dirty);
                        hasFish = false;
                }
        }
}
