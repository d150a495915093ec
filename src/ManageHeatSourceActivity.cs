/*
 * Shared base for the activities that turn fireplaces on and off. It sets the common decoy effect,
 * default weight and execution time, and restricts targets to fireplaces in zones owned by the
 * agent's active organization. Subclasses use it to skip heat sources that another agent already
 * manages. Once planned, the activity targets only the execution target stored on its own plan
 * step.
 */
using System.Collections.Generic;

public abstract class ManageHeatSourceActivity : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// Used by subclasses as the search radius when planning for the night-time goal.
    /// </summary>
    protected int nightTimeRadiusSearch = 10;

    public ManageHeatSourceActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, string nameSuffix) : 
        base(aiAgent, sfxData, bonusEquipments, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_managedHeatSource", true, isDecoy: true);
        weight = 4;
        baseExecutionTime = 500;
    }

    // Can't have 2 NPCs managing the same heat source
    protected bool HasReserverForGoal(IAITargetable target)
    {
        // Counts both current and planned reservers. Any heat-managing activity by a different
        // agent blocks the target, while the agent's own reservation does not.
        foreach (var reserver in target.GetCurrentAndPlannedReserversWithActivity())      
            if (reserver.activity is ManageHeatSourceActivity && reserver.agent != AIAgent)
                return true;

        return false;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.FireplaceBehavior)
        {
            ActiveOrganization activeOrg = AIAgent.AIAgentType.GetActiveOrganization();
            Zone zone = structure.GetOwningZone();

            if (zone != null && zone.GetZoneOwner() == activeOrg)
                return true;
        }

        return false;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = null;
        // The current step is checked first, then the first matching step in the plan.
        if (AIAgent.CAPlanStep.activity == this)
        {
            step = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (var planStep in AIAgent.CAPlan)
                if (planStep.activity == this)
                {
                    step = planStep; break;
                }
        }

        if (step != null) 
        {
            IAITargetable target = step.executionTarget;

            // Rejects both a null reference and a target whose Equals(null) returns true.
            if (target != null && !target.Equals(null))
            {
                List<IAITargetable> targetList = new List<IAITargetable>();
                targetList.Add(target);

                return targetList;
            }
        }

        return null;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) { return false; }
}
