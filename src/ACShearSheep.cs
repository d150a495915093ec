/*
 * Lets an NPC shear a sheep as a cooperative activity with the sheep's own agent, yielding 2 Wool
 * to the NPC. As initiator, planning searches the goal zone's sheep for one that has wool and
 * passes the cooperation priority test, and puts that animal's agent on the edge; the sheep side
 * always gets a plain edge. At run time FindPartnerAsInitiator picks the nearest such sheep. The
 * NPC is then given location targets for the partner's tile and the animal its own tile. Execution
 * waits for the partner, turns each agent toward the other and runs the shared timed step; on
 * success the NPC side shears the sheep and receives the wool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACShearSheep : AICooperativeActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACShearSheep(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) :
        base(aiAgent, sfxData, bonusEquipment)
    {
        // Empty cost list and a production of 2 Wool; transaction.production is reused both by the
        // planning edge and by the final production.
        transaction = new ActivityTransaction(new List<ResourceCostTuple>(), new List<ResourceCostTuple>()
        {
            new ResourceCostTuple(ResourceName.Wool, 2),
        });
        ProcessTransaction(transaction);
        AddStateEffect("NPC_SheepSheared", true);

        weight = 4;
        requiresProfession = false;

        // 900 seconds base duration, passed through CalculateTargetTime at execution.
        baseExecutionTime = 15f * 60f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is ActiveAnimal animal && animal.animalName == AnimalName.Sheep) return true;
        return false;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // Only NPCs initiate; an animal agent gets null here.
        if (!(AIAgent.AIAgentType is ActiveNPC npc))
            return null;

        if (allTargets.Count == 0)
            return null;

        Zone zone = node.GetGoal().GetZone();
        if (zone == null) return null;

        ZoneBehaviors.IAnimalZone az = zone.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
        if (az == null) return null;

        // The first sheep in list order that has wool and passes TestCooperativePriority becomes
        // the edge's partner; unlike FindPartnerAsInitiator, distance plays no part here.
        if (az.GetAnimalZone().zoneAnimalData.TryGetValue(AnimalName.Sheep, out var zad))
        {
            List<ActiveAnimal> animals = zad.animals;

            for (int i = 0; i < animals.Count; i++)
            {
                ActiveAnimal animal = animals[i];
                if (animal.HasWool() && animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
                {
                    return new GOAPPlanner.GOAPEdge(
                         this, AIAgent, null, transaction.production, stateEffects, statePreconditions,
                         node, weight,
                         null, animal.AIAgent, null, null, null
                         );
                }
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // The cooperating sheep gets an edge unconditionally, with no production of its own.
        return new GOAPPlanner.GOAPEdge(
            this, AIAgent, null, null, stateEffects, statePreconditions,
            node, weight,
            null, null, null, null, null
            );
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0f;

        if (!(AIAgent.AIAgentType is ActiveNPC npc))
            return;

        ZoneBehaviors.AnimalZone az = (AIAgent.currentGoal.GetZone().GetZoneBehaviour() as ZoneBehaviors.IAnimalZone).GetAnimalZone();

        // Tracks the smallest squared grid distance seen; starting at int.MaxValue lets the first
        // eligible sheep win.
        int minSqrDist = int.MaxValue;
        Vector3Int npcPos = AIAgent.GetPosInGrid();

        if (az.zoneAnimalData.TryGetValue(AnimalName.Sheep, out var zad))
        {
            List<ActiveAnimal> animals = zad.animals;

            for (int i = 0; i < animals.Count; i++)
            {
                var animal = animals[i];

                int sqrMag = (animal.GetPosInGrid() - npcPos).sqrMagnitude;

                // Distance is compared first, so the wool and priority checks run only for closer
                // sheep. Example: offsets (1,1) and (3,4) give 2 and 25, so the first sheep wins
                // if both qualify.
                if (sqrMag < minSqrDist && animal.HasWool() && animal.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float testPriority, AIAgent))
                {
                    finalAgent = animal.AIAgent;
                    finalPriority = testPriority;
                    minSqrDist = sqrMag;
                }
            }
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        if (AIAgent.AIAgentType is ActiveNPC npc)
        {
            // The NPC's targets are the location targetables WorldManager gives for the partner's
            // tile, sorted by distance from the NPC.
            Vector3Int coopPos = AIAgent.reservedPartner.GetPosInGrid();
            return AIActivity.SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(coopPos), AIAgent.GetPosInGrid());
        }
        else if (AIAgent.AIAgentType is ActiveAnimal animal)
        {
            Vector3Int pos = AIAgent.GetPosInGrid();
            List<IAITargetable> targets = new List<IAITargetable>();
            // The sheep stays put: its only target is the location targetable of its own tile.
            targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            return targets;
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);

        // Both agents wait here; if the partner has not arrived, is gone, or execution was
        // interrupted, the activity fails before any time is spent.
        yield return WaitForPartner();
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (AIAgent.AIAgentType is ActiveNPC npc)
        {
            npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int> { AIAgent.reservedPartner.GetPosInGrid() });
        }
        else if (AIAgent.AIAgentType is ActiveAnimal animal)
        {
            animal.RotateToPositionIdle(animal.GetPosInGrid(), new List<Vector3Int> { AIAgent.reservedPartner.GetPosInGrid() });
        }

        // Held in a local so that the shear after the timed step uses the same partner reference.
        AIAgent partner = AIAgent.reservedPartner;

        yield return ExecuteForTimeWithPartner(true);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        if (executedSuccessfuly && partner != null)
        {
            // Only the side whose partner is an animal, that is the NPC, shears and receives wool;
            // the sheep's own run produces nothing.
            if (partner.AIAgentType is ActiveAnimal animal)
            {
                animal.Shear();

                AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            }
        }

        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => true;

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;
}
