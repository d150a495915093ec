/*
 * Lets an agent that is dragging an NPC corpse carry it to a free grave and bury it. Planning
 * offers the activity whenever the clergy manager reports at least one free grave of any type,
 * without choosing one. TryGetValidTargets then lists the concrete graves in priority order.
 * ExecuteActivitySteps spends the timed work at the chosen grave, then hands the corpse to the
 * grave's behaviour and removes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACBuryNPC : AIActivity
{
    public ACBuryNPC(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStatePrecondition(ResourceName.NPCCorpse);
        AddStateEffect("NPC_buriedNPCCorpse");
        AddStateEffect("NPC_buriedUnownedNPCCorpse");
        // Declares that after burial the agent no longer holds the corpse resource state that the
        // precondition above required.
        AddUncountableResourceStateEffect(ResourceName.NPCCorpse, false);

        this.weight = 3;
        requiresProfession = false;
        baseExecutionTime = 10.0f * Constants.TimeInSeconds.oneMinute;
    }
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        Dictionary<StructureName, List<Structure>> graveDict = ClergyManager.instance.GetFreeGraveDict();
        foreach (KeyValuePair<StructureName, List<Structure>> grave in graveDict)
        {
            if (grave.Value.Count == 0) { continue; }

            // The edge carries no target and no cost, because a concrete grave is chosen later
            // through TryGetValidTargets.
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        IAIDraggable draggedObject = AIAgent.GetDraggedObject();

        Corpse corpse = draggedObject as Corpse;
        BaseNPC mortalBase = corpse != null ? corpse.mortalBase as BaseNPC : null;

        if (mortalBase == null)
        {
            Logger.LogAll("Dragged object was not valid in ACBuryNPC");
            return null;
        }

        Dictionary<StructureName, List<Structure>> graveDict = ClergyManager.instance.GetFreeGraveDict();
        List<StructureName> prioirityStructures = ClergyManager.instance.GetGravePriorityOrder();

        List<IAITargetable> temp = new List<IAITargetable>();
        
        // Artisans outside the clergy and privileged important persons take grave types in
        // priority order, and everyone else takes them in reverse. With order [A, B], a privileged
        // NPC gets all A graves nearest-first and then the B graves, while others get B first.
        // Every name in the priority order must be a key of the free-grave dictionary, because the
        // indexer throws otherwise.
        if (mortalBase.IsArtisanClassOutsideClergy() || mortalBase.IsImportantPersonWithPrivileges())
        {
            for (int i = 0; i < prioirityStructures.Count; i++)
            {
                temp.AddRange(AIActivity.SortTargetsByDistance(new List<IAITargetable>(graveDict[prioirityStructures[i]]), this.AIAgent.GetPosInGrid()));
            }
        }
        else
        {
            for (int i = prioirityStructures.Count - 1; i >= 0; i--)
            {
                temp.AddRange(AIActivity.SortTargetsByDistance(new List<IAITargetable>(graveDict[prioirityStructures[i]]), this.AIAgent.GetPosInGrid()));
            }
        }

        return temp;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        IAIDraggable draggedObject = AIAgent.GetDraggedObject();

        if (draggedObject == null || ! (draggedObject is Corpse))
        {
            Logger.LogAll("Dragged object was not valid in ACBuryNPC");
            yield break;
        }

        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {
            // The corpse is detached from the agent before burial. The target must be a Structure
            // whose behaviour is a GraveBehavior, or the casts throw.
            IAIDraggable toRemove = AIAgent.GetDraggedObject();
            AIAgent.StopDraggingObject();

            StructureBehavior.GraveBehavior structureBehavior = (StructureBehavior.GraveBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();
            structureBehavior.BuryCorpse((Corpse)toRemove);

            ((Corpse)toRemove).Remove();

            executedSuccessfuly = true;
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target) { return true; }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
