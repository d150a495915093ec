/*
 * Defines a cooking activity in which an agent fills a cauldron with a core ingredient and cooks
 * it. Planning and target listing read allTargets rather than activityTargets, keep only cauldrons
 * in the Empty state, and return null when none remain. Execution caches the cauldron's behavior
 * and the NPC, then waits for the computed time. Checkpoints at 0.2 and 0.4 call FillCauldron and
 * then CookCauldron on the cached behavior, and Clear runs after the wait either way.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class ACUseCauldron : AIActivity
{
	public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
	public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

	private ResourceName content;
	private StructureBehavior.CauldronBehavior structureBehavior;
	private ActiveNPC npc;
	
	public ACUseCauldron(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName coreIngredient, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, coreIngredient.ToString(), Debuffs.ActivityLaborCategory.None)
	{
		// content holds the core ingredient, which names the activity, builds the gerund and is
		// what Fill receives. The recipe is processed separately.
		content = coreIngredient;
		ProcessRecipe(recipe);
		weight = 2;
        requiresProfession = false;

        // The checkpoints are listed in order, fill at 0.2 before cook at 0.4. Both use
        // structureBehavior, which ExecuteActivitySteps assigns before the wait begins.
        checkpoints = new List<Tuple<float, CheckpointAction>>
        {
            new(0.2f, FillCauldron),
            new(0.4f, CookCauldron)
        };
	}

	public override string GetActivityGerund()
	{
		return LocalizationManager.GetDisplayName(GenericActivityGerund.Cooking) + " " +
		       LocalizationManager.GetDisplayName(content);
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		bool valid = false;
		if(targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.Cauldron)
			valid = true;

		return valid;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		// allTargets is filtered here instead of activityTargets, and only cauldrons whose state
		// is Empty stay. For example, one Empty cauldron and one in any other state leave a single
		// candidate.
		var stash = allTargets;
		if (stash.Count == 0) return null;
		List<IAITargetable> cauldrons = new List<IAITargetable>();
		for (int i = 0; i < stash.Count; i++)
		{
			if (((StructureBehavior.CauldronBehavior)((Structure)stash[i]).GetStructureBehavior()).GetState() == StructureBehavior.CauldronState.Empty)
			{
				cauldrons.Add(stash[i]);
			}
		}

		if (cauldrons.Count == 0) return null;

		// The cost copy is adjusted by reference during the search and then placed in the edge.
		var transactionCost = DeepCopyConsumption();
		IAITargetable target = this.TryGetBestTargetByInventory(cauldrons, ref transactionCost, node, false);
		if (target == null) return null;
		return new GOAPPlanner.GOAPEdge(this, target, transactionCost, transaction.production, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
	    // This uses the same Empty-state filter as planning, but returns the candidates sorted by
	    // distance instead of choosing one by inventory.
	    var stash = allTargets;
		if (stash.Count == 0) return null;
	    List<IAITargetable> cauldrons = new List<IAITargetable>();
	    for (int i = 0; i < stash.Count; i++)
	    {
		    if (((StructureBehavior.CauldronBehavior)((Structure)stash[i]).GetStructureBehavior()).GetState() == StructureBehavior.CauldronState.Empty)
		    {
			    cauldrons.Add(stash[i]);
		    }
	    }

	    if (cauldrons.Count == 0) return null;
        return SortTargetsByDistance(cauldrons, AIAgent.posInGrid);
    }


	public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
	    structureBehavior = (StructureBehavior.CauldronBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();
		npc = (ActiveNPC)AIAgent.AIAgentType;
	    var executionTime = CalculateTargetTime(baseExecutionTime);
	    
	    yield return ExecuteForTime(executionTime, true);
		// Clear runs even after an interruption. Success is flagged without calling
		// ProcessProduction, and timePassed is left as it is.
		structureBehavior.Clear();
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }
    }

    public void FillCauldron()
    {
		// 只允许添加主要材料
	    structureBehavior.Fill(content);
    }

    public void CookCauldron()
    {
        // Invoked through the 0.4 checkpoint, after FillCauldron at 0.2.
        structureBehavior.Cook();
    }
}
