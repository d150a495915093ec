/*
 * Plans and runs the clearing of trees and stumps for an agent, and hands the removal byproducts
 * to it. TryCalculateContext builds edges in two modes. When a parent step still needs
 * NPC_removedTreeForRemoval, it reuses that step's tree and may require cutting first. Otherwise
 * it counts stumps across activityChunkTargets until their removal yield meets the node's wood
 * demand. TryGetValidTargets returns either the step's bound tree or all stumps nearest-first, and
 * ExecuteActivitySteps rechecks CanBeRemoved before and after the timed wait before calling
 * Remove.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACRemoveTree : AIActivity
{
    /// <summary>
    /// Extra precondition added when the target tree can still be cut, so the planner must reach
    /// NPC_cutTreeForRemoval before this removal.
    /// </summary>
    public Tuple<string, bool> cutTreePrecondition;

    public override bool UseChunkedActivities => true;

    public ACRemoveTree(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // NPC_removedTreeForRemoval is the same state RemoveStructure requires for tree targets,
        // which lets the planner chain this activity in front of a structure removal.
        AddStateEffect("NPC_cutDownTrees", true);
        AddProduceStateEffect(ResourceName.Wood);
        AddStateEffect("NPC_removedTreeForRemoval", true);
        cutTreePrecondition = new Tuple<string, bool>("NPC_cutTreeForRemoval", true);
        this.weight = 5;

        baseExecutionTime = 1800;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool validTarget = false;
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.TreeSpot)
        {
            validTarget = true;
        }
        return validTarget;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Edges meant to satisfy NPC_cutDownTrees go only to agents whose ActiveNPC has the
        // Foraging profession; the cast assumes the agent type is an ActiveNPC.
        if (node.GetStateDefinition().ContainsKey("NPC_cutDownTrees"))
        {
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
            if (!npc.professions.ContainsKey(NPCProfessionName.Foraging))
            {
                return null;
            }
        }

        if (node.GetStateDefinition().TryGetValue("NPC_removedTreeForRemoval", out GOAPPlanner.StateDefinitionItem stateDefinitionItem))
        {
            // An unsatisfied NPC_removedTreeForRemoval means the parent step needs one specific
            // tree cleared, such as a RemoveStructure edge for a marked tree. Its execution target
            // is reused instead of searching for stumps, and a missing target, a non-Structure or
            // a non-tree yields no edge.
            if (!stateDefinitionItem.IsSatisfied())
            {
                IAITargetable target = node.parentEdge.executionTarget;

                if (target == null)
                {
                    return null;
                }

                Structure structure = target as Structure;
                if (structure == null)
                {
                    return null;
                }

                StructureBehavior.TreeBehavior behavior = structure.GetStructureBehavior() as StructureBehavior.TreeBehavior;
                if (behavior == null)
                {
                    return null;
                }

                List<Tuple<string, bool>> customPrecondtions = new List<Tuple<string, bool>>(statePreconditions);

                // A tree that can still be cut gets the cut precondition, so cutting is planned
                // first. One that can neither be cut nor removed cannot satisfy the parent, so no
                // edge is offered.
                if(behavior.CanBeCut())
                {
                    customPrecondtions.Add(cutTreePrecondition);
                }
                else if(!behavior.CanBeRemoved())
                {
                    return null;
                }


                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, customPrecondtions, node, weight, structure, null);
            }
        }


        if (activityChunkTargets.Count == 0)
        {
            return null;
        }

        // The node's wood demand caps how many stumps are counted. With no wood in the flow the
        // cap stays 0, so the first stump found already meets it and ends the scan.
        int maxWoodAmount = 0;
        if (node.GetResourceFlow().ContainsKey(ResourceName.Wood))
        {
            maxWoodAmount = node.GetResourceFlow()[ResourceName.Wood].GetMaximumDemand();
        }

        int requiredStumps = 0;

        Dictionary<ResourceName, int> stumpResourceAmounts = new Dictionary<ResourceName, int>();
        stumpResourceAmounts.Add(ResourceName.Wood, 0);

        // Example: demand 10 and 4 wood per stump give totals of 4, 8 and 12, so three stumps are
        // counted and the scan stops at 12 >= 10. Trees that are not stumps are skipped, and
        // exitChunkLoop carries the inner break out of the outer loop.
        foreach (var item in activityChunkTargets)
        {
            bool exitChunkLoop = false;
            for (int i = 0; i < item.Value.Count; i++)
            {
                StructureBehavior.TreeBehavior behavior = (item.Value[i] as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior;
                if (behavior.IsStump())
                {
                    requiredStumps++;

                    foreach (ResourceCostTuple resourceCostTuple in behavior.GetResourcesFromRemoving())
                    {
                        if (stumpResourceAmounts.ContainsKey(resourceCostTuple.first))
                        {
                            stumpResourceAmounts[resourceCostTuple.first] += resourceCostTuple.second;
                        }
                        else
                        {
                            stumpResourceAmounts.Add(resourceCostTuple.first, resourceCostTuple.second);
                        }
                    }

                    if (stumpResourceAmounts[ResourceName.Wood] >= maxWoodAmount)
                    {
                        exitChunkLoop = true;
                        break;
                    }
                }
            }
            if (exitChunkLoop)
            {
                break;
            }
        }

        if (requiredStumps == 0)
        {
            return null;
        }

        List<ResourceCostTuple> resourcesToCompensate = new List<ResourceCostTuple>();
        foreach (var item in stumpResourceAmounts)
        {
            resourcesToCompensate.Add(new ResourceCostTuple(item.Key, item.Value));
        }

        // Weight is 5 per counted stump and drops to 1 per stump once 35 or more stumps exist
        // across all chunks. For 3 counted stumps that is 15 normally and 3 when stumps are
        // plentiful.
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, resourcesToCompensate, this.stateEffects, this.statePreconditions, node, TooManyStumps() ? requiredStumps : 5 * requiredStumps, null, null);
    }

    /// <summary>
    /// Counts stumps over every chunk and returns as soon as the count reaches 35, so it never
    /// scans past that threshold.
    /// </summary>
    bool TooManyStumps()
    {
        int stumpCount = 0;

        foreach (var item in activityChunkTargets)
        {
            for (int i = 0; i < item.Value.Count; i++)
            {
                StructureBehavior.TreeBehavior behavior = (item.Value[i] as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior;
                if (behavior.IsStump())
                {
                    stumpCount++;

                    if(stumpCount >= 35)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep activityPlanStep = null;
        // This activity's step is looked up first as the agent's current step and then in the full
        // plan; the first match wins.
        if (this.AIAgent.CAPlanStep.activity == this)
            activityPlanStep = this.AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep step in this.AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    activityPlanStep = step;
                    break;
                }
            }
        }
        if (activityPlanStep != null)
        {
            IAITargetable target = activityPlanStep.executionTarget;
            // The Equals(null) test also rejects a target that reports equality with null through
            // an overridden Equals, as a destroyed Unity object does.
            if (target != null && !target.Equals(null))
            {
                // A step bound to a specific tree allows only that tree, and only while it can
                // still be removed. The cast assumes it is a Structure with a TreeBehavior.
                if(!((activityPlanStep.executionTarget as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior).CanBeRemoved())
                {
                    return null;
                }

                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(target);
                return targets;
            }
            else
            {
                if (activityChunkTargets.Count == 0)
                {
                    return null;
                }

                List<IAITargetable> allStumpTargets = new List<IAITargetable>();

                foreach (var item in activityChunkTargets)
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        StructureBehavior.TreeBehavior behavior = (item.Value[i] as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior;
                        if (behavior.IsStump())
                        {
                            allStumpTargets.Add(item.Value[i]);
                        }
                    }
                }

                if (allStumpTargets.Count == 0)
                {
                    return null;
                }

                return AIActivity.SortTargetsByDistance(allStumpTargets, this.AIAgent.posInGrid);
            }
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.TreeBehavior structureBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.TreeBehavior;

        // Removability is checked before and after the wait because the tree can change state
        // while the agent works. Either failure ends the run with executedSuccessfuly false.
        if (!structureBehavior.CanBeRemoved())
        {
            executedSuccessfuly = false;
            yield break;
        }

        float targetTime = CalculateTargetTime(structureBehavior.GetTreeAsset().treeRemovalRecipe.recipeTimeTotalInSeconds);

        yield return ExecuteForTime(targetTime);

        if(!structureBehavior.CanBeRemoved())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Remove returns the byproducts, which are passed with the tree to the agent's
        // ProcessProduction; an interrupted wait removes nothing.
        if (!executionInterrupted)
        {
            List<ResourceCostTuple> removalByproducts = structureBehavior.Remove();

            AIAgent.ProcessProduction(removalByproducts, activityExecutionTarget);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
