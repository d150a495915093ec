/*
 * An NPC learns a skill by sitting on a chair that is not a prison chair, and progress is kept
 * between sessions. Planning offers the activity only while the NPC lacks the skill, and it binds
 * the nearest chair not reserved by another agent. Target lists leave out chairs whose cell
 * already holds an agent. Execution takes the chair, shortens the base time by library size and
 * opened library hours, and starts the timer from the stored progress. A full run grants the
 * skill, and an interrupted run saves the fraction it reached.
 */
using System.Collections;
using System.Collections.Generic;

public class ACLearnSkillWithChair : ACLearnSkill
{
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return AIActivity.ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACLearnSkillWithChair(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, Skills.SkillName skillName, float baseExecutionTime, int weight, ActivityTransaction transaction, bool fakeConsumption = false, bool useBookVisual = false, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) 
        : base(agent, sfxData, bonusEquipment, skillName, baseExecutionTime, weight, transaction, fakeConsumption, useBookVisual, requiredProfession)
    { }

    /// <summary>
    /// Accepts a targetable only when it is a Structure whose behavior is a ChairBehavior not meant
    /// for prisons; every other targetable is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if(targetable is Structure structure)
            if(structure.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior)
                return chairBehavior.IsForPrison() == false;

        return false;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // With no candidate chairs this returns null, not an empty list.
        if(activityTargets.Count == 0)
            return null;

        List<IAITargetable> targets = new();

        foreach(var target in activityTargets)
        {
            // Chairs whose grid cell already holds an agent are skipped, so an NPC is not sent to
            // a seat someone is using.
            if(WorldManager.instance.IsAgentAtGridPos(target.GetPosInGrid()) == false)
                targets.Add(target);
        }

        return SortTargetsByDistance(targets, AIAgent.GetPosInGrid());
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        // An NPC that already has the skill gets no edge, so the planner never picks this activity
        // for it.
        if(activeNPC.worldNPC.HasSkill(skillName))
            return null;

        var targets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());

        foreach(var target in targets)
        {
            // Targets are checked nearest first, and the first chair not reserved by anyone but
            // this agent becomes the edge's target.
            if(target.IsOrHasPlannedReservers(AIAgent) == false)
                return new(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, target);
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // If an agent reached the chair after planning, the coroutine ends at once without setting
        // success.
        if(WorldManager.instance.IsAgentAtGridPos(activityExecutionTarget.GetPosInGrid()))
            yield break;

        if(AIAgent.IsOccupyingTargetable())
            AIAgent.LeaveTargetable();

        if(activityExecutionTarget is Structure)
            AIAgent.OccupyTargetable(activityExecutionTarget);

        int timeReductionDays = GetDayReductionByLibrarySize();
        int openedLibraries = ClergyManager.instance.GetLibraryOpenedHours();
        // For example, a reduction of 2 with 3 opened hours gives 2 * 3 * 3600 = 21600, which is
        // taken from baseExecutionTime.
        float timeReduction = timeReductionDays * openedLibraries * 60f * 60f;
        targetTime = baseExecutionTime - timeReduction;

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        // On a fresh start, stored progress seeds the timer: progress 0.25 with targetTime 1000
        // sets timePassed to 250.
        if(timePassed <= 0)
            timePassed = activeNPC.worldNPC.GetSkillProgressValue(skillName) * targetTime;

        if(useBookVisual)
            activeNPC.ToggleReadingBook(true);

        yield return ExecuteForTime(targetTime);

        if(useBookVisual)
            activeNPC.ToggleReadingBook(false);

        if(executionInterrupted == false)
        {
            var reservedResources = AIAgent.GetReservedResources();
            // With nothing reserved there is no transaction to process, so the run counts as a
            // success.
            if(reservedResources.Count > 0)
                executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);
            else
                executedSuccessfuly = true;

            activeNPC.worldNPC.AddSkill(skillName);
            AIAgent.ResetGoalAndActivities();
        }
        else
        {
            float currentProgress = activeNPC.worldNPC.GetSkillProgressValue(skillName);
            // Progress only grows: timePassed 600 of targetTime 1000 gives 0.6, and against a
            // stored 0.25 it adds 0.35, while a lower value adds nothing.
            float brokenProgress = timePassed / targetTime;

            if(brokenProgress > currentProgress)
            {
                activeNPC.worldNPC.AddSkillProgressValue(skillName, brokenProgress - currentProgress);
                // If the added progress completed the skill, the interrupted run still counts as a
                // success.
                if(activeNPC.worldNPC.HasSkill(skillName))
                    executedSuccessfuly = true;
            }
        }
        // Clearing timePassed lets the next session seed it again from the stored progress.
        ResetTimePassed();
    }
}
