/*
 * Sends a healthy agent after an animal that has been marked for death. An agent below 99% health
 * gets no plan. An animal qualifies when its last failed marked hunt passes the cooldown check and
 * fewer fighters than the per-target maximum already focus on it. Planning needs only one
 * qualifying animal and the target is the agent's own tile. Execution then hands the nearest
 * qualifying animal to the agent as its fighting target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACHuntMarkedAnimal : AIActivity
{
    public ACHuntMarkedAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_huntMarkedAnimal", true);
        weight = 12;
        baseExecutionTime = 1800;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Hunting);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (AIAgent.GetCurrentHealthPercentage() < 0.99f) 
        {
            return null;
        }

        uint currTime = GameManager.instance.GetWorldTime();
        List<ActiveAnimal> deathMarkedAnimals = WorldManager.instance.deathMarkedAnimals;
        // The cooldown is converted from minutes to world-time ticks so it matches the timestamps
        // compared below.
        uint hueCooldown = AnimalManager.instance.animalData.failedMarkedAnimalHuntCooldownMinutes * WorldTime.ticksPerMinute;
       
        foreach (ActiveAnimal deathMarkedAnimal in deathMarkedAnimals) 
        {
            // Both conditions must hold for the same animal; one that is cooling down or already
            // has the maximum number of fighters is skipped.
            if (WorldTime.TimestampIsDeltaTimeAgo(currTime, deathMarkedAnimal.GetLastFailedMarkedHuntTimestamp(), hueCooldown) 
                    && deathMarkedAnimal.AIAgent.GetFightersFocusedUs().Count < AIManager.instance.fightingData.maxFightersPerTarget)
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (AIAgent.GetCurrentHealthPercentage() < 0.99f)
        {
            return null;
        }

        Vector3Int pos = AIAgent.GetPosInGrid();
        List<IAITargetable> targets = new List<IAITargetable>
        {
            WorldManager.instance.mapData[pos.x, pos.y].locationTargetable
        };
        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Vector3Int pos = AIAgent.GetPosInGrid();
        // Sorting a new list leaves WorldManager's own list in its original order; the nearest
        // animals come first.
        List<ActiveAnimal> deathMarkedAnimals = new List<ActiveAnimal>(WorldManager.instance.deathMarkedAnimals);
        deathMarkedAnimals.Sort((animalA, animalB) => (animalA.GetPosInGrid() - pos).sqrMagnitude - (animalB.GetPosInGrid() - pos).sqrMagnitude);

        uint currTime = GameManager.instance.GetWorldTime();
        uint hueCooldown = AnimalManager.instance.animalData.failedMarkedAnimalHuntCooldownMinutes * WorldTime.ticksPerMinute;
        foreach (ActiveAnimal deathMarkedAnimal in deathMarkedAnimals)
        {
            if (WorldTime.TimestampIsDeltaTimeAgo(currTime, deathMarkedAnimal.GetLastFailedMarkedHuntTimestamp(), hueCooldown)
                    && deathMarkedAnimal.AIAgent.GetFightersFocusedUs().Count < AIManager.instance.fightingData.maxFightersPerTarget)
            {
                // Only the nearest animal that still qualifies at execution time is chosen, which
                // may differ from the one seen during planning.
                AIAgent.SetFightingTarget(deathMarkedAnimal.AIAgent, true);
                break;
            }
        }
        
        // Success is set even when no animal still qualifies and no fighting target was assigned.
        executedSuccessfuly = true;

        yield break;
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
