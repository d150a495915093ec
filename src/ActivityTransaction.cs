/*
 * Holds an activity's resource consumption and production as lists of resource/amount tuples,
 * which are never null after construction. A transaction is built from explicit lists or from a
 * recipe. It can be scaled by a given factor, or by one derived from a demand and capped by how
 * many targets are allowed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActivityTransaction
{
    public List<ResourceCostTuple> consumption;
    public List<ResourceCostTuple> production;

    public ActivityTransaction(List<ResourceCostTuple> consumption, List<ResourceCostTuple> production = null)
    {
        if (consumption == null)
            this.consumption = new List<ResourceCostTuple>();
        else
            this.consumption = consumption;

        if (production == null)
            this.production = new List<ResourceCostTuple>();
        else
            this.production = production;
    }

    public ActivityTransaction(ProductionRecipe recipe)
    {
        consumption = new List<ResourceCostTuple>();
        // Uncountable resources are left out of both lists.
        foreach (var cost in recipe.cost)
            if (!cost.first.uncountable)
                consumption.Add(new ResourceCostTuple(cost.first.resourceName, cost.second));
        
        production = new List<ResourceCostTuple>();
        foreach (var production in recipe.production)
            if (!production.first.uncountable)
                this.production.Add(new ResourceCostTuple(production.first.resourceName, production.second));
    }

    public static ActivityTransaction GetMultipliedTransaction(ActivityTransaction transaction, int amount)
    {
        List<ResourceCostTuple> newConsumption = new List<ResourceCostTuple>();
        List<ResourceCostTuple> newProduction = new List<ResourceCostTuple>();

        foreach (var cost in transaction.consumption)
            newConsumption.Add(new ResourceCostTuple(cost.first, cost.second * amount));

        foreach (var cost in transaction.production)
            newProduction.Add(new ResourceCostTuple(cost.first, cost.second * amount));

        return new ActivityTransaction(newConsumption, newProduction);
    }

    public static ActivityTransaction GetMultipliedTransactionToDemand(ActivityTransaction transaction, Dictionary<ResourceName, int> demand, int maxTargets, out int factor)
    {
        float biggestQuotient = 0;
        // An empty demand or a single allowed target always yields factor 1.
        if (demand.Count == 0 || maxTargets == 1)
        {
            factor = 1;
        }
        else
        {
            foreach (var demandResource in demand) // find which resource aligns better with the recipe
                foreach (var outcome in transaction.production)
                {
                    if (demandResource.Key == outcome.first)
                    {
                        // Ratio of demanded to produced amount for each resource the recipe makes;
                        // demanded resources it doesn't produce are ignored.
                        float quotient = demandResource.Value / (float)outcome.second;

                        if (quotient > biggestQuotient)
                            biggestQuotient = quotient;
                    }
                }

            // Demand 7 wood against production 3 gives 2.33, rounded up to 3 and then capped to
            // maxTargets. With no matching resource the quotient stays 0, which becomes 1 below.
            factor = Mathf.CeilToInt((float)biggestQuotient);
            
            if (factor > maxTargets)
                factor = maxTargets;
            if (factor == 0)
                factor = 1;
        }

        return GetMultipliedTransaction(transaction, factor);
    }
}
