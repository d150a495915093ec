/*
 * Keeps an animal idle while it is being ridden. Execution switches off the eat and sleep needs
 * and yields each frame until the animal is no longer being mounted or the activity is
 * interrupted. It then turns both needs back on and reports success. The only target is the
 * animal's current tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The agent remains mounted which comes with several side effects. The animal is not eating or sleeping during that time and is restricted to stay idle.
/// </summary>
public class ACRemainMounted : AIActivity
{
    public ACRemainMounted(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("Animal_remainMounted", true, true);

        weight = 5;

        // In plans for any goal other than GRemainMounted, the edge requires "Agent_isMounted"
        // instead of the preconditions registered on the activity, and this constructor adds none
        // of those.
        mountUpPrecondition = new List<Tuple<string, bool>>{ new Tuple<string, bool>("Agent_isMounted", true) };
    }

    private List<Tuple<string, bool>> mountUpPrecondition;

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<Tuple<string, bool>> usedPreconditions = statePreconditions;

        if (!(node.GetGoal() is GRemainMounted))
        {
            usedPreconditions = mountUpPrecondition;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, usedPreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int pos = AIAgent.GetPosInGrid();
        List<IAITargetable> validTargetables = new List<IAITargetable>();
        validTargetables.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        return validTargetables;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        AIAgent.ToggleNeed(Needs.AgentNeedName.Eat, false);
        AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, false);
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;
        // This loop relies on the agent being an ActiveAnimal, because the as-cast result is used
        // without a check.
        while (animal.worldAnimal.IsBeingMounted() && !executionInterrupted)
        {
            yield return null;
        }
        // Both needs are turned back on after an interruption too, and success is reported in that
        // case as well.
        AIAgent.ToggleNeed(Needs.AgentNeedName.Eat, true);
        AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, true);

        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
