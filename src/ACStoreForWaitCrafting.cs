/*
 * Carries the first cost resource of a production recipe into a wait-crafting structure of one
 * named kind, then starts that structure. Planning picks the first target in list order that is
 * neither full nor reserved. It builds an edge from the activity's transaction and the "NPC_Load"
 * state effect. Execution waits the timed duration and then inserts into the structure and starts
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Inventory;

public class ACStoreForWaitCrafting : AIActivity
{
    #region Properties
    public override bool ActivityIsNotDifficultyScalable
    {
        get { return true; }
    }

    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get { return ResourceConsumeOption.Condition; }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    #endregion Properties

    #region Private Variables
    private StructureName structureName;
    private ResourceName storedResource;
    #endregion Private Variables

    #region Constructors
    /// <summary>
    /// The recipe's first cost entry names both the base activity string and the stored resource
    /// shown in the gerund.
    /// </summary>
    public ACStoreForWaitCrafting(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ProductionRecipe recipe, ResourceName resourceToBeCrafted, NPCProfessionName requiredProfession, StructureName structureName)
        : base(aiAgent, sfxData, bonusEquipment, recipe.cost[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        ProcessRecipe(recipe);
        AddStateEffect("NPC_Load" + structureName, true, true);

        storedResource = recipe.cost[0].first.resourceName;

        // This fixed weight is the edge weight passed to every GOAPEdge this activity creates.
        weight = 2;
        this.requiredProfession = requiredProfession;
        // NPCProfessionName.Undefined means any agent may perform the activity.
        requiresProfession = (requiredProfession == NPCProfessionName.Undefined) ? false : true;
        this.structureName = structureName;
    }
    #endregion Constructors

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Storing) + " " + LocalizationManager.GetDisplayName(storedResource);
    }

    #region Context
    /// <summary>
    /// Matches on the structure asset's name, so only structures of the kind given to the
    /// constructor qualify.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;

        if (structure != null && structure.GetStructureAsset().structureName == structureName)
        {
            return true;
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Targets are checked in list order, not by distance, and the first one that is not full
        // and not reserved wins. Null means none is usable.
        for(int j = 0; j < this.activityTargets.Count; j++)
        {
            if (!((activityTargets[j] as Structure).GetStructureBehavior() as StructureBehavior.WaitCraftingBehavior).IsFull()
                && !activityTargets[j].IsOrHasPlannedReservers(this.AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, activityTargets[j]);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null rather than an empty list when no transaction is set.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (transaction != null)
        {
            return transaction.consumption;
        }
        return null;
    }

    /// <summary>
    /// Unlike planning, this ignores reservations; it keeps every non-full structure and sorts them
    /// nearest first.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {

        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            if (!((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.WaitCraftingBehavior).IsFull())
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(validTargets, this.AIAgent.posInGrid);
    }
    #endregion Context

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.WaitCraftingBehavior structureBehavior = structure.GetStructureBehavior() as StructureBehavior.WaitCraftingBehavior;

        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false);
        // Insert is called before Start, and both run only after an uninterrupted wait. An
        // interrupted run leaves the structure unchanged.
        if (!executionInterrupted)
        {
            structureBehavior.Insert();
            structureBehavior.Start();
            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
