/*
 * A zone goal to finish work at a jewelry table, at a fixed base priority. The constructor flag
 * decides whether the goal reports time-based current-goal bonus usage.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFinishFromJewelryTable : AIGoal
{
    public GFinishFromJewelryTable(Zone zone, bool timeBasedBonus = false) : base(zone, null)
    {
        goalName = "GFinishFromJewelryTable";
        AddGoalState("NPC_finishFromJewelryTable");
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Gem);
        priorityLayer = AIGoalPriorityLayer.Standard;
        // Without the flag, the getter-only property keeps default(CurrentGoalBonusUsage), since
        // the constructor is its only place of assignment.
        if (timeBasedBonus)
        {
            currentGoalBonusUsage = CurrentGoalBonusUsage.TimeBased;
        }
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GFinishFromJewelryTable"];
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <inheritdoc />
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }
}
