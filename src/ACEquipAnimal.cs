/*
 * A cooperative activity in which an NPC equips one of its family's non-kid animals with an item
 * from family or NPC stock. The same activity runs on both agents: the NPC plans through
 * CalculateContextAsInitiator using ACEquip's checks on each animal's priorities, while the animal
 * plans through CalculateContextAsCooperator with an empty edge. The partner is found through plan
 * reservation. The NPC targets locations around the animal and the animal stays on its own tile.
 * During execution both wait for each other and face each other, and only the animal side creates
 * and equips the item from the resource its partner reserved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACEquipAnimal : AICooperativeActivity
{
    public ACEquipAnimal(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(agent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("Agent_equipAnimal", true);

        weight = 4;

        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    /// <summary>
    /// Rejects every targetable; targets come from GetValidTargetsInCooperation.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // Only NPCs can initiate; an animal agent gets no initiator edge.
        if (AIAgent.AIAgentType is ActiveAnimal)
        {
            return null;
        }

        ActiveNPC npc = ((ActiveNPC)AIAgent.AIAgentType);
        var family = npc.GetActiveOrganization();
        IInventoryView npcInventory = npc.GetInventory();
        var familyInventory = family.GetOrganizationInanimateCollection().GetInventory();

        var animals = family.GetActiveFamilyAnimals();
        foreach (var animal in animals)
        {
            // Animals in the Kid age group are never equipped.
            if (animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Kid)
            {
                continue;
            }

            var equipments = animal.baseAnimal.equipments;
            var priorities = animal.equipmentPriorities;
            var equipmentPriorityLookup = animal.equipmentPrioritiesLookup;
            foreach (var priority in priorities)
            {
                // The resource checks use the NPC's and family inventories, not the animal's,
                // since the NPC pays for the item.
                if (ACEquip.ShouldEquipEquipment(equipments, priority, equipmentPriorityLookup)
                    && ACEquip.CanEquipEquipment(AIAgent, priority.equipmentName, familyInventory, npcInventory, node.GetGoal()))
                {
                    // If the animal will not put this cooperation first, break skips the rest of
                    // this animal's priorities and the search continues with the next animal.
                    if (!animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out var partnerPriority, AIAgent))
                    {
                        break;
                    }

                    ResourceName equipmentRes = EconomyManager.instance.GetConnectedResource(priority.equipmentName);
                    // The NPC consumes one unit of the item's resource, and the animal is recorded
                    // as cooperative partner.
                    return new GOAPPlanner.GOAPEdge(
                        activity: this,
                        consumptionTarget: AIAgent,
                        consumption: new List<ResourceCostTuple>() { new ResourceCostTuple(equipmentRes, 1) },
                        production: null,
                        effects: stateEffects,
                        preconditions: statePreconditions,
                        parentNode: node,
                        weight: weight,
                        cooperativePartner: animal.AIAgent);
                }
            }
        }

        return null;
    }
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // Only animals cooperate; an NPC gets no cooperator edge.
        if (AIAgent.AIAgentType is ActiveNPC)
        {
            return null;
        }

        // The animal's edge has no resources, since the NPC reserves the item.
        return new GOAPPlanner.GOAPEdge(
            activity: this,
            consumptionTarget: AIAgent,
            consumption: null,
            production: null,
            effects: stateEffects,
            preconditions: statePreconditions,
            parentNode: node,
            weight: weight);
    }
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        FindPartnerAsInitiatorByPlanReservation(out finalAgent, out finalPriority);
    }
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // The NPC picks from the locations returned around the animal's tile, nearest to itself
        // first.
        if (AIAgent.AIAgentType is ActiveNPC)
        {
            Vector3Int animalPos = AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(animalPos), AIAgent.GetPosInGrid(), 0);
        }

        if (AIAgent.AIAgentType is ActiveAnimal)
        {
            Vector3Int pos = AIAgent.GetPosInGrid();
            var targets = new List<IAITargetable>();
            targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            return targets;
        }
        return null;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();
        // Ends as a failure if the partner never arrived, was cleared, or the run was interrupted.
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        var npc = AIAgent.AIAgentType as ActiveNPC;
        if (npc != null)
        {
            npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
        }
        else
        {
            var animal = AIAgent.AIAgentType as ActiveAnimal;
            if (animal != null)
            {
                animal.RotateToPositionIdle(animal.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
            }
        }

        var partner = AIAgent.reservedPartner;
        // The resource is read from the partner's reservations, which on the animal side are the
        // NPC's; Clothes is the default, and the last enumerated resource wins.
        ResourceName equipmentResource = ResourceName.Clothes;
        foreach (var resourceTuple in partner.GetReservedResources())
        {
            equipmentResource = resourceTuple.Key;
        }

        yield return ExecuteForTimeWithPartner();
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        // Only the animal side creates and equips the item, so one cooperation produces one piece
        // of equipment.
        if (executedSuccessfuly)
        {
            var animal = AIAgent.AIAgentType as ActiveAnimal;
            if (animal != null)
            {
                Equipment equipment = EconomyManager.instance.CreateEquipment(equipmentResource);
                animal.EquipEquipment(equipment);
            }
        }

        // Elapsed time is reset on every path that gets this far, whether or not it succeeded.
        ResetTimePassed();
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> resourcesToTake = new List<ResourceCostTuple>();
        // Copies the current plan step's consumption and returns null when it is empty.
        foreach (var pair in AIAgent.CAPlanStep.consumption)
        {
            resourcesToTake.Add(new ResourceCostTuple(pair.Key, pair.Value));
        }
        if (resourcesToTake.Count == 0)
        {
            return null;
        }
        return resourcesToTake;
    }
}
