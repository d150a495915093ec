/*
 * Plans and runs making one resource at a sculpting station. The produced resource is passed in
 * apart from the recipe and becomes the station's produce context. Planning and target lists
 * consider only stations that can produce it. Execution sets the context, works for the computed
 * time, and hands the recipe's production to the agent.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class ACCraftWithStatueCraftingStation : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// Used both for the display name and as the station's produce context.
    /// </summary>
    private ResourceName producedResource;
    public ACCraftWithStatueCraftingStation(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName producedResource, ProductionRecipe recipe, NPCProfessionName requiredProfession) :
            base(aiAgent, sfxData, bonusEquipments, producedResource.ToString())
    {
        transaction = new(recipe);
        ProcessRecipe(recipe);

        this.producedResource = producedResource;
        // Weight is fixed at 2. The profession comes from the caller, and Undefined disables the
        // requirement.
        weight = 2;
        this.requiredProfession = requiredProfession;
        if(requiredProfession == NPCProfessionName.Undefined)
        {
            requiresProfession = false;
        }
        else
        {
            requiresProfession = true;
        }
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(producedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.SculptingStation)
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
        // Without a transaction, the edge binds the first station in list order and carries no
        // resources. With one, TryGetBestTargetByContextAndInventoryStatueCrafting chooses the
        // station, working from a copy of the consumption.
        if (transaction == null)
        {
            return new GOAPPlanner.GOAPEdge(
                                        this,
                                        activityTargets[0],
                                        null,
                                        null,
                                        stateEffects,
                                        statePreconditions,
                                        node,
                                        weight: weight);
        }

        // The copy is passed by ref, and whatever the helper leaves in it becomes the edge's
        // consumption.
        List<ResourceCostTuple> localConsumption = DeepCopyConsumption();
        var tGoal = TryGetBestTargetByContextAndInventoryStatueCrafting(producedResource, activityTargets, ref localConsumption, node);
        if(tGoal == null)
            return null;
        
        return new GOAPPlanner.GOAPEdge(
                                    this,
                                    tGoal,
                                    localConsumption,
                                    transaction.production,
                                    stateEffects,
                                    statePreconditions,
                                    node,
                                    weight: weight);
        
    }

    /// <summary>
    /// Null means no cost, both when there is no transaction and when the recipe consumes nothing.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (transaction == null)
        {
            return null;
        }
        if (transaction.consumption.Count == 0)
        {
            return null;
        }
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {        
        if (activityTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> targetList = new();
        foreach(var target in activityTargets)
        {
            // A station is offered only if its ScluptingStationBehavior reports that it can
            // produce this resource.
            var sBehavior = (target as Structure).GetStructureBehavior() as StructureBehavior.ScluptingStationBehavior;
            if(sBehavior.CanProduceContext(producedResource))
            {
                targetList.Add(target);
            }
        }
        if (targetList.Count == 0)
        {
            return null;
        }
        return SortTargetsByDistance(targetList, AIAgent.posInGrid);
    }
    
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC aiAgent = (ActiveNPC)AIAgent.AIAgentType;        

        StructureBehavior.ScluptingStationBehavior structureBehavior = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.ScluptingStationBehavior;
        // The produce context is set before the timed work. DropResourcesNotReserved is then
        // called for this agent.
        structureBehavior.SetProduceContext(producedResource);
        ((Structure)activityExecutionTarget).DropResourcesNotReserved(aiAgent);

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, storeTimeInTarget: true, executingSFXOverride: null, showBar: true);

        // With no transaction, a finished run counts as successful; an interrupted run leaves
        // executedSuccessfuly unchanged.
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            if (transaction != null)
            {
                executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            }
            // The context is cleared only on success. A failed or interrupted run leaves it set.
            if (executedSuccessfuly)
                structureBehavior.RemoveProduceContext();
        }
    } 
    /// <summary>
    /// True: the station's access points are reserved during this activity.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
