/*
 * A recipe asset with inputs, outputs, side products and a duration for production in its allowed
 * structures. OnValidate turns the hour, minute and second fields into recipeTimeTotalInSeconds.
 * For composed recipes it rebuilds cost from the costs of costParts and production from the
 * production of productionParts. A composed recipe that is not processing takes the sum of its
 * parts' totals as its time, so those totals must already be computed.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ProductionRecipe", menuName = "Objects/Production Recipe")]
public class ProductionRecipe : ScriptableObject
{
    public bool displayedRecipe = true;
    public bool isComposed = false;
    public bool isProcessing = false;
    public bool chainProduction = true;

    public List<StructureAsset> allowedStructures;

    public ResourceCostTupleSO[] cost;
    public ResourceCostTupleSO[] production;
    public ResourceCostTupleSO[] sideProduct;

    public float recipeTimeHours = 0.0f;
    public float recipeTimeMinutes = 0.0f;
    public float recipeTimeSeconds = 0.0f;
    public float sideProductChance = 0.0f;
    public int randomResultFactor = 1;

    /// <summary>
    /// Shown read-only in the inspector; OnValidate writes it.
    /// </summary>
    [MReadOnly]
    public uint recipeTimeTotalInSeconds;
    // COMPOSER

    public ProductionRecipe[] costParts;
    public ProductionRecipe[] productionParts;

    public void OnValidate()
    {
        // This check runs before composition rebuilds cost, so it sees the authored array.
        if(cost == null || cost.Length == 0)
        {
            if(displayedRecipe)
                Debug.LogError("Recipe with no cost is marked as displayed " + name);
        }

        // Example: 1 h, 30 min and 15 s give 3600 + 1800 + 15 = 5415; the uint cast drops any
        // fractional second.
        recipeTimeTotalInSeconds = (uint)(recipeTimeHours *3600 + recipeTimeMinutes *60 + recipeTimeSeconds);

        // Composition overwrites cost and production; sideProduct stays as authored.
        if(isComposed)
        {
            Dictionary<ResourceDefinition, int> costs = new Dictionary<ResourceDefinition, int>();
            Dictionary<ResourceDefinition, int> productions = new Dictionary<ResourceDefinition, int>();

            if (isProcessing == false)
                recipeTimeTotalInSeconds = 0; //else we can't use + because it computes the time from previous

            // Example: parts costing 2 wood and 3 wood merge into one entry of 5 wood.
            foreach (ProductionRecipe item in costParts)
            {
                if (isProcessing == false)
                    recipeTimeTotalInSeconds += item.recipeTimeTotalInSeconds;

                foreach (ResourceCostTupleSO cst in item.cost)
                {
                    if (costs.ContainsKey(cst.first)) costs[cst.first] += cst.second;
                    else costs.Add(cst.first, cst.second);
                }                

            }
             
            foreach (ProductionRecipe item in productionParts)
            {
                if (isProcessing == false)             
                    recipeTimeTotalInSeconds += item.recipeTimeTotalInSeconds;  

                foreach (ResourceCostTupleSO cst in item.production)
                {
                    if (productions.ContainsKey(cst.first)) productions[cst.first] += cst.second;
                    else productions.Add(cst.first, cst.second);
                }
            }

            // The arrays are sized to the number of distinct resources, with one tuple per
            // dictionary entry.
            cost = new ResourceCostTupleSO[costs.Keys.Count];
            production = new ResourceCostTupleSO[productions.Keys.Count];
            int i = 0;
            foreach (KeyValuePair<ResourceDefinition, int> entry in costs)
            {
                cost[i] = new ResourceCostTupleSO(entry.Key, entry.Value);
                ++i;
            }
            i = 0;
            foreach (KeyValuePair<ResourceDefinition, int> entry in productions)
            {
                production[i] = new ResourceCostTupleSO(entry.Key, entry.Value);
                ++i;
            }
        }
    }
}
