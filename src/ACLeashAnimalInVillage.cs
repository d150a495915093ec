/*
 * An NPC leashes animals that need relocation. Candidates are the animals in the goal's animal
 * zone when the goal has a zone, and otherwise all of the NPC's organization's family animals.
 * Planning yields an edge as soon as any candidate needs relocation and accepts cooperation.
 * Partner choice keeps the closest such animal by squared grid distance.
 */
using System.Collections.Generic;
using static GOAPPlanner;
using ZoneBehaviors;

public class ACLeashAnimalInVillage : ACLeashAnimal
{
    public ACLeashAnimalInVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        // Completing the leash sets Agent_animalLeashed on the agent.
        AddStateEffect("Agent_animalLeashed", true);
    }

    public override GOAPEdge CalculateContextAsInitiator(GOAPNode node)
    {
        if(this.AIAgent.AIAgentType is ActiveNPC)
        {
            ActiveOrganization organization = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            List<ActiveAnimal> animals;
            if(node.GetGoal().GetZone() != null)
            {
                // Any goal with a zone is assumed to have an IAnimalZone behaviour.
                IAnimalZone animalZone = node.GetGoal().GetZone().GetZoneBehaviour() as IAnimalZone;
                animals = animalZone.GetAnimalZone().GetAnimalsInZone();
            }
            else
            {
                animals = organization.GetActiveFamilyAnimals(AnimalName.Undefined);
            }

            foreach(ActiveAnimal animal in animals)
            {
                if(animal.RequireRelocation())
                {
                    float priority;
                    // Planning ignores the priority value, because only the animal's acceptance
                    // decides whether the edge exists.
                    if(animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
                    {
                        return new GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
                    }
                }
            }
        }
        return null;
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        // These defaults remain when the agent is not an NPC or no animal qualifies.
        finalAgent = null;
        finalPriority = 0F;
        if(this.AIAgent.AIAgentType is ActiveNPC)
        {
            ActiveOrganization organization = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            List<ActiveAnimal> animals;
            if(this.AIAgent.currentGoal.GetZone() != null)
            {
                IAnimalZone animalZone = this.AIAgent.currentGoal.GetZone().GetZoneBehaviour() as IAnimalZone;
                animals = animalZone.GetAnimalZone().GetAnimalsInZone();
            }
            else
            {
                animals = organization.GetActiveFamilyAnimals(AnimalName.Undefined);
            }

            int minDist = int.MaxValue;
            UnityEngine.Vector3Int pos = this.AIAgent.GetPosInGrid();
            foreach(ActiveAnimal animal in animals)
            {
                // For example, an offset of (3, 4, 0) gives 25; comparing squares keeps the same
                // order as real distance without a square root.
                int dist = (animal.GetPosInGrid() - pos).sqrMagnitude;
                if(dist < minDist)
                {
                    if(animal.RequireRelocation())
                    {
                        float priority;
                        if(animal.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out priority, this.AIAgent))
                        {
                            finalAgent = animal.AIAgent;
                            finalPriority = priority;
                            // minDist moves only for accepted animals, so a nearer animal that
                            // refuses does not hide a farther one that accepts.
                            minDist = dist;
                        }
                    }
                }
            }
        }
    }
}
