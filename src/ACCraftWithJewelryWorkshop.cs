/*
 * Plans and runs the finishing stage of jewel crafting at jewelcrafting tables. A table whose work
 * state is already for this resource can be finished directly. An idle table can be chosen only
 * through an edge that also requires the NPC_hasPreparedJWorkshop state for this resource.
 * Execution works only on a table that holds the matching work state, produces a random multiple
 * of the recipe, and clears the work state once the agent takes the output.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCraftWithJewelryWorkshop : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private StructureName structureName;
    private ResourceName craftedResource;
    private List<Tuple<string, bool>> chainPreperationPrecondition;

    /// <summary>
    /// Weight and profession come from the caller; NPCProfessionName.Undefined turns the profession
    /// requirement off.
    /// </summary>
    public ACCraftWithJewelryWorkshop(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, NPCProfessionName professionName, int weight) :
            base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString())
    {
        craftedResource = recipe.production[0].first.resourceName;
        ProcessRecipe(recipe);

        // Both edges built in TryCalculateContext carry this state effect, whichever table stage
        // they start from.
        AddStateEffect("NPC_finishFromJewelryTable", true);

        this.weight = weight;
        requiredProfession = professionName;
        if (requiredProfession == NPCProfessionName.Undefined)
        {
            requiresProfession = false;
        }
        else
        {
            requiresProfession = true;
        }

        // jewelcraft chain tasks
        chainPreperationPrecondition = new List<Tuple<string, bool>>(statePreconditions);
        // The copy is taken after ProcessRecipe, so it holds the recipe's preconditions plus the
        // preparation state for this resource. For a resource X the key is
        // NPC_hasPreparedJWorkshopX.
        chainPreperationPrecondition.Add(new Tuple<string, bool>("NPC_hasPreparedJWorkshop" + craftedResource.ToString(), true));
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(craftedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Tables are recognised by their behaviour type rather than by structure name.
        if (targetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.JewelcraftingTableBehavior)
        {
            return true;
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<IAITargetable> possibleTargets = activityTargets;
        if(possibleTargets.Count == 0)
        {
            return null;        
        }

        List<ResourceCostTuple> localConsumption = DeepCopyConsumption();

        List<IAITargetable> finalizeList = new();
        List<IAITargetable> beginChainProcessList = new();

        foreach (var target in possibleTargets)
        {
            // Tables are split by work state. One already working on this resource can be
            // finished, and one with no work state at all can start the chain. One working on
            // another resource is skipped, and so is any table with planned reservers.
            var jwBehavior = (target as Structure).GetStructureBehavior() as StructureBehavior.JewelcraftingTableBehavior;
            if(jwBehavior.HasWorkState(craftedResource) && !target.IsOrHasPlannedReservers(AIAgent))
            {
                finalizeList.Add(target);
            }
            else if (!jwBehavior.HasWorkState() && !target.IsOrHasPlannedReservers(AIAgent))
            {
                beginChainProcessList.Add(target);
            }
        }

        // first try finish the ongoing process
        var tGoal = TryGetBestTargetByInventory(finalizeList, ref localConsumption, node);
        if(tGoal != null)
        {
            // A finishing edge uses the plain preconditions, because the table already holds the
            // matching work state.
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
        // then begin the first step
        tGoal = TryGetBestTargetByInventory(beginChainProcessList, ref localConsumption, node);
        if (tGoal != null)
        {
            // Starting on an idle table uses chainPreperationPrecondition, so this edge applies
            // only once the preparation state for this resource holds.
            return new GOAPPlanner.GOAPEdge(
                                        this,
                                        tGoal,
                                        localConsumption,
                                        transaction.production,
                                        stateEffects,
                                        chainPreperationPrecondition,
                                        node,
                                        weight: weight);
        }

        return null;
    }    

    /// <summary>
    /// Every table has the same cost: the whole recipe consumption, or null without a transaction.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (transaction == null)
            return null;
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> possibleTargets = activityTargets;
        if (possibleTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> targets = new();
        foreach(var target in possibleTargets)
        {
            var jwBehavior = (target as Structure).GetStructureBehavior() as StructureBehavior.JewelcraftingTableBehavior;
            // Only tables already holding the work state for this resource are offered, nearest
            // first; idle tables are never returned here.
            if (jwBehavior.HasWorkState(craftedResource))
            {
                targets.Add(target);
            }
        }
        if(targets.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(targets, AIAgent.posInGrid);
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.JewelcraftingTableBehavior structureBehavior = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.JewelcraftingTableBehavior;
        ActiveNPC aiAgent = (ActiveNPC)AIAgent.AIAgentType;
        structureBehavior.ToggleActiveState(true);

        float time = CalculateTargetTime(baseExecutionTime);

        // The work state is rechecked at run time; without it the run fails before any timed work.
        if (!structureBehavior.HasWorkState(craftedResource))
        {            
            executedSuccessfuly = false;
            yield break;
        }        

        yield return ExecuteForTime(time, storeTimeInTarget: true, executingSFXOverride: null, showBar: true);

        if (!IsExecutionInterrupted())
        {
            // Random.Range with int arguments excludes the upper bound, so the multiplier runs
            // from 1 to randomResultFactor inclusive. With a factor of 3, the production is scaled
            // by 1, 2 or 3.
            List<ResourceCostTuple> resHandle = ActivityTransaction.GetMultipliedTransaction(transaction, Random.Range(1, randomResultFactor + 1)).production;
            executedSuccessfuly = AIAgent.ProcessProduction(resHandle, activityExecutionTarget);
            // The work state is removed only when the agent accepted the output, so a refused
            // hand-off leaves the table ready to be finished again.
            if(executedSuccessfuly)
                structureBehavior.RemoveWorkState();
        }
        else
        {
            executedSuccessfuly = false;
        }
        structureBehavior.ToggleActiveState(false);
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
