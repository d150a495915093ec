/*
 * Lets an AI agent take the finished output from a wait-crafting structure of one StructureName.
 * The collected resource is the first production entry of the recipe. TryCalculateContext offers
 * the plain recipe transaction as soon as any target reports IsFinished. TryGetValidTargets lists
 * every finished crafter, nearest first. ExecuteActivitySteps stops the crafter, waits, then takes
 * the output and hands the recipe production to the agent.
 */
using System.Collections.Generic;
using System.Collections;
public class ACCollectForWaitCrafting : AIActivity
{
    private StructureName structureName;
    /// <summary>
    /// Display resource for the gerund, copied from the recipe's first production entry; a recipe
    /// with an empty production list would throw in the constructor.
    /// </summary>
    private ResourceName collectedResource;

    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public ACCollectForWaitCrafting(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ProductionRecipe recipe, NPCProfessionName requiredProfession, StructureName structureName)
        : base(aiAgent, sfxData, bonusEquipment, recipe.production[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        collectedResource = recipe.production[0].first.resourceName;

        ProcessRecipe(recipe);

        // Fixed planner cost for collecting one finished batch.
        weight = 2;

        this.requiredProfession = requiredProfession;
        // A profession is demanded only when one other than Undefined is passed in.
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;

        this.structureName = structureName;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(collectedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Matches on the structure asset name alone; the behaviour type is not checked here, while
        // later steps cast it to WaitCraftingBehavior.
        if (structure != null && structure.GetStructureAsset().structureName == structureName)
            return true;

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {

        if (activityTargets.Count == 0)
            return null;

        // Returns on the first finished crafter, so the edge never scales with how many crafters
        // are done.
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.WaitCraftingBehavior crafterBehaviour = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.WaitCraftingBehavior;

            // The edge carries the unmodified recipe transaction and weight; no specific target is
            // attached.
            if (crafterBehaviour.IsFinished())
                return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> availableTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.WaitCraftingBehavior crafterBehaviour = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.WaitCraftingBehavior;

            if (crafterBehaviour.IsFinished())
                availableTargets.Add(activityTargets[i]);
        }

        if (availableTargets.Count == 0)
            return null;

        return SortTargetsByDistance(availableTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.WaitCraftingBehavior crafterBehaviour = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.WaitCraftingBehavior;
        
        // A crafter that is not finished when the agent arrives fails the activity without any
        // wait.
        if (!crafterBehaviour.IsFinished())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Stop runs before the wait, so an interrupted wait still leaves the crafter stopped,
        // while Take is skipped.
        crafterBehaviour.Stop();

        // Uses baseExecutionTime directly, without CalculateTargetTime.
        yield return ExecuteForTime(baseExecutionTime, false);

        if (!executionInterrupted)
        {
            crafterBehaviour.Take();

            // Success is whatever ProcessProduction reports after Take has removed the output.
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
