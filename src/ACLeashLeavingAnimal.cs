/*
 * Leashes animals that must be led off the map, drawing candidates in the same way as the village
 * variant. Candidates are the animals in the goal's animal zone, or the organization's family
 * animals when the goal has no zone. An animal qualifies when
 * ACRelocateLeavingAnimal.ShouldBeLeashed holds and it accepts cooperation. Partner choice ignores
 * distance, and the last qualifying animal in list order wins.
 */
using System.Collections.Generic;
using static GOAPPlanner;
using ZoneBehaviors;

public class ACLeashLeavingAnimal : ACLeashAnimal
{
    public ACLeashLeavingAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        // Completing the leash sets Agent_leavingAnimalLeashed on the agent.
        AddStateEffect("Agent_leavingAnimalLeashed", true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override GOAPEdge CalculateContextAsInitiator(GOAPNode node)
    {
        if(this.AIAgent.AIAgentType is ActiveNPC)
        {
            ActiveOrganization organization = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
            List<ActiveAnimal> animals;
            if(node.GetGoal().GetZone() != null)
            {
                IAnimalZone animalZone = node.GetGoal().GetZone().GetZoneBehaviour() as IAnimalZone;
                animals = animalZone.GetAnimalZone().GetAnimalsInZone();
            }
            else
            {
                animals = organization.GetActiveFamilyAnimals(AnimalName.Undefined);
            }

            foreach(ActiveAnimal animal in animals)
            {
                // The planning edge exists as soon as one animal passes this filter and accepts
                // cooperation.
                if(ACRelocateLeavingAnimal.ShouldBeLeashed(animal))
                {
                    float priority;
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

            // The loop never breaks, so each accepted animal replaces the one before it and the
            // last accepted animal in the list is chosen.
            foreach(ActiveAnimal animal in animals)
            {
                if(ACRelocateLeavingAnimal.ShouldBeLeashed(animal))
                {
                    if(animal.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out float priority, this.AIAgent))
                    {
                        finalAgent = animal.AIAgent;
                        finalPriority = priority;
                    }
                }
            }
        }
    }
}
