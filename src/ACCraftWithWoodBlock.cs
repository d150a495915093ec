/*
 * Plans and runs making a resource on a wooden block. The block's content is set to the recipe's
 * first cost resource for the timed work, then reset to Undefined whether or not the run was
 * interrupted. Planning picks a block through TryGetBestTargetByInventoryWithoutReservers, while
 * target lists offer every block, nearest first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCraftWithWoodBlock : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    private ResourceName producedResource;
    private ResourceName conusmedResource;

    /// <summary>
    /// requiredProfession defaults to Undefined, which leaves requiresProfession false; any other
    /// value makes it true.
    /// </summary>
    public ACCraftWithWoodBlock(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : 
            base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString())
    {
        producedResource = recipe.production[0].first.resourceName;
        // Reads entry 0 of recipe.cost and recipe.production, so both must exist.
        conusmedResource = recipe.cost[0].first.resourceName;
        ProcessRecipe(recipe);

        weight = 5;
        this.requiredProfession = requiredProfession;
        requiresProfession = true;
        if (requiredProfession == NPCProfessionName.Undefined)
        {
            requiresProfession = false;
        }
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(producedResource);
    }


    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.WoodenBlock)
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
        // Without a transaction, the first block in list order is used and the edge carries no
        // resources.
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

        // The consumption copy passed by ref is what the edge carries. A null target from the
        // helper means no edge.
        List<ResourceCostTuple> localConsumption = DeepCopyConsumption();
        var tGoal = TryGetBestTargetByInventoryWithoutReservers(activityTargets, ref localConsumption, node);
        if (tGoal == null)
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
    /// The cost does not depend on target: the whole consumption, or null without a transaction.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (transaction == null)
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
        return SortTargetsByDistance(activityTargets, AIAgent.posInGrid);
    }
    
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC aiAgent = (ActiveNPC)AIAgent.AIAgentType;

        StructureBehavior.WoodBlockBehavior structureBehavior = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.WoodBlockBehavior;
        // The content is set before the timed work and DropResourcesNotReserved runs for this
        // agent; both branches below reset it to Undefined.
        structureBehavior.SetContentResource(conusmedResource);
        ((Structure)activityExecutionTarget).DropResourcesNotReserved(aiAgent);

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, storeTimeInTarget: false, executingSFXOverride: null, showBar: true);

        if (!executionInterrupted)
        {
            // Without a transaction, a finished run counts as successful; otherwise the agent must
            // accept the production.
            executedSuccessfuly = true;
            if (transaction != null)
            {
                executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            }
            structureBehavior.SetContentResource(ResourceName.Undefined);
        }
        else
        {
            structureBehavior.SetContentResource(ResourceName.Undefined);
        }
    }
    /// <summary>
    /// True: the block's access points are reserved during this activity.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
