/*
 * Abstract base for activities in which an animal lets a reserved partner agent drag it elsewhere;
 * subclasses add only their state effects and preconditions. The animal targets its own tile and
 * makes the partner drag it. It then waits until interrupted and releases the drag from whichever
 * side still holds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACGetRelocatedAnimal : AIActivity
{
    public override bool ActivityIsPenalisable => false;

    public ACGetRelocatedAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 0;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACGetRelocatedAnimal");
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected, so the only target is the current tile from
        // TryGetValidTargets.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();
        validTargets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);

        return validTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveAnimal animal = AIAgent.AIAgentType as ActiveAnimal;
        AIAgent reservedPartner = AIAgent.reservedPartner;
        // Fails if there is no reserved partner, or if the partner is not already dragging this
        // animal and StartDraggingObject returns false. Short-circuiting skips the start call when
        // the drag is already on.
        if (reservedPartner == null || (reservedPartner.draggedObject != animal && !reservedPartner.StartDraggingObject(animal)))
        {
            Logger.LogAllError("Could not start drag animal in ACGetRelocated " + reservedPartner);
            executedSuccessfuly = false;
            yield break;
        }

        while (!executionInterrupted)
        { yield return null; } // Yield for partner to walk in presumably

        // If the partner still holds this animal, the partner ends the drag. Otherwise the animal
        // clears its own dragging state.
        if (reservedPartner.draggedObject == animal)
            reservedPartner.StopDraggingObject();
        else
            animal.StopDragging();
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
