#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHoldGuard : AIGoal
{
    public GHoldGuard() : base(null, null)
    {
        goalName = "GHoldGuard";
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.SteelShield);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddGoalState("NPC_holdGuard");
    }

    /// <inheritdoc />
    public override CurrentGoalBonusUsage currentGoalBonusUsage => CurrentGoalBonusUsage.TimeBased;

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Compared in whole hours against the military schedule.
        uint hoursOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());

        // Night sleepers hold the day watch; day sleepers hold the night watch.
        if ((aiAgent.AIAgentType as ActiveNPC).SleepsAtNight())
        {
            //Day watch goes from start of day guard to start of night watch
            if (hoursOfDay >= MilitaryManager.instance.militaryData.dayGuardStart &&
                hoursOfDay < MilitaryManager.instance.militaryData.nightGuardStart)
            {
                return AIGoalPriorities.basePriorities["GHoldGuard"];
            }
        }
        else
        {
            //Night watch goes from beginning of night watch to start of day guard
            if (hoursOfDay >= MilitaryManager.instance.militaryData.nightGuardStart ||
                hoursOfDay < MilitaryManager.instance.militaryData.dayGuardStart)
            {
                return AIGoalPriorities.basePriorities["GHoldGuard"];
            }
        }

        return -1;
    }
}
