/*
 * Decides when an animal sleeps, using a fixed night window of 22:00 to 06:00 (79200 and 21600
 * seconds of the day) with no per-animal delay. Tactical hunters never take this goal, and an
 * animal already sleeping keeps it. Otherwise the sleep need must exceed the sleeping threshold
 * inside the window, or the force threshold at any hour.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GGainEnergyAnimal : AIGoal
{
    private int executionCounter;
    private int minSleepStart = 79200;
    private int minSleepEnd = 21600;

    public GGainEnergyAnimal() : base(null, null)
    {
        goalName = "G_GainEnergyAnimal";
        AddGoalState("Animal_isTired", false);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Sleeping);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
        executionCounter++;
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
        executionCounter--;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Checked before the current-goal test, so even a tactical hunter already on this goal
        // drops to -1.
        if ((aiAgent.AIAgentType as ActiveAnimal).IsTacticalHunter())
        {
            return -1;
        }

        if (aiAgent.currentGoal is GGainEnergyAnimal)
        {
            //extend sleep if already sleeping
            return AIGoalPriorities.basePriorities["GGainEnergyAnimal"];
        }

        long priority = -1;
        // In the condition below, && binds tighter than ||. The sleeping threshold therefore
        // counts only inside the night window, while exceeding the force threshold is enough at
        // any time.
        uint secondsOfDay = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());

        //we start to prioritize going to sleep if we are beyond sleeping threshold
        if (aiAgent.needs[Needs.AgentNeedName.Sleep].GetValue() >
            (aiAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition() as Needs.SleepNeedAgentDefinition)
            .sleepingThreshold.percentage &&
            (secondsOfDay >= minSleepStart || secondsOfDay < minSleepEnd) ||
            aiAgent.needs[Needs.AgentNeedName.Sleep].GetValue() >
            (aiAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition() as
                Needs.SleepNeedAgentDefinition)
            .forceSleepThreshold.percentage)
        {
            {
                // Both ways into this branch give the same score; unlike GGainEnergy, there is no
                // separate urgent priority.
                priority = AIGoalPriorities.basePriorities["GGainEnergyAnimal"];
            }
        }
        else
        {
            //Not tired or wrong time to go to sleep
            priority = -1;
        }

        return priority;
    }
}
