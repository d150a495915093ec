/*
 * Has an NPC pour a mashing tub's filled content into a barrel, satisfying the finish-brewing goal
 * for one final resource. Targets must be mashing tubs of the configured structure type. Planning
 * and target selection both keep only tubs that can be filled into a barrel, that hold the
 * configured filled content and that IsOrHasPlannedReservers does not flag for this agent.
 * Execution stores the tub in activeMashingTub and checks it again before and after the timed
 * wait. A checkpoint does a partial pour, and the fill is finished at the end.
 */
using System.Collections;
using System.Collections.Generic;

using StructureBehavior;
using static GOAPPlanner;

public class ACPourIntoMashingTubBarrel : AIActivity
{
    private StructureName structureName;
    private ResourceName filledContentResource;
    /// <summary>
    /// Assigned at the start of ExecuteActivitySteps and read by the PartialPour checkpoint; null
    /// until the activity first executes.
    /// </summary>
    private MashingTubBehavior activeMashingTub;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACPourIntoMashingTubBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, StructureName structureName, ResourceName filledContentResource, ResourceName finalResource, ActivityTransaction transaction, float baseExecutionTime, int weight, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(aiAgent, sfxData, bonusEquipment)
    {
        // finalResource only shapes the state-effect key and is not stored.
        AddStateEffect("NPC_finishBrewing" + finalResource.ToString(), true, true);
        // A null transaction is replaced by an empty one, so transaction.consumption can be read
        // later without null checks.
        if (transaction == null)
        {
            transaction = new ActivityTransaction(null, null);
        }
        this.transaction = transaction;
        ProcessTransaction(transaction);
        this.weight = weight;

        this.requiredProfession = requiredProfession;
        // An Undefined profession means the activity requires none.
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        this.baseExecutionTime = baseExecutionTime;
        this.filledContentResource = filledContentResource;
        this.structureName = structureName;

        // PartialPour is registered with 0.5 and depends on activeMashingTub, which is assigned
        // only once execution begins.
        checkpoints = new List<Tuple<float, CheckpointAction>>();
        checkpoints.Add(new Tuple<float, CheckpointAction>(0.5f, PartialPour));
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool selected = false;
        // Both the structure name and the behavior type must match, so other structures with a
        // MashingTubBehavior, or same-named structures without one, are ignored.
        if (targetable is Structure s && s.GetStructureAsset().structureName == structureName && s.GetStructureBehavior() is MashingTubBehavior)
        {
            selected = true;
        }

        return selected;
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> selecteds = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            MashingTubBehavior mtb = (activityTargets[i] as Structure).GetStructureBehavior() as MashingTubBehavior;
            if (mtb.CanBeFilledIntoBarrel() && mtb.HasFilledContent(filledContentResource) && !(activityTargets[i].IsOrHasPlannedReservers(AIAgent)))
            {
                selecteds.Add(activityTargets[i]);
            }
        }

        if (selecteds.Count == 0)
        {
            return null;
        }

        var sortedTargets = AIActivity.SortTargetsByDistance(selecteds, AIAgent.GetPosInGrid());
        // The nearest qualifying tub is attached to the edge along with the transaction's
        // consumption and production.
        return new GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, sortedTargets[0], null, null);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> selecteds = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            MashingTubBehavior mtb = (activityTargets[i] as Structure).GetStructureBehavior() as MashingTubBehavior;
            if (mtb.CanBeFilledIntoBarrel() && mtb.HasFilledContent(filledContentResource) && !(activityTargets[i].IsOrHasPlannedReservers(AIAgent)))
            {
                selecteds.Add(activityTargets[i]);
            }
        }
        if (selecteds.Count == 0)
        {
            return null;
        }
        return AIActivity.SortTargetsByDistance(selecteds, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure target = activityExecutionTarget as Structure;
        activeMashingTub = target.GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
        // This brewing structure may have been different from calculated
        if (!activeMashingTub.CanBeFilledIntoBarrel() || !activeMashingTub.HasFilledContent(filledContentResource))
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Apply time 
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);

        // Refresh the check to see if the descendant options have been met
        if (!activeMashingTub.CanBeFilledIntoBarrel() || !activeMashingTub.HasFilledContent(filledContentResource))
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            activeMashingTub.FinishFillIntoBarrel();
        }
    }

    /// <summary>
    /// The tub's access points are reserved while pouring.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    /// <summary>
    /// Never null, because the constructor always sets a transaction.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    private void PartialPour()
    {
        activeMashingTub.PartialPourIntoBarrel();
    }
}
