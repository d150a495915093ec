/*
 * Lets the Executioner carry out an execution at a structure whose behavior is an
 * ExecutionDisplayBehavior. During planning it picks the nearest such display with a criminal
 * ready and calls CriminalityManager.OnExecutionStarting when the edge is created. At run time the
 * target is read back from the plan step, the agent moves onto that target, and after the fixed
 * base time it calls ExecuteCriminal on the display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPerformExecution : AIActivity
{
    /// <summary>
    /// The activity is marked as not scaled by difficulty.
    /// </summary>
    public override bool ActivityIsNotDifficultyScalable { get => true; }

    public ACPerformExecution(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
    {
        AddStateEffect("NPC_executeCriminal");
        weight = 5;
        // Execution runs for this base time, passed directly to ExecuteForTime without
        // CalculateTargetTime.
        baseExecutionTime = 1800f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return targetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.ExecutionDisplayBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;
        
        // Only an NPC whose important-person type is Executioner can plan this activity.
        if (representedActiveNPC.baseNPC.GetImportantPersonType() != ImportantPersonType.Executioner)
            return null;

        // Each target is cast without a check to a Structure with an ExecutionDisplayBehavior, so
        // activityTargets must hold only targets accepted by ValidateTargetable.
        foreach (IAITargetable target in SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid(), 0f))
        {
            if (((target as Structure).GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior).HasCriminalReadyForExecution())
            {
                // This notification fires while planning, when the edge is built, before any
                // execution starts.
                CriminalityManager.instance.OnExecutionStarting();
                return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, weight);
            }
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;
        // The plan step for this activity is looked up first as the current step, then through the
        // plan in order.
        if (AIAgent.CAPlanStep.activity == this)
            planStep = AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep activityPlanStep in AIAgent.CAPlan)
            {
                if (activityPlanStep.activity == this)
                {
                    planStep = activityPlanStep;
                    break;
                }
            }
        }
        if (planStep != null)
        {
            IAITargetable executionTarget = planStep.executionTarget;
            // The Equals(null) test catches targets that report themselves as null, as a destroyed
            // Unity object does, which the plain null test would miss.
            if (executionTarget != null && !executionTarget.Equals(null))
            {
                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(executionTarget);
                return targets;
            }
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.ExecutionDisplayBehavior exeuctionDisplay = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior;
        // The display is checked again at run time because its criminal may no longer be ready
        // since planning.
        if (executionInterrupted || !exeuctionDisplay.HasCriminalReadyForExecution())
        {
            executedSuccessfuly = false;
            ResetTimePassed();
            yield break;
        }

        //This activity is weird since the activityExecutionTarget should be the location of an execution display behavior, but the execution needs to occur in the execution display's center tile
        //This activity is not dependent on skills, so the NPC should be free to move to the exection display's center tile
        AIAgent.LeaveTargetable();
        // The agent leaves its current targetable and occupies the display target itself, so that
        // it stands on the tile where the execution happens.
        AIAgent.OccupyTargetable(activityExecutionTarget);

        yield return ExecuteForTime(baseExecutionTime);
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            exeuctionDisplay.ExecuteCriminal();
        }
        // The time counter is reset whether or not the run was interrupted.
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
