/*
 * Runs a two-party butchering job at a butcher's table, with an NPC who has the Butchering
 * profession as initiator and an animal as cooperator. During planning, the NPC side scans the
 * goal zone's animal data for the first animal that can be butchered and accepts the cooperation,
 * and passes that animal's agent into the edge. The animal side always offers an edge. At run time
 * both agents wait for each other, share one target time, face each other and run the timed phase
 * together. If that phase finishes uninterrupted, only the agent whose partner is an animal calls
 * Butcher on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Logger;
using UnityEngine;
using Random = UnityEngine.Random;

public class ACButcherAnimal : AICooperativeActivity
{
        /// <summary>
        /// The effect "AnimalButchered" is what a goal plans for. A base time of 3600 is later
        /// scaled by CalculateTargetTime, and only the initiator's scaling is used, because the
        /// animal copies it.
        /// </summary>
        public ACButcherAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
        {
                AddStateEffect("AnimalButchered", true);
                weight = 4;
                requiresProfession = true;
                requiredProfession = NPCProfessionName.Butchering;
                baseExecutionTime = 3600f;
        }

        /// <summary>
        /// Only a structure whose asset is a butcher's table is a valid target; non-structures and
        /// all other structures are rejected.
        /// </summary>
        protected override bool ValidateTargetable(IAITargetable targetable)
        {
                Structure structure = targetable as Structure;
                if (structure != null && structure.GetStructureAsset().structureName == StructureName.ButchersTable)
                {
                        return true;
                }

                return false;
        }

        /// <summary>
        /// Returns an edge for the first qualifying animal found, scanning animal names in enum
        /// order and each name's animal list in order, or null when nothing qualifies.
        /// </summary>
        public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
        {
                // Only an NPC can initiate; an animal running this activity gets no initiator
                // edge.
                if (AIAgent.AIAgentType is not ActiveNPC npc)
                {
                        return null;
                }
                // With no known butcher's table there is nowhere to do the work, so no plan is
                // offered.
                if (activityTargets.Count == 0)
                {
                        return null;
                }

                Zone zone = node.GetGoal().GetZone();
                if (zone == null)
                {
                        return null;
                }
                // The goal's zone must have a behaviour implementing IAnimalZone, since that is
                // where the candidate animals are listed.
                if (zone.GetZoneBehaviour() is not ZoneBehaviors.IAnimalZone animalZone)
                {
                        return null;
                }
                ZoneBehaviors.AnimalZone animalZoneData = animalZone.GetAnimalZone();

                // Each index is cast to AnimalName, so this walk relies on the enum values being 0
                // to N-1 with no gaps.
                for (int i = 0; i < Enum.GetNames(typeof(AnimalName)).Length; i++)
                {
                        AnimalName animalName = (AnimalName)i;

                        if (animalZoneData.zoneAnimalData.TryGetValue(animalName, out ZoneBehaviors.ZoneAnimalItemData zoneAnimalData))
                        {
                                List<ActiveAnimal> activeAnimals = zoneAnimalData.animals;
                                for (int j = 0; j < activeAnimals.Count; j++)
                                {
                                        ActiveAnimal activeAnimal = activeAnimals[j];
                                        // TestCooperativePriority asks the animal's own agent
                                        // whether it would take part for this goal; its priority
                                        // output is ignored here.
                                        if (activeAnimal.AvailableForButchering() && activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
                                        {
                                                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null,
                                                        stateEffects, statePreconditions, node, weight, null, activeAnimal.AIAgent, null, null, null);
                                        }
                                }
                        }
                }

                return null;
        }

        /// <summary>
        /// The cooperator side adds no conditions: the choice of animal was already made by the
        /// initiator.
        /// </summary>
        public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
        {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null,
                        stateEffects, statePreconditions, node, weight, null, null, null, null, null);
        }

        /// <summary>
        /// Unlike planning, this loop does not stop at the first match and does not compare
        /// priorities. Each qualifying animal overwrites the result, so the last one in scan order
        /// wins; for example, a qualifying cow at enum index 0 and pig at index 3 yields the pig
        /// and its priority.
        /// </summary>
        public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
        {
                finalAgent = null;
                finalPriority = 0;
                if (AIAgent.AIAgentType is not ActiveNPC npc)
                {
                        return;
                }
                // These casts have no null checks. They rely on the current goal's zone existing
                // and being an animal zone, which the initiator planning step required.
                ZoneBehaviors.AnimalZone animalZoneData = ((ZoneBehaviors.IAnimalZone)AIAgent.currentGoal.GetZone().GetZoneBehaviour()).GetAnimalZone();

                for (int i = 0; i < Enum.GetNames(typeof(AnimalName)).Length; i++)
                {
                        AnimalName animalName = (AnimalName)i;
                        if (animalZoneData.zoneAnimalData.TryGetValue(animalName, out ZoneBehaviors.ZoneAnimalItemData zoneAnimalData))
                        {
                                List<ActiveAnimal> activeAnimals = zoneAnimalData.animals;
                                for (int j = 0; j < activeAnimals.Count; j++)
                                {
                                        ActiveAnimal activeAnimal = activeAnimals[j];
                                        if (activeAnimal.AvailableForButchering() && activeAnimal.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float cooperatorPriority, AIAgent))
                                        {
                                                finalAgent = activeAnimal.AIAgent;
                                                finalPriority = cooperatorPriority;
                                        }
                                }
                        }
                }
        }

        /// <summary>
        /// The NPC gets the location targetables around its reserved partner's cell, sorted by
        /// distance from the NPC. The animal gets only the location targetable of its own cell, so
        /// it stays where it is.
        /// </summary>
        public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
        {
                if (AIAgent.AIAgentType is ActiveNPC activeNPC)
                {
                        Vector3Int cooperatorPos = AIAgent.reservedPartner.GetPosInGrid();
                        return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(cooperatorPos), AIAgent.GetPosInGrid());
                }
                if (AIAgent.AIAgentType is ActiveAnimal activeAnimal)
                {
                        Vector3Int pos = AIAgent.GetPosInGrid();
                        List<IAITargetable> retVal = new List<IAITargetable>();
                        retVal.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
                        return retVal;
                }

                // Agents that are neither NPCs nor animals get no targets.
                return null;
        }

        protected override IEnumerator ExecuteActivitySteps()
        {
                yield return WaitForPartner();
                // Fails without running when the partner never arrived, the reservation was
                // dropped, or execution was already interrupted.
                if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
                {
                        executedSuccessfuly = false;
                        yield break;
                }
                // The animal takes its duration from the partner's activity so both sides run for
                // the same time. This requires the partner's plan step to be set.
                if (AIAgent.AIAgentType is ActiveAnimal)
                {
                        targetTime = AIAgent.reservedPartner.CAPlanStep.activity.CalculateTargetTime(baseExecutionTime);
                }
                else
                {
                        targetTime = CalculateTargetTime(baseExecutionTime);
                }


                
                if (AIAgent.AIAgentType is ActiveNPC activeNPC1)
                {
                        // Both sides turn toward their partner's cell before the shared timed
                        // phase.
                        activeNPC1.RotateToPositionIdle(activeNPC1.GetPosInGrid(), new List<Vector3Int> {AIAgent.reservedPartner.GetPosInGrid()} );
                }
                else if (AIAgent.AIAgentType is ActiveAnimal activeAnimal)
                {
                        activeAnimal.RotateToPositionIdle(activeAnimal.GetPosInGrid(), new List<Vector3Int> {AIAgent.reservedPartner.GetPosInGrid()} );
                }
                
                // The partner is captured before the timed phase and used afterwards instead of
                // reading reservedPartner again.
                AIAgent partner = AIAgent.reservedPartner;
                yield return ExecuteForTimeWithPartner(true);
                if (!executionInterrupted)
                {
                        executedSuccessfuly = true;
                }

                // Only the side whose partner is an animal, in practice the NPC, performs the
                // butchering, so it happens once per pair.
                if (executedSuccessfuly && partner != null)
                {
                        if (partner.AIAgentType is ActiveAnimal activeAnimal)
                        {
                                activeAnimal.Butcher();
                        }
                }
                
                // The accumulated time is reset whether or not the activity succeeded.
                ResetTimePassed();
        }

        /// <summary>
        /// The table's access points are always reserved while this activity uses it.
        /// </summary>
        public override bool IsReservingAccessPoints(IAITargetable target)
        {
                return true;
        }

        public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
        {
                return null;
        }
}
