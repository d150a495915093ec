/*
 * A Mining NPC mines at a mineshaft structure until stopped. Planning walks mineshafts
 * nearest-first and takes the first one the agent can reserve and mine from. Under the prioritized
 * goal, that shaft must also be prioritized. Execution occupies the shaft and adds mining progress
 * each frame, scaled by the Mining level and the time factor. This continues until interrupted or
 * until the shaft can no longer be mined. Labor debuffs and experience then follow from the time
 * spent. baseExecutionTime is 0 because the loop, not a fixed wait, decides the duration.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACMineFromMineshaft : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACMineFromMineshaft(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_mineFromMineshaft", true);
        weight = 5;
        requiredProfession = NPCProfessionName.Mining;
        requiresProfession = true;
        baseExecutionTime = 0;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure target = targetable as Structure;
        return (target != null && target.GetStructureBehavior() is StructureBehavior.MineshaftBehavior);
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Mining);
    }

    /// <summary>
    /// Returns true if the agent is already among the current or planned reservers. Otherwise it
    /// returns true only when a slot is free. Example: with a maximum of 2 and two other reservers,
    /// it returns false.
    /// </summary>
    private bool CanPlanToReserve(Structure structure)
    {
        List<AIAgent> actualAndPlannedReservers = structure.GetCurrentAndPlannedReservers();
        foreach (AIAgent agent in actualAndPlannedReservers) {
            if (agent == AIAgent) {
                return true; // Can count itself
            }
        }

        return actualAndPlannedReservers.Count < structure.GetMaxReservers();
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        bool needsPrioritizedMineshaft = node.GetGoal() is GMineFromMineshaftPrioritized;
        
        // Because the list is sorted first, the first match is the nearest usable shaft. The edge
        // names that structure.
        List<IAITargetable> sortedTargets = SortTargetsByDistance(activityTargets, this.AIAgent.GetPosInGrid());
        foreach (IAITargetable target in sortedTargets)
        {
            Structure structure = target as Structure;
            StructureBehavior.MineshaftBehavior mineshaftBehavior = structure.GetStructureBehavior() as StructureBehavior.MineshaftBehavior;
            if (CanPlanToReserve(structure) && mineshaftBehavior.CanMineFromMineshaft())
            {
                if (needsPrioritizedMineshaft == false || mineshaftBehavior.IsPrioritized() == true) {
                    return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, structure);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike planning, this does not check reservations. It checks only that the shaft is minable
    /// and meets the priority requirement.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        bool needsPrioritizedMineshaft = AIAgent.currentGoal is GMineFromMineshaftPrioritized;
        List<IAITargetable> unsortedValidTargets = new List<IAITargetable>();
        foreach (IAITargetable target in activityTargets)
        {
            Structure structure = target as Structure;
            StructureBehavior.MineshaftBehavior mineshaftBehavior = structure.GetStructureBehavior() as StructureBehavior.MineshaftBehavior;
            if (mineshaftBehavior.CanMineFromMineshaft())
            {
                if (needsPrioritizedMineshaft == false || mineshaftBehavior.IsPrioritized() == true) {
                    unsortedValidTargets.Add(target);
                }
            }
        }

        return SortTargetsByDistance(unsortedValidTargets, this.AIAgent.GetPosInGrid());
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.MineshaftBehavior mineshaft = structure.GetStructureBehavior() as StructureBehavior.MineshaftBehavior;

        // If the mineshaft cannot be mined from, skip mining
        if (mineshaft.CanMineFromMineshaft() == false) {
            executedSuccessfuly = true;
            yield break;
        }

        AIAgent.OccupyTargetable(activityExecutionTarget, true);

        ActiveNPC activeNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        int miningProfLvl = activeNPC.professions[NPCProfessionName.Mining].GetProfessionLvl();
        float salvageAmount = MineActivity.GetSalvageAmountByMiningProfessionLevel(miningProfLvl);

        // A base time of 1 gives the time factor, whose inverse is the speed multiplier applied
        // to each frame's progress.
        float targetSpeedMultiplier = 1.0f / CalculateTargetTime(1.0f);

        while (!(executionInterrupted) && mineshaft.CanMineFromMineshaft())
        {
            float deltaTime = GameManager.instance.GetGameTimeSecondsDelta();
            timePassed += deltaTime;
            float amount = deltaTime * salvageAmount * targetSpeedMultiplier;
            mineshaft.ApplyMiningProgress(AIAgent, amount);
            yield return null; // Yield each frame
        }

        // Debuffs and experience use the accumulated time even when the loop ended by
        // interruption. Success is set only without interruption.
        Debuffs.DebuffManager.instance.TryApplyLaborDebuffs(AIAgent, timePassed, activityLaborCategory);
        TryGainExperience(timePassed);
        if (IsExecutionInterrupted() == false)
        {
            executedSuccessfuly = true;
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
