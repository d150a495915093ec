/*
 * Tames animals for a zone by comparing the animals present against the zone's target female and
 * male counts, and subclasses only choose animalName. Reserve and FreeReservation grow and shrink
 * reservedAgents. CanReserve and the priority check both subtract that count from the shortfall,
 * so each reservation claims one missing animal. Without a zone the list stays untouched, NPCs get
 * -1, and only animals in a herd that is not leaving get priority 0.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AITamingGoal : AICooperativeGoal
{
    protected AnimalName animalName;

    private List<AIAgent> reservedAgents;

    public AITamingGoal(Zone zone = null) : base(zone, null)
    {
        reservedAgents = new List<AIAgent>();
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <summary>
    /// Counts missing animals per gender and sums them, so a surplus in one gender does not cover a
    /// shortage in the other. Example: a target of (3,1) with 1 female and 2 males gives
    /// max(0,2)+max(0,-1)=2. A null zone behaviour yields 0.
    /// </summary>
    protected int GetNumMissingAnimals(AnimalName animalName, Zone zone)
    {
        ZoneBehaviors.IAnimalZone animalZone = (ZoneBehaviors.IAnimalZone)zone.GetZoneBehaviour();
        if (animalZone == null)
        {
            return 0;
        }
        int maxInZone = animalZone.GetMaxInZone(animalName);
        Vector2Int targetFemaleToMaleDistribution = AnimalManager.instance.GetAnimalAsset(animalName).GetTargetFemaleToMaleDistribution(maxInZone);
        int x = targetFemaleToMaleDistribution.x;
        int y = targetFemaleToMaleDistribution.y;
        int femaleCount = 0;
        int maleCount = 0;
        foreach (ActiveAnimal item in animalZone.GetAnimalsInZone(animalName))
        {
            if (item.baseAnimal.gender == Gender.Female)
            {
                femaleCount++;
            }
            else
            {
                maleCount++;
            }
        }
        return Mathf.Max(0, x - femaleCount) + Mathf.Max(0, y - maleCount);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        if (zone != null)
        {
            if ((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonStablehandOfDemesne())
            {
                return -1f;
            }

            int missingAnimals = GetNumMissingAnimals(animalName, zone);
            missingAnimals -= reservedAgents.Count;
            // An agent that already holds a reservation stays eligible while the shortfall just
            // equals the reservations, but any other agent needs more missing animals than
            // reservations. Example: 2 missing and 2 reserved leaves 0, so a reserved agent keeps
            // the base priority and a newcomer gets -1.
            if ((reservedAgents.Contains(aiAgent) && missingAnimals >= 0) || missingAnimals > 0)
            {
                return AIGoalPriorities.basePriorities["AITamingGoal"];
            }
            return -1f;
        }
        if (aiAgent.AIAgentType is ActiveAnimal activeAnimal)
        {
            Herd herd = activeAnimal.GetHerd();
            if (herd != null && !herd.herdPositionIsLeaving)
            {
                return 0f;
            }
        }
        return -1f;
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        if (zone != null)
        {
            return GetNumMissingAnimals(animalName, zone) - reservedAgents.Count > 0;
        }
        return true;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        if (zone != null)
        {
            reservedAgents.Add(aiAgent);
        }
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        if (zone != null)
        {
            reservedAgents.Remove(aiAgent);
        }
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["AITamingGoal"];
    }
}
