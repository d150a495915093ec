/*
 * Moves the corpse an agent is dragging onto a free butcher's table as a carcass. It requires the
 * AnimalCorpse resource state, clears it and sets NPC_AnimalCarcassPrepared, so butchering steps
 * can be planned after it. Planning takes the first table without a carcass and without planned
 * reservers. Execution checks the table is still empty, waits, then transfers the corpse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPrepareAnimalCarcass : AIActivity
{
    public ACPrepareAnimalCarcass(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // Needs the agent to hold an animal corpse, and afterwards that uncountable resource state
        // is cleared.
        AddStatePrecondition(ResourceName.AnimalCorpse, true);
        AddUncountableResourceStateEffect(ResourceName.AnimalCorpse, false);
        AddStateEffect("NPC_AnimalCarcassPrepared", true, true);
        weight = 2;
        requiredProfession = NPCProfessionName.Butchering;
        requiresProfession = true;

        this.baseExecutionTime = 1800f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.ButchersTable)
        {
            return true;
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            // No resources flow; the edge only targets the first free, unreserved table in
            // activityTargets order.
            if (!(structure.GetStructureBehavior() as StructureBehavior.ButchersTableBehavior).HasCarcass() && !structure.IsOrHasPlannedReservers(AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, structure, null, null, null);
            }
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        var targetsWithoutCarcass = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            // Target selection keeps every empty table, nearest first, without checking
            // reservations.
            if (!(structure.GetStructureBehavior() as StructureBehavior.ButchersTableBehavior).HasCarcass())
            {
                targetsWithoutCarcass.Add(activityTargets[i]);
            }
        }

        return SortTargetsByDistance(targetsWithoutCarcass, AIAgent.posInGrid, 0f);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.ButchersTableBehavior butcherTable = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.ButchersTableBehavior;
        // Fails if another carcass took the table since planning.
        if (butcherTable.HasCarcass())
        {
            this.executedSuccessfuly = false;
            yield break;
        }
        float time = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time);
        if (!executionInterrupted)
        {
            var draggedObject = AIAgent.GetDraggedObject();
            // If the agent is no longer dragging anything, the step ends without setting
            // executedSuccessfuly.
            if (draggedObject == null)
                yield break;
            AIAgent.StopDraggingObject();
            // The dragged object is read as a Corpse and its mortalBase as a BaseAnimal; that
            // animal goes onto the table before the corpse is removed from the world.
            Corpse corpse = draggedObject as Corpse;
            BaseAnimal animal = corpse.mortalBase as BaseAnimal;
            this.executedSuccessfuly = true;
            butcherTable.AddCarcass(animal);
            corpse.Remove();
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
