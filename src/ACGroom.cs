/*
 * Pairs an NPC with a horse for grooming. The NPC side searches the goal zone's horses that are
 * neither mounted nor already groomed and asks each horse's agent to cooperate. Planning takes the
 * first acceptance, while finding a partner takes the nearest one. During execution the NPC moves
 * to a spot around the horse while the horse keeps its own tile, and a completed run gives the
 * horse the Groomed debuff, which excludes it from later searches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGroom : AICooperativeActivity
{
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACGroom(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_groomAnimal", true, true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 3600;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        ActiveAnimal animal = targetable as ActiveAnimal;
        // Only horses qualify as targets.
        return animal != null && animal.animalName == AnimalName.Horse;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // Only an NPC agent can initiate grooming.
        if (AIAgent.AIAgentType is not ActiveNPC)
        {
            return null;
        }

        // allTargets must hold at least one entry, though the horse actually chosen comes from the
        // zone data below.
        if (allTargets.Count == 0)
        {
            return null;
        }

        // The goal must point at a zone whose behaviour is an animal zone.
        Zone zone = node.GetGoal().GetZone();
        if (zone == null)
        {
            return null;
        }

        ZoneBehaviors.IAnimalZone animalZone = zone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
        if (animalZone == null)
        {
            return null;
        }

        ZoneBehaviors.ZoneAnimalItemData animalData;
        if (animalZone.GetAnimalZone().zoneAnimalData.TryGetValue(AnimalName.Horse, out animalData))
        {
            List<ActiveAnimal> animals = animalData.animals;
            for (int i = 0; i < animals.Count; i++)
            {
                ActiveAnimal animal = animals[i];
                // Horses are checked in list order; the first that is free, ungroomed and accepts
                // wins.
                if (!animal.IsBeingMounted() && !animal.GetAnimalSpecificDebuffModule().HasDebuff(Debuffs.AnimalDebuffType.Groomed))
                {
                    float priority;
                    if (animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent))
                    {
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, animal.AIAgent, null);
                    }
                }
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
    }

    /// <summary>
    /// Picks the accepting horse with the smallest squared grid distance. Unlike
    /// CalculateContextAsInitiator it casts the goal's zone behaviour directly, so the current goal
    /// must have an animal zone.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0;
        if (AIAgent.AIAgentType is not ActiveNPC)
        {
            return;
        }

        ZoneBehaviors.AnimalZone animalZone = ((ZoneBehaviors.IAnimalZone)AIAgent.currentGoal.GetZone().GetZoneBehaviour()).GetAnimalZone();
        int minDistance = int.MaxValue;
        Vector3Int currentPos = AIAgent.GetPosInGrid();
        ZoneBehaviors.ZoneAnimalItemData animalData;
        if (animalZone.zoneAnimalData.TryGetValue(AnimalName.Horse, out animalData))
        {
            List<ActiveAnimal> animals = animalData.animals;
            for (int i = 0; i < animals.Count; i++)
            {
                ActiveAnimal animal = animals[i];
                int distance = (animal.GetPosInGrid() - currentPos).sqrMagnitude;
                float priority;
                // The distance test comes first, so TestCooperativePriority only runs for horses
                // closer than the best so far, and ties keep the earlier horse. Example: if horses
                // at squared distances 9 and then 4 both accept, the second replaces the first.
                if (distance < minDistance && !animal.IsBeingMounted() && !animal.GetAnimalSpecificDebuffModule().HasDebuff(Debuffs.AnimalDebuffType.Groomed) && animal.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out priority, AIAgent))
                {
                    finalAgent = animal.AIAgent;
                    finalPriority = priority;
                    minDistance = distance;
                }
            }
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // The NPC targets spots around its partner, nearest first; the horse is held to its own
        // tile. Any other agent type gets null.
        if (AIAgent.AIAgentType is ActiveNPC)
        {
            Vector3Int coordinates = AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(coordinates), AIAgent.GetPosInGrid());
        } else if (AIAgent.AIAgentType is ActiveAnimal)
        {
            Vector3Int coordinates = AIAgent.GetPosInGrid();
            List<IAITargetable> list = new List<IAITargetable>();
            list.Add(WorldManager.instance.mapData[coordinates.x, coordinates.y].locationTargetable);
            return list;
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();

        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // only having one actor initiate the rotation
        if (AIAgent.AIAgentType is ActiveNPC npc)
        {
            npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
        } else if (AIAgent.AIAgentType is ActiveAnimal animal)
        {
            animal.RotateToPositionIdle(animal.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
        }

        // The partner is captured before the timed run, and this local copy is the one that
        // receives the debuff afterwards.
        AIAgent partner = AIAgent.reservedPartner;

        yield return ExecuteForTimeWithPartner(true);
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        // Only the side whose partner is an animal, the NPC, adds the Groomed debuff, so it is
        // applied once per grooming.
        if (executedSuccessfuly && partner != null && partner.AIAgentType is ActiveAnimal)
        {
            ((ActiveAnimal)partner.AIAgentType).GetAnimalSpecificDebuffModule().AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.AnimalDebuffType>(Debuffs.AnimalDebuffType.Groomed));
        }

        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Unlike the other cooperative activities here, grooming reserves access points on its
        // target.
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
