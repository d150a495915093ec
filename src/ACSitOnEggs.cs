/*
 * Makes an adult animal sit on its chicken bed while the bed behaviour reports that its eggs need
 * sitting on. Planning and target selection both require the animal's egg bed behaviour, a true
 * ShouldSitOnEggs and no other occupying or reserving animal; the target is that bed's structure.
 * Execution rechecks the bed, occupies it with shadows on, and stays until interrupted.
 */
using System.Collections;
using System.Collections.Generic;

public class ACSitOnEggs : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACSitOnEggs(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : 
        base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("Agent_satOnEgg", true);
        weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.ChickenBed)
            return true;

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;

        // not special case. ReserveBedForSittingOnEgg would return null anyway
        if (animal.eggBedBehavior != null && animal.eggBedBehavior.ShouldSitOnEggs() && !animal.eggBedBehavior.HasOtherOccupiedOrAnimalReserver(animal) && animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
        {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;

        // not special case. ReserveBedForSittingOnEgg would return null anyway
        if (animal.eggBedBehavior != null && animal.eggBedBehavior.ShouldSitOnEggs() && !animal.eggBedBehavior.HasOtherOccupiedOrAnimalReserver(animal))
        {
            List<IAITargetable> tgs = new List<IAITargetable>();
            tgs.Add(animal.eggBedBehavior.GetStructure());

            return tgs;
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;
        var sb = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.EggBedBehavior;

        // Fails if the bed no longer needs sitting or another animal is on it; the agent's own
        // animal already on the bed is allowed.
        if (!sb.ShouldSitOnEggs() || (sb.HasAnimalOnBed() && sb.GetAnimalOnBed() != animal))
        {
            executedSuccessfuly = false;
            yield break;
        }

        AIAgent.OccupyTargetable(activityExecutionTarget, false);
        animal.ToggleShadows(true);

        // Rechecked once the animal occupies the bed.
        if (!sb.ShouldSitOnEggs())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // There is no time limit: the activity lasts until something interrupts it, and only then
        // counts as successful and turns shadows off.
        while (!executionInterrupted)
        {
            yield return null;
        }
        executedSuccessfuly = true;
        animal.ToggleShadows(false);
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => true;
}
