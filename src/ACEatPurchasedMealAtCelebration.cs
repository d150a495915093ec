/*
 * Eats a collected purchased meal during a public celebration and also satisfies the celebration
 * hunger state. It plans one unit and offers no edge on any other day.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACEatPurchasedMealAtCelebration : ACEat
{
    public ACEatPurchasedMealAtCelebration(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName resourceName, int weight, bool isPatientResource = false, bool satisfiesNobles = false) : base(aiAgent, sfxData, bonusEquipments, resourceName, weight, isPatientResource, satisfiesNobles)
    {
		AddStateEffect("Agent_isHungryCelebration", false, true);

        AddStatePrecondition("NPC_collectedPurchasedMeal", true);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // This class is not an ACEatPurchasedMeal, so the owner-based bad-meal check in ACEat's
        // execution still applies to it.
        if (!PublicCelebrationManager.instance.IsPublicCelebrationDay())
            return null;
        
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        List<ResourceCostTuple> finalTransaction = new List<ResourceCostTuple> { new ResourceCostTuple(resourceName, 1) };
        return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight);
    }
}
