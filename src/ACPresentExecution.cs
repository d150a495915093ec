/*
 * Brings the demesne's execution representative or the executioner to the best public stage and
 * keeps them there while executions are still due that day. Planning checks the NPC's role and
 * that criminals remain. It also requires the stage's slot for that role to be free or already
 * held by this NPC, and names the stage as the edge's target. Target search later reads that stage
 * back from the agent's plan step. Execution occupies the stage and waits until no criminals
 * remain and a random extra delay after the last execution event has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPresentExecution : AIActivity
{
    public ACPresentExecution(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_holdExecution", true, true);
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure? structure = targetable as Structure;
        // ReferenceEquals bypasses any overloaded null comparison, so only a true null reference
        // is rejected here.
        return !ReferenceEquals(structure, null) && structure.GetStructureBehavior() is StructureBehavior.PublicStageBehavior;
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        bool isExecutionRepresentative = npc.IsDemesneExecutionReprasentative();
        bool isExecutioner = npc.baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner;

        if ((isExecutionRepresentative || isExecutioner) && CriminalityManager.instance.PossibleCriminalsLeftToBeExecutionTodayExist())
        {
            Structure? bestStage = CriminalityManager.instance.bestPublicStage;

            if (bestStage == null)
            {
                CriminalityManager.instance.OnNoPublicStage();

                return null;
            }

            StructureBehavior.PublicStageBehavior? publicStageBehavior = bestStage.GetStructureBehavior() as StructureBehavior.PublicStageBehavior;

            // Either role qualifies on its own: a representative needs the representative slot
            // empty or held by itself, and an executioner needs the same of the executioner slot.
            // An NPC holding both roles passes if either slot fits.
            if ((isExecutionRepresentative && (publicStageBehavior.GetDemesneRepresentative() == null || ReferenceEquals(publicStageBehavior.GetDemesneRepresentative(),npc))) ||
                (isExecutioner && (publicStageBehavior.GetExecutioner() == null || ReferenceEquals(publicStageBehavior.GetExecutioner(),npc))))
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions,
                   node, weight, publicStageBehavior.GetStructure());
            }
        }
        return null;
    }

    protected override List<IAITargetable>? TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep? planStep = null;
        // The current step is checked first; otherwise the first step in the plan that refers to
        // this activity is used.
        if (ReferenceEquals(this.AIAgent.CAPlanStep.activity, this))
            planStep = this.AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep candidateStep in this.AIAgent.CAPlan)
            {
                if (ReferenceEquals(candidateStep.activity, this))
                {
                    planStep = candidateStep;
                    break;
                }
            }
        }

        if (planStep != null)
        {
            IAITargetable target = planStep.executionTarget;

            // The Equals(null) check also drops targets that report equality with null, as
            // destroyed Unity objects do.
            if (target != null && !target.Equals(null))
            {
                List<IAITargetable> validTargets = new List<IAITargetable>();
                validTargets.Add(target);
                return validTargets;
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Releases whatever the agent occupied before, then takes the stage.
        this.AIAgent.LeaveTargetable();

        this.AIAgent.OccupyTargetable(activityExecutionTarget, false);

        Vector2Int minMaxExtraLeaveTimeMinutes = CriminalityManager.instance.criminalityData.minMaxExtraLeaveTimeMinutes;
        // Random.Range with int bounds excludes the upper bound: bounds of 5 and 10 minutes give 5
        // to 9 minutes, which are then scaled to ticks.
        int randomOffsetLeave = UnityEngine.Random.Range(minMaxExtraLeaveTimeMinutes.x, minMaxExtraLeaveTimeMinutes.y) * WorldTime.ticksPerMinute;


        // Waits frame by frame; leaving needs both no criminals left and the extra delay elapsed
        // since the last execution event, or else an interruption.
        while (!executionInterrupted &&
            (CriminalityManager.instance.PossibleCriminalsLeftToBeExecutionTodayExist() || CriminalityManager.instance.GetTimeSinceLastExecutionEventInSeconds(GameManager.instance.GetWorldTime()) < randomOffsetLeave))
        {
            yield return null;
        }

        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target) => null;
}
