/*
 * Puts an animal to sleep on an egg bed or on the ground of its own cell, then restores it. For
 * egg-laying animals the candidate order is the animal's own free bed, then free unowned beds
 * nearest first, then free owned beds for females only. The current cell is always the last
 * candidate. ExecuteActivitySteps claims the bed or lays the animal down and sleeps for a time
 * derived from the Sleep need and the time of day. It then lowers Sleep and Comfort by the time
 * actually slept and undoes the pose, shadow and need toggles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACAnimalSleep : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACAnimalSleep(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("Animal_isTired", value: false, isDecoy: true);
        weight = 4;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Eating);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Only egg-laying animals accept targets, and only structures with an egg-bed behaviour
        // whose owning zone has an animal-zone behaviour.
        bool isValid = false;
        ActiveAnimal activeAnimal = this.AIAgent.AIAgentType as ActiveAnimal;
        if (activeAnimal.GetAnimalAsset().layEggs)
        {
            Structure structure = targetable as Structure;
            if (structure != null && structure.GetStructureBehavior() is StructureBehavior.EggBedBehavior && structure.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.IAnimalZone)
            {
                isValid = true;
            }
        }
        return isValid;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Always offered to the planner, since the ground of the current cell is always a fallback
        // target.
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {

        // With no candidate beds the animal sleeps on its own cell.
        if (activityTargets.Count == 0)
        {
            List<IAITargetable> tgs = new List<IAITargetable>();
            tgs.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
            return tgs;
        }
        else
        {
            List<IAITargetable> tempActivityTargets = new List<IAITargetable>();
            Vector3Int agentPos = this.AIAgent.GetPosInGrid();
            ActiveAnimal activeAnimal = this.AIAgent.AIAgentType as ActiveAnimal;
            if (activeAnimal.GetAnimalAsset().layEggs)
            {
                if (activeAnimal.eggBedBehavior != null)
                {
                    // The animal's own bed comes first unless another animal occupies or reserves
                    // it.
                    if (!activeAnimal.eggBedBehavior.HasOtherOccupiedOrAnimalReserver(activeAnimal))
                    {
                        tempActivityTargets.Add(activeAnimal.eggBedBehavior.GetStructure());
                    }
                }
                if (activityTargets.Count > 0)
                {
                    //Non Owned First
                    List<IAITargetable> validTargetsNoOwner = new List<IAITargetable>();
                    List<IAITargetable> validTargetsWithOwner = new List<IAITargetable>();
                    foreach (IAITargetable tg in activityTargets)
                    {
                        // The cast requires every candidate to be a Structure with an
                        // EggBedBehavior; any other candidate would throw.
                        StructureBehavior.EggBedBehavior eggBedBehavior = (StructureBehavior.EggBedBehavior)(tg as Structure).GetStructureBehavior();
                        if (!eggBedBehavior.HasOtherOccupiedOrAnimalReserver(activeAnimal))
                        {
                            if (eggBedBehavior.HasOwner())
                            {
                                validTargetsWithOwner.Add(tg);
                            }
                            else
                            {
                                validTargetsNoOwner.Add(tg);
                            }
                        }
                    }

                    if (validTargetsNoOwner.Count > 0)
                    {
                        List<IAITargetable> sortedList = SortTargetsByDistance(validTargetsNoOwner, agentPos, 0);
                        if (sortedList != null)
                        {
                            tempActivityTargets.AddRange(sortedList);
                        }
                    }
                    // Beds that already have an owner are offered only to females, after the
                    // unowned ones.
                    if (activeAnimal.baseAnimal.gender == Gender.Female && validTargetsWithOwner.Count > 0)
                    {
                        List<IAITargetable> sortedList = SortTargetsByDistance(validTargetsWithOwner, agentPos, 0);
                        if (sortedList != null)
                        {
                            tempActivityTargets.AddRange(sortedList);
                        }
                    }
                }
            }
            // The current cell is appended last as the fallback when no bed can be used.
            tempActivityTargets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
            return tempActivityTargets;
        }
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveAnimal activeAnimal = (ActiveAnimal)this.AIAgent.AIAgentType;
        Structure targetStructure = activityExecutionTarget as Structure;

        if (targetStructure != null)
        {
            StructureBehavior.EggBedBehavior eggBehavior = targetStructure.GetStructureBehavior() as StructureBehavior.EggBedBehavior;
            // Fails if a different animal already lies on the bed; otherwise the animal takes
            // ownership and occupies it.
            if (eggBehavior.HasAnimalOnBed() && eggBehavior.GetAnimalOnBed() != activeAnimal)
            {
                executedSuccessfuly = false;
                yield break;
            }
            eggBehavior.SetAsOwner(activeAnimal);
            AIAgent.OccupyTargetable(activityExecutionTarget);
        }
        else
        {
            // Sleeping on the ground gives up any egg bed this animal owned and tilts the visuals
            // by -45 degrees, which is undone after sleep.
            if (activeAnimal.eggBedBehavior != null)
            {
                activeAnimal.eggBedBehavior.FreeAsOwner(activeAnimal);
            }
            activeAnimal.UpdateAnimationState(AnimalAnimStates.IdleRight);
            activeAnimal.RotateVisuals(Quaternion.Euler(0, 0, -45));
        }
        activeAnimal.ChangeToSleeping();
        activeAnimal.ToggleShadows(false);

        // Sleep and Comfort are switched off while sleeping and switched back on at the end.
        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, val: false);
        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Comfort, val: false);

        if (targetTime <= 0)
        {
            // Seconds needed are 60 × the Sleep need value × the need's regen duration in minutes.
            // Example: value 0.5 and duration 120 give 3600 seconds.
            targetTime = 60 * this.AIAgent.needs[Needs.AgentNeedName.Sleep].GetValue() * ((Needs.SleepNeedAgentDefinition)this.AIAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition()).moodBufferRegenTime.durationMinutes;
            uint currentSeconds = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
            // Before 36000 seconds of the day (10:00), the time is clamped so the animal wakes no
            // earlier than 21600 (06:00) and no later than 10:00. Example: at 7200 (02:00) with
            // 3600 computed, the result is 14400, so it wakes at 06:00.
            if (currentSeconds < 36000)
            {
                targetTime = Mathf.Max(targetTime, 21600f - currentSeconds);
                targetTime = Mathf.Min(targetTime, 36000f - currentSeconds);
            }
            else
            {
                // From 10:00 on, the computed need is ignored and the animal sleeps until 06:00
                // the next day. Example: at 82800 this gives 86400 - 82800 + 21600 = 25200
                // seconds.
                targetTime = 24 * 3600 - currentSeconds + 21600;
            }
        }

        yield return ExecuteForTime(targetTime, false, executingSFXOverride: null, showBar: true);
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        float sleepTime;
        // Uses the elapsed seconds if any were counted, else the planned time, converted to
        // minutes.
        if (timePassed == 0f)
        {
            sleepTime = targetTime / 60f;
        }
        else
        {
            sleepTime = timePassed / 60f;
        }
        // Dividing minutes slept by the regen duration inverts the targetTime formula. In the
        // example above, 60 minutes over 120 lowers Sleep by 0.5, the full need value. Comfort
        // uses its own definition's duration.
        this.AIAgent.DecreaseNeed(Needs.AgentNeedName.Sleep, sleepTime / ((Needs.SleepNeedAgentDefinition)this.AIAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition()).moodBufferRegenTime.durationMinutes);
        this.AIAgent.DecreaseNeed(Needs.AgentNeedName.Comfort, sleepTime / ((Needs.AgentNeedWithRegenDefinition)this.AIAgent.needs[Needs.AgentNeedName.Comfort].GetNeedDefinition()).moodBufferRegenTime.durationMinutes);

        ResetTimePassed();

        if (targetStructure == null)
        {
            activeAnimal.RotateVisuals(Quaternion.Euler(0, 0, 0));
        }
        activeAnimal.ToggleShadows(true);
        activeAnimal.ChangeToIdle();
        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, val: true);
        this.AIAgent.ToggleNeed(Needs.AgentNeedName.Comfort, val: true);

        // Cleared so the next run recomputes the sleep length instead of reusing this one.
        targetTime = 0;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Only a ground location reserves access points; an egg bed does not.
        if (target is LocationTargetable)
        {
            return true;
        }
        return false;
    }
}
