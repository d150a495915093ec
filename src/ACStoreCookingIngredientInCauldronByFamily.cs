/*
 * Builds the planning edge for storing cooking ingredients by family. It finds the nearest empty,
 * unreserved cauldron, then reads the organization's ingredient pools and whether it may use taxed
 * resources. It asks GPrepareMeals for the current meal demand, where owning an Inn zone counts as
 * having a tavern. Recipes are tried from excellent down to simple, and the first one that returns
 * a transaction is used. That transaction's consumption becomes the edge cost, and its meal and
 * count are encoded in a "SCIC_" effect for execution to read back.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACStoreCookingIngredientInCauldronByFamily : ACStoreCookingIngredientInCauldron
{
    #region Constructor
    public ACStoreCookingIngredientInCauldronByFamily(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, int weight)
            : base(aiAgent, sfxData, bonusEquipments, weight)
    {
        // Every edge of this activity reports this state effect, along with the per-plan "SCIC_"
        // effect added during planning.
        AddStateEffect("NPC_hasStoredCookingIngredient", true, true);
    }
    #endregion Constructor

    #region Context
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        IAITargetable target = GetBestCauldron();
        if(target == null)
        {
            return null;
        }

        ActiveOrganization activeOrganization = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        //Get ingredient pools
        Dictionary<CookingIngredient, IngredientsCollection> ingredients = activeOrganization.GetOrganizationInanimateCollection(true).GetInventory().GetIngredientResources();

        ActivityTransaction transaction = null;

        Dictionary<ResourceName, int> dictionaryToUse;
        // The out dictionary holds the taxed amounts. The recipe helpers only read it when this
        // call returns false.
        bool allowToUseTaxedResources = AllowedToUseAllTaxedResources(node.GetGoal(), this.AIAgent, out dictionaryToUse);

        bool hasTavern = false;

        foreach (Zone zone in activeOrganization.GetOwnedZones(true))
        {
            if(zone.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
            {
                hasTavern = true;
                break;
            }
        }

        MealDemand resultDemand = GPrepareMeals.GetRequiredMeals(activeOrganization, hasTavern);

        if (resultDemand.excellentMealsFixed > 0 || resultDemand.excellentMealsFlexible > 0)
        {
            transaction = CreateRecipeForExcellentMeal(ingredients, allowToUseTaxedResources, dictionaryToUse);
        }
        // A lower tier is tried when the higher recipe returned null and there is demand for this
        // tier or flexible demand for a higher tier. A shortage of rich ingredients can therefore
        // fall back to cheaper meals.
        if(transaction == null && (resultDemand.goodMealsFixed > 0 || resultDemand.excellentMealsFlexible > 0 || resultDemand.goodMealsFlexible > 0))
        {
            transaction = CreateRecipeForGoodMeal(ingredients, allowToUseTaxedResources, dictionaryToUse);
        }
        if (transaction == null && (resultDemand.normalMealsFixed > 0 || resultDemand.excellentMealsFlexible > 0 || resultDemand.goodMealsFlexible > 0 || resultDemand.normalMealsFlexible > 0))
        {
            transaction = CreateRecipeForNormalMeal(ingredients, allowToUseTaxedResources, dictionaryToUse);
        }
        if (transaction == null && (resultDemand.simpleMealsFixed > 0 || resultDemand.excellentMealsFlexible > 0 || resultDemand.goodMealsFlexible > 0 || resultDemand.normalMealsFlexible > 0))
        {
            transaction = CreateRecipeForSimpleMeal(ingredients, allowToUseTaxedResources, dictionaryToUse);
        }

        if (transaction == null)
        {
            return null;
        }

        // A copy is made so that adding the per-plan effect does not change the activity's shared
        // stateEffects list.
        List<Tuple<string, bool>> effects = new List<Tuple<string, bool>>(stateEffects);
        // For example, 2 meals of a meal whose enum value is n produce "SCIC_n_2".
        // ExecuteActivitySteps splits the key on '_' to recover both values.
        effects.Add(new Tuple<string, bool>("SCIC_" + ((int)transaction.production[0].first) + "_" + transaction.production[0].second, true));


        // The edge gets no production list; the meal and count travel only in the effect key.
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, transaction.consumption, null, effects, statePreconditions, node, weight, target);
    }
    #endregion Context
}
