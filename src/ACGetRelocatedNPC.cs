/*
 * Abstract base for activities in which an NPC is dragged away by a reserved partner agent. It
 * follows the same flow as the animal version: target its own tile, start or confirm the partner's
 * drag, wait until interrupted, then release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACGetRelocatedNPC : AIActivity
{
    public override bool ActivityIsPenalisable => false;

    public ACGetRelocatedNPC(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        weight = 4;
        baseExecutionTime = 0;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected, leaving the NPC's own tile from TryGetValidTargets as the
        // only target.
        return false;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();
        validTargets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);

        return validTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        AIAgent reservedPartner = AIAgent.reservedPartner;
        // Fails early when there is no partner, or when the partner is not already dragging this
        // NPC and cannot start; the log line names the partner.
        if (reservedPartner == null || (reservedPartner.draggedObject != npc && !reservedPartner.StartDraggingObject(npc)))
        {
            Logger.LogAllError("Could not start drag npc in ACGetRelocatedAndFreeCriminal" + reservedPartner);
            executedSuccessfuly = false;
            yield break;
        }

        while (!executionInterrupted)
        { yield return null; } // Yield for partner to walk in presumably

        // The partner stops its drag if it still holds this NPC. Otherwise the NPC ends its own
        // dragging state.
        if (reservedPartner.draggedObject == npc)
            reservedPartner.StopDraggingObject();
        else
            npc.StopDragging();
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
