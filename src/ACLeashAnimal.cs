/*
 * Base for cooperative leashing between an NPC and an animal, with fixed weight 4 and base time
 * 10. As cooperator, either side gets an edge with no resources and no target. The NPC heads for
 * the location targetables around its partner, and the animal stays on its own map cell. Execution
 * waits for the partner, turns to face it and runs the shared timer. After a successful run, an
 * unowned carnivore in standard mode may roll a chance to attack instead, and a wild partner is
 * marked as leashed. Subclasses decide how the initiator plans and picks its partner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;
using ZoneBehaviors;

public abstract class ACLeashAnimal : AICooperativeActivity
{
    public ACLeashAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix)
    {
        this.weight = 4;
        this.requiresProfession = false;
        this.baseExecutionTime = 10F;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACLeashAnimal");
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override GOAPEdge CalculateContextAsCooperator(GOAPNode node)
    {
        // The cooperator edge carries no consumption, no production and no target, so it only adds
        // the state effects at this weight.
        return new GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        if(this.AIAgent.AIAgentType is ActiveNPC)
        {
            // The NPC goes to the partner's grid position, and candidate tiles there are sorted by
            // distance from the NPC.
            Vector3Int targetLocation = this.AIAgent.reservedPartner.GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(targetLocation), this.AIAgent.GetPosInGrid());
        }
        else if(this.AIAgent.AIAgentType is ActiveAnimal)
        {
            Vector3Int targetLocation = this.AIAgent.GetPosInGrid();
            List<IAITargetable> targets = new List<IAITargetable>();
            // The animal targets only the location targetable of the map cell it stands on, so it
            // waits where it is.
            targets.Add(WorldManager.instance.mapData[targetLocation.x, targetLocation.y].locationTargetable);
            return targets;
        }
        // Agents that are neither ActiveNPC nor ActiveAnimal get null.
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The target time is fixed before waiting, so the time spent waiting does not change it.
        this.targetTime = this.CalculateTargetTime(this.baseExecutionTime);
        yield return this.WaitForPartner();
        // The run fails if the partner never came, the reservation was dropped, or execution was
        // interrupted while waiting.
        if(this.partnerArrived == false || this.AIAgent.reservedPartner == null || this.executionInterrupted == true)
        {
            this.executedSuccessfuly = false;
            yield break;
        }

        if(this.AIAgent.AIAgentType is ActiveNPC)
        {
            ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;
            activeNPC.RotateToPositionIdle(activeNPC.GetPosInGrid(), new List<Vector3Int> { this.AIAgent.reservedPartner.GetPosInGrid() });
        }
        else if(this.AIAgent.AIAgentType is ActiveAnimal)
        {
            ActiveAnimal activeAnimal = this.AIAgent.AIAgentType as ActiveAnimal;
            activeAnimal.RotateToPositionIdle(activeAnimal.GetPosInGrid(), new List<Vector3Int> { this.AIAgent.reservedPartner.GetPosInGrid() });
        }

        // The checks after execution use this local reference to the partner, not reservedPartner.
        AIAgent partner = this.AIAgent.reservedPartner;

        yield return this.ExecuteForTimeWithPartner(true);
        if(this.executionInterrupted == false)
        {
            this.executedSuccessfuly = true;
        }

        if(executedSuccessfuly && partner != null)
        {
            if(partner.AIAgentType is ActiveAnimal)
            {
                ActiveAnimal animal = partner.AIAgentType as ActiveAnimal;
                // Only an animal with no organization that is a carnivore, in standard game mode,
                // risks the roll.
                if(GameManager.instance.gameMode == GameMode.Standard && animal.animalAsset.carnivore && animal.GetActiveOrganization() == null)
                {
                    if(MathUtils.RollChance(AnimalManager.instance.animalData.leashingCarnivoreChance))
                    {
                        // A successful roll turns the leash into a failure, and the animal targets
                        // this agent in a fight.
                        this.executedSuccessfuly = false;
                        animal.AIAgent.SetFightingTarget(AIAgent, true);
                    }
                }

                // The wild mark is set after the roll whatever its outcome, but only when the
                // leash itself succeeded.
                if(animal.IsWild())
                    animal.MarkWildAnimalWasLeashed();
            }
        }
        this.ResetTimePassed();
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
