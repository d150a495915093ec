/*
 * Single-buyer purchase goal for one resource type, created per organisation and type, with goal
 * name and goal state both suffixed by the type name. Priority is decided in order: ruling
 * organisations are out, the current reserver keeps the generic base priority, and others wait
 * while a reservation is held. Clergy then need the clergy purchase check to allow them, and
 * organisations owning no zones may only buy food. Past those gates, the switch checks the
 * organisation's buy list for the type and returns that type's own base priority.
 */
using System.Collections.Generic;

public class GPurchaseResources : AIGoal
{
    public ResourceType resourceType;

    /// <summary>
    /// Overridden to report true for every resource type.
    /// </summary>
    public override bool TryForbidStoreAwayAfterCompletionOrFailureOnSameGoalType
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Holds at most one agent in normal use, since CanReserve admits an agent only when the list
    /// is empty; Reserve itself does not check.
    /// </summary>
    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseResources(ActiveOrganization activeOrganization, ResourceType resourceType) : base(null, activeOrganization)
    {
        this.resourceType = resourceType;
        goalName = $"GPurchaseResources{resourceType.ToString()}";
        AddGoalState($"NPC_purchaseResource{resourceType.ToString()}");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        ActiveOrganization organization = activeNPC.GetActiveOrganization();

        if (organization.IsRulingOrganization())
        {
            return -1;
        }

        // The reserver is answered with the generic GPurchaseResources key, not the per-type key
        // used in the switch below.
        if (reservingAgents.Contains(aiAgent))
        {
            return AIGoalPriorities.basePriorities["GPurchaseResources"];
        }

        if (reservingAgents.Count > 0)
        {
            return -1;
        }

        if (organization.IsClergyOrganization() == true && organization.worldOrganization.ShouldClergyMemberPurchaseResources(activeNPC) == false)
        {
            return -1;
        }

        // A food buyer passes with zero owned zones, but a zoneless organisation buying Material,
        // for example, gets -1.
        if (organization.GetOwnedZones(false).Count == 0 && resourceType != ResourceType.Food)
        {
            return -1;
        }


        bool purchaseEquipment;
        
        switch (resourceType)
        {
            case ResourceType.Food:
                // A normal meal needs weight left across the two ingredient buckets; for example,
                // any 0 plus non-most 3 gives 3 and passes. Otherwise the excellent path needs at
                // least one ingredient category left.
                if ((organization.buyFoodInfo.normalMeal
                    && (organization.buyFoodInfo.normalAnyIngredientWeightLeft + organization.buyFoodInfo.normalNonMostIngredientWeightLeft > 0))
                    || (!organization.buyFoodInfo.normalMeal && organization.buyFoodInfo.excellentIngredientPurchaseCategoriesLeft.Count > 0))
                {
                    return AIGoalPriorities.basePriorities["GPurchaseResources" + ResourceType.Food.ToString()];                    
                }
                break;
            case ResourceType.Potions:
                if (organization.buyPotionsList.Count > 0)
                {
                    return AIGoalPriorities.basePriorities["GPurchaseResources" + ResourceType.Potions.ToString()];   
                }
                break;
            case ResourceType.Commodity:
                if (organization.buyCommodityList.Count > 0)
                {
                    return AIGoalPriorities.basePriorities["GPurchaseResources" + ResourceType.Commodity.ToString()];
                }
                break;
            case ResourceType.Material:
                if (organization.buyMaterialsList.Count > 0)
                {
                    return AIGoalPriorities.basePriorities["GPurchaseResources" + ResourceType.Material.ToString()];
                }
                break;
            case ResourceType.Equipment:
                purchaseEquipment = false;
                // Any condition with a tuple whose second value is positive sets the flag. The
                // inner break ends only the scan of that condition's priority order.
                foreach (ConditionedPurchaseEquipment condition in organization.buyEquipmentList)
                {
                    foreach (ResourceCostTuple tuple in condition.priorityOrder)
                    {
                        if (tuple.second > 0)
                        {
                            purchaseEquipment = true;
                            break;
                        }
                    }
                }

                if (purchaseEquipment)
                {
                    return AIGoalPriorities.basePriorities["GPurchaseResources" + ResourceType.Equipment.ToString()];
                }
                break;
            case ResourceType.Drink:
                if (organization.buyDrinksList.Count > 0)
                {
                    return AIGoalPriorities.basePriorities["GPurchaseResources" + ResourceType.Drink.ToString()];
                }
                break;

        }

        // Types with no case, or whose list is empty, fall through to -1.
        return -1;
    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        return reservingAgents.Count == 0;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        reservingAgents.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservingAgents.Remove(aiAgent);
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
