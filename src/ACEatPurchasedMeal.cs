/*
 * Eats a meal the NPC has already collected after buying it. The edge requires
 * NPC_collectedPurchasedMeal and always plans exactly one unit, skipping ACEat's inventory and tax
 * checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACEatPurchasedMeal : ACEat
{
    public ACEatPurchasedMeal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName resourceName, int weight, bool isPatientResource = false, bool satisfiesNobles = false) : base(aiAgent, sfxData, bonusEquipments, resourceName, weight, isPatientResource, satisfiesNobles)
    {
        AddStatePrecondition("NPC_collectedPurchasedMeal", true);
    }

    /// <summary>
    /// Because of the type test in ACEat's execution, this subclass is exempt from the owner-based
    /// branch of the bad-meal debuff.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        List<ResourceCostTuple> finalTransaction = new List<ResourceCostTuple> { new ResourceCostTuple(resourceName, 1) };
        return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight);
    }
}
