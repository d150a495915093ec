/*
 * Plans and carries out resupplying a mineshaft from the organization's shared inventory. The
 * recipe given to the constructor fills the consumption transaction. TryCalculateContext works out
 * how many recipe units the free stock allows, picks the nearest mineshaft that needs supplies,
 * and builds an edge consuming that many units. During execution the shaft is checked before and
 * after the timed wait, and Resupply gets the number of units the current plan step actually
 * consumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACSupplyMineshaft : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACSupplyMineshaft(AIAgent aiAgent,
        ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipments,
        ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        // Sets the NPC_supplyMineshaft state as this activity's effect before the recipe is
        // processed.
        AddStateEffect("NPC_supplyMineshaft", true, true);
        ProcessRecipe(recipe);

        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Accepts only structures whose behaviour is a MineshaftBehavior, which the casts further
        // down depend on.
        return structure != null && structure.GetStructureBehavior() is StructureBehavior.MineshaftBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Starts at int.MaxValue so the first recipe input sets the limit; with no inputs it stays
        // there, and only the shaft's required supplies cap the amount.
        int maxAmountForTransactions = int.MaxValue;

        IInventoryView view = AIAgent.AIAgentType.GetActiveOrganization().GetOrganizationInanimateCollection(supplementGuestInventory: true).GetInventory();

        foreach (var resourceTransaction in transaction.consumption)
        {
            int supply = view.GetFreeResourceAmount(resourceTransaction.first);
            // Whole recipe units each input allows, e.g. 7 free wood at 2 per unit gives 3, and
            // with 5 stone at 1 per unit the minimum stays 3.
            int amountFromSupply = supply / resourceTransaction.second;

            maxAmountForTransactions = Mathf.Min(maxAmountForTransactions, amountFromSupply);
        }

        // Any input short of one full unit makes the minimum 0 and ends planning here.
        if (maxAmountForTransactions == 0)
        {
            return null;
        }

        Vector3Int pos = AIAgent.GetPosInGrid();

        IAITargetable bestTarget = null;

        int bestDistance = int.MaxValue;

        foreach (var target in activityTargets)
        {
            StructureBehavior.MineshaftBehavior shaft = ((target as Structure).GetStructureBehavior() as StructureBehavior.MineshaftBehavior);
            // Skips shafts for which IsOrHasPlannedReservers holds for this agent and shafts that
            // currently need no supplies.
            if (target.IsOrHasPlannedReservers(AIAgent) || !shaft.RequiresSupplies())
            {
                continue;
            }

            // Squared grid distance is enough for comparing; on a tie the shaft found first is
            // kept.
            int distance = (pos - target.GetPosInGrid()).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestTarget = target;
            }
        }

        if (bestTarget != null)
        {
            StructureBehavior.MineshaftBehavior shaft = ((bestTarget as Structure).GetStructureBehavior() as StructureBehavior.MineshaftBehavior);

            // Plans no more units than the shaft asks for and no more than the stock allows.
            int maxAmount = Mathf.Min(maxAmountForTransactions, shaft.GetRequiredSupplies());

            List<ResourceCostTuple> transactions = new List<ResourceCostTuple>();

            foreach (var resourceTransaction in transaction.consumption)
            {
                // Scales each recipe input by the unit count, so 2 per unit at 3 units consumes 6.
                transactions.Add(new ResourceCostTuple(resourceTransaction.first, resourceTransaction.second * maxAmount));
            }

            // The chosen shaft is passed as the edge's target, and no production list is given.
            return new GOAPPlanner.GOAPEdge(this, AIAgent, transactions, null, stateEffects, statePreconditions, node, weight, bestTarget);
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Targets come from the plan's chosen target rather than from a search here.
        return GetValidTargetByPlannedTarget();
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.MineshaftBehavior shaft = ((structure.GetStructureBehavior()) as StructureBehavior.MineshaftBehavior);

        // The shaft may have been resupplied since planning; in that case the step fails without
        // spending time.
        if (!shaft.RequiresSupplies())
        {
            executedSuccessfuly = false;
            yield break;
        }

        float waitTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(waitTime);

        // Checked again because the need can be met while the agent is working.
        if (!shaft.RequiresSupplies())
        {
            executedSuccessfuly = false;
            yield break;
        }

        var firstTransaction = transaction.consumption[0];
        AIAgent.CAPlanStep.consumption.TryGetValue(firstTransaction.first, out int usedAmount);

        // Recovers the unit count from the first input: 6 consumed at 2 per unit gives 3, and a
        // missing entry reads as 0.
        int multiply = usedAmount / firstTransaction.second;

        shaft.Resupply(multiply);
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> resources = new List<ResourceCostTuple>();
        // The cost is whatever the current plan step consumes, not recomputed from the target.
        foreach(var kvp in AIAgent.CAPlanStep.consumption)
        {
            resources.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }
        return resources;
    }
}
