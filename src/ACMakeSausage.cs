/*
 * Makes sausage at a butcher's table that has no carcass on it, with its transaction loaded from
 * the MakeSausage production recipe. Planning collects free, unreserved tables and lets
 * TryGetBestTargetByInventory choose where the inputs come from, adjusting a copy of the
 * consumption. Execution checks that the table is still empty, waits and gives the recipe
 * production to the agent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACMakeSausage : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get { return ResourceFlowTargetType.Agent; }
    }

    /// <summary>
    /// Output goes to the agent while inputs are drawn from another target, the one chosen by
    /// inventory during planning.
    /// </summary>
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get { return ResourceFlowTargetType.Other; }
    }

    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get { return ResourceConsumeOption.Condition; }
    }

    public ACMakeSausage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The methods below read transaction.consumption and transaction.production after this
        // recipe is loaded.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["MakeSausage"]);
        weight = 2;
        requiredProfession = NPCProfessionName.Butchering;
        requiresProfession = true;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(ResourceName.Sausage);
    }


    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.ButchersTable)
        {
            return true;
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;
        List<IAITargetable> butcheries = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            // A table holding a carcass is skipped, as is one for which
            // IsOrHasPlannedReservers(AIAgent) is true.
            if (!(structure.GetStructureBehavior() as StructureBehavior.ButchersTableBehavior).HasCarcass() && !structure.IsOrHasPlannedReservers(AIAgent))
            {
                butcheries.Add(activityTargets[i]);
            }
        }
        if (butcheries.Count == 0)
        {
            return null;
        }
        // A list of new tuples is passed by ref, so whatever TryGetBestTargetByInventory does to
        // it leaves transaction.consumption as it was.
        var consumption = new List<ResourceCostTuple>();
        foreach(var consume in transaction.consumption)
        {
            consumption.Add(new ResourceCostTuple(consume.first, consume.second));
        }

        // The inventory target is chosen from the free tables collected above.
        IAITargetable targetable = TryGetBestTargetByInventory(butcheries, ref consumption, node);
        if (targetable != null)
        {
            // Here the chosen targetable takes the place where the other activities pass the
            // agent, and the edge uses the adjusted consumption copy.
            return new GOAPPlanner.GOAPEdge(this, targetable, consumption, transaction.production, stateEffects, statePreconditions, node,  weight, null, null, null, null);
        }
        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Execution cost is the recipe's own consumption, not the planning copy.
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        var targetsWithoutCarcass = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = activityTargets[i] as Structure;
            if (!(structure.GetStructureBehavior() as StructureBehavior.ButchersTableBehavior).HasCarcass())
            {
                targetsWithoutCarcass.Add(activityTargets[i]);
            }
        }

        return SortTargetsByDistance(targetsWithoutCarcass, AIAgent.posInGrid, 0f);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.ButchersTableBehavior butchersTable = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.ButchersTableBehavior;
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;
        // Fails if a carcass was placed on the table since planning.
        if (butchersTable.HasCarcass())
        {
            this.executedSuccessfuly = false;
            yield break;
        }
        else
        {
            float time = CalculateTargetTime(baseExecutionTime);
            yield return ExecuteForTime(time, false);

            if (!executionInterrupted)
            {
                // Success follows whether the agent could take in the recipe's production.
                this.executedSuccessfuly = this.AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            }
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }


}
