/*
 * Pays Money service fees that the agent's organization owes to other organizations.
 * TryCalculateContext builds an edge for a single creditor and stores that organization on the
 * edge. TryGetValidTargets recovers the creditor from this activity's plan step and targets that
 * creditor's owned zones. Execution pays and then records the fee as paid against the same
 * creditor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPayServiceFees : PayActivity
{
    public ACPayServiceFees(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_paidServiceFees", true, true);
        // Weight 5 replaces PayActivity's default of 4 for this activity.
        weight = 5;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization agentOrganization = npc.GetActiveOrganization();

        Dictionary<ActiveOrganization, int> organizationsToPayFees = agentOrganization.GetCurrentServiceFees();

        if (organizationsToPayFees.Count == 0)
        {
            return null;
        }

        // Only one creditor is handled per edge, the first in dictionary order that owns at least
        // one zone. Creditors with no zones are skipped because the payment would have nowhere to
        // go.
        foreach (KeyValuePair<ActiveOrganization, int> feePair in organizationsToPayFees)
        {
            if (feePair.Key.GetOwnedZones().Count > 0)
            {
                // Fees are always paid in Money, and CreateEdgeForPaying may lower the amount to
                // what is available and can be carried.
                Dictionary<ResourceName, int> taxedResources = new Dictionary<ResourceName, int>() { { ResourceName.Money, feePair.Value } };

                return CreateEdgeForPaying(node, npc, agentOrganization, taxedResources, feePair.Key);
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep agentsStep = null;

        // The current step is checked first, then the rest of the plan, so targets can also be
        // found for a step that is planned but not yet active.
        if (AIAgent.CAPlanStep.activity == this)
        {
            agentsStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep step in AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    agentsStep = step;
                    break;
                }
            }
        }

        if (agentsStep == null)
        {
            return null;
        }

        ActiveOrganization AgentsTargetActiveOrganization = agentsStep.activeOrganizationTarget;

        // A creditor with no world organization or no members gets no targets.
        if (AgentsTargetActiveOrganization == null || AgentsTargetActiveOrganization.worldOrganization == null || AgentsTargetActiveOrganization.worldOrganization.GetMembers().Count == 0)
        {
            return null;
        }

        List<Zone> zoneTargets = new List<Zone>();

        foreach (Zone zone in AgentsTargetActiveOrganization.GetOwnedZones())
        {
            zoneTargets.Add(zone);
        }

        if (zoneTargets.Count == 0)
        {
            return null;
        }

        return PayActivity.GetValidTargetsForDeliveringResources(zoneTargets, AIAgent);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;

        Dictionary<ResourceName, int> resourcesToPay = AIAgent.GetReservedResources();
        ActiveOrganization agentsTargetActiveOrganization = AIAgent.CAPlanStep.activeOrganizationTarget;

        // Nothing reserved, or a creditor that has vanished, counts as success. Nothing is paid
        // and no fee is marked.
        if (resourcesToPay.Count == 0 || agentsTargetActiveOrganization == null || agentsTargetActiveOrganization.worldOrganization == null || agentsTargetActiveOrganization.worldOrganization.GetMembers().Count == 0)
        {
            executedSuccessfuly = true;
            yield break;
        }

        //Drop the payment as a pile into the zone when targeting a tile.
        if (activityExecutionTarget is LocationTargetable locationTargetable)
        {
            Vector3Int locationPos = locationTargetable.GetPosInGrid();
            // A tile target pays by dropping a pile in the zone under that tile, which must be
            // owned.
            Zone toZone = WorldManager.instance.mapData[locationPos.x, locationPos.y].zone;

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
            EconomyManager.instance.DropTrashpile(resourcesToPayList, null, npc.GetPosInGrid(), toZone.GetZoneTenure().GetOwner());
            executedSuccessfuly = true;
        }
        else if (!IsExecutionInterrupted())
        {
            // When execution is interrupted, neither branch runs and executedSuccessfuly keeps its
            // previous value.
            executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToPay);
        }

        if (executedSuccessfuly)
        {
            // The indexer requires a Money entry among the reserved resources. That amount is what
            // gets recorded as paid to the creditor.
            npc.GetActiveOrganization().MarkServiceFeesPaid(agentsTargetActiveOrganization, resourcesToPay[ResourceName.Money]);
        }
    }
}
