/*
 * Pays the organization's clergy taxes into the clergy quarters zones. Planning runs only while
 * ClergyManager allows the tax to be paid, and the edge amounts come from the organization's
 * current clergy taxes through CreateEdgeForPaying. Execution pays the agent's reserved resources,
 * either as a dropped pile on a tile or as a transaction with a storage structure. On success it
 * lowers the plan step's clergyTaxListReservation and reports the payment to the organization.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPayClergyTaxes : PayActivity
{
    public ACPayClergyTaxes(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_paidClergyTaxes", true, true);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (!ClergyManager.instance.CanPayClergyTax())
        {
            return null;
        }
        else
        {
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
            ActiveOrganization activeOrganization = npc.GetActiveOrganization();

            Dictionary<ResourceName, int> taxedResources = activeOrganization.GetCurrentClergyTaxesToPay();

            return CreateEdgeForPaying(node, npc, activeOrganization, taxedResources);
        }
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Targets are the storage structures and tiles of the quarters zones, chosen by the shared
        // PayActivity helper.
        return PayActivity.GetValidTargetsForDeliveringResources(ClergyManager.instance.GetQuartersZones(), AIAgent);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;

        Dictionary<ResourceName, int> resourcesToPay = AIAgent.GetReservedResources();

        // Nothing reserved counts as success, so the plan moves on without a payment.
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

            // A tile outside any owned zone fails the step rather than leaving a pile on unowned
            // ground.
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

            // The reserved resources are marked as transacted before the pile is dropped. The pile
            // goes to the zone tenure's owner.
            AIAgent.MarkAsTransacted(resourcesToPay);
            EconomyManager.instance.DropTrashpile(resourcesToPayList, null, npc.GetPosInGrid(), toZone.GetZoneTenure().GetOwner());
            executedSuccessfuly = true;
        }
        else if (!IsExecutionInterrupted())
        {
            // Storage targets go through ProcessTransaction. When execution is interrupted,
            // neither branch runs and executedSuccessfuly keeps whatever value it already had.
            executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToPay);
        }

        if (executedSuccessfuly)
        {
            foreach (KeyValuePair<ResourceName, int> resourcePair in resourcesToPay)
            {
                // Uses the indexer with -=, so every paid resource must already be a key in
                // clergyTaxListReservation. For example, a reservation of 10 Wood with 6 paid
                // leaves 4.
                AIAgent.CAPlanStep.clergyTaxListReservation[resourcePair.Key] -= resourcePair.Value;
            }

            npc.GetActiveOrganization().OnResourcesPaidForClergyTaxes(resourcesToPay, npc.GetPosInGrid());
        }
    }
}
