/*
 * Lets an agent cut down tree spots, in two variants that differ only in weight and profession
 * requirement. The planner calls TryCalculateContext, which builds one of two edges. A removal
 * edge is aimed at the one tree a later step needs cleared and moves no resources. A production
 * edge is sized by how many fully grown trees in the chunked targets meet the node's resource
 * demand. TryGetValidTargets then picks the concrete tree: the plan step's fixed target if it has
 * one, otherwise fully grown trees that fit the wanted resources, nearest first.
 * ExecuteActivitySteps waits a growth-scaled time, checks the tree again, cuts it and hands the
 * yield to the agent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class CutTreeActivity : AIActivity
{
    /// <summary>
    /// Both production and consumption are attributed to the agent, so cut yield counts as the
    /// agent's own resources.
    /// </summary>
    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get { return ResourceFlowTargetType.Agent; }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get { return ResourceFlowTargetType.Agent; }
    }

    /// <summary>
    /// The planning and targeting code below reads candidate trees from activityChunkTargets, keyed
    /// by a pair of ints, rather than from a flat target list.
    /// </summary>
    public override bool UseChunkedActivities
    {
        get { return true; }
    }

    public CutTreeActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // Both tree-related state keys are declared as effects; TryCalculateContext checks the
        // removal key to choose which edge to build.
        AddStateEffect("NPC_cutDownTrees", true, true);
        AddStateEffect("NPC_cutTreeForRemoval", true, true);
        baseExecutionTime = 14400f;

    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACCutTree");
    }

    /// <summary>
    /// Only structures whose asset is TreeSpot pass; any other targetable, or one that is not a
    /// Structure, gives false.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool valid = false;
        Structure s = targetable as Structure;
        if (s != null && s.GetStructureAsset().structureName == StructureName.TreeSpot)
        {
            valid = true;
        }

        return valid;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Removal branch, taken while the node still has NPC_cutTreeForRemoval unsatisfied: the
        // edge targets the execution target of the node's parent edge and carries no consumption
        // or production.
        if (node.GetStateDefinition().TryGetValue("NPC_cutTreeForRemoval", out GOAPPlanner.StateDefinitionItem state) && !state.IsSatisfied())
        {
            // A missing target, a non-structure, a structure without tree behavior or a tree that
            // cannot be cut each end planning with null.
            IAITargetable target = node.parentEdge.executionTarget;
            if (target == null)
                return null;
            Structure s = target as Structure;
            if (s == null)
                return null;
            StructureBehavior.TreeBehavior tree = s.GetStructureBehavior() as StructureBehavior.TreeBehavior;
            if (tree == null)
                return null;
            if (!tree.CanBeCut())
                return null;
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, s, null, null, null);
        }
        else
        {
            // Production branch: demand holds the maximum demand for each resource this activity
            // produces that appears in the node's resource flow.
            if (activityChunkTargets.Count == 0)
                return null;
            Dictionary<ResourceName, int> demand = new Dictionary<ResourceName, int>();
            foreach (ResourceName resourceName in resourcesProduced)
            {
                if (node.HasResourceInResourceFlow(resourceName))
                {
                    demand.Add(resourceName, node.GetResourceFlow()[resourceName].GetMaximumDemand());
                }
            }
            Dictionary<ResourceName, int> produced = new Dictionary<ResourceName, int>();
            // amount is the number of trees counted. The edge weight is multiplied by it, so
            // weight 5 with 3 trees gives 15, and zero trees gives no edge.
            int amount = GetCutTreeProduction(demand, ref produced);
            if (amount == 0)
                return null;
            List<ResourceCostTuple> production = new List<ResourceCostTuple>();
            // Only demanded resources enter the production list, at the full amount the counted
            // trees yield. With a demand of Wood 10 and 4 Wood per tree, three trees give 12 and
            // the edge produces Wood 12.
            foreach (KeyValuePair<ResourceName, int> pair in demand)
            {
                if (produced.TryGetValue(pair.Key, out var prodA))
                {
                    production.Add(new ResourceCostTuple(pair.Key, prodA));
                }
            }
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, production, stateEffects, statePreconditions, node, weight * amount, null, null, null, null);
        }
    }

    /// <summary>
    /// Greedily walks every chunked tree in order and adds each fully grown tree's single-cut yield
    /// into produced, which is filled in place. It stops once every demand is covered. With empty
    /// demand it stops after the first fully grown tree, returning 1. If the trees run out first,
    /// it returns all fully grown trees counted, or 0 when there are none.
    /// </summary>
    private int GetCutTreeProduction(Dictionary<ResourceName, int> rDemand, ref Dictionary<ResourceName, int> produced)
    {
        int count = 0;
        foreach (KeyValuePair<(int, int), List<IAITargetable>> pair in activityChunkTargets)
        {
            for (int i = 0; i < pair.Value.Count; i++)
            {
                Structure structure = pair.Value[i] as Structure;
                StructureBehavior.TreeBehavior tree = structure.GetStructureBehavior() as StructureBehavior.TreeBehavior;
                if (tree.CanBeCutFullyGrown())
                {
                    count++;
                    foreach (ResourceCostTuple cost in tree.GetResourcesFromCutting(1))
                    {
                        if (produced.ContainsKey(cost.first))
                        {
                            produced[cost.first] += cost.second;
                        }
                        else
                        {
                            produced.Add(cost.first, cost.second);
                        }
                    }

                    if (rDemand.Count == 0)
                    {
                        return count;
                    }
                    else
                    {
                        bool isSatisfied = true;
                        foreach (KeyValuePair<ResourceName, int> demand in rDemand)
                        {
                            // A demanded resource not yet produced fails the check only when its
                            // demand is positive; a zero demand counts as met.
                            if (!produced.ContainsKey(demand.Key) && demand.Value > 0)
                            {
                                isSatisfied = false;
                                break;
                            }
                            if (produced.ContainsKey(demand.Key) && produced[demand.Key] < demand.Value)
                            {
                                isSatisfied = false;
                                break;
                            }
                        }

                        if (isSatisfied)
                        {
                            return count;
                        }
                    }
                }
            }
        }

        return count;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Finds this activity's plan step: the current step if it belongs to this activity,
        // otherwise the first matching step in the plan.
        ActivityPlanStep step = null;
        if (this.AIAgent.CAPlanStep.activity == this)
        {
            step = this.AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep lookingStep in this.AIAgent.CAPlan)
            {
                if (lookingStep.activity == this)
                {
                    step = lookingStep;
                    break;
                }
            }
        }
        if (step != null)
        {
            IAITargetable stepTarget = step.executionTarget;
            // The second check also rejects a target whose reference is set but that compares
            // equal to null.
            if (stepTarget != null && !stepTarget.Equals(null))
            {
                // A fixed target returns a one-item list, or null when its tree can no longer be
                // cut.
                if (!((step.executionTarget as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior).CanBeCut())
                {
                    return null;
                }
                var targets = new List<IAITargetable>();
                targets.Add(stepTarget);
                return targets;
            }
            else
            {
                if (activityChunkTargets.Count == 0)
                    return null;
                // With empty targetProduction any fully grown tree is accepted. Otherwise only
                // trees whose asset yields Wood or WoodRod when cut are accepted, and only for the
                // resources requested. A request naming neither resource accepts no tree and ends
                // in null.
                bool shouldBeFullyGrown = false;
                bool shouldPlantWood = false;
                bool shouldPlantWoodRod = false;
                List<IAITargetable> saplings = new List<IAITargetable>();
                if (targetProduction.Count == 0)
                {
                    shouldBeFullyGrown = true;
                }
                else
                {
                    if (targetProduction.ContainsKey(ResourceName.Wood))
                    {
                        shouldPlantWood = true;
                    }
                    if (targetProduction.ContainsKey(ResourceName.WoodRod))
                    {
                        shouldPlantWoodRod = true;
                    }
                }
                foreach (KeyValuePair<(int, int), List<IAITargetable>> pair in activityChunkTargets)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        Structure structure = pair.Value[i] as Structure;
                        StructureBehavior.TreeBehavior tree = structure.GetStructureBehavior() as StructureBehavior.TreeBehavior;
                        if (tree.CanBeCutFullyGrown())
                        {
                            if (shouldBeFullyGrown)
                                saplings.Add(pair.Value[i]);
                            else if ((shouldPlantWood && tree.GetTreeAsset().YieldsResourceFromCut(ResourceName.Wood)) || ((shouldPlantWoodRod && tree.GetTreeAsset().YieldsResourceFromCut(ResourceName.WoodRod))))
                            {
                                saplings.Add(pair.Value[i]);
                            }
                        }
                    }
                }

                if (saplings.Count == 0)
                    return null;

                // Candidates are ordered by distance from the agent's grid position.
                return SortTargetsByDistance(saplings, this.AIAgent.posInGrid, 0f);
            }
        }
        // No plan step for this activity means no targets.
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.TreeBehavior behavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior;
        if (!behavior.CanBeCut())
        {
            this.executedSuccessfuly = false;
            yield break;
        }
        // The wait is the recipe's total seconds times the growth percentage, passed through
        // CalculateTargetTime; a 600-second recipe at growth 0.5 gives 300 seconds before that
        // adjustment.
        float time = CalculateTargetTime(behavior.GetTreeAsset().woodCuttingRecipe.recipeTimeTotalInSeconds * behavior.GetGrowthPercentage());
        yield return ExecuteForTime(time);
        // The tree is checked again after the wait. If execution was interrupted,
        // executedSuccessfuly is not set here.
        if (!behavior.CanBeCut())
        {
            this.executedSuccessfuly = false;
            yield break;
        }
        else if (!executionInterrupted)
        {
            // CutDown may return null; the activity still counts as successful and simply produces
            // nothing.
            var result = behavior.CutDown();
            if (result != null)
            {
                AIAgent.ProcessProduction(result, activityExecutionTarget);
            }
            this.executedSuccessfuly = true;
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }




}
/// <summary>
/// Default variant: weight 5, which also multiplies production edges, and no profession needed.
/// </summary>
public class ACCutTree : CutTreeActivity
{
    public ACCutTree(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        weight = 5;
        requiresProfession = false;
    }
}

/// <summary>
/// Forager variant: weight 4 and restricted to the Foraging profession.
/// </summary>
public class ACCutTreeForager : CutTreeActivity
{
    public ACCutTreeForager(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        weight = 4;
        requiresProfession = true;
        requiredProfession = NPCProfessionName.Foraging;
    }
}
