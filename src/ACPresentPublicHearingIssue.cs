/*
 * Lets an NPC speak at a free speaking table during a public hearing, either with an ordinary
 * issue or, as an opposition leader, with a coup issue. The abstract base fixes a 15-minute base
 * time, accepts no targets itself and takes its target from the plan. Each subclass decides during
 * planning whether the NPC may speak, and what OnPresentIssue reports to its manager. Each one
 * waits the scaled time and calls OnPresentIssue only if it was not interrupted and its checks
 * still hold after the wait.
 */
using System.Collections;
using System.Collections.Generic;

public abstract class ACPresentPublicHearingIssue : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable =>
        true; // High priority state effect goal so should not be scaled.
    
    protected ACPresentPublicHearingIssue(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        weight = 5;
        // For example, with 60 ticks per minute this is 900 ticks before CalculateTargetTime
        // adjusts it.
        baseExecutionTime = WorldTime.ticksPerMinute * 15;
    }

    /// <summary>
    /// Called at the end of a successful run to hand the issue to the relevant manager.
    /// </summary>
    protected abstract void OnPresentIssue();

    protected override bool ValidateTargetable(IAITargetable targetable) => false;

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.AttendPublicHearing);
    }

    protected override List<IAITargetable>? TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // The target is whatever the planner stored for this step, which both subclasses set to
        // the speaking table.
        return GetValidTargetByPlannedTarget();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target) => null;
}

public class ACPresentPublicHearingAttenderIssue : ACPresentPublicHearingIssue
{
    public ACPresentPublicHearingAttenderIssue(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_presentPublicHearingIssue", true, true);
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        IAITargetable? freeSpeakingTable = PublicHearingManager.instance.GetFreeSpeakingTableForPublicHearingIssue(this.AIAgent);

        // A free table is not enough; the hearing manager must also allow this NPC to present.
        if (freeSpeakingTable != null
         && PublicHearingManager.instance.ValidateCanPresentIssue((this.AIAgent.AIAgentType as ActiveNPC)))
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions,
                node, weight, freeSpeakingTable);
        }

        return null;
    }

    protected override void OnPresentIssue()
    {
        PublicHearingManager.instance.PresentPublicHearingIssue((this.AIAgent.AIAgentType as ActiveNPC));
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Validity is checked both before and after the wait, because the hearing state can change
        // during it; failing either check ends the run as a failure.
        if (!PublicHearingManager.instance.ValidateCanPresentIssue((this.AIAgent.AIAgentType as ActiveNPC)))
        {
            executedSuccessfuly = false;
            yield break;
        }

        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, true, null, true);

        if (!PublicHearingManager.instance.ValidateCanPresentIssue((this.AIAgent.AIAgentType as ActiveNPC)))
        {
            executedSuccessfuly = false;
            yield break;
        }

        // If interrupted, executedSuccessfuly is not set here and the issue is not presented.
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;

            OnPresentIssue();
        }
    }
}

public class ACPresentPublicHearingCoupIssue : ACPresentPublicHearingIssue
{
    public ACPresentPublicHearingCoupIssue(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_presentPublicHearingCoupIssue", true, true);
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        IAITargetable? freeSpeakingTable = PublicHearingManager.instance.GetFreeSpeakingTableForPublicHearingIssue(this.AIAgent);
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;

        if (freeSpeakingTable != null
         && ReferenceEquals(OppositionManager.instance.GetOppositionLeaderForNPC(npc) ,npc))
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions,
                node, weight, freeSpeakingTable);
        }

        return null;
    }

    protected override void OnPresentIssue()
    {
        OppositionManager.instance.PresentPublicHearingCoupIssue((this.AIAgent.AIAgentType as ActiveNPC));
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, true, null,true);

        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        // Leadership is checked again after the wait, since it can change meanwhile; losing it, or
        // an interruption, leaves the result unset and skips the presentation.
        if (!executionInterrupted && ReferenceEquals(OppositionManager.instance.GetOppositionLeaderForNPC(npc), npc))
        {
            executedSuccessfuly = true;


            OnPresentIssue();
        }
    }
}
