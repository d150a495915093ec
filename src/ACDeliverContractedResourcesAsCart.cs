using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Brings goods owed under a delivery contract that is not meant for storages to the client
/// organization and drops them there as a cart pile (the drop itself is the base activity's).
/// </summary>
public class ACDeliverContractedResourcesAsCart : ACDeliverContractedResources
{
    public ACDeliverContractedResourcesAsCart(AIAgent aiAgent) : base(aiAgent, null, null, "")
    {
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        return CreateEdgeForContracts(node, false);
    }

    /// <summary>
    /// What is still to be delivered at the chosen spot.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> remainder = AIAgent.GetRemainingProduction();
        return remainder.Count > 0 ? remainder : null;
    }
}
