/*
 * Cooperative activity for an NPC couple who share a double bed. CanHaveSex decides eligibility
 * and gates planning in both roles, the partner search, the target list and execution. The only
 * target is the shared bed's structure; execution occupies it, waits until the partner runs the
 * same activity, performs the timed act, then adjusts needs. For player-owned family businesses or
 * ruling couples, it may also start a pregnancy or an adoption with a chance from
 * GetPregnancyChance. A failed roll raises the couple's attempt counter, which raises later
 * chances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACNPCHaveSex : AICooperativeActivity
{
    public ACNPCHaveSex(AIAgent aiAgent, ActivitySFXData sfxData,  List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_IJustHadSex", true, true);
        weight = 4;
        requiresProfession = false;

        // This base still passes through CalculateTargetTime at execution.
        baseExecutionTime = 3600.0f; // 60 minutes
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.HavingSex);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false; // this is not used, the partner is the npc's own partner (CanHaveSex)
    }

    /// <summary>
    /// Requires both NPCs to share one double bed, both to be rulers or workers, and a squared grid
    /// distance of at most 400 (20 cells): offset (12,16,0) gives 400 and passes, (15,15,0) gives
    /// 450 and fails.
    /// </summary>
    private bool CanHaveSex(ActiveNPC npc)
    {
        ActiveNPC partner = npc.GetPartner()?.activeNPC;

        if (npc.HasBed() && npc.GetBed().IsDoubleBed() &&
            partner != null && npc.GetBed() == partner.GetBed() &&
            npc.baseNPC.IsRulerOrWorker() && partner.baseNPC.IsRulerOrWorker())
        {
            return (npc.GetPartner().activeNPC.GetPosInGrid() - npc.GetPosInGrid()).sqrMagnitude <= 400;
        }
        return false;
    }
    /// <summary>
    /// The partner's agent must accept the cooperation for the node's goal; it is then set on the
    /// edge as the cooperative partner.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        if (CanHaveSex(npc))
        {
            float priority;
            if (npc.GetPartner().activeNPC.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent))
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, npc.GetPartner().activeNPC.AIAgent, null, null, null);
        }
        return null;
    }

    /// <summary>
    /// Unlike the initiator side, no priority test is made, but the cooperator must still meet
    /// CanHaveSex.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

        if (CanHaveSex(npc))
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // No additional resource required
        return null;
    }

    /// <summary>
    /// Leaves null and 0 unless the couple qualifies and the partner accepts the current goal.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        finalAgent = null;
        finalPriority = 0;

        float priority;
        if (CanHaveSex(npc) && npc.GetPartner().activeNPC.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out priority, AIAgent))
        {
            finalAgent = npc.GetPartner().activeNPC.AIAgent;
            finalPriority = priority;
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

        if (!CanHaveSex(npc))
            return null;

        List<IAITargetable> targets = new List<IAITargetable>();
        // The shared bed's structure is the only target.
        targets.Add(npc.GetBed().GetStructure());
        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

        // Checked again at execution, since the pair may no longer qualify or the bed may differ
        // from the planned target.
        if (!CanHaveSex(npc) || npc.GetBed()?.GetStructure() != activityExecutionTarget)
        {
            executedSuccessfuly = false;
            yield break;
        }

        targetTime = CalculateTargetTime(baseExecutionTime);
        if( activityExecutionTarget is Structure)
            AIAgent.OccupyTargetable(activityExecutionTarget, true);

        // wait until the partner arrives or the execution is interrupted
        partnerArrived = false;
        // The partner counts as arrived only while executing an activity with the same full name;
        // the loop waits one frame per pass.
        while (executionInterrupted == false)
        {
            if (AIAgent.reservedPartner != null)
                if(AIAgent.reservedPartner.IsExecutingActivity() && AIAgent.reservedPartner.GetCurrentActivityFullName().Equals(GetActivityFullName()))
                {
                    partnerArrived = true;
                    break;
                }
            yield return 0;
            }

        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            // Failure also sets targetTime to -1.
            targetTime = -1;
            yield break;
        }

        ActiveNPC partner = (ActiveNPC)AIAgent.reservedPartner.AIAgentType;
        Gender partnerGender = partner.baseNPC.gender;

        // Turned off for the act; the re-enable at the end runs on every path after this line.
        AIAgent.ToggleNeed(Needs.AgentNeedName.Procreate, false);
        yield return ExecuteForTimeWithPartner(true);
        
        if (!executionInterrupted)
            executedSuccessfuly = true;

        // Procreate
        if (executedSuccessfuly)
        {
            AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0);
            AIAgent.DecreaseNeed(Needs.AgentNeedName.SelfExpression, 0.1f);
            AIAgent.DecreaseNeed(Needs.AgentNeedName.Social, 0.5f);

            // children only for player family businesses or ruling members
            if ((npc.GetActiveOrganization().IsControlledOrOwnedByPlayer() && npc.GetActiveOrganization()?.organizationType == OrganizationType.FamilyBusiness) ||
                 (npc.IsRulingMember() && partner.IsRulingMember()))
            {
                int numOfChildren = 0;
                // Counts only children that still have an active NPC; the count feeds the chance
                // calculation.
                foreach (BaseNPC child in npc.baseNPC.children)
                {
                    if (child.HasActiveNPC())
                        numOfChildren += 1;
                }

                PersonalRelationship partnerRelationship = npc.baseNPC.personalRelationships.GetDictionary()[partner.baseNPC];
                // Only the female's run of a female–male pair rolls for pregnancy, and only if she
                // is not already pregnant.
                if (npc.baseNPC.gender == Gender.Female && partnerGender == Gender.Male)
                {
                    // active npc is a female, try roll a chance to get pregnant
                    if (!npc.isPregnant)
                    {                        
                        if (MathUtils.RollChance(GetPregnancyChance(partnerRelationship.pregnancyAttemptsCounter, numOfChildren)))
                        {
                            npc.isPregnant = true;
                            // Days of pregnancy in hours plus a random offset of about half a day:
                            // with an integer 24 hours per day and 5 days, 120 plus a value from
                            // -12 to 11 gives 108 to 131 hours.
                            npc.hoursTillBirth = (uint)((WorldTime.hoursInDay * NPCManager.instance.npcData.pregnancyDaysLength) + UnityEngine.Random.Range(-WorldTime.hoursInDay / 2, WorldTime.hoursInDay / 2));
                            npc.nextChildFather = partner.baseNPC;
                            NotificationManager.instance.TriggerNotification(NotificationName.VillagerPregnant, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { npc });
                        }
                        else
                            partnerRelationship.pregnancyAttemptsCounter++;
                    }
                }
                else if (npc.baseNPC.gender == partnerGender && AIAgent.CAPlanStep.cooperativePartner != null && !npc.isAdopting && !partner.isAdopting)
                {
                    // if they are of the same sex, try roll a chance to adopt
                    if (MathUtils.RollChance(GetPregnancyChance(partnerRelationship.pregnancyAttemptsCounter, numOfChildren)))
                    {
                        npc.isAdopting = true;
                        npc.hoursTillAdoption = (uint)((WorldTime.hoursInDay * NPCManager.instance.npcData.adoptionDaysLength) + UnityEngine.Random.Range(-WorldTime.hoursInDay / 2, WorldTime.hoursInDay / 2));
                        NotificationManager.instance.TriggerNotification(NotificationName.AdoptionRequested, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { npc });
                    }
                    else
                        partnerRelationship.pregnancyAttemptsCounter++;
                }
            }
        }
        
        ResetTimePassed();
        AIAgent.ToggleNeed(Needs.AgentNeedName.Procreate, true);
    }

    /// <summary>
    /// The result is the base pregnancyChance times a factor times the difficulty multiplier. With
    /// a base of 0.25, no children and no attempts, the factor is 2, giving 0.5. After 6 attempts
    /// it adds 0.1 × (6 − 4) for 2.2, giving 0.55. At or above lifetimeKids the factor is
    /// 1/(surplus + 2): 1/2 at the limit and 1/3 one child over.
    /// </summary>
    private float GetPregnancyChance(int pregnancyAttemptsSoFar, int aliveChildren)
    {
       float pregnancyChance = 1;
        if (aliveChildren < NPCManager.instance.npcData.lifetimeKids)
        {
            // the fewer alive kids the active npc has, the higher the chance, up to 2* of the base chance
            pregnancyChance = 1.0f + (1 - aliveChildren / NPCManager.instance.npcData.lifetimeKids);
            // The reciprocal of the base chance is the number of tries expected to be needed: 0.25
            // gives 4.
            float triesChencePortion = 1.0f / NPCManager.instance.npcData.pregnancyChance;

            // failing to have a child chance increases by +10% for each try above the pregnancyChance threshold.
            if (pregnancyAttemptsSoFar > triesChencePortion)
            {
                pregnancyChance += 0.1f * (pregnancyAttemptsSoFar - triesChencePortion);
            }
        }
        else
            pregnancyChance = 1.0f / (aliveChildren - NPCManager.instance.npcData.lifetimeKids + 2);

        ActiveNPC myNPC = AIAgent.AIAgentType as ActiveNPC;
        // The EssenceOfLife debuff adds 0.2 to the factor for each NPC of the couple who has it.
        if (myNPC.GetAgentDebuffModule().HasDebuff(Debuffs.AgentDebuffType.EssenceOfLife))
            pregnancyChance += 0.2f;
        // Reads the partner through GetPartner, not through the reserved cooperation partner.
        if (myNPC.GetPartner().activeNPC.GetAgentDebuffModule().HasDebuff(Debuffs.AgentDebuffType.EssenceOfLife))
            pregnancyChance += 0.2f;

        return NPCManager.instance.npcData.pregnancyChance * pregnancyChance * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.PregnancyRate);
    }

    /// <summary>
    /// This activity reserves no access points on its target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
