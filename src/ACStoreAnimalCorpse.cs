/*
 * Lets an NPC that is dragging an animal corpse put it down, either into a knackery structure that
 * has room or onto a walkable tile of a stables zone owned by the NPC's organization. The abstract
 * base sets the planner state that both subclasses share: it needs the AnimalCorpse state set,
 * clears it, and sets the NPC_storeAnimalCorpse effect. The knackery subclass plans against any
 * knackery with room, picks the nearest ones as targets, waits a timed duration, and then hands
 * the dragged corpse to the knackery. The zone subclass fixes a random walkable stables tile while
 * planning, and at execution drops the corpse on the agent's current tile with no wait.
 */
using System.Collections.Generic;
using ZoneBehaviors;
using StructureBehavior;
using UnityEngine;
using System.Collections;

public abstract class ACStoreAnimalCorpse : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
 
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public ACStoreAnimalCorpse(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The planner can choose this only while the agent's state has AnimalCorpse set, and
        // applying the activity clears that state.
        AddStatePrecondition(ResourceName.AnimalCorpse, true);
        AddUncountableResourceStateEffect(ResourceName.AnimalCorpse, false);
        AddStateEffect("NPC_storeAnimalCorpse", true, true);

        // The base weight is 2 and the base time is 500. Subclasses may replace the weight, as the
        // zone version does with 50.
        weight = 2;
        requiresProfession = false;
        baseExecutionTime = 500f;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The target is cast to Structure and its behavior to KnackeryBehavior, so this runs only
        // against knackeries.
        KnackeryBehavior knackery = ((Structure)this.activityExecutionTarget).GetStructureBehavior() as KnackeryBehavior;

        // The room check and the dragged-object check are made before the wait and again after it,
        // because either can change while the timer runs.
        if(!knackery.CanStoreCorpse())
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (this.AIAgent.GetDraggedObject() == null)
        {
            executedSuccessfuly = false;
            yield break;
        }
                
        float executionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTime, false);

        // An interrupted wait leaves executedSuccessfuly untouched and stores nothing.
        if (!executionInterrupted)
        {
            if (!knackery.CanStoreCorpse())
            {
                executedSuccessfuly = false;
                yield break;
            }

            IAIDraggable animal = this.AIAgent.GetDraggedObject();

            // The Equals(null) test also catches an object that compares equal to null while the
            // reference is still set, as a destroyed Unity object does.
            if (animal == null || animal.Equals(null))
            {
                executedSuccessfuly = false;
                yield break;
            }

            // Dragging is stopped before the corpse is passed to the knackery.
            this.AIAgent.StopDraggingObject();

            Corpse corpse = animal as Corpse;

            knackery.StoreCorpse(corpse);

            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Every target reports true, so this activity reserves access points at its target.
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // The activity lists no resource cost for any target.
        return null;
    }
}

public class ACStoreAnimalCorpseInKnackery : ACStoreAnimalCorpse
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public ACStoreAnimalCorpseInKnackery(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Only structures whose behavior is KnackeryBehavior count as targets. A targetable that
        // is not a structure is rejected.
        Structure structure = targetable as Structure;

        if (structure == null)
            return false;

        return structure.GetStructureBehavior() is KnackeryBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Returns an edge with no fixed target as soon as any knackery in allTargets can take a
        // corpse. When no knackery has room, it returns null and the planner has no edge from this
        // activity.
        foreach (IAITargetable target in allTargets)
        {
            if ((target as Structure).GetStructureBehavior() is KnackeryBehavior knackery && knackery.CanStoreCorpse())
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null);
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Returns null when nothing is being dragged or when no knackery in activityTargets has
        // room. Otherwise it returns the knackeries with room, ordered by SortTargetsByDistance
        // from the agent's grid position.
        if (this.AIAgent.GetDraggedObject() == null)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        foreach (IAITargetable target in activityTargets)
        {
            if ((target as Structure).GetStructureBehavior() is KnackeryBehavior knackery && knackery.CanStoreCorpse())
            {
                validTargets.Add(target);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Follows the same steps as the base class: it checks room and the dragged object, waits,
        // checks both again, stops dragging and stores the corpse.
        KnackeryBehavior knackery = ((Structure)this.activityExecutionTarget).GetStructureBehavior() as KnackeryBehavior;

        if (!knackery.CanStoreCorpse())
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (this.AIAgent.GetDraggedObject() == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        float executionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTime, false);

        if (!executionInterrupted)
        {
            if (!knackery.CanStoreCorpse())
            {
                executedSuccessfuly = false;
                yield break;
            }

            IAIDraggable animal = this.AIAgent.GetDraggedObject();

            if (animal == null || animal.Equals(null))
            {
                executedSuccessfuly = false;
                yield break;
            }

            this.AIAgent.StopDraggingObject();

            Corpse corpse = animal as Corpse;

            knackery.StoreCorpse(corpse);

            executedSuccessfuly = true;
        }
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

public class ACStoreAnimalCorpseInZone : ACStoreAnimalCorpse
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public ACStoreAnimalCorpseInZone(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        // Weight 50 replaces the 2 set by the base constructor.
        weight = 50;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected, so no target passes the usual validation. The location
        // comes from the planned edge through GetValidTargetByPlannedTarget.
        return false;
    }

    public static bool IsInCorrectZone(Corpse corpse)
    {
        // Returns true only when the corpse's tile is inside the map and that tile's zone has
        // StablesBehavior. A tile with no zone gives false through the null-conditional.
        Vector3Int posInGrid = corpse.posInGrid;

        if (WorldManager.IsWithinMapBoundaries(posInGrid))
        {
            if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].zone?.GetZoneBehaviour() is StablesBehavior)
            {
                return true;
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization NPC_organization = ((ActiveNPC)this.AIAgent.AIAgentType).GetActiveOrganization();

        // Only an NPC of the ruling organization plans this. Others get null.
        if(!NPC_organization.IsRulingOrganization())
        {
            return null;
        }

        foreach (Zone zone in NPC_organization.GetOwnedZones(true))
        {
            if (zone.GetZoneBehaviour() is StablesBehavior)
            {
                // Each stables zone gets up to 30 random picks from a copy of its tiles. Picks are
                // not removed, so the same tile can be tried more than once, and an empty zone
                // skips the loop. For example, a zone of 3 tiles with none walkable uses all 30
                // tries and then moves to the next zone.
                int tryAttempts = 0;
                List<Vector3Int> zoneTiles = new List<Vector3Int>(zone.GetZoneTiles());
                               
                while (zoneTiles.Count != 0 && tryAttempts < 30)
                {
                    int index = Random.Range(0, zoneTiles.Count);
                    Vector3Int posInGrid = zoneTiles[index];

                    tryAttempts++;

                    if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].IsNPCWalkable())
                    {
                        // The edge carries that tile's locationTargetable as its planned location.
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable, null);
                    }
                }
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Returns null unless the agent is dragging something. The target is taken from the plan.
        if(this.AIAgent.GetDraggedObject() == null)
        {
            return null;
        }

        return GetValidTargetByPlannedTarget();
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // There is no timed wait: the corpse is released and moved onto the agent's current grid
        // tile.
        IAIDraggable animal = this.AIAgent.GetDraggedObject();

        if (animal == null || animal.Equals(null))
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (!executionInterrupted)
        {
            this.AIAgent.StopDraggingObject();

            (animal as Corpse).SetPositionByGrid(this.AIAgent.GetPosInGrid());

            executedSuccessfuly = true;
        }

        yield break;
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
