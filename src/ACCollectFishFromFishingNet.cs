/*
 * Collects the catch from a full fishing net, done by an NPC with the Fishing profession using the
 * "CollectTrappedFish" recipe. Planning offers an edge when any known net is full, and target
 * lookup returns the full nets nearest first. After an uninterrupted timed phase, the net is
 * emptied and the recipe's production, multiplied by a random factor, is given to the agent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ACCollectFishFromFishingNet : AIActivity
{
        public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
        public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
        public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

        public ACCollectFishFromFishingNet(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
        {
                // A weight of 1 is lower than the other fishing activities here.
                ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CollectTrappedFish"]);
                weight = 1;
                requiresProfession = true;
                requiredProfession = NPCProfessionName.Fishing;
        }

        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                Structure structure = targetable as Structure;
                // Targets are matched by the FishingNet structure name, while the later checks
                // also need a FishingNetBehavior.
                if (structure != null && structure.GetStructureAsset().structureName == StructureName.FishingNet)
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
                
                for (int i = 0; i < activityTargets.Count; i++)
                {
                        // The cast to Structure relies on ValidateTargetable having admitted only
                        // structures.
                        if (((Structure)activityTargets[i]).GetStructureBehavior() is StructureBehavior.FishingNetBehavior fishingNetBehavior && fishingNetBehavior.IsFull())
                        {
                                return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production,
                                        stateEffects, statePreconditions, node, weight, null, null, null, null, null);
                        }
                }
                // Known nets that are all not full offer no plan.
                return null;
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

                List<IAITargetable> retVal = new List<IAITargetable>();
                for (int i = 0; i < activityTargets.Count; i++)
                {
                        if (((Structure)activityTargets[i]).GetStructureBehavior() is StructureBehavior.FishingNetBehavior fishingNetBehavior && fishingNetBehavior.IsFull())
                        {
                                retVal.Add(activityTargets[i]);
                        }
                }
                if (retVal.Count == 0)
                {
                        return null;
                }
                // Only full nets remain, nearest first; none full gives null rather than an empty
                // list.
                return SortTargetsByDistance(retVal, AIAgent.posInGrid, 0f);
        }

        protected override IEnumerator ExecuteActivitySteps()
        {
                // The scaled duration is kept in a local variable here.
                float targetTime = CalculateTargetTime(baseExecutionTime);

                yield return ExecuteForTime(targetTime, true, null, true);
                if (!executionInterrupted)
                {
                        ((StructureBehavior.FishingNetBehavior)((Structure)activityExecutionTarget).GetStructureBehavior()).Collect();
                        // The integer Range excludes its upper bound, so the multiplier is 1 to
                        // randomResultFactor inclusive; with randomResultFactor 3 it is 1, 2 or 3.
                        List<ResourceCostTuple> production = ActivityTransaction.GetMultipliedTransaction(transaction, Random.Range(1, randomResultFactor + 1)).production;
                        // The production is credited to the agent together with the net it came
                        // from.
                        AIAgent.ProcessProduction(production, activityExecutionTarget);
                
                        executedSuccessfuly = true;
                }
        }
        /// <summary>
        /// The net's access points stay reserved during collection.
        /// </summary>
        public override bool IsReservingAccessPoints(IAITargetable target)
        {
                return true;
        }
}
