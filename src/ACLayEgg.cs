/*
 * Has an adult female animal lay an egg in its assigned chicken bed. Planning requires the
 * animal's egg bed behavior to exist, to be able to lay eggs and to have no other occupant or
 * animal reserver; target selection returns that same bed's structure. Execution rechecks the bed,
 * occupies it, waits the scaled lay time and lays the egg only if it was not interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACLayEgg : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACLayEgg(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        baseExecutionTime = 500f;
        requiresProfession = false;

        AddStateEffect("Agent_eggLaid", true);

        weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Only chicken beds count as targets, matched by structure name.
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.ChickenBed)
        {
            return true;
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveAnimal activeAgent = (ActiveAnimal)AIAgent.AIAgentType;
        // Gender and age are checked only here; target selection repeats the bed checks without
        // them.
        if (activeAgent.baseAnimal.gender == Gender.Female && activeAgent.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult && 
            activeAgent.eggBedBehavior != null && activeAgent.eggBedBehavior.CanLayEggs() &&
            !activeAgent.eggBedBehavior.HasOtherOccupiedOrAnimalReserver(activeAgent))
        {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveAnimal activeAgent = (ActiveAnimal)AIAgent.AIAgentType;

        if (activeAgent.eggBedBehavior != null && activeAgent.eggBedBehavior.CanLayEggs() &&
            !activeAgent.eggBedBehavior.HasOtherOccupiedOrAnimalReserver(activeAgent))
        {
            List<IAITargetable> targets = new List<IAITargetable>();
            targets.Add(activeAgent.eggBedBehavior.GetStructure());
            return targets;
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveAnimal activeAgent = (ActiveAnimal)AIAgent.AIAgentType;
        StructureBehavior.EggBedBehavior eggBed = (StructureBehavior.EggBedBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();
        // && binds tighter than ||, so this fails when the bed cannot take eggs or when a
        // different animal is on it; the agent itself already being on the bed is allowed.
        if (!eggBed.CanLayEggs() || eggBed.HasAnimalOnBed() && eggBed.GetAnimalOnBed() != activeAgent)
        {
            executedSuccessfuly = false;
            yield break;
        }

        AIAgent.OccupyTargetable(activityExecutionTarget);

        // CanLayEggs is checked again after occupying, so a bed whose state changed at that point
        // is not used.
        if (!eggBed.CanLayEggs()) 
        {
            executedSuccessfuly = false;
            yield break;
        }

        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            // The egg is laid only after the full wait, credited to this agent's animal.
            eggBed.LayEgg((ActiveAnimal)AIAgent.AIAgentType);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
