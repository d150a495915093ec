/*
 * NPCs leash wild animals from the world's carnivore and herbivore leash-marked lists. An animal
 * qualifies only when it can be leashed for relocation at the current world time, belongs to no
 * organization, stands on a tile with a zone, and accepts cooperation. Military NPCs of the
 * demesne handle carnivores in any owned zone. Other NPCs handle carnivores in their
 * organization's zones only when the demesne has no military personnel, and herbivores there in
 * any case. Planning and partner search scan the same lists in the same order and stop at the
 * first animal that qualifies.
 */
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;
using ZoneBehaviors;

public class ACLeashMarkedWildAnimalInVillage : ACLeashAnimal
{
    public ACLeashMarkedWildAnimalInVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        // Completing the leash sets Agent_wildAnimalLeashed on the agent.
        AddStateEffect("Agent_wildAnimalLeashed", true);
    }

    public override GOAPEdge CalculateContextAsInitiator(GOAPNode node)
    {
        if(this.AIAgent.AIAgentType is ActiveNPC)
        {
            // World time is read once, and each animal's leash check uses that same value.
            uint worldTime = GameManager.instance.GetWorldTime();
            ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
            ActiveOrganization organization = npc.GetActiveOrganization();
            // Military NPCs never reach the herbivore list, because their branch scans carnivores
            // only.
            if(npc.worldNPC.IsMilitaryOfDemesne())
            { 
                foreach(ActiveAnimal animal in WorldManager.instance.carnivoreLeashMarkedAnimals)
                {
                    Vector3Int pos = animal.GetPosInGrid();
                    // The zone comes from the map cell at the animal's grid x and y, and it is
                    // read before the other checks.
                    Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
                    if(animal.CanWildAnimalBeLeashedForRelocation(worldTime))
                    {
                        // Animals that already belong to an organization are skipped, since these
                        // lists are for wild animals.
                        if(animal.GetActiveOrganization() == null)
                        {
                            if(zone != null)
                            {
                                // For military NPCs any owner will do, so a carnivore in any
                                // organization's zone qualifies.
                                if(zone.GetZoneOwner() != null)
                                {
                                    float priority;
                                    // Planning ignores the priority value, and only acceptance
                                    // decides whether the edge exists.
                                    if(animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
                                    {
                                        return new GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Civilians handle carnivores only when the demesne has no military personnel at
                // all.
                if(MilitaryManager.instance.DemesneHasAnyMilitaryPersonel() == false)
                {
                    foreach(ActiveAnimal animal in WorldManager.instance.carnivoreLeashMarkedAnimals)
                    {
                        Vector3Int pos = animal.GetPosInGrid();
                        Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
                        if(animal.CanWildAnimalBeLeashedForRelocation(worldTime))
                        {
                            if(animal.GetActiveOrganization() == null)
                            {
                                if(zone != null)
                                {
                                    // The zone must belong to this NPC's own organization; if that
                                    // organization is null, a zone whose owner is null also
                                    // matches.
                                    if(zone.GetZoneOwner() == organization)
                                    {
                                        float priority;
                                        if(animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
                                        {
                                            return new GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            
                // Herbivores are scanned after carnivores, and this happens whether or not the
                // demesne has military personnel.
                foreach(ActiveAnimal animal in WorldManager.instance.herbivoreLeashMarkedAnimals)
                {
                    Vector3Int pos = animal.GetPosInGrid();
                    Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
                    if(animal.CanWildAnimalBeLeashedForRelocation(worldTime))
                    {
                        if(animal.GetActiveOrganization() == null)
                        {
                            if(zone != null)
                            {
                                if(zone.GetZoneOwner() == organization)
                                {
                                    float priority;
                                    if(animal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
                                    {
                                        return new GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
                                    }
                                }
                            }
                        }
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
            uint worldTime = GameManager.instance.GetWorldTime();
            ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
            ActiveOrganization organization = npc.GetActiveOrganization();
            // As in planning, civilians are paired with carnivores in their own zones only when the
            // demesne has no military personnel, and with herbivores there in any case.
            if(npc.worldNPC.IsMilitaryOfDemesne())
            { 
                // Unlike the village variant, nothing is chosen by distance here: the first
                // accepted animal in list order is the partner.
                foreach(ActiveAnimal animal in WorldManager.instance.carnivoreLeashMarkedAnimals)
                {
                    Vector3Int pos = animal.GetPosInGrid();
                    Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
                    if(animal.CanWildAnimalBeLeashedForRelocation(worldTime))
                    {
                        if(animal.GetActiveOrganization() == null)
                        {
                            if(zone != null)
                            {
                                if(zone.GetZoneOwner() != null)
                                {
                                    // Acceptance is tested against the current goal, not against a
                                    // planning node's goal.
                                    if(animal.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out float priority, this.AIAgent))
                                    {
                                        finalAgent = animal.AIAgent;
                                        finalPriority = priority;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            { 
                // This matches the planning gate, so the NPC does not choose a carnivore it could
                // not have planned for.
                if(MilitaryManager.instance.DemesneHasAnyMilitaryPersonel() == false)
                {
                    foreach(ActiveAnimal animal in WorldManager.instance.carnivoreLeashMarkedAnimals)
                    {
                        Vector3Int pos = animal.GetPosInGrid();
                        Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
                        if(animal.CanWildAnimalBeLeashedForRelocation(worldTime))
                        {
                            if(animal.GetActiveOrganization() == null)
                            {
                                if(zone != null)
                                {
                                    if(zone.GetZoneOwner() == organization)
                                    {
                                        if(animal.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out float priority, this.AIAgent))
                                        {
                                            finalAgent = animal.AIAgent;
                                            finalPriority = priority;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Herbivores are reached only if no carnivore was accepted, so carnivores take
                // precedence for civilians.
                foreach(ActiveAnimal animal in WorldManager.instance.herbivoreLeashMarkedAnimals)
                {
                    Vector3Int pos = animal.GetPosInGrid();
                    Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
                    if(animal.CanWildAnimalBeLeashedForRelocation(worldTime))
                    {
                        if(animal.GetActiveOrganization() == null)
                        {
                            if(zone != null)
                            {
                                if(zone.GetZoneOwner() == organization)
                                {
                                    // Returning at the first acceptance keeps the partner search
                                    // in line with the first edge found during planning.
                                    if(animal.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out float priority, this.AIAgent))
                                    {
                                        finalAgent = animal.AIAgent;
                                        finalPriority = priority;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
