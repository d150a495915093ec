/*
 * A work-group goal for filling a brewing barrel, scored through the inherited production-priority
 * helper for mead barrels. BeginExecution and EndExecution keep a running count, and that count is
 * passed into the score each time it is computed.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillBrewingBarrelWithHoney : GWorkGroupGoal
{
    /// <summary>
    /// Number of executions begun and not yet ended on this instance; Begin adds one and End
    /// subtracts one, so the calls must come in pairs.
    /// </summary>
    private int executionCounter;

    public GFillBrewingBarrelWithHoney(Zone zone, WorkGroupName order) : base(zone, order)
    {
        goalName = "GFillBrewingBarrelWithHoney";
        // Concatenating an enum uses its member name, so the state key becomes
        // NPC_fillBrewingBarrelMeadBarrel.
        AddGoalState("NPC_fillBrewingBarrel" + ResourceName.MeadBarrel);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.MeadBarrel);
        priorityLayer = AIGoalPriorityLayer.Standard;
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

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return CalculateResourceProductionPriority(
            ResourceName.MeadBarrel,
            AIGoalPriorities.basePriorities["GFillBrewingBarrelWithHoney"],
            AIGoalPriorities.dynamicRanges["GFillBrewingBarrelWithHoney"],
            executionCounter);
    }
}
