/*
 * Plans and runs an NPC step that carries resources into an outdoor feeder. TryCalculateContext
 * scans feeders nearest first and skips any reserved by another NPC. Among the rest it picks the
 * one needing the most refill weight for which TryGetResourcesForFeeder finds resources in the
 * organization and NPC inventories. The edge consumes and produces that resource list at the
 * agent, with the feeder passed as an extra argument. A feeder that needs cleaning gets the
 * NPC_feederCleaned precondition instead of the usual ones. TryGetValidTargets and
 * ExecuteActivitySteps then work on the plan step's execution target, re-checking refill and
 * cleaning before moving the reserved resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.Video;
using Debuffs;
using static GOAPPlanner;
using StructureBehavior;
using static StructureBehavior.FeederBehavior;
using Resource = Resource;

public class ACFillDomesticatedFeeder : ACFillFeeder
{
    /// <summary>
    /// Single precondition requiring NPC_feederCleaned to be true; it replaces statePreconditions
    /// when the chosen feeder needs cleaning.
    /// </summary>
    private List<Tuple<string, bool>> cleanPrecondition;
    public ACFillDomesticatedFeeder(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        cleanPrecondition = new List<Tuple<string, bool>> { new Tuple<string, bool>("NPC_feederCleaned", true) };
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.OutdoorFeeder)
        {
            return true;
        }
        else { return false; }
    }

    /// <summary>
    /// Fills outTuple with up to refillWeight worth of the feeder's filling resources, in the order
    /// GetResourcesForFilling returns them. The first pass subtracts the organization's taxed
    /// collection for the season from what is available. Only if that pass yields nothing does a
    /// second pass repeat the work without the tax deduction. Returns whether anything was added.
    /// </summary>
    bool TryGetResourcesForFeeder(StructureBehavior.FeederBehavior feederBehavior, float refillWeight, IInventoryView familyInventory, IInventoryView npcInventory, out List<ResourceCostTuple> outTuple, AIGoal goal)
    {
        List<ResourceName> resourcesToRefillWith = feederBehavior.GetResourcesForFilling();
        outTuple = new List<ResourceCostTuple>();
        Dictionary<ResourceName, int> plannedCollection = AIAgent.AIAgentType.GetActiveOrganization().GetCurrentSeasonTotalTaxedCollection();
        foreach (ResourceName resource in resourcesToRefillWith)
        {
            int resourceAmount = familyInventory.GetFreeResourceAmount(resource);
            resourceAmount += npcInventory.GetFreeResourceAmount(resource);
            int taxedAmount;
            plannedCollection.TryGetValue(resource, out taxedAmount);
            // The taxed amount stays zero when the resource is not in the planned collection,
            // because TryGetValue leaves the default.
            resourceAmount -= taxedAmount;

            int resourceWeight = EconomyManager.instance.GetResourceWeight(resource);
            if (resourceWeight != 0)
            {
                // Caps the count by how many units fit in the remaining weight. Example:
                // refillWeight 10, resource weight 3, 2 free in the family inventory, 4 with the
                // NPC and 1 taxed gives 5 available; floor(10/3)=3, so 3 units are taken and
                // refillWeight drops to 1. A resource of weight 0 is not capped by weight.
                resourceAmount = Mathf.Min(Mathf.FloorToInt(refillWeight / resourceWeight), resourceAmount);
            }
            if (resourceAmount > 0)
            {
                outTuple.Add(new ResourceCostTuple(resource, resourceAmount));
                refillWeight -= (resourceAmount * resourceWeight);
            }
        }
        // The second pass runs only when the taxed pass found nothing, so refillWeight is still
        // unchanged at that point.
        if (outTuple.Count != 0) return true;

        foreach (ResourceName resource in resourcesToRefillWith)
        {
            int resourceAmount = familyInventory.GetFreeResourceAmount(resource);
            resourceAmount += npcInventory.GetFreeResourceAmount(resource);
            int resourceWeight = EconomyManager.instance.GetResourceWeight(resource);
            if (resourceWeight != 0)
            {
                resourceAmount = Mathf.Min(Mathf.FloorToInt(refillWeight / resourceWeight), resourceAmount);
            }
            if (resourceAmount > 0)
            {
                outTuple.Add(new ResourceCostTuple(resource, resourceAmount));
                refillWeight -= (resourceAmount * resourceWeight);
            }
        }
        return outTuple.Count != 0;
    }


    /// <summary>
    /// True if any current or planned reserver is an ActiveNPC other than this agent's own;
    /// reservers that are not ActiveNPCs are ignored.
    /// </summary>
    bool IsReservedByNPC(IAITargetable target)
    {
        foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers())
        {
            ActiveNPC activeNPC = reserver.AIAgentType as ActiveNPC;
            if (activeNPC != null && activeNPC != (ActiveNPC)AIAgent.AIAgentType)
            {
                return true;
            }
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        IInventoryView organizationInventory = ((ActiveNPC)AIAgent.AIAgentType).GetActiveOrganization().GetOrganizationInanimateCollection(true).GetInventory();
        IInventoryView agentInventory = AIAgent.GetInventory();

        List<IAITargetable> targets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        // Unblocked inventory capacity caps how much weight one trip can carry.
        int npcCapacity = AIAgent.GetInventory().GetUnblockedCapacity();
        FeederBehavior targetFeeder = null;
        float maxRefillWeight = 0;
        foreach (IAITargetable target in targets)
        {
            FeederBehavior foundFeeder = (FeederBehavior)((Structure)target).GetStructureBehavior();
            float requiredWeight;
            List <ResourceCostTuple> retrievedResourceTuples;
            // Because the comparison is strict and maxRefillWeight starts at 0, a feeder must need
            // a positive weight; on ties the nearer feeder, seen first, is kept.
            if (!IsReservedByNPC(target) && foundFeeder.RequiresRefill(out requiredWeight) && TryGetResourcesForFeeder(foundFeeder, Mathf.Min(requiredWeight, npcCapacity), organizationInventory, agentInventory, out retrievedResourceTuples, node.GetGoal()) && requiredWeight > maxRefillWeight)
            {
                targetFeeder = foundFeeder;
                maxRefillWeight = requiredWeight;
            }
        }
        if (targetFeeder != null)
        {
            List<ResourceCostTuple> retrievedResourceTuples;
            // The resource list is rebuilt for the chosen feeder, because the list produced in the
            // loop belongs to whichever feeder was checked last.
            TryGetResourcesForFeeder(targetFeeder, Mathf.Min(maxRefillWeight, npcCapacity), organizationInventory, agentInventory, out retrievedResourceTuples, node.GetGoal());
            if (!targetFeeder.RequiresCleaning())
            {
                // The agent is the edge target and the same tuples are both consumed and produced;
                // the feeder structure goes in as the final argument.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, retrievedResourceTuples, retrievedResourceTuples, stateEffects, statePreconditions, node, weight, targetFeeder.GetStructure());
            } else
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, retrievedResourceTuples, retrievedResourceTuples, stateEffects, cleanPrecondition, node, weight, targetFeeder.GetStructure());
            }
        }
        else return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        // Works only on the execution target of the current plan step; activityTargets is checked
        // for emptiness but not searched.
        if (AIAgent.CAPlanStep.executionTarget == null || AIAgent.CAPlanStep.executionTarget.Equals(null))
        {
            return null;
        }
        StructureBehavior.FeederBehavior targetFeeder = (StructureBehavior.FeederBehavior)((Structure)AIAgent.CAPlanStep.executionTarget).GetStructureBehavior();
        float requiredWeight;
        // Rejected if the feeder no longer needs refill or now needs cleaning.
        if (!targetFeeder.RequiresRefill(out requiredWeight) || targetFeeder.RequiresCleaning())
        {
            return null;
        }
        List<IAITargetable> result = new List<IAITargetable>();
        result.Add(AIAgent.CAPlanStep.executionTarget);
        return result;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.FeederBehavior feeder = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.FeederBehavior;
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
        
        // Before the wait, the feeder must still want the resources the agent has reserved and
        // must not need cleaning.
        if (!feeder.WantResources(AIAgent.GetReservedResources()) || feeder.RequiresCleaning())
        {
            executedSuccessfuly = false;
            yield break;
        }

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            Dictionary<ResourceName, int> reservedResources = AIAgent.GetReservedResources();
            // Checked again after the wait, and only then are the reserved resources passed to
            // ProcessTransaction; success is set first and cleared if the feeder no longer wants
            // them.
            if (feeder.WantResources(reservedResources))
            {
                AIAgent.ProcessTransaction(reservedResources);
            }
            else
            {
                executedSuccessfuly = false;
            }
        }

    }
}
