/*
 * Plans one storing step that covers every resource with positive maximum demand at a node, using
 * the shared StoreInTargetActivity behaviour with weight 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACStoreInTargetAll : StoreInTargetActivity
{
    public ACStoreInTargetAll(AIAgent aiAgent, 
        ActivitySFXData sfxData, 
        List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        // Every ResourceName value is registered as produced, so any resource demand can match
        // this activity.
        foreach (ResourceName entry in System.Enum.GetValues(typeof(ResourceName)))
        {
            resourcesProduced.Add(entry);
        }

        weight = 1;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem> flows = node.GetResourceFlow();

        List<ResourceCostTuple> transactions = new List<ResourceCostTuple>();

        foreach (var entry in flows)
        {
            // Unlike ACStoreInTarget, demand here is capped neither by inventory space nor by goal
            // type; zero or negative demand is skipped, and an empty list yields no edge.
            int goalCost = entry.Value.GetMaximumDemand();
            if (goalCost > 0)
            {
                transactions.Add(new ResourceCostTuple(entry.Key, goalCost));
            }
        }

        if (transactions.Count > 0)
        {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, transactions, transactions, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }
}
