/*
 * Plans and runs crafting at a configurable structure whose behaviour advances through one load
 * step and a number of work steps. The constructor lays out checkpoints that call Load and Work on
 * the target's MultiWorkStepBehavior. That behaviour is stored only when ExecuteActivitySteps
 * starts, so the callbacks act on the station of the current run. Planning and target lists prefer
 * a station that is already loaded, and GetExecutionCost charges the recipe only for an empty
 * station.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCraftWithSteps : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Start;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private StructureBehavior.MultiWorkStepBehavior multiWorkStepBehavior;
    private StructureName structureName;
    private ResourceName craftedResource;

    public ACCraftWithSteps(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ProductionRecipe recipe, NPCProfessionName requiredProfession, StructureName structureName, float loadPercentage, int workSteps) : 
            base(aiAgent, sfxData, bonusEquipment, recipe.production[0].first.resourceName.ToString())
    {
        craftedResource = recipe.production[0].first.resourceName;
        ProcessRecipe(recipe);

        weight = 2;
        this.requiredProfession = requiredProfession;
        if (requiredProfession == NPCProfessionName.Undefined)
        {
            requiresProfession = false;
        }
        else
        {
            requiresProfession = true;
        }
        this.structureName = structureName;
        // The part of the run after the load point is split into workSteps + 1 equal parts.
        // Example: loadPercentage 0.2 and workSteps 3 give workPerc 0.8 / 4 = 0.2, so Load sits at
        // 0.2 and Work at 0.4, 0.6 and 0.8. The final part, from 0.8 to 1.0, ends at the run's
        // completion.
        float remainingPerc = 1.0f - loadPercentage;
        float workPerc = (float)remainingPerc / (workSteps+1); // last is still a work step
        // Each checkpoint pairs a fraction of the run with either Load or Work.
        checkpoints = new()
        {
            new Tuple<float, CheckpointAction>(loadPercentage, Load)
        };
        for (int i = 0; i < workSteps; i++)
        {
            checkpoints.Add(new Tuple<float, CheckpointAction>(loadPercentage + (i + 1) * workPerc, Work));
        }
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(craftedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // The structure type comes from the constructor, so one class serves several kinds of
        // station.
        if(targetable is Structure structure && structure.GetStructureAsset().structureName == structureName)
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
        // Both passes walk the same nearest-first list. The first returns a loaded, unreserved
        // station with null consumption. The second can only meet empty stations, because any
        // unreserved loaded one was already returned, so it carries the full consumption.
        var sortedTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        // we have to check for targets first, where structure is load state to skip resource withdraw            
        foreach (var target in sortedTargets)
        {
            if (!((target as Structure).GetStructureBehavior() as StructureBehavior.MultiWorkStepBehavior).IsEmpty())
            {
                if(!target.IsOrHasPlannedReservers(AIAgent))
                {
                    return new GOAPPlanner.GOAPEdge(
                                            this,
                                            target,
                                            null,
                                            transaction.production,
                                            stateEffects,
                                            statePreconditions,
                                            node,
                                            weight: weight);
                }
            }
        }
        // if we reach this, then there is no goal with loaded state available -> get one without load state
        foreach(var target in sortedTargets)
        {
            if(!target.IsOrHasPlannedReservers(AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(
                                        this,
                                        target,
                                        transaction.consumption,
                                        transaction.production,
                                        stateEffects,
                                        statePreconditions,
                                        node,
                                        weight: weight);
            }            
        }
        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // This matches planning: an empty station costs the recipe's consumption, and a loaded one
        // costs nothing.
        if (((target as Structure).GetStructureBehavior() as StructureBehavior.MultiWorkStepBehavior).IsEmpty())
        {
            return transaction.consumption;
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        
        List<IAITargetable> possibleTargets = new();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            // Loaded stations count only if they can still be reserved. If there are none, every
            // station is returned nearest first, including empty or reserved ones.
            if (!((activityTargets[i] as Structure).GetStructureBehavior()
                    as StructureBehavior.MultiWorkStepBehavior)
                .IsEmpty())
            {
                if(activityTargets[i].CanReserve())
                {
                    possibleTargets.Add(activityTargets[i]);
                }
            }
        }
        // if nothing available take all
        if (possibleTargets.Count == 0)
        {
            return SortTargetsByDistance(activityTargets, AIAgent.posInGrid);
        }

        return SortTargetsByDistance(possibleTargets, AIAgent.posInGrid);
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // Load and Work use this field, so they act on the station of this run.
        multiWorkStepBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.MultiWorkStepBehavior;
                    
        float time = CalculateTargetTime(baseExecutionTime);        

        yield return ExecuteForTime(time, storeTimeInTarget: true, executingSFXOverride: null, showBar: true);
        if (!executionInterrupted)
        {
            // The station is cleared before the production is handed over. An interrupted run
            // skips this and keeps the station's loaded state, which a later plan can then use
            // without withdrawing resources.
            multiWorkStepBehavior.Clear();
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
        }
    }
    public void Load()
    {
        multiWorkStepBehavior.Load();
    }
    public void Work()
    {
        multiWorkStepBehavior.Work();
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
