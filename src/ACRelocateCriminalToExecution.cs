using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has the agent generally move a prisoner that is scheduled for execution from a jail bench to the nearest execution target.
/// Hands the criminal over to the executioner, who can handle the rest.
/// </summary>
public class ACRelocateCriminalToExecution : AIActivity
{
    /// <summary>
    /// The execution time is not scaled by difficulty, and failing this activity carries no
    /// penalty.
    /// </summary>
    public override bool ActivityIsNotDifficultyScalable { get => true; }
    public override bool ActivityIsPenalisable { get => false; }

    public ACRelocateCriminalToExecution(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        // This effect and precondition match those of ACGetRelocatedCriminalToExecution, so the
        // guard's plan and the prisoner's plan chain to the same state.
        AddStateEffect("NPC_relocatedCriminalToExecution", true, true);
        AddStatePrecondition("NPC_criminalPickedUpForExecution", true);
        weight = 4;
        baseExecutionTime = 900.0f;
    }

    /// <summary>
    /// Only structures whose behaviour is an execution display count as targets. Any other
    /// structure, and null, is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isValid = false;
        Structure structureTargetable = targetable as Structure;
        if (structureTargetable != null)
        {
            if (structureTargetable.GetStructureBehavior() is StructureBehavior.ExecutionDisplayBehavior)
            {
                isValid = true;
            }
        }
        return isValid;
    }

    /// <summary>
    /// Whether the display can still be leashed.
    /// We do not care whether it is too close to the stage as we are walking the giant distance and will
    /// nonetheless have to be initiated by the executioner.
    /// We also do not need to check for others occupying the display as we reserve the display.
    /// </summary>
    public static bool IsValidExecutingDisplay(IAITargetable targetable, AIAgent aiAgent, ActiveNPC criminal)
    {
        // The display must have nothing hanging and must hold either no criminal or this same
        // criminal. This makes a second call for the prisoner already placed there still pass.
        bool isValid = true;
        StructureBehavior.ExecutionDisplayBehavior display = (targetable as Structure).GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior;
        // The cast of targetable to Structure is not checked, so callers must pass execution
        // displays only.
        if (display.HasHangingNPCs() || (display.HasCriminal() && display.GetCriminal() != criminal))
        {
            isValid = false;
        }
        
        // Another agent that is reserving the display for the same goal, either in planning or
        // while running it, blocks it for everyone else. The calling agent is skipped so that its
        // own reservation does not count against it.
        foreach (AIAgent other in targetable.GetCurrentAndPlannedReservers())
        {
            if (other != aiAgent)
            {
                if ((other.planningGoal != null && other.planningGoal.goal is GRelocateCriminalToExecution)
                    || other.currentGoal is GRelocateCriminalToExecution)
                {
                    isValid = false;
                    break;
                }
            }
        }

        return isValid;
    }

    /// <summary>
    /// This activity calculates whether a valid leashable display is around. If multiple displays are next to a best stage location, the closest one is picked.
    /// On success, the corresponding display is chosen as the only blackboard entry.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Both guards and prisoners plan this path, so the partner check further down decides
        // which prisoner the display is tested against.
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        if (!GRelocateCriminalToExecution.CanLeashCriminal(npc) || activityTargets.Count == 0)
        {
            return null;
        }
        Structure bestStage = CriminalityManager.instance.bestPublicStage;
        if (bestStage == null)
        {
            return null;
        }

        // If no agent has reserved this action, we can't be sure that there is a partner to deliver the criminal to
        if (AIAgent.reservedByPartner == null)
        {
            return null;
        }

        List<Structure> allowedNearbyDisplaysOfStagePos = CriminalityManager.instance.GetAllowedNearbyDisplaysOfStagePos(bestStage.GetPosInGrid());

        // Displays are sorted by their distance from the stage, not from the agent, so the first
        // valid one is the one closest to the stage.
        List<IAITargetable> sortedDisplays = AIActivity.SortTargetsByDistance(new List<IAITargetable>(allowedNearbyDisplaysOfStagePos), bestStage.GetPosInGrid(), 0.0f);

        foreach (IAITargetable targetable in sortedDisplays)
        {
            if (IsValidExecutingDisplay(targetable, AIAgent, AIAgent.reservedByPartner.AIAgentType as ActiveNPC))
            {
                // The chosen display goes into the edge as its only target.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, targetable);
            }
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // A reserved partner is needed here because the criminal comes from the execution-time
        // partner. TryCalculateContext checks reservedByPartner instead.
        if (AIAgent.reservedPartner == null || activityTargets.Count == 0)
        {
            return null;
        }

        ActiveNPC criminal = AIAgent.reservedPartner.AIAgentType as ActiveNPC;
        if (!criminal.IsInJail() || !criminal.IsScheduledForExecutionToday())
        {
            return null;
        }

        Structure bestStage = CriminalityManager.instance.bestPublicStage;
        if (bestStage == null)
        {
            return null;
        }

        List<Structure> allowedNearbyDisplaysOfStagePos = CriminalityManager.instance.GetAllowedNearbyDisplaysOfStagePos(bestStage.GetPosInGrid());

        List<IAITargetable> sortedDisplays = SortTargetsByDistance(new List<IAITargetable>(allowedNearbyDisplaysOfStagePos), bestStage.GetPosInGrid(), 0.0f);

        IAITargetable bestTargetable = null;
        foreach (IAITargetable targetable in sortedDisplays)
        {
            // The same selection as in planning is run again, because displays may have been
            // filled or reserved since the plan was made.
            if (IsValidExecutingDisplay(targetable, AIAgent, criminal))
            {
                bestTargetable = targetable;
                break;
            }
        }
        if (bestTargetable == null)
        {
            return null;
        }

        List<IAITargetable> validTargetables = new List<IAITargetable>();
        validTargetables.Add(bestTargetable);

        return validTargetables;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC criminal = AIAgent.reservedPartner.AIAgentType as ActiveNPC;

        // Not valid if the prisoner is no longer in jail or not scheduled for execution today -> abort execution
        if (!criminal.IsInJail() || !criminal.IsScheduledForExecutionToday())
        {
            executedSuccessfuly = false;
            yield break;
        }

        executedSuccessfuly = true;

        // The criminal must leave its current seat before occupying the display, or it would hold
        // both spots at once.
        if (criminal.AIAgent.occupiedTargetable != null)
        {
            criminal.AIAgent.LeaveTargetable();
        }
        // The criminal is teleported to the guard's cell and then placed on the display. There is
        // no walking step for the prisoner.
        criminal.AIAgent.SetPositionByGrid(AIAgent.GetPosInGrid());
        criminal.AIAgent.OccupyTargetable(activityExecutionTarget);

        // Relocating the criminal is instantenous, but for the executioner to know: he is currently relocating someone
        AIAgent.LeaveTargetable();
        AIAgent.OccupyTargetable(activityExecutionTarget);

        float activityExecutionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(activityExecutionTime, false);
        if (!executionInterrupted)
        {
            ((activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior).MarkCriminalReadyToBeExecuted();
        }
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
