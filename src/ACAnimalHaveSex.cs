/*
 * Cooperative mating activity for two animals of opposite gender. As initiator, the planner takes
 * the first adult target whose Procreate need has reached its threshold and whose agent accepts
 * the cooperation; as cooperator, an edge is always built. FindPartnerAsInitiator applies the same
 * filter but keeps the nearest match. Execution waits for the partner, turns the pair, runs the
 * timed act with the Procreate need switched off, then on success clears that need and may
 * fertilize the female. The need is switched back on at the end of every run that reaches the
 * timed step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACAnimalHaveSex : AICooperativeActivity
{
    /// <summary>
    /// Sets the planner state effect and weight 4, needs no profession, and uses a base time of 120
    /// that CalculateTargetTime scales at execution.
    /// </summary>
    public ACAnimalHaveSex(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("Animal_IJustHadSex", true, true);
        weight = 4;
        requiresProfession = false;

        baseExecutionTime = 120f;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.HavingSex);
    }

    /// <summary>
    /// Only an ActiveAnimal whose gender differs from this animal's counts as a target; a
    /// non-animal targetable or a same-gender animal is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Gender myGender = (AIAgent.AIAgentType as ActiveAnimal).baseAnimal.gender;

        ActiveAnimal animal = targetable as ActiveAnimal;
        if (animal != null && animal.baseAnimal.gender != myGender)
            return true;

        return false;
    }

    /// <summary>
    /// Returns null when there are no targets or none qualifies. The partner is the first
    /// qualifying target in list order, not the nearest, and its agent goes into the edge as the
    /// cooperative partner.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        ActiveAnimal myActiveAnimal = (ActiveAnimal)AIAgent.AIAgentType;
        ActiveAnimal partner = null;
        bool validPartnerFound = false;

        // The loop breaks on the first match so partner holds that animal; if no target matches,
        // partner holds the last one checked, and validPartnerFound keeps it from being used.
        for(int i =0; i<activityTargets.Count;i++)
        {
            partner = (ActiveAnimal)activityTargets[i];
            float priority;
            if (partner.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult &&
                   partner.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() >= GAnimalProcreate.GetProcreationNeedThreshold(partner.AIAgent)
                && partner.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, AIAgent))
            {
                validPartnerFound = true;
                break;
            }
        }

        if (!validPartnerFound)
            return null;

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, partner.AIAgent, null, null, null);
    }

    /// <summary>
    /// The cooperator side runs no checks; whether this animal qualifies was already decided by the
    /// initiator's filter.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // No additional resource required
        return null;
    }

    /// <summary>
    /// Picks the nearest target that is adult, past its Procreate threshold and accepts the
    /// cooperation for the current goal; leaves null and 0 when none does.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        Vector3Int myPos = (AIAgent.AIAgentType as ActiveAnimal).GetPosInGrid();
        finalPriority = 0;
        finalAgent = null;
        int shortestDistance = Int32.MaxValue;
        for (int i = 0; i < activityTargets.Count; i++)
        {
            ActiveAnimal animal = (ActiveAnimal)activityTargets[i];
            if (animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult &&
                   animal.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() >= GAnimalProcreate.GetProcreationNeedThreshold(animal.AIAgent))
            {
                // Squared grid distance keeps the same order as true distance without a square
                // root. Because the test is strict, ties keep the earlier target: offsets (3,4,0)
                // and (5,0,0) both give 25, so the first one stays.
                int dist = (myPos - animal.GetPosInGrid()).sqrMagnitude;
                float priority;
                if (animal.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out priority, AIAgent)
                    && dist < shortestDistance)
                {
                    finalAgent = animal.AIAgent;
                    shortestDistance = dist;
                    finalPriority = priority;
                }
            }
        }
    }

    /// <summary>
    /// Gives the targetables at a shared location, nearest to this animal first: the partner's
    /// current target cell when the partner already runs this activity, otherwise the reserved
    /// partner's own cell.
    /// </summary>
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveAnimal myActiveAnimal = (ActiveAnimal)AIAgent.AIAgentType;
        Vector3Int targetPosInGrid;

        // Use partners target if this agent was chosen as a partner.
        if (PartnerHasTargetOfSameActivity())
        {
            targetPosInGrid = AIAgent.reservedByPartner.GetCurrentActivityTarget().GetPosInGrid();
            List<IAITargetable> targetables = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(targetPosInGrid);

            // With nothing at the partner's target cell there is no place to meet, so null is
            // returned.
            if (targetables.Count == 0)
                return null;

            return SortTargetsByDistance(targetables, myActiveAnimal.GetPosInGrid());
        }

        // Use the partner's location if an other agent was chosen as a partner
        targetPosInGrid = AIAgent.reservedPartner.GetPosInGrid();
        return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(targetPosInGrid), myActiveAnimal.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Computed once, before the wait, so the timed step below uses the same duration however
        // long the partner takes.
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();

        ActiveAnimal animalUs = (ActiveAnimal)AIAgent.AIAgentType;
        // Fails without running the act if the partner never arrived, the reservation was cleared,
        // or the activity was interrupted while waiting.
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Male and female pass their own and the partner's positions in opposite order, so the two
        // animals take complementary poses.
        if (animalUs.baseAnimal.gender == Gender.Male)
        {
            animalUs.RotateToPositionIdle(animalUs.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
        }
        else
        {
            animalUs.RotateToPositionIdle(AIAgent.reservedPartner.GetPosInGrid(), new List<Vector3Int>() { animalUs.GetPosInGrid() });
        }

        // Captured before the timed step so the fertilization below refers to the agent present at
        // this point.
        AIAgent partner = AIAgent.reservedPartner;
        // Switched off for the act and switched back on at the end; no early exit remains after
        // this line, so the need is always restored.
        AIAgent.ToggleNeed(Needs.AgentNeedName.Procreate, false);
        yield return ExecuteForTimeWithPartner(true);

        if (!executionInterrupted)
            executedSuccessfuly = true;

        // Procreate
        if (executedSuccessfuly)
        {
            AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0);
            // Only the female can be fertilized. With an integer maximum, Range excludes it, so a
            // pregnancyMaxRoll of 4 gives values 0–3 and a one-in-four chance of hitting 0.
            if (animalUs.baseAnimal.gender == Gender.Female &&
                UnityEngine.Random.Range(0, animalUs.GetAnimalAsset().pregnancyMaxRoll) == 0 && partner != null)
            {
                ActiveAnimal secondAnimal = (ActiveAnimal)partner.AIAgentType;
                animalUs.isFertalized = true;
                // The +1 makes the upper bound reachable for integer ranges: bounds 10 and 12 give
                // 10, 11 or 12 hours.
                animalUs.hoursTillBirth = (uint)UnityEngine.Random.Range(animalUs.animalAsset.minMaxHoursToGiveBirth.x, animalUs.animalAsset.minMaxHoursToGiveBirth.y + 1);
                animalUs.lastFather = secondAnimal.baseAnimal;

                 // The tutorial tip fires only for animals whose organization the player owns or
                 // controls.
                 WorldOrganization worldOrga = animalUs.GetWorldOrganization();
                if (worldOrga != null && worldOrga.IsControlledOrOwnedByPlayer())
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.AnimalPregnant);
            }

            // The threshold is re-rolled after every successful act, fertilized or not.
            animalUs.RollProcreationThresholdRandomVal();
        }

        // Runs for both successful and interrupted acts.
        ResetTimePassed();
        AIAgent.ToggleNeed(Needs.AgentNeedName.Procreate, true);
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
