/*
 * Plans and runs an agent's work at an altar that puts holy water into the altar's own inventory.
 * TryCalculateContext binds the nearest unreserved altar with room for one unit to the planner
 * edge. TryGetValidTargets later reads that altar back from this activity's plan step and rechecks
 * its room. ExecuteActivitySteps checks room once more, opens the altar's storage if it can open,
 * works for the computed time and then closes it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCraftHolyWater : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    private ResourceName producedResource = ResourceName.HolyWater;
    
    public ACCraftHolyWater(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe productionRecipe) : 
            base(aiAgent, sfxData, bonusEquipments)
    {        
        ProcessRecipe(productionRecipe);
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.Altar)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the inventory's free capacity is at least the weight of one unit of holy water:
    /// free capacity 3 with weight 2 passes, free capacity 1 fails. The structure is dereferenced,
    /// so it must not be null.
    /// </summary>
    bool CanHaveMoreHolyWater(Structure structure)
    {
        return structure.GetInventory().GetFreeCapacity() >= EconomyManager.instance.GetResourceWeight(producedResource);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // A candidate must have no planned reservers and must have room. Among those, the smallest
        // squared grid distance wins, and a tie keeps the earlier target because the comparison
        // uses >=.
        Vector3Int agentPos = AIAgent.GetPosInGrid(); 
        IAITargetable tGoal = null;
        foreach(var target in activityTargets)
        {
            if(!target.IsOrHasPlannedReservers(AIAgent) && CanHaveMoreHolyWater(target as Structure))
            {
                if(tGoal != null)
                {
                    if ((target.GetPosInGrid() - agentPos).sqrMagnitude >= (tGoal.GetPosInGrid() - agentPos).sqrMagnitude)            
                    {
                        continue;
                    }
                }
                tGoal = target;
            }
        }        
        if(tGoal == null)
            return null;

        return new GOAPPlanner.GOAPEdge(
                                    this,
                                    AIAgent,
                                    transaction.consumption,
                                    transaction.production,
                                    stateEffects,
                                    statePreconditions,
                                    node,
                                    weight: weight,
                                    nonConsumptionExecutionTarget: tGoal);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // The current step is checked before the rest of the plan, and only the first matching
        // step in the plan is used.
        ActivityPlanStep matchingStep = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            matchingStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach(var step in AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    matchingStep = step;
                    break;
                }
            }
        }        
        if (matchingStep != null)
        {
            IAITargetable tGoal = matchingStep.executionTarget;
            // Equals(null) also rejects a target that is set but compares equal to null, as a
            // destroyed Unity object does.
            if(tGoal != null && !tGoal.Equals(null))
            {   
                if(!CanHaveMoreHolyWater(tGoal as Structure))
                    return null;

                List<IAITargetable> targetablePackage = new()
                {
                    tGoal
                };
                return targetablePackage;
            }
        }
       return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure structure = activityExecutionTarget as Structure;
        // Rechecked at run time because the altar may have filled since planning; failing here
        // ends the run before the altar is opened.
        if(!CanHaveMoreHolyWater(structure)) 
        {            
            executedSuccessfuly = false;
            yield break;
        }
        StructureBehavior.StandardStorageBehavior stBehavior = null;
        if (structure != null)
        {
            stBehavior = structure.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Open();
            }
        }
        float time = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time, true, executingSFXOverride: null, showBar: true);
        if (!IsExecutionInterrupted())
        {            
            if (transaction != null)
            {
                // Production goes into the altar; without a transaction the run counts as
                // successful.
                executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            }
            else
            {
                executedSuccessfuly = true;
            }
        }
        else
        {
            executedSuccessfuly = false;
        }
        // Closing runs after both a finished and an interrupted run, so the altar is not left
        // open.
        if (stBehavior != null)
        {
            if (stBehavior.HasOpenState())
            {
                stBehavior.Close();
            }
        }
    }
    /// <summary>
    /// False: this activity does not claim the altar's access points, unlike the other crafting
    /// activities here.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// The cost comes from the agent's current plan step rather than from target. Each entry
    /// becomes one tuple, and an empty step gives null.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> cost = new();
        foreach (var consum in AIAgent.CAPlanStep.consumption)
        {
            cost.Add(new ResourceCostTuple(consum.Key, consum.Value));
        }        
        if (cost.Count == 0)
            return null;
        return cost;
    }
}
