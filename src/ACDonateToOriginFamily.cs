/*
 * Lets an NPC on private money pass part of its blocked money purse to the organization
 * GetArmyDonationOrganization gives. TryCalculateContext sizes the gift during planning and stores
 * the family on the plan edge. TryGetValidTargets reads that family back from the plan step to
 * pick delivery targets among its owned zones. ExecuteActivitySteps waits, hands the money over
 * and only then takes it out of the purse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An NPC living on private money whose purse has grown past the demesne's donation threshold
/// brings what is above the amount it keeps for itself to its family (the one it married into if
/// that is active, else its origin family): into one of the family's storages, or as a pile on the
/// family's closest zone.
/// </summary>
public class ACDonateToOriginFamily : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }

    public ACDonateToOriginFamily(AIAgent aiAgent) : base(aiAgent, null, null, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_donateToOriginFamily", true, true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        if (!npc.UsesPrivateMoney())
        {
            return null;
        }
        ActiveOrganization family = npc.GetArmyDonationOrganization();
        // No edge is offered when there is no donation organization, when it is the organization
        // the NPC is already active in, or when it has no world organization or no members.
        if (family == null || family == npc.GetActiveOrganization() || family.worldOrganization == null || family.worldOrganization.GetMembers().Count == 0)
        {
            return null;
        }

        // The private purse is the money the NPC keeps blocked.
        int purse = AIAgent.inventory.GetBlockedResourceAmount(ResourceName.Money);
        DemesneData demesneData = DemesneManager.instance.demesneData;
        // Example: a purse of 500, a kept amount of 200 and a threshold of 400 give a donation of
        // 300, while a purse of 300 fails the threshold. A kept amount at or above the purse makes
        // the donation zero or less, which is rejected even when the threshold is met.
        int donation = purse - demesneData.demesnePersonalMoneyKeepAmount;
        if (purse < demesneData.demesneDonateToOriginFamilyMoneyThreshold || donation <= 0)
        {
            return null;
        }

        // The edge takes the whole purse as its first list and the donation as its second. The
        // family rides on the edge as activeOrganizationTarget because that is how
        // TryGetValidTargets learns it.
        List<ResourceCostTuple> held = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, purse) };
        List<ResourceCostTuple> donated = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, donation) };
        return new GOAPPlanner.GOAPEdge(this, AIAgent, held, donated, stateEffects, statePreconditions, node, weight,
            activeOrganizationTarget: family);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Uses the current step when it belongs to this activity, else the first plan step that
        // does; with neither, step is null and no targets are returned.
        ActivityPlanStep step = AIAgent.CAPlanStep.activity == this ? AIAgent.CAPlanStep : AIAgent.CAPlan.Find(planStep => planStep.activity == this);
        ActiveOrganization family = step?.activeOrganizationTarget;
        if (family == null)
        {
            return null;
        }
        return PayActivity.GetValidTargetsForDeliveringResources(family.GetOwnedZones(true), AIAgent);
    }

    /// <summary>
    /// Nothing is reserved up front: the donated money is blocked in the purse and only leaves it
    /// once it has reached the family.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        Inventory purse = AIAgent.inventory;
        int amount = 0;
        // The amount is the money still left to produce, capped at what is still blocked in the
        // purse: 300 left with 250 blocked gives 250. With several money entries, the last one
        // wins.
        foreach (ResourceCostTuple remaining in AIAgent.GetRemainingProduction())
        {
            if (remaining.first == ResourceName.Money)
            {
                amount = Mathf.Min(remaining.second, purse.GetBlockedResourceAmount(ResourceName.Money));
            }
        }
        // Nothing left to give counts as success and skips the wait.
        if (amount <= 0)
        {
            executedSuccessfuly = true;
            yield break;
        }

        yield return ExecuteForTime(CalculateTargetTime(baseExecutionTime), false);
        // An interrupted wait fails before anything moves, so the purse keeps all its money.
        if (IsExecutionInterrupted())
        {
            executedSuccessfuly = false;
            yield break;
        }

        Dictionary<ResourceName, int> donation = new Dictionary<ResourceName, int>() { { ResourceName.Money, amount } };
        // A location target needs an owned zone under its map cell. The pile is dropped at the
        // NPC's own grid position, owned by that zone's tenure owner.
        if (activityExecutionTarget is LocationTargetable location)
        {
            Vector3Int pos = location.GetPosInGrid();
            Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (zone == null || !zone.IsOwned())
            {
                executedSuccessfuly = false;
                yield break;
            }
            AIAgent.MarkAsTransacted(donation);
            EconomyManager.instance.DropTrashpile(new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, amount) }, null, npc.GetPosInGrid(), zone.GetZoneTenure().GetOwner());
            executedSuccessfuly = true;
        }
        else
        {
            executedSuccessfuly = AIAgent.ProcessTransaction(donation);
        }

        // Money leaves the purse only after a successful handover, by unblocking, reserving and
        // spending it. If no ticket comes back, the amount stays in the inventory unblocked rather
        // than spent.
        if (executedSuccessfuly)
        {
            // The donated money leaves the purse.
            purse.UnblockResource(ResourceName.Money, amount);
            ResourceTicket ticket = purse.ReserveResource(ResourceName.Money, amount, AIAgent.AIAgentType);
            if (ticket != null)
            {
                purse.SpendResources(ticket);
            }
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
