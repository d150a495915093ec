/*
 * An NPC milks a cow together with the cow, and the NPC receives 3 milk. During planning,
 * CalculateContextAsInitiator looks up cows in the goal zone's animal data and links the first cow
 * that has milk and accepts cooperation. At run time, FindPartnerAsInitiator picks the nearest
 * such cow instead. ExecuteActivitySteps serves both sides. Each side waits for its partner, turns
 * to face it and works for the computed time. On success, the NPC side milks the cow and receives
 * the production from the transaction built in the constructor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACMilkCow : AICooperativeActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// The transaction consumes nothing and produces 3 Milk. Planning edges read its production
    /// list, and the NPC side grants it after milking. It is processed before the state effect and
    /// costs are set.
    /// </summary>
    public ACMilkCow(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        // NPCs are assumed to milk when the activity has finished; no immediate collection occurs
        transaction = new ActivityTransaction(new List<ResourceCostTuple>(), new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Milk, 3) });
        ProcessTransaction(transaction);

        AddStateEffect("NPC_MilkedCow", true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 900;
    }

    /// <summary>
    /// Only an ActiveAnimal whose animalName is Cow passes. Other structures and animals fail, and
    /// so does null, because the `as` cast yields null.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        ActiveAnimal cow = targetable as ActiveAnimal;
        if (cow != null) {
            if (cow.animalName == AnimalName.Cow) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null unless the initiator is an NPC, validated targets exist, the goal has a zone,
    /// and that zone's behaviour implements IAnimalZone. Cows are scanned in list order, not by
    /// distance. The first cow with milk whose agent passes TestCooperativePriority becomes the
    /// partner in the edge. The edge also carries the milk production so the planner can count it.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // Check if actually the correct AIAgentType for this activity initiator
        if (AIAgent.AIAgentType is ActiveNPC == false) {
            return null;
        }

        if (allTargets.Count == 0) {
            return null;
        }

        Zone goalZone = node.GetGoal().GetZone();
        if (goalZone == null) {
            return null;
        }

        ZoneBehaviors.IAnimalZone zoneBehavior = goalZone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
        if (zoneBehavior == null) {
            return null;
        }

        // A zone with no Cow entry in zoneAnimalData yields no edge.
        if (zoneBehavior.GetAnimalZone().zoneAnimalData.TryGetValue(AnimalName.Cow, out ZoneBehaviors.ZoneAnimalItemData zoneAnimalItemData)) {
            List<ActiveAnimal> animals = zoneAnimalItemData.animals;
            for (int i = 0; i < animals.Count; i++) {
                ActiveAnimal cow = animals[i];
                if (cow.HasMilk() && cow.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, this.AIAgent)) {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, transaction.production, stateEffects, statePreconditions, node, weight, null, cow.AIAgent);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The cooperating cow gets an edge with no consumption or production, because the milk is
    /// credited to the initiator only.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    /// <summary>
    /// This is the run-time partner choice, and unlike planning it keeps the closest qualifying
    /// cow. The outputs stay null and 0 when the agent is not an NPC or no cow qualifies. The cast
    /// requires the current goal's zone behaviour to implement IAnimalZone.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0.0f;

        // Check if actually the correct AIAgentType for this activity initiator
        if (AIAgent.AIAgentType is ActiveNPC == false) {
            return;
        }

        Zone goalZone = AIAgent.currentGoal.GetZone();
        ZoneBehaviors.AnimalZone zone = ((ZoneBehaviors.IAnimalZone)goalZone.GetZoneBehaviour()).GetAnimalZone();
        int bestSqrDistance = int.MaxValue;
        Vector3Int posInGrid = AIAgent.GetPosInGrid();

        if (zone.zoneAnimalData.TryGetValue(AnimalName.Cow, out ZoneBehaviors.ZoneAnimalItemData zoneAnimalItemData)) {
            List<ActiveAnimal> animals = zoneAnimalItemData.animals;
            for (int i = 0; i < animals.Count; i++) {
                ActiveAnimal cow = animals[i];
                // Suppose the NPC is at (2,3) and the cow at (5,7). The difference is (3,4), so
                // the squared distance is 25. The comparison is strict, so on a tie the earlier
                // cow is kept. Because the distance is checked first, farther cows never reach the
                // priority test.
                int sqrDist = (cow.GetPosInGrid() - posInGrid).sqrMagnitude;
                if (sqrDist < bestSqrDistance && cow.HasMilk() && cow.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float cowPriotity, this.AIAgent)) {
                    finalAgent = cow.AIAgent;
                    finalPriority = cowPriotity;
                    bestSqrDistance = sqrDist;
                }
            }
        }
    }

    /// <summary>
    /// The NPC side may stand on any empty-plus location around the reserved cow, and the nearest
    /// is tried first. The cow side gets only its own cell, so it stays where it is. Other agent
    /// types get null.
    /// </summary>
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {

        if (AIAgent.AIAgentType is ActiveNPC) {
            Vector3Int reservedPartnerPos = AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(reservedPartnerPos), AIAgent.GetPosInGrid());
        }

        if (AIAgent.AIAgentType is ActiveAnimal) {
            Vector3Int posInGrid = AIAgent.GetPosInGrid();
            List<IAITargetable> res = new List<IAITargetable>();
            res.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);
            return res;
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();

        // The activity fails if the partner never arrived, the reservation was dropped, or
        // execution was interrupted while waiting.
        if (partnerArrived == false || AIAgent.reservedPartner == null || executionInterrupted) {
            this.executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;
        if (activeNPC != null) {
            activeNPC.RotateToPositionIdle(activeNPC.GetPosInGrid(), new List<Vector3Int> { AIAgent.reservedPartner.GetPosInGrid() });
        }
        else {
            ActiveAnimal activeAnimal = this.AIAgent.AIAgentType as ActiveAnimal;
            if (activeAnimal != null) {
                activeAnimal.RotateToPositionIdle(activeAnimal.GetPosInGrid(), new List<Vector3Int> { AIAgent.reservedPartner.GetPosInGrid() });
            }
        }

        // The partner is captured before the timed work, so the reward step below uses it even if
        // reservedPartner changes meanwhile.
        AIAgent partner = this.AIAgent.reservedPartner;
        // Collect milk
        yield return ExecuteForTimeWithPartner(true);

        if (!executionInterrupted) {
            executedSuccessfuly = true;
        }

        // If finished properly, update inventories
        if (executedSuccessfuly && partner != null) {
            // Only the NPC side has an animal as partner, so the cow's own run of these steps
            // skips this block. Milk is therefore produced once.
            ActiveAnimal activeAnimal = partner.AIAgentType as ActiveAnimal;
            if (activeAnimal != null) {
                activeAnimal.Milk();
                AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            }
        }

        // Timing resets on both the success and failure paths that get past the wait.
        ResetTimePassed();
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
