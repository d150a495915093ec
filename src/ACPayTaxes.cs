/*
 * Pays the organization's taxes into the world's warehouse zones. Planning needs at least one
 * owned warehouse zone, and the edge amounts come from the organization's current taxes through
 * CreateEdgeForPaying. Execution pays reserved resources as a tile drop or a storage transaction,
 * lowers the plan step's taxListReservation, and reports the payment to the organization.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPayTaxes : PayActivity
{
    public ACPayTaxes(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_paidTaxes", true, true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // With no warehouse zones at all there is nowhere to pay, so no edge is offered.
        if (WorldManager.instance.GetWarehouseZones().Count == 0)
        {
            return null;
        }

        // One owned warehouse zone is enough to offer the edge.
        bool foundOwnedWorldZone = false;
        foreach (Zone zone in WorldManager.instance.GetWarehouseZones())
        {
            if (zone.IsOwned())
            {
                foundOwnedWorldZone = true;
                break;
            }
        }

        if (!foundOwnedWorldZone)
        {
            return null;
        }

        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        Dictionary<ResourceName, int> taxedResources = activeOrganization.GetCurrentTaxesToPay();

        return CreateEdgeForPaying(node, npc, activeOrganization, taxedResources);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<Zone> warehouseZones = WorldManager.instance.GetWarehouseZones();
        // Only owned zones among these yield targets; unowned ones are ignored by the helper.
        return PayActivity.GetValidTargetsForDeliveringResources(warehouseZones, AIAgent);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;

        Dictionary<ResourceName, int> resourcesToPay = AIAgent.GetReservedResources();

        // Nothing reserved counts as success without any payment.
        if (resourcesToPay.Count == 0)
        {
            executedSuccessfuly = true;
            yield break;
        }

        //Drop the payment as a pile into the zone when targeting a tile.
        if (activityExecutionTarget is LocationTargetable locationTargetable)
        {
            Vector3Int locationPos = locationTargetable.GetPosInGrid();
            Zone toZone = WorldManager.instance.mapData[locationPos.x, locationPos.y].zone;

            // A tile outside any owned zone fails the step instead of dropping the payment there.
            if (toZone == null || !toZone.IsOwned())
            {
                executedSuccessfuly = false;
                yield break;
            }

            List<ResourceCostTuple> resourcesToPayList = new List<ResourceCostTuple>();

            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesToPay)
            {
                resourcesToPayList.Add(new ResourceCostTuple(resourcePair.Key, resourcePair.Value));
            }

            AIAgent.MarkAsTransacted(resourcesToPay);
            // The pile is owned by the zone tenure's owner, and the reservation is marked as
            // transacted first.
            EconomyManager.instance.DropTrashpile(resourcesToPayList, null, npc.GetPosInGrid(), toZone.GetZoneTenure().GetOwner());
            executedSuccessfuly = true;
        }
        else if (!IsExecutionInterrupted())
        {
            // When execution is interrupted, executedSuccessfuly keeps its previous value.
            executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToPay);
        }

        if (executedSuccessfuly)
        {
            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesToPay)
            {
                // Every paid resource must already be a key in taxListReservation, since the
                // indexer is used with -=.
                AIAgent.CAPlanStep.taxListReservation[resourcePair.Key] -= resourcePair.Value;
            }

            npc.GetActiveOrganization().OnResourcesPaidForTaxes(resourcesToPay, npc.GetPosInGrid());
        }
    }
}
