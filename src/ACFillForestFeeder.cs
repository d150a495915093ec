/*
 * Plans and runs an NPC step that restocks forest feeders, following the same flow as the outdoor
 * feeder activity but without any cleaning step. TryCalculateContext walks the
 * ForestFeederBehavior targets nearest first and skips any reserved by another NPC. It keeps the
 * feeder needing the most refill weight that TryGetResourcesForFeeder can supply from the
 * organization and NPC inventories. The edge targets the agent and carries the same resource list
 * as consumption and production, with the feeder structure appended. TryGetValidTargets and
 * ExecuteActivitySteps then act only on the plan step's execution target.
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

public class ACFillForestFeeder : ACFillFeeder
{
    public ACFillForestFeeder(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Any structure whose behavior is a ForestFeederBehavior qualifies, whatever its structure
        // name.
        if (structure != null && structure.GetStructureBehavior() is StructureBehavior.ForestFeederBehavior)
        {
            return true;
        }
        else { return false; }
    }

    /// <summary>
    /// Builds outTuple from the feeder's filling resources until refillWeight runs out. When
    /// AllowedToUseAllTaxedResources returns false for the goal, a first pass holds back this
    /// season's taxed amounts. If that pass finds nothing, or if all taxed resources may be used, a
    /// pass without the tax deduction runs. Returns whether any resource was listed.
    /// </summary>
    bool TryGetResourcesForFeeder(StructureBehavior.ForestFeederBehavior feederBehavior, float refillWeight, IInventoryView familyInventory, IInventoryView npcInventory, out List<ResourceCostTuple> outTuple, AIGoal goal)
    {
        List<ResourceName> resourcesToRefillWith = feederBehavior.GetResourcesForFilling();
        outTuple = new List<ResourceCostTuple>();
        Dictionary<ResourceName, int> plannedCollection;
        // plannedCollection comes from this out parameter and is read only in the taxed pass.
        if (!AIActivity.AllowedToUseAllTaxedResources(goal, AIAgent, out plannedCollection))
        {
            foreach (ResourceName resource in resourcesToRefillWith)
            {
                int resourceAmount = familyInventory.GetFreeResourceAmount(resource);
                resourceAmount += npcInventory.GetFreeResourceAmount(resource);
                int taxedAmount;
                plannedCollection.TryGetValue(resource, out taxedAmount);
                resourceAmount -= taxedAmount;

                int resourceWeight = EconomyManager.instance.GetResourceWeight(resource);
                if (resourceWeight != 0)
                {
                    // Example: refillWeight 7, resource weight 2 and 6 units available after tax
                    // give floor(7/2)=3 units, leaving refillWeight 1 for the next resource.
                    resourceAmount = Mathf.Min(Mathf.FloorToInt(refillWeight / resourceWeight), resourceAmount);
                }
                if (resourceAmount > 0)
                {
                    outTuple.Add(new ResourceCostTuple(resource, resourceAmount));
                    refillWeight -= (resourceAmount * resourceWeight);
                }
            }
        }

        // Reached with an empty list both when the taxed pass found nothing and when it was
        // skipped.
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
    /// Only other ActiveNPCs among current and planned reservers count; the agent's own reservation
    /// does not block.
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
        // Trips are capped at the agent's unblocked capacity, so the weight requested from
        // TryGetResourcesForFeeder is min(required, capacity).
        int npcCapacity = AIAgent.GetInventory().GetUnblockedCapacity();
        ForestFeederBehavior targetFeeder = null;
        float maxRefillWeight = 0;
        foreach (IAITargetable target in targets)
        {
            ForestFeederBehavior foundFeeder = (ForestFeederBehavior)((Structure)target).GetStructureBehavior();
            float requiredWeight;
            List<ResourceCostTuple> retrievedResourceTuples;
            // A feeder replaces the best so far only if it needs strictly more weight, so on equal
            // needs the nearer feeder is kept.
            if (!IsReservedByNPC(target) && foundFeeder.RequiresRefill(out requiredWeight) && TryGetResourcesForFeeder(foundFeeder, Mathf.Min(requiredWeight, npcCapacity), organizationInventory, agentInventory, out retrievedResourceTuples, node.GetGoal()) && requiredWeight > maxRefillWeight)
            {
                targetFeeder = foundFeeder;
                maxRefillWeight = requiredWeight;
            }
        }
        if (targetFeeder != null)
        {
            List<ResourceCostTuple> retrievedResourceTuples;
            // Recomputed for the chosen feeder, since the list produced in the loop belongs to the
            // last feeder checked.
            TryGetResourcesForFeeder(targetFeeder, Mathf.Min(maxRefillWeight, npcCapacity), organizationInventory, agentInventory, out retrievedResourceTuples, node.GetGoal());
            // Uses the regular statePreconditions; there is no cleaning precondition here.
            return new GOAPPlanner.GOAPEdge(this, AIAgent, retrievedResourceTuples, retrievedResourceTuples, stateEffects, statePreconditions, node, weight, targetFeeder.GetStructure());
        }
        else return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        // Relies on the current plan step's execution target and returns null when it is missing
        // or compares equal to null.
        if(AIAgent.CAPlanStep.executionTarget == null || AIAgent.CAPlanStep.executionTarget.Equals(null))
        {
            return null;
        }
        StructureBehavior.ForestFeederBehavior targetFeeder = (StructureBehavior.ForestFeederBehavior)((Structure)AIAgent.CAPlanStep.executionTarget).GetStructureBehavior();
        float requiredWeight;
        // Only the refill need is re-checked here.
        if(!targetFeeder.RequiresRefill(out requiredWeight))
        {
            return null;
        }
        List<IAITargetable> result = new List<IAITargetable>();
        result.Add(AIAgent.CAPlanStep.executionTarget);
        return result;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.ForestFeederBehavior feeder = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.ForestFeederBehavior;
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;

        // The feeder must still want what the agent reserved before the wait starts.
        if (!feeder.WantResources(AIAgent.GetReservedResources()))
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
            // Re-checked after the wait; the reserved resources go through ProcessTransaction only
            // if the feeder still wants them, otherwise the step fails.
            if(feeder.WantResources(reservedResources))
            {
                AIAgent.ProcessTransaction(reservedResources);
            } else
            {
                executedSuccessfuly = false;
            }
        }
    }
}
