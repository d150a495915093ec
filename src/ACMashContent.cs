/*
 * Plans and runs mashing of a filled tub, configured per instance by structure name, the content
 * that must be present, and the final resource named in its state effect. Planning and target
 * selection use the same filter: the tub can be mashed, holds the configured content, and is not
 * reported by IsOrHasPlannedReservers for this agent. Execution re-checks the tub before and after
 * the wait. The agent occupies the tub for the duration and leaves it on each exit path after
 * occupying it.
 */
using System.Collections;
using System.Collections.Generic;

public class ACMashContent : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// Set once in the constructor; these two values decide which structures and which filled
    /// content this instance works with.
    /// </summary>
    private StructureName structureName;
    private ResourceName filledContentResource;

    public ACMashContent(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, StructureName structureName, ResourceName contentResource, ResourceName finalResource, int weight, NPCProfessionName requiredProfession = NPCProfessionName.Undefined)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The state effect key is built from the final resource name, so each final resource
        // yields a distinct effect such as NPC_finishBrewing followed by that enum name.
        AddStateEffect("NPC_finishBrewing" + finalResource.ToString(), true);
        this.weight = weight;
        this.requiredProfession = requiredProfession;
        // A profession is demanded only when one other than Undefined is passed, which the default
        // argument leaves unset.
        this.requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        filledContentResource = contentResource;
        this.structureName = structureName;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isValid = false;
        Structure structure = targetable as Structure;
        // Both the asset name and the behavior type must match, so a structure with the right name
        // but another behavior is rejected.
        if (structure != null && structure.GetStructureAsset().structureName == this.structureName && structure.GetStructureBehavior() is StructureBehavior.MashingTubBehavior)
        {
            isValid = true;
        }
        return isValid;
    }

    /// <summary>
    /// Unlike the tanning activities, this returns an edge that carries a concrete target: the
    /// nearest tub passing the filter. It returns null when no tub passes.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (this.activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            StructureBehavior.MashingTubBehavior structureBehavior = ((Structure)this.activityTargets[i]).GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
            if (structureBehavior.CanBeMashed() && structureBehavior.HasFilledContent(filledContentResource) && activityTargets[i].IsOrHasPlannedReservers(AIAgent) == false)
            {
                validTargets.Add(this.activityTargets[i]);
            }
        }
        if (validTargets.Count == 0)
        {
            return null;
        }
        var sortedTargets = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, sortedTargets[0]);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (this.activityTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            var mtb = ((Structure)this.activityTargets[i]).GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
            if (mtb.CanBeMashed() && mtb.HasFilledContent(filledContentResource) && activityTargets[i].IsOrHasPlannedReservers(AIAgent) == false)
            {
                validTargets.Add(this.activityTargets[i]);
            }
        }
        if (validTargets.Count == 0)
        {
            return null;
        }
        // Same filter as planning, returned as a distance-ordered list, or null when empty.
        return SortTargetsByDistance(validTargets, this.AIAgent.posInGrid, 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure structure = (Structure)this.activityExecutionTarget;
        var mtb = structure.GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
        // The tub may have changed since planning; failing here returns before the agent occupies
        // anything.
        if(mtb.CanBeMashed() == false || mtb.HasFilledContent(filledContentResource) == false)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Any targetable the agent already occupies is released before it takes this tub.
        if(this.AIAgent.IsOccupyingTargetable())
        {
            this.AIAgent.LeaveTargetable();
        }

        this.AIAgent.OccupyTargetable(structure);
        float time = this.CalculateTargetTime(this.baseExecutionTime);
        yield return this.ExecuteForTime(time);
        // This re-check runs before the interruption check, so a tub whose state changed during
        // the wait reports failure even on an interrupted run.
        if(mtb.CanBeMashed() == false || mtb.HasFilledContent(filledContentResource) == false)
        {
            executedSuccessfuly = false;
            this.AIAgent.LeaveTargetable();
            yield break;
        }

        if (!this.executionInterrupted)
        {
            // Success comes from MashContent itself rather than being assumed.
            this.executedSuccessfuly = mtb.MashContent();
        }
        this.AIAgent.LeaveTargetable();
        yield break;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Returns null for every target: mashing declares no resource cost, matching the null
        // resources on its planning edge.
        return null;
    }
}
