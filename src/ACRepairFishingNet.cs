/*
 * Repairs a broken fishing net, done by an NPC with the Fishing profession using the
 * "RepairFishingNet" recipe, whose consumption is the execution cost. Planning collects the broken
 * nets and lets TryGetBestTarget pick one, which becomes the edge's target. Target lookup returns
 * broken nets nearest first. The net is repaired only if the timed phase finishes uninterrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACRepairFishingNet : AIActivity
{
        public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
        public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

        public ACRepairFishingNet(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
        {
                ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["RepairFishingNet"]);
                AddStateEffect("NPC_repairFishingNet", true);
                weight = 3;
                requiresProfession = true;
                requiredProfession = NPCProfessionName.Fishing;
        }

        /// <summary>
        /// Any structure with a fishing net behaviour is accepted, whatever its structure name.
        /// </summary>
        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                Structure structure = targetable as Structure;
                if (structure != null && structure.GetStructureBehavior() is StructureBehavior.FishingNetBehavior)
                {
                        return true;
                }

                return false;
        }

        protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
        {
                if (activityTargets.Count == 0)
                {
                        return null;
                }
                List<IAITargetable> brokenFishingNets = new List<IAITargetable>();
                for (int i = 0; i < activityTargets.Count; i++)
                {
                        if (((Structure)activityTargets[i]).GetStructureBehavior() is StructureBehavior.FishingNetBehavior fishingNetBehavior && fishingNetBehavior.IsBroken())
                        {
                                brokenFishingNets.Add(activityTargets[i]);
                        }
                }

                // DeepCopyConsumption supplies the consumption list placed on the edge instead of
                // passing transaction.consumption directly.
                List<ResourceCostTuple> currentConsumption = DeepCopyConsumption();

                // Only broken nets are offered, and the chosen net is written into the edge as its
                // target.
                IAITargetable target = TryGetBestTarget(brokenFishingNets, node, false);
                if (target != null)
                {
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, currentConsumption, transaction.production, stateEffects, statePreconditions, node, weight, target, null, null, null, null);
                }
                return null;
        }

        /// <summary>
        /// The recipe's consumption is the cost, whatever the target.
        /// </summary>
        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
                return transaction.consumption;
        }

        protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
        {
                if (activityTargets.Count == 0)
                {
                        return null;
                }
                List<IAITargetable> retVal = new List<IAITargetable>();
                for (int i = 0; i < activityTargets.Count; i++)
                {
                        // This direct cast throws for any target without a FishingNetBehavior, so
                        // it relies on ValidateTargetable's check.
                        if (((StructureBehavior.FishingNetBehavior)((Structure)activityTargets[i]).GetStructureBehavior()).IsBroken())
                        {
                                retVal.Add(activityTargets[i]);
                        }
                }
                if (retVal.Count == 0)
                {
                        return null;
                }
                // Broken nets are sorted nearest first; none broken gives null.
                return SortTargetsByDistance(retVal, AIAgent.posInGrid, 0f);
        }

        protected override IEnumerator ExecuteActivitySteps()
        {
                StructureBehavior.FishingNetBehavior structure = (StructureBehavior.FishingNetBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();

                targetTime = CalculateTargetTime(baseExecutionTime);
                // The repair only happens after the full scaled duration has run.
                yield return ExecuteForTime(targetTime, true, null, true);
                if (!executionInterrupted)
                {
                        executedSuccessfuly = true;
                        // On interruption the net stays broken and the activity is not successful.
                        structure.Repair();
                }
        }
        public override bool IsReservingAccessPoints(IAITargetable target)
        {
                return true;
        }
}
