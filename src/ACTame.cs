/*
 * Runs a two-agent taming job in which an NPC initiator works on a wild animal that acts as
 * cooperator. During planning, the NPC side searches the free herds of one species for an animal
 * of a gender that the goal's animal zone still lacks, and returns an edge naming that animal as
 * partner. The animal side accepts any non-NPC agent at no cost. At execution,
 * FindPartnerAsInitiator searches the herds again. The NPC walks to a spot near the animal, which
 * stays on its own tile. After a timed joint phase, the NPC calls TameAttempt on the animal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACTame : AICooperativeActivity
{
    /// <summary>
    /// Species this instance tames. It selects the free herds, the zone counts and the state effect
    /// key, and it appears in the display text.
    /// </summary>
    protected AnimalName animalName;

    /// <summary>
    /// Compared against squared grid distances, so the effective radius is just under 1000 tiles.
    /// FindPartnerAsInitiator also uses it as the starting "closest" value.
    /// </summary>
    private const int sqrTamingDistance = 999999;

    /// <summary>
    /// Passed as the delta to WorldTime.TimestampIsDeltaTimeAgo, measured against an animal's last
    /// tame attempt. 43200 seconds is 12 hours.
    /// </summary>
    private const int tameTimestampThresholdSeconds = 43200;

    // This declares that the action takes its costs during executed, and
    // let the NPC routine reduce the target's resources itself. This also causes
    // the CalculateContext function to be not fail on resource amount conditions
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// Both consumption and production are booked on the agent itself, not on a target.
    /// </summary>
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACTame(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, AnimalName animalName)
        : base(aiAgent, sfxData, bonusEquipments, animalName.ToString())
    {
        this.animalName = animalName;
        // The consumption depends on time, so we don't want to resource handling to change it
        this.transaction = new ActivityTransaction(null, null);
        // The transaction is empty, and its consumption list is what the initiator edge and
        // GetExecutionCost hand back.
        ProcessTransaction(this.transaction);

        // The effect key is built from the species name, so each species gets its own effect and a
        // goal for one species is met only by taming that species.
        AddStateEffect("NPC_tamed" + animalName.ToString(), true);

        // Used as the edge weight for both the initiator and the cooperator edges.
        this.weight = 4;
        this.requiresProfession = false;
        this.baseExecutionTime = 1800; // 0.5 hours
    }

    public override string GetActivityGerund()
    {
        // Joins the generic taming word with the species' display name, separated by a space.
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Taming) + " " + LocalizationManager.GetDisplayName(animalName);
    }

    /// <summary>
    /// Rejects every targetable, so generic target validation gives nothing here; execution
    /// positions come from GetValidTargetsInCooperation instead.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Looks up the zone on the animal's current tile. The result is true only when a zone exists
    /// and its asset is a hunting area, so animals in hunting zones are never picked.
    /// </summary>
    private bool IsInHuntingArea(ActiveAnimal activeAnimal)
    {
        var activePos = activeAnimal.GetPosInGrid();
        var zone = WorldManager.instance.mapData[activePos.x, activePos.y].zone;
        return zone != null && zone.GetZoneAsset().zoneName == ZoneName.HuntingArea;
    }

    /// <summary>
    /// Only NPCs can initiate. The result is null unless the goal's zone is an animal zone, the
    /// species has a non-empty free-herd list, and some animal passes every filter.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // We can only work as the initiator if we are an NPC
        if (!(this.AIAgent.AIAgentType is ActiveNPC))
        {
            return null;
        }

        // first find a suitable herd, we never want to modify others' herds.
        if (AnimalManager.instance.freeHerds.TryGetValue(animalName, out var freeHerds))
        {
            if (freeHerds.Count == 0)
                return null;

            // The world time is read once, so every animal is tested against the same moment.
            uint nowTimestamp = GameManager.instance.GetWorldTime();

            Vector3Int agentPos = AIAgent.GetPosInGrid();

            // Find the animal with the closest proximity to start taming
            ActiveAnimal closestActiveAnimal = null;

            // The null-conditional also covers a goal that has no zone, and that case is rejected
            // below as well.
            ZoneBehaviors.IAnimalZone animalZone = node.GetGoal().GetZone()?.GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
            if (animalZone == null)
            {
                return null;
            }
            
            // Taming would be constantly planned if the goal is to exceed the max property until balance is reached
            int maxPopulation = animalZone.GetMaxInZone(animalName);
            // The x component is the target female count and y is the target male count, both
            // derived from the zone's maximum for this species.
            Vector2Int targetDistribution = AnimalManager.instance.GetAnimalAsset(animalName).GetTargetFemaleToMaleDistribution(maxPopulation);
            int targetFemaleCount = targetDistribution.x;
            int targetMaleCount = targetDistribution.y;
            int currentFemaleCount = 0;
            int currentMaleCount = 0;

            // Any gender other than Female is counted as male.
            foreach (var tamedAnimal in animalZone.GetAnimalsInZone(animalName))
            {
                if (tamedAnimal.baseAnimal.gender == Gender.Female)
                {
                    currentFemaleCount++;
                }
                else
                {
                    currentMaleCount++;
                }
            }

            // For example, with a target of (3, 1) and 3 females and 0 males already tamed, only
            // males are accepted. Once both targets are reached, no animal qualifies and the
            // method returns null.
            bool mustTameFemale = currentFemaleCount < targetFemaleCount;
            bool mustTameMale = currentMaleCount < targetMaleCount;

            // The first qualifying animal in herd order is taken, and both loops stop at that
            // point.
            for (var i = 0; i < freeHerds.Count; i++)
            {
                foreach (var activeAnimal in freeHerds[i].GetActiveAnimals())
                {
                    var activeIsFemale = activeAnimal.baseAnimal.gender == Gender.Female;
                    if ((activeIsFemale && !mustTameFemale) || (!activeIsFemale && !mustTameMale))
                    {
                        continue;
                    }

                    // The cooperative priority is not needed during planning, so it is discarded.
                    float _;
                    // Match only animals that are close to the agent, aren't inside a hunting area, aren't immobilized, and weren't recently tamed.
                    if ((activeAnimal.GetPosInGrid() - agentPos).sqrMagnitude < sqrTamingDistance &&
                        !IsInHuntingArea(activeAnimal) &&
                        !activeAnimal.AIAgent.IsImmobilized() &&
                        WorldTime.TimestampIsDeltaTimeAgo(nowTimestamp, activeAnimal.lastTameAttemptTimestamp, tameTimestampThresholdSeconds) &&
                        activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, this.AIAgent))
                    {
                        closestActiveAnimal = activeAnimal;
                        break;
                    }
                }
                if (closestActiveAnimal != null)
                {
                    break;
                }
            }

            if (closestActiveAnimal == null)
            {
                return null;
            }

            // The last argument names the chosen animal's agent as the required partner for this
            // edge.
            return new GOAPPlanner.GOAPEdge(
                this,
                this.AIAgent,
                this.transaction.consumption,
                null,
                stateEffects,
                statePreconditions,
                node,
                weight,
                null,
                closestActiveAnimal.AIAgent);
        }

        // Also returned when the species has no entry in freeHerds at all.
        return null;
    }

    /// <summary>
    /// Only non-NPC agents, such as animals, accept the cooperator role. Their edge carries no
    /// resource costs.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // We cannot work as a cooperator if we are an NPC
        if (this.AIAgent.AIAgentType is ActiveNPC)
            return null;

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    /// <summary>
    /// Picks the nearest matching animal over all free herds, of a gender the goal's zone still
    /// lacks, as planning does.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        // These defaults mean that every early return reports no partner and a priority of 0.
        finalAgent = null;
        finalPriority = 0;

        // We can only work as the initiator if we are an NPC
        if (!(this.AIAgent.AIAgentType is ActiveNPC))
        {
            return;
        }

        Vector3Int agentPos = AIAgent.GetPosInGrid();

        if (AnimalManager.instance.freeHerds.TryGetValue(animalName, out var freeHerds))
        {
            if (freeHerds.Count == 0)
                return;

            uint nowWorldSeconds = GameManager.instance.GetWorldTime();

            // Starts at the search radius and shrinks with each match, so the nearest qualifying
            // animal wins. Because the comparison is strict, a tie keeps the earlier animal.
            int closestDistance = sqrTamingDistance;
            // Reads the zone from the agent's current goal, not from a planning node, and expects
            // it to be an animal zone.
            ZoneBehaviors.IAnimalZone animalZone = (ZoneBehaviors.IAnimalZone)AIAgent.currentGoal.GetZone().GetZoneBehaviour();
            Vector2Int targetDistribution = AnimalManager.instance.GetAnimalAsset(animalName).GetTargetFemaleToMaleDistribution(animalZone.GetMaxInZone(animalName));
            // Splits the zone's tamed animals by gender. The filter below compares each list's
            // size to the x or y target, depending on the candidate's gender.
            AnimalUtils.GetAnimalMaleFemaleList(animalZone.GetAnimalsInZone(animalName), out List<ActiveAnimal> tamedMales, out List<ActiveAnimal> tamedFemales);

            for (var i = 0; i < freeHerds.Count; i++)
            {
                foreach (var activeAnimal in freeHerds[i].GetActiveAnimals())
                {
                    var distance = (activeAnimal.GetPosInGrid() - agentPos).sqrMagnitude;

                    // Match only animals that are close to the agent, aren't inside a hunting area, aren't immobilized, and weren't recently tamed.
                    if (distance < closestDistance &&
                        (activeAnimal.baseAnimal.gender == Gender.Female ? tamedFemales.Count < targetDistribution.x : tamedMales.Count < targetDistribution.y) &&
                        !IsInHuntingArea(activeAnimal) &&
                        !activeAnimal.AIAgent.IsImmobilized() &&
                        WorldTime.TimestampIsDeltaTimeAgo(nowWorldSeconds, activeAnimal.lastTameAttemptTimestamp, tameTimestampThresholdSeconds) &&
                        activeAnimal.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out var animalPriority, this.AIAgent))
                    {
                        closestDistance = distance;
                        finalAgent = activeAnimal.AIAgent;
                        finalPriority = animalPriority;
                    }
                }
            }
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        if (this.AIAgent.AIAgentType is ActiveNPC)
        {
            // For the NPC, returns location targetables around the reserved partner's tile, sorted
            // by distance from the NPC.
            var reservedPartnerPos = this.AIAgent.reservedPartner.GetPosInGrid();
            var locationTargetables = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(reservedPartnerPos);

            return AIActivity.SortTargetsByDistance(locationTargetables, AIAgent.GetPosInGrid());
        }
        else if (this.AIAgent.AIAgentType is ActiveAnimal)
        {
            var activeAnimal = (ActiveAnimal)this.AIAgent.AIAgentType;
            var locationTargetables = new List<IAITargetable>();

            var agentPos = activeAnimal.GetPosInGrid();

            // The animal gets only the location of the tile it stands on, so it waits in place.
            locationTargetables.Add(WorldManager.instance.mapData[agentPos.x, agentPos.y].locationTargetable);

            return locationTargetables;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Fails if the partner never arrived, the partner reservation was cleared, or execution was
    /// interrupted while waiting. Otherwise both agents face each other and run the timed phase
    /// together.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        // The target time is set before waiting, so the later joint phase has its duration ready.
        this.targetTime = this.CalculateTargetTime(this.baseExecutionTime);

        // Wait for our partner starting to execute something (the what doesn't matter)
        yield return WaitForPartner();

        if (!this.partnerArrived || this.AIAgent.reservedPartner == null || this.executionInterrupted)
        {
            this.executedSuccessfuly = false;
            yield break;
        }

        var npcType = this.AIAgent.AIAgentType as ActiveNPC;
        if (npcType != null)
        {
            var npc = npcType;
            npcType.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { this.AIAgent.reservedPartner.GetPosInGrid() });
        }
        else
        {
            var animal = this.AIAgent.AIAgentType as ActiveAnimal;
            if (animal != null)
            {
                animal.RotateToPositionIdle(animal.GetPosInGrid(), new List<Vector3Int>() { this.AIAgent.reservedPartner.GetPosInGrid() });
            }
        }

        // The partner reference is taken before the timed phase, and the tame attempt below uses
        // this reference rather than reading reservedPartner again.
        var partner = this.AIAgent.reservedPartner;

        yield return ExecuteForTimeWithPartner();

        if (!this.executionInterrupted)
            this.executedSuccessfuly = true;

        // Try actually taming the animal
        if (executedSuccessfuly && partner != null && partner.AIAgentType is ActiveAnimal activePartner)
        {
            // This block runs only when the partner is an animal, which means this agent is the
            // NPC initiator, so the cast to ActiveNPC holds. A refused attempt marks the activity
            // as failed.
            if (!activePartner.TameAttempt(this.AIAgent, ((ActiveNPC)this.AIAgent.AIAgentType).GetActiveOrganization()))
            {
                executedSuccessfuly = false;
            }
        }
        // Clears the accumulated time so that the next run starts from zero.
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => true;

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // The NPC reports the transaction's consumption, and the animal reports no cost.
        if (this.AIAgent.AIAgentType is ActiveNPC)
        {
            return this.transaction.consumption;
        }
        else
        {
            return null;
        }
    }
}
