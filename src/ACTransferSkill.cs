	/*
	 * Base for cooperative skill transfer between a learner and a teacher found among the clergy
	 * family's Librarians. Both sides wait for each other, then compute a target time shortened by
	 * library opened hours. Elapsed time is seeded from the learner's stored progress: each agent
	 * reads its own progress if it lacks the skill, or its partner's if it already has it. A full
	 * uninterrupted run grants the skill and resets the learner's goals. An interrupted run saves
	 * partial progress instead. An interactive structure target is switched on for the learner for
	 * the duration.
	 */
	using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACTransferSkill : AICooperativeActivity
{
    public Skills.SkillName skillName;
    /// <summary>
    /// When true, GetExecutionCost returns null so the plan step's consumption is not charged.
    /// </summary>
    bool fakeConsumption;
    public ACTransferSkill(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, Skills.SkillName skillName, float baseExecutionTime, int weight, ActivityTransaction transaction, bool fakeConsumption = false, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(agent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_transferSkill" + skillName.ToString(), true);
        this.transaction = transaction;
        ProcessTransaction(transaction);
        // A profession requirement applies only when a profession other than Undefined is given.
        this.requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        this.requiredProfession = requiredProfession;
        this.baseExecutionTime = baseExecutionTime;
        this.weight = weight;
        this.skillName = skillName;
        this.fakeConsumption = fakeConsumption;
    }

    public override string GetActivityGerund()
    {
        // A step with no cooperative partner reads as Teaching; a partnered step, or no current
        // step, reads as Learning.
        if(this.AIAgent.CAPlanStep != null && this.AIAgent.CAPlanStep.cooperativePartner == null)
        {
            return LocalizationManager.GetDisplayName(GenericActivityGerund.Teaching) + " " + LocalizationManager.GetDisplayName(skillName);
        }
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Learning) + " " + LocalizationManager.GetDisplayName(skillName);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0.0f;
        // Takes the first Librarians member that passes the cooperative priority test for the
        // current goal; outputs stay null and 0 otherwise.
        IEnumerable<ActiveNPC> suitableMembers = ClergyManager.instance.GetActiveClergyFamily().GetActiveMembersInAllWorkGroupsWithName(WorkGroupName.Librarians);
        foreach (ActiveNPC member in suitableMembers)
        {
            float priorityScore;
            if (member.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out priorityScore, this.AIAgent))
            {
                finalPriority = priorityScore;
                finalAgent = member.AIAgent;
                break;
            }
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // Resolves the target from this agent's step, else from the partner's current or planned
        // step with the same full activity name; null if none is found.
        IAITargetable target = this.AIAgent.CAPlanStep.executionTarget;
        if (target == null)
        {
            if (this.AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
            {
                target = this.AIAgent.reservedByPartner.CAPlanStep.executionTarget;
            }
            else
            {
                foreach (var step in this.AIAgent.reservedByPartner.CAPlan)
                {
                    if (step.activity.GetActivityFullName().Equals(GetActivityFullName()))
                    {
                        target = step.executionTarget;
                        break;
                    }
                }
            }
        }

        if (target == null)
        {
            return null;
        }

        return new List<IAITargetable>() { target };
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return WaitForPartner();
        if (!partnerArrived || this.AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        int dayReduction = ACLearnSkill.GetDayReductionByLibrarySize();
        int librarySize = ClergyManager.instance.GetLibraryOpenedHours();
        // For example, a base of 100000 s with dayReduction 2 and librarySize 3 gives 100000 -
        // 2*3*3600 = 78400 s.
        targetTime = baseExecutionTime - dayReduction * librarySize * 60f * 60f;

        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        if (!npc.worldNPC.HasSkill(skillName))
        {
            // Seeds elapsed time only when none has accumulated yet. Stored progress of 0.25
            // against 78400 s starts at 19600 s.
            if(timePassed <= 0f)
            {
                timePassed = npc.worldNPC.GetSkillProgressValue(skillName) * targetTime;
            }
        }
        else
        {
            if (timePassed <= 0f)
            {
                ActiveNPC partner = this.AIAgent.reservedPartner.AIAgentType as ActiveNPC;
                timePassed = partner.worldNPC.GetSkillProgressValue(skillName) * targetTime;
            }
        }

        StructureBehavior.InteractiveStructureBehavior interactiveBehavior = null;
        Structure structure = activityExecutionTarget as Structure;
        if (structure != null)
        {
            // Only the learner, who lacks the skill, switches the interactive structure on.
            if (structure.GetStructureBehavior() is StructureBehavior.InteractiveStructureBehavior && !npc.worldNPC.HasSkill(skillName))
            {
                interactiveBehavior = (StructureBehavior.InteractiveStructureBehavior)structure.GetStructureBehavior();
                interactiveBehavior.ToggleActiveState(true);
            }
        }
        yield return ExecuteForTimeWithPartner();

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        if (executedSuccessfuly)
        {
            // Only the partnered side lacking the skill gains it, then drops its current goal and
            // activities.
            if (this.AIAgent.CAPlanStep.cooperativePartner != null && !npc.worldNPC.HasSkill(skillName))
            {
                npc.worldNPC.AddSkill(skillName);
                this.AIAgent.ResetGoalAndActivities();
            }
        }
        else
        {
            if (!npc.worldNPC.HasSkill(skillName))
            {
                // Progress only moves forward: the difference brings stored progress up to
                // timePassed / targetTime. Stored 0.2 against a ratio of 0.5 adds 0.3. If that
                // completes the skill, the run counts as successful.
                float currentProgressValue = npc.worldNPC.GetSkillProgressValue(skillName);
                float additionalProgressValue = timePassed / targetTime;
                if(additionalProgressValue > currentProgressValue)
                {
                    npc.worldNPC.AddSkillProgressValue(skillName, additionalProgressValue - currentProgressValue);
                    if (npc.worldNPC.HasSkill(skillName))
                    {
                        executedSuccessfuly = true;
                    }
                }

            }
        }

        // The structure is switched off on every path that switched it on, since the early exit
        // happens before activation.
        if (interactiveBehavior != null)
        {
            interactiveBehavior.ToggleActiveState(false);
        }
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (fakeConsumption)
        {
            return null;
        }
        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        // Each consumption entry of the current step becomes a cost tuple; an empty result returns
        // null.
        foreach (var item in this.AIAgent.CAPlanStep.consumption)
        {
            consumption.Add(new ResourceCostTuple(item.Key, item.Value));
        }
        if(consumption.Count == 0)
        {
            return null;
        }
        return consumption;
    }
}
