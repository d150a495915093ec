/*
 * Models an NPC eating one food resource as a GOAP activity. The constructor fixes the resource,
 * the weight and how much hunger each unit removes. TryCalculateContext then picks how many units
 * to consume: it tries the NPC's own inventory first and the organization's inanimate collection
 * second, and holds back taxed units unless the goal may use them. TryGetValidTargets lists where
 * to eat. ExecuteActivitySteps runs the meal, lowers the Eat need by the per-unit value times each
 * reserved amount, and applies a bad-meal debuff to privileged NPCs in some cases.
 * GetExecutionCost replays the consumption stored on the agent's current plan step.
 */
using static Logger;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACEat : AIActivity
{
    /// <summary>
    /// Hunger removed per unit of resourceName, computed once in the constructor by
    /// CalculateFoodReplenishValue.
    /// </summary>
    private float foodReplenishValue;
    protected ResourceName resourceName;
    /// <summary>
    /// When false, nobles, artisans outside the clergy and important persons with privileges
    /// receive a BadMeal debuff after eating.
    /// </summary>
    private bool satisfiesNobles;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// Flat weight added to an edge whose reservation has to dip into taxed units; the scaled
    /// weight below grows with the taxed share of the free amount.
    /// </summary>
    private int eatingTaxedResourcesAddedWeight = 10;
    private int eatingTaxedResourcesAddedScaledWeight = 10;
    
    public ACEat(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName resourceName, int weight, bool isPatientResource = false, bool satisfiesNobles = false) : base(aiAgent, sfxData, bonusEquipments, resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.resourceName = resourceName;

        // Every eat activity satisfies the general hunger state, and patient resources also
        // satisfy the patient-specific one.
        AddStateEffect("Agent_isHungry", false, true);
        if (isPatientResource)
        {
            AddStateEffect("Agent_isHungryPatient", false, true);
        }

        this.weight = weight;

        foodReplenishValue = CalculateFoodReplenishValue(this.resourceName);

        this.satisfiesNobles = satisfiesNobles;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Eating) + " " + LocalizationManager.GetDisplayName(resourceName);
    }

    public static float CalculateFoodReplenishValue(ResourceName resourceName)
    {
        // Units of this resource that make one meal: twice weightPerMeal divided by the resource
        // weight, with integer division. For example, weightPerMeal 10 and weight 5 give 4.
        int baseMealCost = NPCManager.instance.npcData.weightPerMeal * 2 / EconomyManager.instance.GetResourceWeight(resourceName);

        float mealQuality = 0;

        // Better meals get a higher quality factor, and any resource not listed here gets 0.7.
        if (resourceName == ResourceName.ExcellentMeal)
        {
            mealQuality = 1f;
        }
        else if (resourceName == ResourceName.GoodMeal)
        {
            mealQuality = 0.9f;
        }
        else if (resourceName == ResourceName.NormalMeal)
        {
            mealQuality = 0.8f;
        }
        else if (resourceName == ResourceName.SimpleMeal)
        {
            mealQuality = 0.75f;
        }
        else
        {
            mealQuality = 0.7f;
        }

        // Hunger removed by one unit. With a cost of 4 and NormalMeal quality 0.8 this is 1 / 3.2
        // = 0.3125, so a higher quality or fewer units per meal removes more hunger per unit.
        return 1 / (mealQuality * baseMealCost);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return SitOnFurnitureActivity.ValidateChair(targetable, AIAgent);
    }

    /// <summary>
    /// Builds a one-entry transaction of this resource, sized to the current Eat need.
    /// </summary>
    private List<ResourceCostTuple> CalculateFinalTransaction(int freeAmount, float needValue)
    {
        // Units needed to cover the need, never below 1 and never above the free amount. A need of
        // 0.7 at 0.3125 per unit gives floor(2.24) = 2, and a need of zero still reserves 1.
        freeAmount = Mathf.Min(freeAmount, Mathf.Max(1, Mathf.FloorToInt(needValue / foodReplenishValue)));

        List<ResourceCostTuple> finalTransaction = new List<ResourceCostTuple>();
        finalTransaction.Add(new ResourceCostTuple(resourceName, freeAmount));

        return finalTransaction;
    }

    /// <summary>
    /// Extra edge weight, used when reserving toReserve units cannot be met without touching taxed
    /// units.
    /// </summary>
    private int CalculateAddedWeightByEatingTaxedResources(int toReserve, int freeAmount, int taxedAmount)
    {
        // The untaxed free units cover the reservation. For example, free 4, taxed 1 and reserve 2
        // leave 1, so no weight is added.
        if (freeAmount - taxedAmount - toReserve >= 0)
        {
            // NPC will not be reserving any taxed product
            return 0;
        }
        else
        {
            // Flat weight plus the scaled weight times the taxed share of the free units, clamped
            // to 0..1. Free 4, taxed 2 and reserve 3 land here and give 10 + round(10 × 0.5) = 15.
            return this.eatingTaxedResourcesAddedWeight + Mathf.RoundToInt(eatingTaxedResourcesAddedScaledWeight * Mathf.Clamp01((float)taxedAmount / freeAmount));            
        }
    }


    /// <summary>
    /// Returns the planner edge for eating this resource, or null when it cannot be planned.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();
        IInventoryView npcInventory = AIAgent.GetInventory();

        float needValue = AIAgent.needs[Needs.AgentNeedName.Eat].GetValue();

        // If the NPC does not hold this resource, or holds this meal with nothing blocked, any
        // normal meal already blocked in its inventory takes precedence and no edge is offered.
        if (!npcInventory.GetExistingResourceContent().TryGetValue(resourceName, out _) || (EconomyManager.instance.IsResourceMeal(resourceName) && npcInventory.GetExistingResourceContent()[resourceName].GetBlockedAmount() == 0))
        {
            Dictionary<ResourceName, Resource> npcResourceContent = npcInventory.GetExistingResourceContent();
            foreach(var normalMeal in ActiveNPC.mealNormal)
            {
                if (npcResourceContent.TryGetValue(normalMeal, out var normalMealContent) && normalMealContent.GetBlockedAmount() > 0)
                    return null;
            }
        }

        // When the goal may use taxed resources, taxed units stay plannable but make the edge
        // heavier. The out dictionary is then replaced by the organization's season-total taxed
        // collection.
        if (AllowedToUseAllTaxedResources(node.GetGoal(), AIAgent, out Dictionary<ResourceName, int> taxedResourcesCollection))
        {
            taxedResourcesCollection = activeOrganization.GetCurrentSeasonTotalTaxedCollection();
            // A resource absent from the collection leaves amountInTaxCollection at 0.
            taxedResourcesCollection.TryGetValue(this.resourceName, out int amountInTaxCollection);
            
            // The NPC's own inventory is tried before the organization's inanimate collection.
            int freeAmount = npcInventory.GetFreeResourceAmount(resourceName);
            if (freeAmount > 0)
            {
                List<ResourceCostTuple> finalTransaction = CalculateFinalTransaction(freeAmount, needValue);
                // finalTransaction[0].second is the unit count just chosen by
                // CalculateFinalTransaction.
                int addedWeight = CalculateAddedWeightByEatingTaxedResources(finalTransaction[0].second, freeAmount, amountInTaxCollection);
                return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight + addedWeight);
            }

            freeAmount = activeOrganization.GetOrganizationInanimateCollection().GetInventory().GetFreeResourceAmount(resourceName);
            if (freeAmount > 0)
            {
                List<ResourceCostTuple> finalTransaction = CalculateFinalTransaction(freeAmount, needValue);
                int addedWeight = CalculateAddedWeightByEatingTaxedResources(finalTransaction[0].second, freeAmount, amountInTaxCollection);
                return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight + addedWeight);
            }
        }
        else
        {
            // Otherwise taxed units are subtracted from the free amount, so only untaxed units can
            // be reserved. For example, 3 free with 3 taxed yields no edge from this source.
            int freeAmount = npcInventory.GetFreeResourceAmount(resourceName);
            taxedResourcesCollection.TryGetValue(this.resourceName, out int amountInTaxCollection);
            freeAmount -= amountInTaxCollection;
            if (freeAmount > 0)
            {
                List<ResourceCostTuple> finalTransaction = CalculateFinalTransaction(freeAmount, needValue);

                return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight);
            }

            freeAmount = activeOrganization.GetOrganizationInanimateCollection().GetInventory().GetFreeResourceAmount(resourceName);
            taxedResourcesCollection.TryGetValue(this.resourceName, out amountInTaxCollection);
            freeAmount -= amountInTaxCollection;
            if (freeAmount > 0)
            {
                List<ResourceCostTuple> finalTransaction = CalculateFinalTransaction(freeAmount, needValue);

                return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight);
            }
        }
        // With no usable stock anywhere, a meal still yields a one-unit edge, unless it is Good or
        // Excellent and the NPC does not apply higher standards. Non-meal resources give null.
        if (EconomyManager.instance.IsResourceMeal(resourceName))
        {
            if (npc.baseNPC.AppliesHigherStandards() || (resourceName != ResourceName.GoodMeal && resourceName != ResourceName.ExcellentMeal))
            {
                List<ResourceCostTuple> finalTransaction = new List<ResourceCostTuple> { new ResourceCostTuple(resourceName, 1) };
                return new GOAPPlanner.GOAPEdge(this, AIAgent, finalTransaction, null, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }

    /// <summary>
    /// Replays the consumption recorded on the agent's current plan step as resource tuples.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> executionCost = new List<ResourceCostTuple>();

        foreach (var consumption in AIAgent.CAPlanStep.consumption)
        {
            executionCost.Add(new ResourceCostTuple(consumption.Key, consumption.Value));
        }

        return executionCost;
    }

    /// <summary>
    /// Lists eating spots in this order: nearby chairs, then positions around the agent, then the
    /// agent's own tile.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int posInGrid = AIAgent.GetPosInGrid();

        Vector3Int eatingPos = posInGrid;

        // When agent is gonna eat from bar etc, he need to be at that position
        if (AIAgent.occupiedTargetable != null && (AIAgent.occupiedTargetable as Structure) != null)
        {
            var structureWhereAgentIsOccupied = AIAgent.occupiedTargetable as Structure;
            // At a store, bar storage or observing station, the agent's current tile is the only
            // eating spot.
            if (structureWhereAgentIsOccupied.GetStructureBehavior() is StructureBehavior.StoreBehavior || structureWhereAgentIsOccupied.GetStructureBehavior() is BarStorageStructureBehavior || structureWhereAgentIsOccupied.GetStructureBehavior() is StructureBehavior.ObservingStationBehavior) // Store or bar
            {
                List<IAITargetable> eatPositions = new List<IAITargetable>();
                eatPositions.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
                return eatPositions;
            }
        }

        List<IAITargetable> chairTargets = new List<IAITargetable>();
        if (activityTargets.Count != 0)
        {
            // Only chairs within maxChairDistanceForConsumption are kept, sorted by distance.
            chairTargets = SortTargetsByDistance(activityTargets, AIAgent.posInGrid, GameManager.instance.gameSettings.maxChairDistanceForConsumption);
        }

        // Primary chairs are appended before secondary ones, so they lead the list.
        SitOnFurnitureActivity.GetPrimaryAndSecondaryChairsToSitOn((ActiveNPC)AIAgent.AIAgentType, chairTargets, out List<IAITargetable> primaryTargets, out List<IAITargetable> secondaryTargets);

        List<IAITargetable> allTargets = new List<IAITargetable>();
        allTargets.AddRange(primaryTargets);
        allTargets.AddRange(secondaryTargets);

        var allowedZones = ACWalkToRandomZonePosition.GetAllowedZonesForWandering(AIAgent);

        // Adds positions around the agent, limited to the zones it may wander in.
        allTargets.AddRange(ACWalkToRandomPosition.GetValidTargetsAroundArea(posInGrid, AIAgent, ref eatingPos, allowedZones, true));

        // Agents can eat on the spot
        allTargets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);

        return allTargets;
    }

    /// <summary>
    /// Runs the meal for a fixed time and applies its effects only if it is not interrupted. The
    /// table resource is removed and the full visual state restored either way.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        if (AIAgent.occupiedTargetable != null)
        {
            var structureWhereAgentIsOccupied = AIAgent.occupiedTargetable as Structure;
            // An agent still occupying a bed leaves it first.
            if (structureWhereAgentIsOccupied != null && structureWhereAgentIsOccupied.GetStructureBehavior() is StructureBehavior.BedBehavior) // Bed
                AIAgent.LeaveTargetable();
        }

        var structureExecutionBehavior = activityExecutionTarget as Structure;

        if (structureExecutionBehavior != null)
        {
            if(structureExecutionBehavior.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior)
            {
                // The chair is occupied before the food is placed on its table.
                AIAgent.OccupyTargetable(activityExecutionTarget);
                chairBehavior.TryPlaceResourceOnTable(AIAgent, resourceName);
            }
        }

        var npc = (ActiveNPC)AIAgent.AIAgentType;
        // Head gear is hidden only for NPCs that can eat with head equipment; the Full visual
        // state set at the end brings it back.
        if (npc.baseNPC.CanEatWithHeadEquipment())
        {
            npc.SetNPCVisualState(NPCVisualState.NoHeadGear);
        }

        // Fixed meal duration in game minutes, passed to ExecuteForTime.
        float foodTimePassedInGameMinutes = 1800f;
        yield return ExecuteForTime(foodTimePassedInGameMinutes);

        if (!executionInterrupted)
        {
            // Every reserved resource counts at this activity's per-unit value. For example, 2
            // reserved units at 0.3125 lower Eat by 0.625.
            foreach (var reservedResource in AIAgent.GetReservedResources())
            {
                AIAgent.DecreaseNeed(Needs.AgentNeedName.Eat, foodReplenishValue * reservedResource.Value);
            }

            if (npc.baseNPC.IsNobleClass() || npc.IsArtisanClassOutsideClergy() || npc.baseNPC.IsImportantPersonWithPrivileges())
            {
                // Because && binds tighter than ||, the debuff applies when the meal does not
                // satisfy nobles, or when this is not an ACEatPurchasedMeal and the organization
                // owner is Self.
                if (!satisfiesNobles || !(this is ACEatPurchasedMeal) && npc.GetWorldOrganization().GetOrganizationOwner() == OrganizationOwner.Self)
                {
                    var bad_meal = Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.BadMeal);
                    AIAgent.GetDebuffModule().AddDebuff(bad_meal);

                    if (npc.baseNPC.IsNobleClass())
                    {
                        // For nobles, the organization's hosting impact is also marked with a bad
                        // meal.
                        npc.GetWorldOrganization().hostingImpact.badMeal = true;
                    }
                }
                
            }
            
            executedSuccessfuly = true;
        }
        else
        {
            // An interrupted meal resets the elapsed time and removes no hunger.
            ResetTimePassed();
        }

        var structureExecutionBehaviorFinal = activityExecutionTarget as Structure;

        if (structureExecutionBehaviorFinal != null)
        {
            if(structureExecutionBehaviorFinal.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior)
            {
                // Runs after both success and interruption, so no food stays on the table.
                chairBehavior.TryRemoveResourceOnTable(AIAgent);
            }
        }

        npc.SetNPCVisualState(NPCVisualState.Full);
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;
}
