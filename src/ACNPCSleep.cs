/*
 * Holds the sleep execution shared by the NPC sleep variants; subclasses decide when planning is
 * allowed and which targets count. Execution occupies a bed structure or a ground spot. It derives
 * a duration from the Sleep need's value and the bed speed, then clamps it to the NPC's sleep
 * window. After running that long, it lowers Sleep, and Comfort when in a bed, by the time slept.
 * It then applies bad-bed debuffs and re-enables the paused needs.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using UnityEngine;

public abstract class ACNPCSleep : AIActivity
{
    /// <summary>
    /// Need reduction per minute is divided by this value, so ground sleep restores 1/1.5 as fast
    /// and is planned 1.5 times longer.
    /// </summary>
    public const float groundSleepMultiplier = 1.5f;
 
    public override bool ActivityIsNotDifficultyScalable => true;

    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption =>
        AIActivity.ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACNPCSleep(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) :
        base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        // Sleeping clears the tired state for the planner.
        AddStateEffect("NPC_isTired", false);
        weight = 4;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Sleeping);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The ground multiplier is the default; a Structure target replaces it with the bed's own
        // sleeping speed.
        float sleepingMultiplier = groundSleepMultiplier;       
        if (AIAgent.occupiedTargetable != null) {
            AIAgent.LeaveTargetable();
        }
        StructureBehavior.BedBehavior bed = null;
        
        if (activityExecutionTarget is Structure structure) {
            bed = structure.GetStructureBehavior() as StructureBehavior.BedBehavior;
            sleepingMultiplier = bed.GetSleepingSpeed();            
            AIAgent.OccupyTargetable(activityExecutionTarget);
            // Comfort is paused while in bed and credited from the minutes slept at the end.
            AIAgent.ToggleNeed(Needs.AgentNeedName.Comfort, false);

            if (bed.HasBedCover()) {
                ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
                // A bed with a cover switches the NPC to its naked look; it is set back to Full
                // after sleeping.
                npc.SetNPCVisualState(NPCVisualState.Naked);
            }
        }
        // Ground sleeping
        else {
            AIAgent.OccupyTargetable(activityExecutionTarget);
            NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.VillagerSleepsOnGround);
        }
        ActiveNPC npc1 = AIAgent.AIAgentType as ActiveNPC;
        Needs.AgentNeedDefinition tiredNeedDef = AIAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition();
        Needs.SleepNeedAgentDefinition sleepNeedDef = tiredNeedDef as Needs.SleepNeedAgentDefinition;
        // The regen rate is the per-minute fraction of the need restored, e.g. a 480-minute regen
        // time gives 1/480.
        float sleepRegenRate = (1f / sleepNeedDef.moodBufferRegenTime.durationMinutes);
        if (targetTime <= 0f) {
            // Example: need 0.5, rate 1/480 and multiplier 1.5 give 360 minutes, scaled by
            // oneMinute into seconds.
            targetTime =
                (Constants.TimeInSeconds.oneMinute *
                 (sleepingMultiplier * AIAgent.needs[Needs.AgentNeedName.Sleep].GetValue() / sleepRegenRate));
            uint worldTime = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
            // Night sleepers wake between 06:00 and 08:00. At 02:00 a computed 10 hours is capped
            // to 8h minus 2h, which is 6 hours.
            if (npc1.SleepsAtNight()) {
                if (worldTime < WorldTime.ConvertFromHours(8)) {
                    targetTime = Mathf.Max(targetTime, WorldTime.ConvertFromHours(6) - worldTime);
                    targetTime = Mathf.Min(targetTime, WorldTime.ConvertFromHours(8) - worldTime);
                }
                else {
                    // After 08:00 the window is tomorrow's 06:00 to 08:00, reached by adding the
                    // seconds left in today.
                    targetTime = Mathf.Max(targetTime, WorldTime.SecondsPerDay - worldTime + WorldTime.ConvertFromHours(6));
                    targetTime = Mathf.Min(targetTime, WorldTime.SecondsPerDay - worldTime + WorldTime.ConvertFromHours(8));
                }
            }
            else {
                // Other NPCs wake between 18:00 and 20:00, using the same same-day or next-day
                // arithmetic.
                if (worldTime < WorldTime.ConvertFromHours(20)) {
                    targetTime = Mathf.Max(targetTime, WorldTime.ConvertFromHours(18) - worldTime);
                    targetTime = Mathf.Min(targetTime, WorldTime.ConvertFromHours(20) - worldTime);
                }
                else {
                    targetTime = Mathf.Max(targetTime, WorldTime.SecondsPerDay - worldTime + WorldTime.ConvertFromHours(18));
                    targetTime = Mathf.Min(targetTime, WorldTime.SecondsPerDay - worldTime + WorldTime.ConvertFromHours(20));
                }
            }
        }

        // The Sleep need is paused during sleep and re-enabled after the need decrease below.
        AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, false);
        
        yield return ExecuteForTime(targetTime, false, null);

        if (!executionInterrupted) {
            executedSuccessfuly = true;
        }
        
        float minutes;
        // If no time was recorded as passed, the full planned duration is credited instead.
        if (timePassed == 0) {
            minutes = targetTime / Constants.TimeInSeconds.oneMinute;
        }
        else {
            minutes = timePassed / Constants.TimeInSeconds.oneMinute;
        }
        
        // Dividing by the multiplier undoes the scaling used in the duration. For the 360-minute
        // example: 360 / 1.5 × 1/480 = 0.5, the starting need value.
        AIAgent.DecreaseNeed(Needs.AgentNeedName.Sleep, minutes/sleepingMultiplier * sleepRegenRate);
        ResetTimePassed();

        // A null bed means ground sleep: the sleeper gets the BadBed debuff, and noble sleepers
        // also mark their organization's hosting impact.
        if (bed == null) {
            var debuff = Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.BadBed);
            AIAgent.GetDebuffModule().AddDebuff(debuff);
            if (npc1.baseNPC.IsNobleClass()) {
                npc1.GetWorldOrganization().hostingImpact.badBed = true;
            }
        }
        else {
            // Comfort drops by the same formula, using the Comfort need's own regen time.
            AIAgent.DecreaseNeed(Needs.AgentNeedName.Comfort, minutes/sleepingMultiplier * (1f/(AIAgent.needs[Needs.AgentNeedName.Comfort].GetNeedDefinition() as Needs.AgentNeedWithRegenDefinition).moodBufferRegenTime.durationMinutes));

            BeautyRating bedComfort = bed.GetStructure().GetStructureAsset().beautyRating;
            // Artisan classes outside the clergy also get the debuff in a bed below Average beauty.
            if (npc1.IsArtisanClassOutsideClergy() && (int) bedComfort < (int) BeautyRating.Average ) {
                var debuff = Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.BadBed);
                AIAgent.GetDebuffModule().AddDebuff(debuff);

                if (npc1.baseNPC.IsNobleClass()) {
                    npc1.GetWorldOrganization().hostingImpact.badBed = true;
                }
            }

            npc1.SetNPCVisualState(NPCVisualState.Full);
        }

        AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, true);
        AIAgent.ToggleNeed(Needs.AgentNeedName.Comfort, true);
        targetTime = 0; // reset target time to recalculate the target level on a subsequent iteration of sleeping 
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Only location targetables, such as ground cells, reserve access points.
        return target is LocationTargetable;
    }
}
