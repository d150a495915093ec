using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Brings goods owed under a delivery contract meant for storages into the client organization's
/// storages; when none of them has room, the goods are dropped as a pile on the client's zone like
/// a cart delivery. Freeing its reservation gives the goods back to a storage contract
/// (ActivityPlanStep.FreeReservation).
/// </summary>
public class ACDeliverContractedResourcesIntoStorage : ACDeliverContractedResources
{
    public ACDeliverContractedResourcesIntoStorage(AIAgent aiAgent) : base(aiAgent, null, null, "")
    {
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        return CreateEdgeForContracts(node, true);
    }

    /// <summary>
    /// Storages of the client's owned zones that can take the goods, nearest first, then free tiles
    /// of its closest zone; a client without zones is served near its head as a cart delivery is.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = AIAgent.CAPlanStep.activity == this ? AIAgent.CAPlanStep : AIAgent.CAPlan.Find(planStep => planStep.activity == this);
        ActiveOrganization client = step?.activeOrganizationTarget;
        if (client == null)
        {
            return null;
        }
        List<IAITargetable> targets = PayActivity.GetValidTargetsForDeliveringResources(client.GetOwnedZones(true), AIAgent);
        return targets ?? base.TryGetValidTargets(targetProduction);
    }

    /// <summary>
    /// A storage takes as much as it has room for; a tile takes the whole remainder as a pile.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (target is LocationTargetable)
        {
            List<ResourceCostTuple> remainder = AIAgent.GetRemainingProduction();
            return remainder.Count > 0 ? remainder : null;
        }
        return StoreAwayActivity.CalculateStoredItemsFromTarget(target, AIAgent);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        if (activityExecutionTarget is LocationTargetable)
        {
            return base.ExecuteActivitySteps();
        }
        return StoreIntoStorage();
    }

    private IEnumerator StoreIntoStorage()
    {
        Dictionary<ResourceName, int> delivered = new Dictionary<ResourceName, int>(AIAgent.GetReservedResources());
        if (delivered.Count == 0)
        {
            executedSuccessfuly = true;
            yield break;
        }

        StructureBehavior.StandardStorageBehavior storage = (activityExecutionTarget as Structure)?.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
        if (storage != null && storage.HasOpenState())
        {
            storage.Open();
        }

        yield return ExecuteForTime(CalculateTargetTime(baseExecutionTime), false);

        if (storage != null && storage.HasOpenState())
        {
            storage.Close();
        }

        if (IsExecutionInterrupted())
        {
            executedSuccessfuly = false;
            yield break;
        }

        executedSuccessfuly = AIAgent.ProcessTransaction(delivered);
        if (executedSuccessfuly)
        {
            // What reached the storage no longer stands in the step's contract reservation, so it
            // is not given back to the contract when the step is freed.
            foreach (KeyValuePair<ResourceName, int> resource in delivered)
            {
                AIAgent.CAPlanStep.deliveryContractReservation[resource.Key] -= resource.Value;
            }
        }
    }
}
