/*
 * Runs an animal's birth as a planner activity. The planner always gets an edge for it, and the
 * only target is the tile under the animal. Execution lays the animal on its side for a timed
 * wait. If the wait finishes uninterrupted, the pregnancy fields are cleared, a child is spawned
 * through the animal manager, and the mother may be handed to her organization's assignment. The
 * pose and shadows are restored whether or not the wait was interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACAnimalGiveBirth : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACAnimalGiveBirth(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_GiveBirth", true);
        weight = 2;
        requiresProfession = false;
        baseExecutionTime = 120;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.GivingBirth);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected, so the only target the activity ever gets is the tile
        // returned by TryGetValidTargets.
        bool isSuitableTarget = false;
        return isSuitableTarget;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // No condition on the animal is checked here, so an edge is returned on every call, and it
        // carries no specific target.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> valids = new List<IAITargetable>();
        valids.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
        return valids;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Hard cast: the agent must be an ActiveAnimal here.
        ActiveAnimal animal = (ActiveAnimal)AIAgent.AIAgentType;
        animal.UpdateAnimationState(AnimalAnimStates.IdleRight);
        animal.RotateVisuals(Quaternion.Euler(0, 0, -45));
        animal.ToggleShadows(false);

        // Act
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);

        // Execute
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            ResetTimePassed();
            // Both pregnancy fields are cleared before the child spawns. The father comes from
            // lastFather, and the child gets the mother's organization, herd and grid cell.
            animal.isFertalized = false; // Childbirth
            animal.hoursTillBirth = 0;
            AnimalManager.instance.SpawnChildForParents(animal.baseAnimal, animal.lastFather, animal.GetActiveOrganization(), animal.GetHerd(), animal.GetPosInGrid());
            ActiveOrganization org = animal.GetActiveOrganization();
            // The mother is offered to her organization only when she has one and
            // AvailableForButchering reports true.
            if (org != null && animal.AvailableForButchering())
                org.TryAssignAnimals(animal.animalName);
        }

        // Runs on both paths, so an interrupted birth still puts the animal upright with its
        // shadows back on.
        animal.RotateVisuals(Quaternion.Euler(0, 0, 0));
        animal.ToggleShadows(true);
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Only a plain tile target reserves access points, and this activity's only target is such
        // a tile.
        if (target as LocationTargetable != null)
            return true;
        return false;
    }
}
