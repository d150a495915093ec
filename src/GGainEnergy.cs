/*
 * Decides when an NPC goes to sleep. An agent already on this goal keeps the base priority.
 * Otherwise its sleep need is compared with two thresholds from its sleep need definition. Above
 * the force threshold it scores the urgent priority at any hour. Above the sleeping threshold it
 * scores the patient priority only inside its sleep window. The static window checks take the
 * seconds of the day and a per-NPC delay that moves the window's start later.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GGainEnergy : AIGoal
{
    /// <summary>
    /// Night window start: 79200 seconds is 22:00, and the window wraps past midnight.
    /// </summary>
    public const int nightSleeperMinSleepStart = 79200;
    /// <summary>
    /// Night window end: 21600 seconds is 06:00.
    /// </summary>
    public const int nightSleeperMinSleepEnd = 21600;
    public const int nightSleeperMaxSleepEnd = 28800;

    /// <summary>
    /// Day window start: 32400 seconds is 09:00. It ends at 64800 seconds (18:00), so this window
    /// stays within one day.
    /// </summary>
    public const int daySleeperMinSleepStart = 32400;
    public const int daySleeperMinSleepEnd = 64800;
    public const int daySleeperMaxSleepEnd = 72000;

    public GGainEnergy() : base(null, null)
    {
        goalName = "G_GainEnergy";
        AddGoalState("NPC_isTired", false, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Sleeping);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override CurrentGoalBonusUsage currentGoalBonusUsage => CurrentGoalBonusUsage.TimeBased;

    public static bool IsWithinNightSleeperHoursWithDelay(uint secondsOfDay, uint randomizedDelay)
    {
        // The delay shifts only the start; for example, a delay of 1800 gives 22:30 to 06:00. The
        // || is what lets the window span midnight.
        return secondsOfDay >= nightSleeperMinSleepStart + randomizedDelay ||
               secondsOfDay < nightSleeperMinSleepEnd;
    }

    public static bool IsWithinDaySleeperHoursWithDelay(uint secondsOfDay, uint randomizedDelay)
    {
        // Uses && because the day window lies within one day. For example, a delay of 3600 gives
        // 10:00 to 18:00, and a delay of 32400 or more leaves the window empty.
        return secondsOfDay >= daySleeperMinSleepStart + randomizedDelay &&
               secondsOfDay < daySleeperMinSleepEnd;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Any GGainEnergy instance matches, and the need is not read at all, so once asleep the
        // score stays at the base value however far the need has dropped.
        if (aiAgent.currentGoal is GGainEnergy)
        {
            //extend sleep if already sleeping
            return AIGoalPriorities.basePriorities["GGainEnergy"];
        }

        long priority = -1;
        uint secondsOfDay = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());

        //we start to prioritize going to sleep if we are beyond sleeping threshold
        if (aiAgent.needs[Needs.AgentNeedName.Sleep].GetValue() >
            (aiAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition() as Needs.SleepNeedAgentDefinition)
            .forceSleepThreshold.percentage)
        {
            //priority increases beyond exhaustedThreshold
            priority = AIGoalPriorities.basePriorities["GGainEnergyUrgent"];
        }
        else if (aiAgent.needs[Needs.AgentNeedName.Sleep].GetValue() >
                 (aiAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition() as
                     Needs.SleepNeedAgentDefinition).sleepingThreshold.percentage)
        {
            // Whether the NPC sleeps at night picks which window applies, and its own delay moves
            // that window's start.
            bool sleepsAtNight = (aiAgent.AIAgentType as ActiveNPC).SleepsAtNight();
            uint secondsDelayedSleepStart = (aiAgent.AIAgentType as ActiveNPC).secondsDelayedSleepStart;
            if (sleepsAtNight && IsWithinNightSleeperHoursWithDelay(secondsOfDay, secondsDelayedSleepStart) ||
                !sleepsAtNight && IsWithinDaySleeperHoursWithDelay(secondsOfDay, secondsDelayedSleepStart))
            {
                // Only inside the window does the patient priority apply; outside it, an NPC above
                // the sleeping threshold but below the force threshold stays awake.
                priority = AIGoalPriorities.basePriorities["GGainEnergyPatient"];
            }
            else
            {
                priority = -1;
            }
        }
        else
        {
            //Not tired enough to go to sleep
            priority = -1;
        }

        return priority;
    }
}
