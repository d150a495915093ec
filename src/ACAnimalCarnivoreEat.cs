/*
 * Lets a carnivorous animal eat from a nearby corpse. Planning scans the low-resolution corpse
 * grid around the agent and builds an edge whose non-consumption target is the closest eligible
 * corpse. TryGetValidTargets reads that corpse back from the agent's current or queued plan step.
 * ExecuteActivitySteps then waits out an eating period and turns eaten corpse weight into hunger
 * reduction. IsUsedByNPC and CanEatFromCorpse are checked again at every stage, since the corpse
 * can be claimed or emptied between planning and finishing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACAnimalCarnivoreEat : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    public ACAnimalCarnivoreEat(AIAgent aiAgent, ActivitySFXData sfxData , List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("Agent_isHungry", false);
        AddStateEffect("Agent_isHungryPatient", false);
        weight = 5;
        requiresProfession = false;
        baseExecutionTime = 2000f;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Eating);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Rejects every targetable passed in; the corpse for this activity is chosen in
        // TryCalculateContext instead.
        return false;
    }

    /// <summary>
    /// A corpse counts as taken if it has a knackery or if any current or planned reserver is an
    /// ActiveNPC; reservations by other animals do not block it.
    /// </summary>
    private bool IsUsedByNPC(Corpse corpse)
    {
        List<AIAgent> reservers = corpse.GetCurrentAndPlannedReservers();
        if (corpse.GetKnackery() != null)
            return true;
        foreach (AIAgent agent in reservers)
        {
            if (agent.AIAgentType is ActiveNPC)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A higher eat-need value means hungrier here. The need definition must be an
    /// EatNeedAnimalDefinition for the threshold to be read.
    /// </summary>
    private bool IsDeseperate()
    {
        return AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() > (AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition() as Needs.EatNeedAnimalDefinition).hungryDesperateThreshold.percentage;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        AnimalName animalName = (AIAgent.AIAgentType as ActiveAnimal).animalAsset.animalName;

        Vector3Int pos = AIAgent.GetPosInGrid();

        LowResGridWithTargets<Corpse> corpseGrid = CorpseManager.instance.corpseGrid;
        int lowresScale = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        int lowGridWidth = corpseGrid.grid.GetLength(0);
        int lowGridHeight = corpseGrid.grid.GetLength(1);
        int searchRadius = AnimalManager.instance.animalData.carnivoreFoodSearchDistance;

        // World coordinates are divided by the grid scale and clamped to the grid. Example: x 37,
        // radius 20, scale 8 gives cells 17/8=2 to 57/8=7. Integer division truncates toward zero,
        // and the clamp keeps the result at 0 or more.
        int minLowX = Mathf.Clamp((pos.x - searchRadius) / lowresScale, 0, lowGridWidth - 1);
        int maxLowX = Mathf.Clamp((pos.x + searchRadius) / lowresScale, 0, lowGridWidth - 1);
        int minLowY = Mathf.Clamp((pos.y - searchRadius) / lowresScale, 0, lowGridHeight - 1);
        int maxLowY = Mathf.Clamp((pos.y + searchRadius) / lowresScale, 0, lowGridHeight - 1);

#pragma warning disable CS0618 // Type or member is obsolete
        // The cell box is square, so corpses in its corners beyond the radius are filtered out by
        // the distance test below.
        List<Corpse> corpses = new List<Corpse>();

        for (int x = minLowX; x <= maxLowX; x++)
        {
            for (int y = minLowY; y <= maxLowY; y++)
            {
                Vector3Int lowresPos = new Vector3Int(x, y, 0);
                corpses.AddRange(corpseGrid.GetTargets(lowresPos));
            }
        }

        bool isDeseperate = IsDeseperate();
        bool isColonyIndependenceActive = GameManager.instance.IsGameModuleActive(GameModuleName.AggressiveAnimals);

        // Starts at radius squared, so only corpses strictly inside the radius qualify, then
        // shrinks to the best distance found. Example: radius 20 gives 400; a corpse at offset
        // (12, 9) scores 225, and later corpses must beat 225.
        int minSqrDistance = AnimalManager.instance.animalData.carnivoreFoodSearchDistance * AnimalManager.instance.animalData.carnivoreFoodSearchDistance;
        Corpse closestCorpse = null;
        foreach (Corpse corpse in corpses)
        {
            int distance = (pos - corpse.GetPosInGrid()).sqrMagnitude;

            if (distance < minSqrDistance && !IsUsedByNPC(corpse) && corpse.CanEatFromCorpse())
            {
                // When not desperate, corpses that are not animals or are of the agent's own
                // species are skipped. NPC corpses stay eligible only while the AggressiveAnimals
                // module is active. A desperate animal takes any eligible corpse.
                if (!isDeseperate)
                {
                    BaseAnimal baseAnimal = corpse.mortalBase as BaseAnimal;

                    if ((baseAnimal == null || baseAnimal.animalAsset.animalName == animalName) && (!isColonyIndependenceActive || !(corpse.mortalBase is BaseNPC)))
                        continue;
                }

                minSqrDistance = distance;
                closestCorpse = corpse;
            }
        }
        // The edge targets the agent itself and carries the corpse separately. If no corpse
        // qualified, null is returned and the planner gets no edge.
        if (closestCorpse != null)
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, nonConsumptionExecutionTarget: closestCorpse, effects: stateEffects, preconditions: statePreconditions, parentNode: node, weight: weight);
#pragma warning restore CS0618 // Type or member is obsolete

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(System.Collections.Generic.Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;

        // Prefers the step being executed, otherwise takes the first step of this activity in the
        // queued plan.
        if (AIAgent.CAPlanStep.activity == this)
        {
            planStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep step in AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    planStep = step;
                    break;
                }
            }
        }

        if (planStep != null)
        {
            IAITargetable target = planStep.executionTarget;

            // Equals(null) also treats a target that reports itself equal to null as absent.
            if (target != null && !target.Equals(null))
            {
                Corpse corpse = (Corpse)target;

                if (IsUsedByNPC(corpse) || !corpse.CanEatFromCorpse())
                {
                    return null;
                }

                List<IAITargetable> validTargets = new List<IAITargetable>();
                validTargets.Add(target);
                return validTargets;
            }
        }
        return null;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // Re-validates before starting; on failure it exits without changing the animal's
        // animation.
        Corpse corpse = (Corpse)activityExecutionTarget;

        if (IsUsedByNPC(corpse) || !corpse.CanEatFromCorpse())
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveAnimal animal = (ActiveAnimal)AIAgent.AIAgentType;
        animal.ChangeToEating();
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;

            // Checked again after the wait because another agent may have reserved or emptied the
            // corpse meanwhile.
            if (IsUsedByNPC(corpse) || !corpse.CanEatFromCorpse())
            {
                executedSuccessfuly = false;
                ResetTimePassed();
                animal.ChangeToIdle();
                yield break;
            }

            // Eats the weight needed to clear current hunger, capped by what is left. Example: 30
            // needed but 12 available, so 12 is eaten and hunger drops by the amount 12 weight
            // buys.
            int consumeWeight = animal.GetWeightByHungerReduction(AIAgent.needs[Needs.AgentNeedName.Eat].GetValue());
            int availableWeight = corpse.GetAvailableWeight();
            consumeWeight = Mathf.Min(consumeWeight, availableWeight);
            corpse.EatFromCorpse(consumeWeight);
            AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, animal.GetHungerReductionByWeight(consumeWeight));
            animal.TryAddDebuffForTacticalHuntingEating();
        }

        // Runs whether or not the wait was interrupted.
        ResetTimePassed();
        animal.ChangeToIdle();
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
