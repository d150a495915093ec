/*
 * Plans and runs rope making at a rope walk. The MakeRope recipe supplies the consumption and
 * production, and the Ropemaking profession is required. Planning picks a target through
 * TryGetBestTargetByInventory, working on a copy of the consumption list. Execution stores the
 * rope walk's behavior in a field so the two checkpoint callbacks can reach it mid-run. When the
 * wait completes, the rope walk is cleared and the recipe production is delivered.
 */
using System.Collections;
using System.Collections.Generic;

public class ACMakeRope : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    /// <summary>
    /// Inputs come from another target, not from the agent, while the finished rope goes to the
    /// agent.
    /// </summary>
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// Both fields are null until ExecuteActivitySteps assigns them. The checkpoint callbacks below
    /// use ropeBehavior, so they rely on execution having started.
    /// </summary>
    private StructureBehavior.RopeWalkBehavior ropeBehavior = null;
    private ActiveNPC npc = null;

    public ACMakeRope(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["MakeRope"]);
        this.weight = 2;
        this.requiredProfession = NPCProfessionName.Ropemaking;
        this.requiresProfession = true;
        // Registers PutOnRope at fraction .25 and FinishSettingUp at .5, in that order, with the
        // base activity's checkpoint list.
        this.checkpoints = new List<Tuple<float, CheckpointAction>>
        {
            new Tuple<float, CheckpointAction>(.25f, PutOnRope),
            new Tuple<float, CheckpointAction>(.5f, FinishSettingUp)
        };
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(ResourceName.Rope);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.RopeWalk)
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

        // A deep copy is passed by ref, so TryGetBestTargetByInventory can adjust it without
        // touching transaction.consumption, which GetExecutionCost returns. The copy, as left
        // after that call, becomes the edge's consumption.
        var consumption = DeepCopyConsumption();
        var target = TryGetBestTargetByInventory(this.activityTargets, ref consumption, node, false);
        if (target == null) return null;
        return new GOAPPlanner.GOAPEdge(this, target, consumption, transaction.production, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    /// <summary>
    /// Offers every rope walk, nearest first, with no check of its current state.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        
        return SortTargetsByDistance(activityTargets, this.AIAgent.posInGrid, 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        npc = (ActiveNPC)AIAgent.AIAgentType;
        ropeBehavior = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.RopeWalkBehavior;

        var executionTime = CalculateTargetTime(baseExecutionTime);
        // Unlike the tanning activities, this wait is started with only a true flag, the form used
        // here alongside the checkpoint list.
        yield return ExecuteForTime(executionTime, true);
        if (!executionInterrupted)
        {
            // The rope walk is cleared before production is processed. The run counts as
            // successful only if ProcessProduction reports success.
            ropeBehavior.Clear();
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
        }
        yield break;
    }

    /// <summary>
    /// Checkpoint callback; it dereferences ropeBehavior, which ExecuteActivitySteps sets before
    /// the wait begins.
    /// </summary>
    public void PutOnRope()
    {
        ropeBehavior.PutOnRope();
    }

    public void FinishSettingUp()
    {
        ropeBehavior.FinishSettingUp();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
