/*
 * An NPC mounts a mountable animal with the animal as cooperator. Riding skill is required unless
 * the goal trains it. Planning and FindPartnerAsInitiator both keep the current mount if the NPC
 * is already mounting. Otherwise, planning takes the first available horse that accepts
 * cooperation. FindPartnerAsInitiator prefers a mountable animal that is not already being
 * mounted. Execution waits for the partner and finishes at once if the two are already paired.
 * Otherwise it works for the target time, then places the rider on the animal's cell, mounts, and
 * copies the animal's facing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACMount : AICooperativeActivity
{
    public ACMount(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment):base(agent, sfxData, bonusEquipment,"")
    {
        AddStateEffect("Agent_isMounted", true);
        // No state effects other than being mounted are added, and no profession or base time is
        // set here.
        weight = 5;
    }

    /// <summary>
    /// No world object is ever a target. The partner comes only through the cooperation methods.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }
    
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        if (AIAgent.AIAgentType is ActiveAnimal) {
            return null;
        }
        
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        // Without the HorseRiding skill, the NPC can plan mounting only under the skill-training
        // goal.
        if (node.GetGoal() is not GTrainHorseRidingSkill && activeNPC.worldNPC.HasSkill(Skills.SkillName.HorseRiding) == false ) {
            return null;
        }

        bool findRidingTarget = node.GetGoal() is GTrainHorseRidingSkill;
        
        // If mounting, prioritize continuing ride, else find new riding partners
        if (activeNPC.worldNPC.IsMounting()) {
            WorldAnimal mount = activeNPC.worldNPC.GetMount();
            if (mount.HasActiveAnimal() == false) {
                return null;
            }

            if (mount.activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out float mountPriority, this.AIAgent)) {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, mount.activeAnimal.AIAgent);
            }
        }
        else {
            // The argument is true except under the training goal. The first horse that accepts
            // cooperation is linked, with no distance ordering.
            foreach (var family in activeNPC.GetActiveOrganization().GetAvailableMountableHorses(!findRidingTarget)) {
                ActiveAnimal activeHorse = family;
                if (activeHorse.AIAgent.TestCooperativePriority(node.GetGoal(), this, out float hPriotity, this.AIAgent)) {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, activeHorse.AIAgent);
                }
            }
        }

        return null;
    }
    
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // Only animals act as cooperators. An NPC never accepts this activity from another
        // initiator.
        if (AIAgent.AIAgentType is ActiveNPC) {
            return null;
        }
        
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    { 
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        finalAgent = null;
        finalPriority = 0.0f;

        if (activeNPC == null) {
            return;
        }

        // Across mountable families, each horse that can be mounted and accepts is recorded, and
        // later ones overwrite earlier ones. A horse not already being mounted ends the search at
        // once and is returned. A horse that is being mounted stays only as a fallback while the
        // search goes on. So if every accepting horse is being mounted, the last one found is
        // returned.
        if (activeNPC.worldNPC.IsMounting() == false) {
            // If mounting, prioritize continuing ride, else find new riding partners
            foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> family in activeNPC.GetActiveOrganization().GetFamilyActiveAnimalsDict()) {
                AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(family.Key);
                if (animalAsset.isMountable )   {
                    // The flag is reset for each family, but finalAgent carries over between
                    // families.
                    bool allowedHorse = true;
                    foreach (var activeHorse in family.Value) {
                        if (activeHorse.worldAnimal.CanBeMounted())
                        {
                            if (activeHorse.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float hPriotity, this.AIAgent))
                            {
                                finalAgent = activeHorse.AIAgent; 
                                finalPriority = hPriotity;
                                if (activeHorse.IsBeingMounted()) {
                                    allowedHorse = true;
                                } else {
                                    allowedHorse = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (finalAgent != null && allowedHorse == false) {
                         return;
                    }
                }
            }
        }
        else
        {
            // A rider who is already mounted can only continue with its current mount. If it has
            // no active animal, the result is null.
            WorldAnimal mountAnimal = activeNPC.worldNPC.GetMount();
            if (mountAnimal.HasActiveAnimal() == false) {
                return;
            }

            ActiveAnimal mount = mountAnimal.activeAnimal;
            if ( mount.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float hPriotity, this.AIAgent))
            {
                finalAgent = mount.AIAgent; 
                finalPriority = hPriotity;
                return;
            }
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        if (AIAgent.AIAgentType is ActiveNPC) {
            // An NPC that is already mounted stays on its own cell. Otherwise it may stand on any
            // empty-plus location around the reserved animal, nearest first.
            if (AIAgent.AIAgentType.IsMounting()) {
                Vector3Int posInGrid = AIAgent.GetPosInGrid();
                List<IAITargetable> res = new List<IAITargetable>();
                res.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);
                return res;
            }
            
            Vector3Int reservedPartnerPos = AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(reservedPartnerPos), AIAgent.GetPosInGrid());
        }

        if (AIAgent.AIAgentType is ActiveAnimal activeAnimal) {
            // An animal currently carried by someone other than the NPC reserving it is unmounted
            // first, so the new rider can take it. It then stays on its own cell.
            if (activeAnimal.worldAnimal.IsBeingMounted() && activeAnimal.worldAnimal.GetMounter().activeNPC.AIAgent != AIAgent.reservedByPartner) {
                activeAnimal.worldAnimal.Unmount();
            }

            Vector3Int posInGrid = AIAgent.GetPosInGrid();
            List<IAITargetable> res = new List<IAITargetable>();
            res.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);
            return res;
        }

        return null;
    }
    
    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();

        if (partnerArrived == false || AIAgent.reservedPartner == null || executionInterrupted) {
            executedSuccessfuly = false;
            yield break;
        }

        // If rider and animal are already paired, either side finishes successfully without the
        // timed work. A null mount or mounter makes the comparison false.
        if (AIAgent.AIAgentType is ActiveNPC npc) {
            if (npc.worldNPC.GetMount()?.activeAnimal.AIAgent == AIAgent.reservedPartner) {
                executedSuccessfuly = true;
                yield break;
            }
        } else if (AIAgent.AIAgentType is ActiveAnimal animal) {
            if (animal.worldAnimal.GetMounter()?.activeNPC.AIAgent == AIAgent.reservedPartner) {
                executedSuccessfuly = true;
                yield break;
            }
        }
        
        
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        if (activeNPC != null)
        {
            activeNPC.RotateToPositionIdle(activeNPC.GetPosInGrid(), new List<Vector3Int> { AIAgent.reservedPartner.GetPosInGrid() });
        }
        else
        {
            ActiveAnimal activeAnimal = this.AIAgent.AIAgentType as ActiveAnimal;
            if (activeAnimal != null)
            {
                activeAnimal.RotateToPositionIdle(activeAnimal.GetPosInGrid(), new List<Vector3Int> { AIAgent.reservedPartner.GetPosInGrid() });
            }
        }

        // The partner is captured before the timed work, so the mounting step still has it if
        // reservedPartner changes meanwhile.
        AIAgent partner = AIAgent.reservedPartner;
        yield return ExecuteForTimeWithPartner(true);

        if (!executionInterrupted) {
            executedSuccessfuly = true;
        }

        // If finished properly, mount the animal
        if (executedSuccessfuly && partner != null)
        {
            // Only the NPC side has an animal partner, so the mount is performed once. The rider
            // moves to the animal's cell before Mount, then turns to face where the animal faces.
            ActiveAnimal activeAnimal = partner.AIAgentType as ActiveAnimal;
            if (activeAnimal != null)
            {
                ActiveNPC rider = AIAgent.AIAgentType as ActiveNPC;
                
                AIAgent.SetPositionByGrid(activeAnimal.AIAgent.posInGrid);
                activeAnimal.worldAnimal.Mount(rider.worldNPC);
                rider.SetFacingDirection(activeAnimal.GetFacingDirection());
            }
        }

        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
