/*
 * Gives the planner an edge that moves an NPC's market-tradeable resources and money into its
 * organization's caravan storage, and executes as an instant success. ValidateTargetable accepts
 * nothing, so TryCalculateContext does not use activityTargets and instead builds the edge against
 * the storage structure itself. TryGetValidTargets later finds the plan step that holds this
 * activity and accepts its consume target only if it is still that storage. ExecuteActivitySteps
 * moves nothing itself, and GetExecutionCost returns null; the transfer is described only by the
 * resource list on the edge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StructureBehavior;

public class ACFillCaravanStorage : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Agent;
        }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Other;
        }
    }

    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get
        {
            return ResourceConsumeOption.Condition;
        }
    }
    public ACFillCaravanStorage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_fillStorage", true, true);
        weight = 4;
        requiresProfession = false;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Rejects every targetable, so no target reaches this activity through validation; its
        // target comes from the organization's caravan storage instead.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
        CaravanStorageBehavior caravanStorage = activeNPC.GetActiveOrganization().GetCaravanStorage();
        // No edge when the organization has no caravan storage.
        if(caravanStorage == null)
        {
            return null;
        }
        IInventoryView caravanStorageInventory = caravanStorage.GetStructure().GetInventory();

        List<ResourceCostTuple> producedResources = new List<ResourceCostTuple>();
        foreach (var resource in activeNPC.GetInventory().GetExistingResourceContent())
        {
            // Only market-tradeable resources and money are listed; other inventory content is
            // ignored.
            if (EconomyManager.instance.GetResourceIsMarketTradeable(resource.Key) || resource.Key == ResourceName.Money)
            {
                int resourceAmount = resource.Value.GetAmount();
                if (resourceAmount > 0)
                {
                    // The listed amount is the NPC's holding plus the storage's free amount for
                    // that resource, e.g. 5 held and 20 free gives 25.
                    resourceAmount += caravanStorageInventory.GetFreeResourceAmount(resource.Key);
                    producedResources.Add(new ResourceCostTuple(resource.Key, resourceAmount));
                }

            }
        }
        // Null when the NPC holds nothing eligible.
        if(producedResources.Count == 0)
        {
            return null;
        }
        // The list goes in the edge's consumption position with no production, and the edge is
        // aimed at the storage structure.
        return new GOAPPlanner.GOAPEdge(
            this,
            caravanStorage.GetStructure(),
            producedResources,
            null,
            stateEffects,
            statePreconditions,
            node,
            weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep CAPlanStep = null;
        // Looks first at the current plan step, then scans the whole plan for the first step that
        // uses this activity.
        if (AIAgent.CAPlanStep.activity == this)
        {
            CAPlanStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (var step in AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    CAPlanStep = step;
                    break;
                }
            }
        }
        if(CAPlanStep != null)
        {
            IAIResourceFlowTarget target = CAPlanStep.consumeTarget;
            // The Equals(null) test also catches objects that compare equal to null without being
            // a null reference.
            if (target != null && !target.Equals(null))
            {
                ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
                StructureBehavior.CaravanStorageBehavior caravanStorage = activeNPC.GetActiveOrganization().GetCaravanStorage();
                // The step's consume target must still be the organization's current caravan
                // storage; otherwise there is no valid target.
                if(caravanStorage == null || caravanStorage.GetStructure() != target)
                {
                    return null;
                }
                List<IAITargetable> res = new List<IAITargetable>();
                res.Add((IAITargetable)target);
                return res;
            }
        }
        return null;
    }


    protected override IEnumerator ExecuteActivitySteps()
    {
        // Succeeds immediately, with no wait and no inventory change here.
        executedSuccessfuly = true;
        yield break;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
