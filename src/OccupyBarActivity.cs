/*
 * The base for activities where an NPC stands at a bar storage structure, with subclasses deciding
 * through ShouldStandInBar whether standing is worthwhile. Target selection does no search; it
 * reuses the consume target of this activity's step in the agent's plan. The bar is rejected when
 * another agent pursuing GOccupyBar reserves it. Execution occupies the bar and lowers Social each
 * frame. Standing ends on interruption, when ShouldStandInBar with refill ignored says no, or when
 * the computed time is exceeded.
 */
using System.Collections;
using System.Collections.Generic;

public abstract class OccupyBarActivity : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption =>
        AIActivity.ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    
    public OccupyBarActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent,
        sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_occupyBar", true);
        // The base standing time is 3600 seconds, one hour, before CalculateTargetTime adjusts it.
        baseExecutionTime = 60 * 60;
    }
    
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Handling) + " " +
               LocalizationManager.GetDisplayName(StructureName.Bar);
    }

    /// <summary>
    /// The execution loop passes ignoreRefill as true; planning and the start check use the default
    /// false.
    /// </summary>
    protected abstract bool ShouldStandInBar(BarStorageStructureBehavior currentBarStorage,
        ActiveOrganization activeOrganization, IAITargetable currentTarget, bool ignoreRefill = false);

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep currentAgentPlan = null;

        // The current step is checked first, then the queued plan steps in order.
        if (AIAgent.CAPlanStep.activity == this) {
            currentAgentPlan = AIAgent.CAPlanStep;
        }
        else {
            foreach (var planStep in AIAgent.CAPlan) {
                if (planStep.activity == this) {
                    currentAgentPlan = planStep;
                    break;
                }
            }
        }
        
        if (currentAgentPlan != null) {
            IAIResourceFlowTarget target = currentAgentPlan.consumeTarget;
            // Equals(null) also rejects a reference that is set but reports itself equal to null.
            if (target != null && !target.Equals(null)) {
                Structure barStructure = (Structure)target;
                BarStorageStructureBehavior barStorage = (BarStorageStructureBehavior) barStructure.GetStructureBehavior();
                // Only one agent at a time may hold a bar for the GOccupyBar goal; the agent
                // itself is skipped.
                foreach (AIAgent agent in barStructure.GetCurrentAndPlannedReservers()) {
                    if (agent != AIAgent && agent.currentGoal is GOccupyBar) {
                        // An other agent occupies the bar
                        return null;
                    }
                }

                if (!ShouldStandInBar(barStorage, (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization(), barStructure)) {
                    return null;
                }

                List<IAITargetable> result = new List<IAITargetable>();
                result.Add((IAITargetable) target);
                return result;
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization family = npc.GetActiveOrganization();

        BarStorageStructureBehavior bar = ((Structure) activityExecutionTarget).GetStructureBehavior() as BarStorageStructureBehavior;
        
        // The check is repeated at execution because conditions can change after planning; on
        // failure, the activity ends unsuccessful.
        if (!ShouldStandInBar(bar, family, activityExecutionTarget)) {
            executedSuccessfuly = false; // the agent does not do the activity correctly
            yield break;
        }
        if(activityExecutionTarget != null) {
            this.AIAgent.OccupyTargetable(activityExecutionTarget);
        }

        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Social, false);
        float toStand = CalculateTargetTime(baseExecutionTime);
        while (!executionInterrupted && ShouldStandInBar(bar, family, activityExecutionTarget, true)
                                     && timePassed <= toStand) {
            var delta = GameManager.instance.GetGameTimeSecondsDelta();
            // Per frame Social drops by delta / (restoreMinutes × ticksPerMinute), e.g. 30 and 60
            // with delta 1 give 1/1800.
            AIAgent.needs[Needs.AgentNeedName.Social].DecreaseNeed(delta/
                                                                   ((AIAgent.needs[Needs.AgentNeedName.Social].GetNeedDefinition() as Needs.SocialNeedNPCDefinition).socialNeedOccupyStoreRestore.durationMinutes * WorldTime.ticksPerMinute));
                
            yield return null;
        }

        ResetTimePassed();
        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Social, true);
        // Success is reported whichever loop condition ended the standing.
        executedSuccessfuly = true;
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
