/*
 * A sleep variant for an NPC who already occupies a hospital bed. The planner edge requires the
 * occupied targetable to be a Structure with bed behaviour inside a zone with hospital behaviour.
 * That bed is passed as the edge's non-consumption execution target, and TryGetValidTargets takes
 * it from the planned target. The weight is 4.
 */
using System.Collections.Generic;

public class ACNPCSleepInHospitalBed : ACNPCSleep
{
    public ACNPCSleepInHospitalBed(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(
        aiAgent, sfxData, bonusEquipment, "")
    {
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        _ = AIAgent.AIAgentType;
        var targetable = AIAgent.occupiedTargetable as Structure;
        if (targetable == null) {
            return null;
        }

        if (targetable.GetStructureBehavior() is not StructureBehavior.BedBehavior) {
            return null;
        }

        // A structure without an owning zone yields null here, which fails the pattern and gives
        // no edge.
        if (targetable.GetOwningZone()?.GetZoneBehaviour() is not ZoneBehaviors.HospitalBehavior) {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.statePreconditions, weight: weight, nonConsumptionExecutionTarget: targetable);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        return GetValidTargetByPlannedTarget();
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // This overrides the base rule, so even location targets reserve nothing here.
        return false;
    }
}
