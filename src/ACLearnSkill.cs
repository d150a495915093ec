/*
 * Base activity for an NPC that learns a skill over time, leaving target validation and planning
 * to subclasses. The transaction given at construction is processed up front, while reserved
 * resources are charged only when learning completes. Progress is kept on the NPC as a fraction of
 * the total time, so an interrupted session resumes where it stopped. The total shrinks by whole
 * library-open periods when the clergy family's libraries hold enough manuscripts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debuffs;

public abstract class ACLearnSkill : AIActivity
{
    public Skills.SkillName skillName;
    private bool fakeConsumption;
    protected bool useBookVisual;

    public ACLearnSkill(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, Skills.SkillName skillName, float baseExecutionTime, int weight, ActivityTransaction transaction, bool fakeConsumption = false, bool useBookVisual = false, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(agent, sfxData, bonusEquipment, skillName.ToString())
    {
        // Each skill produces its own state effect name.
        AddStateEffect("NPC_learnSkill" + skillName.ToString(), true);
        this.transaction = transaction;
        ProcessTransaction(transaction);
        // A profession is required only when one other than Undefined is passed.
        this.requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        this.requiredProfession = requiredProfession;

        this.baseExecutionTime = baseExecutionTime;
        this.weight = weight;
        this.skillName = skillName;
        this.fakeConsumption = fakeConsumption;
        this.useBookVisual = useBookVisual;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Learning) + " " + LocalizationManager.GetDisplayName(skillName);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = null;
        // Looks up the plan step for this activity, first the current step and then the rest of
        // the plan, and reuses the target already chosen for it.
        if (AIAgent.CAPlanStep.activity == this)
        {
            step = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep curStep in AIAgent.CAPlan)
            {
                if (curStep.activity == this)
                {
                    step = curStep;
                    break;
                }
            }
        }

        if (step != null)
        {
            IAITargetable executionTarget = step.executionTarget;
            // The extra Equals(null) check also rejects an object that reports itself equal to
            // null, such as a destroyed Unity object.
            if (executionTarget != null && !executionTarget.Equals(null))
            {
                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(executionTarget);
                return targets;
            }
        }

        return null;
    }

    public static int GetDayReductionByLibrarySize() 
    {
        List<Zone> ownedZones = ClergyManager.instance.GetActiveClergyFamily().GetOwnedZones();
        int manuscriptCount = 0;

        foreach (Zone zone in ownedZones) 
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.LibraryBehavior) 
            {
                // Only free manuscripts in zones with library behavior are counted.
                manuscriptCount += zone.GetInventory().GetFreeResourceAmount(ResourceName.Manuscript);
            }
        }

        int bonusDayReduction = 0;
        // The higher threshold is checked first: with thresholds of 10 and 30, 25 manuscripts give
        // a reduction of 1 and 30 or more give 2.
        if (manuscriptCount >= ClergyManager.instance.clergyData.secondBonusManuscriptAmount)
        {
            bonusDayReduction = 2;
        }
        else if (manuscriptCount >= ClergyManager.instance.clergyData.firstBonusManuscriptAmount)
        {
            bonusDayReduction = 1;
        }

        return bonusDayReduction;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        int bonusDayReduction = GetDayReductionByLibrarySize();
        int libraryDuration = ClergyManager.instance.GetLibraryOpenedHours();

        // Each reduction step removes one full library-open period in seconds: a base of 331200
        // with reduction 1 and 8 open hours gives 331200 - 28800 = 302400.
        targetTime = baseExecutionTime - bonusDayReduction * libraryDuration * 60f * 60f;

        WorldNPC agent = ((ActiveNPC)AIAgent.AIAgentType).worldNPC;
        if (timePassed <= 0)
        {
            // Resumes from stored progress: a stored fraction of 0.5 starts timePassed halfway
            // through targetTime.
            timePassed = agent.GetSkillProgressValue(skillName) * targetTime;
        }

        StructureBehavior.InteractiveStructureBehavior interactiveBehavior = null;
        if (activityExecutionTarget is Structure structure && structure.GetStructureBehavior() is StructureBehavior.InteractiveStructureBehavior)
        {
            interactiveBehavior = (StructureBehavior.InteractiveStructureBehavior)structure.GetStructureBehavior();
            interactiveBehavior.ToggleActiveState(true);
        }

        if (useBookVisual)
        {
            ((ActiveNPC)AIAgent.AIAgentType).ToggleReadingBook(true);
        }

        yield return ExecuteForTime(targetTime);

        if (useBookVisual)
        {
            ((ActiveNPC)AIAgent.AIAgentType).ToggleReadingBook(false);
        }

        if (!executionInterrupted)
        {
            // Process this only at the end for the consumed resources to be usable by more agents
            Dictionary<ResourceName, int> reservedResources = AIAgent.GetReservedResources();
            if (reservedResources.Count > 0)
            {
                // Success depends on processing the reserved resources; the skill is granted
                // afterwards either way.
                executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);
            }
            else
            {
                executedSuccessfuly = true;
            }

            agent.AddSkill(skillName);
            AIAgent.ResetGoalAndActivities();
        }
        else 
        {
            float actualProgress = agent.GetSkillProgressValue(skillName);
            float currProgress = timePassed / targetTime;
            // Stored progress only grows: with 0.6 of the time passed and 0.4 stored, 0.2 is
            // added, and a smaller fraction is ignored.
            if (currProgress >= actualProgress) 
            {
                agent.AddSkillProgressValue(skillName, currProgress - actualProgress);
            }
        }

        if (interactiveBehavior != null)
        {
            // The structure's active state is switched off on both the completed and the
            // interrupted path.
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

        if (transaction.consumption == null || transaction.consumption.Count == 0)
        {
            return null;
        }

        return transaction.consumption;
    }
}
