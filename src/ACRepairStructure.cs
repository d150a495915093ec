/*
 * Plans and carries out structure repairs for an NPC inside the GOAP planner. ValidateTargetable
 * admits deteriorating objects that no other organization holds. TryCalculateContext chains
 * several repairs into one plan by counting earlier repair edges and emitting numbered Repair
 * markers, and it checks pooled organization and NPC stock through GetRepairCost and
 * HasResourcesForRepair. At run time TryGetValidTargets hands back the target fixed in the plan
 * step, ExecuteActivitySteps waits out the repair time and then restores the target, and
 * GetExecutionCost reports the plan step's consumption.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

//AI script for repairing structures
public class ACRepairStructure : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// The state effect is what planning matches against, the weight of 4 is passed into every edge
    /// this activity builds, and any NPC may repair because no profession is required.
    /// </summary>
    public ACRepairStructure(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_repairStructure", true);
        this.weight = 4;
        requiresProfession = false;
    }

    /// <summary>
    /// Structures and decorations are refused only when they sit in a zone whose tenure names a
    /// different owner, so having no zone or no tenure counts as free. Any other deteriorable type
    /// passes without an ownership check, and anything not deteriorating is refused.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        //Structures that have deteriorated and are either unowned or owned by the agent's organization
        if (targetable is IDeteriorable repairable && repairable.Deteriorates())
        {
            if (targetable is Structure targetStructure)
            {
                if (targetStructure.GetOwningZone() is Zone owningZone &&
                    owningZone.GetZoneTenure() is ZoneTenure zoneTenure &&
                    zoneTenure.GetOwner() != AIAgent.AIAgentType.GetActiveOrganization())
                {
                    return false;
                }
                return true;
            }
            else if (targetable is Decoration targetDecoration)
            {
                if (targetDecoration.GetOwningZone() is Zone owningZone &&
                    owningZone.GetZoneTenure() is ZoneTenure zoneTenure &&
                    zoneTenure.GetOwner() != AIAgent.AIAgentType.GetActiveOrganization())
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when any current or planned reserver of the target, the calling agent included,
    /// has a GRepairStructure goal, which keeps a second repairer off an object that is already
    /// being repaired.
    /// </summary>
    private bool HasPlannedReserverForRepairing(IAITargetable target)
    {
        List<AIAgent> reservers = target.GetCurrentAndPlannedReservers();
        foreach (AIAgent reserver in reservers)
        {
            if (reserver.currentGoal is GRepairStructure)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null cost means the repair needs no material, so it always passes. Otherwise every cost
    /// line must be covered, and one short line fails the whole check.
    /// </summary>
    private bool HasResourcesForRepair(IInventoryView familyInventory, IInventoryView npcInventory, Dictionary<ResourceName, int> contractedAvailableResources, Dictionary<ResourceName, int> deductedResources, List<ResourceCostTuple> repairCost, Dictionary<ResourceName, int> taxedResourceDict)
    {
        if (repairCost == null)
        {
            return true;
        }

        foreach (ResourceCostTuple resourceNameAmount in repairCost)
        {
            int priorDeductedAmount = 0;
            if (deductedResources.ContainsKey(resourceNameAmount.first))
            {
                priorDeductedAmount = deductedResources[resourceNameAmount.first];
            }
            int priorTaxedAmount = 0;
            if (taxedResourceDict.ContainsKey(resourceNameAmount.first))
            {
                priorTaxedAmount = taxedResourceDict[resourceNameAmount.first];
            }
            int priorContractedAmount = 0;
            if (contractedAvailableResources.ContainsKey(resourceNameAmount.first))
            {
                priorContractedAmount = contractedAvailableResources[resourceNameAmount.first];
            }

            // Free family stock plus NPC stock plus contracted amounts, minus what earlier
            // candidates claimed and what this season's tax took. Example: family 3, NPC 1,
            // contracted 0, deducted 2, taxed 1 leaves 1, so a cost of 2 fails.
            if (familyInventory.GetFreeResourceAmount(resourceNameAmount.first) + npcInventory.GetFreeResourceAmount(resourceNameAmount.first) + priorContractedAmount - priorDeductedAmount - priorTaxedAmount < resourceNameAmount.second)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The tier's repair material sets the cost: one unit, or two when deterioration is High. A
    /// tier without a repair material costs one steel rod for traps and null, meaning free, for
    /// everything else.
    /// </summary>
    private List<ResourceCostTuple> GetRepairCost(IDeteriorable targetRepairStructure)
    {
        List<ResourceCostTuple> cost = null;
        BuildableTierName buildableTier = targetRepairStructure.GetBuildableObjectAsset().GetBuildableTier();
        BuildableTierDefinition tierDefinition = BuildManager.instance.GetBuildableTierDefinitions()[buildableTier];
        if (tierDefinition.repairMaterial != null)
        {
            cost = new List<ResourceCostTuple>() { new ResourceCostTuple(tierDefinition.repairMaterial.resourceName, targetRepairStructure.GetDeterioration() == DamageLevel.High ? 2 : 1) };
        }

        else if (targetRepairStructure.GetBuildableObjectAsset() is StructureAsset structureAsset && structureAsset.structureName == StructureName.Trap)
        {
            cost = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.SteelRod, 1) };
        }
        return cost;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        //do not intervene any pre-condition fulfillment
        foreach (KeyValuePair<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> currentResourceFlowItemList in node.GetAllResourceFlows())
        {
            if (currentResourceFlowItemList.Key != AIAgent)
            {
                foreach (KeyValuePair<ResourceName, GOAPPlanner.ResourceFlowItem> currentResourceFlowItem in currentResourceFlowItemList.Value)
                {
                    if (!currentResourceFlowItem.Value.IsSatisfied())
                    {
                        return null;
                    }
                }
            }
        }

        //get the set of repair targets from predecessors
        HashSet<IAITargetable> plannedRepairTargetSet = new HashSet<IAITargetable>();
        // Each earlier repair edge up the parent chain adds its target, and a target repaired
        // twice counts once. The set size n is this step's index in the chain and numbers its
        // Repair marker.
        GOAPPlanner.GOAPEdge tempEdge = node.parentEdge;
        while (tempEdge != null)
        {
            if (tempEdge.activity is ACRepairStructure)
            {
                plannedRepairTargetSet.Add(tempEdge.executionTarget);
            }
            tempEdge = tempEdge.parentNode.parentEdge;
        }

        //find valid targets
        List<IDeteriorable> validTargetStructures = new List<IDeteriorable>();
        foreach (IAITargetable target in activityTargets)
        {
            IDeteriorable repairableTarget = target as IDeteriorable;
            if (!HasPlannedReserverForRepairing(target) && repairableTarget.GetDeterioration() != DamageLevel.None)
            {
                validTargetStructures.Add(repairableTarget);
            }
        }

        //if ruling, get unowned structures
        if (AIAgent.AIAgentType.GetActiveOrganization().IsRulingOrganization())
        {
            // A ruling organization also takes unowned objects. They are appended after the
            // agent's own targets, so they get a later claim on materials in the pass below.
            foreach (IDeteriorable target in WorldManager.instance.GetUnownedObjetsForRepair())
            {
                if (!HasPlannedReserverForRepairing(target) && target.GetDeterioration() != DamageLevel.None)
                {
                    validTargetStructures.Add(target);
                }
            }
        }

        if (validTargetStructures.Count == 0)
        {
            return null;
        }

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        ActiveOrganization organization = activeNPC.GetActiveOrganization();
        IInventoryView familyInventory = organization.GetOrganizationInanimateCollection(true).GetInventory();
        IInventoryView npcInventory = activeNPC.GetInventory();
        Dictionary<ResourceName, int> contractedResourceDict = organization.GetContractedAvailableResources();
        Dictionary<ResourceName, int> taxedResourceDict = organization.GetCurrentSeasonTotalTaxedCollection();
        // Starts empty for each planning call and grows as candidates are walked, so entries
        // earlier in list order get first claim on shared materials.
        Dictionary<ResourceName, int> deductedResources = new Dictionary<ResourceName, int>();

        List<IAITargetable> selectedRepairTargetStructures = new List<IAITargetable>();

        IAITargetable priorTarget = null;
        Vector3Int priorPos = Vector3Int.zero;

        // The threshold is compared with squared distance, so a candidate joins only within 8
        // cells of the first pick. An offset of (8,0) gives 64 and joins, while (6,6) gives 72 and
        // does not.
        int distanceThreshold = 64;

        foreach (IDeteriorable validTarget in validTargetStructures)
        {
            if (validTarget.IsOrHasPlannedReservers(AIAgent))
            {
                continue;
            }

            List<ResourceCostTuple> repairCost = GetRepairCost(validTarget);

            if (HasResourcesForRepair(familyInventory, npcInventory, contractedResourceDict, deductedResources, repairCost, taxedResourceDict))
            {
                // The first affordable target anchors the cluster, and its position, not the
                // latest pick's, is the centre for every later distance check.
                if (priorTarget == null)
                {
                    priorTarget = validTarget;
                    priorPos = validTarget.GetPosInGrid();
                    selectedRepairTargetStructures.Add(validTarget);
                }
                else if ((validTarget.GetPosInGrid() - priorPos).sqrMagnitude <= distanceThreshold)
                {
                    selectedRepairTargetStructures.Add(validTarget);
                }
            }

            // The cost is claimed whether or not the target was picked, so every candidate
            // reaching this point lowers what later candidates can use.
            if (repairCost != null)
            {
                Utils.AccumulateResourcesToDict(deductedResources, repairCost);
            }
        }

        if (selectedRepairTargetStructures.Count > 0)
        {
            // Sorting by distance from the first pick orders the cluster, and index n then gives
            // the n-th chained step its own target: step 0 takes the anchor, step 1 the next one,
            // and so on.
            selectedRepairTargetStructures = SortTargetsByDistance(selectedRepairTargetStructures, selectedRepairTargetStructures[0].GetPosInGrid(), 0f);

            IDeteriorable subTargetStructure = selectedRepairTargetStructures[plannedRepairTargetSet.Count] as IDeteriorable;
            // Only this one target's material goes on the edge, so each chained step carries its
            // own cost.
            List<ResourceCostTuple> overallRepairCost = GetRepairCost(subTargetStructure);

            // The chain continues while picks remain beyond index n and this is not the tenth
            // repair step. With n = 2 and five picks it continues; with n = 9 it ends regardless.
            bool isNotLastChainStepInPlan = selectedRepairTargetStructures.Count > plannedRepairTargetSet.Count + 1 && 10 != plannedRepairTargetSet.Count + 1;
            List<Tuple<string, bool>> priorStateEffects = new List<Tuple<string, bool>>();
            List<Tuple<string, bool>> priorStatePreconditions = new List<Tuple<string, bool>>(statePreconditions);

            // A continuing step requires marker Repair:n+1, supplied by the edge built with one
            // more earlier repair, and drops the activity's own effects. Only the closing step
            // carries NPC_repairStructure.
            if (isNotLastChainStepInPlan)
            {
                priorStatePreconditions.Add(new Tuple<string, bool>("Repair:" + (plannedRepairTargetSet.Count + 1), true));
                priorStateEffects = new List<Tuple<string, bool>>();
            }
            else
            {
                priorStateEffects = new List<Tuple<string, bool>>(stateEffects);
            }
            // Every step offers Repair:n, which meets the precondition of the step built with n-1
            // earlier repairs.
            priorStateEffects.Add(new Tuple<string, bool>("Repair:" + (plannedRepairTargetSet.Count).ToString(), true));

            // The edge is bound to the agent itself, and the chosen structure travels as a
            // separate argument.
            return new GOAPPlanner.GOAPEdge(this, AIAgent, overallRepairCost, null, priorStateEffects, priorStatePreconditions, node, weight, subTargetStructure, null, null);
        }

        return null;
    }

    /// <summary>
    /// Execution reuses the target chosen at planning time, taken from the current plan step if
    /// that step is this activity, or else from the first queued step for it. Equals(null) also
    /// rejects objects that compare equal to null, as destroyed Unity objects do.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep currentPlanActivity = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            currentPlanActivity = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep activityStep in AIAgent.CAPlan)
            {
                if (activityStep.activity == this)
                {
                    currentPlanActivity = activityStep;
                    break;
                }
            }
        }

        if (currentPlanActivity != null)
        {
            IAITargetable target = currentPlanActivity.executionTarget;
            if (target != null && !target.Equals(null))
            {
                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(target);
                return targets;
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        IDeteriorable deteriorable = activityExecutionTarget as IDeteriorable;

        IBuildableObjectAsset asset = deteriorable.GetBuildableObjectAsset();

        // The repair time is the asset's construction time scaled by the global
        // constructTimePercentageAsRepairTime setting, then passed through CalculateTargetTime.
        targetTime = CalculateTargetTime(asset.GetConstructTime() * GameManager.instance.gameSettings.constructTimePercentageAsRepairTime);

        yield return ExecuteForTime(targetTime);

        // Only an uninterrupted wait repairs the target and plays the built sound, which is picked
        // among stone, wood and straw from the asset's build cost.
        if (executionInterrupted == false)
        {
            executedSuccessfuly = true;
            deteriorable.RepairDeterioration();
            BuildBlueprint.PlaySoundByMaterial(SFXName.StructureBuilt_Stone, SFXName.StructureBuilt_Wood, SFXName.StructureBuilt_Straw, asset.GetResourceCost(), AIAgent, asset);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// Turns the current plan step's consumption into cost lines and returns null when the step
    /// consumes nothing. The target argument is never read.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> executionCost = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> currentConsumption in AIAgent.CAPlanStep.consumption)
        {
            executionCost.Add(new ResourceCostTuple(currentConsumption.Key, currentConsumption.Value));
        }
        if (executionCost.Count == 0)
        {
            return null;
        }
        return executionCost;
    }
}
