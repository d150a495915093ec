/*
 * A work-group goal for filling a mashing tub. The goal state names grapes, while its icon and
 * score are tied to wine barrels. Begin and End executions keep a running count that is passed
 * into the production priority.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillMashingTubWithGrapes : GWorkGroupGoal
{
    /// <summary>
    /// Executions begun and not yet ended on this instance; each Begin adds one and each End
    /// subtracts one.
    /// </summary>
    private int executionCounter;

    public GFillMashingTubWithGrapes(Zone zone, WorkGroupName order) : base(zone, order)
    {
        goalName = "GFillMashingTubWithGrapes";
        // The state key is NPC_fillMashingTubGrapes, while the icon here and the priority below
        // both use WineBarrel.
        AddGoalState("NPC_fillMashingTub" + ResourceName.Grapes);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.WineBarrel);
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
        // WineBarrel, not Grapes, is the resource scored here, together with the running execution
        // count.
        return CalculateResourceProductionPriority(
            ResourceName.WineBarrel,
            AIGoalPriorities.basePriorities["GFillMashingTubWithGrapes"],
            AIGoalPriorities.dynamicRanges["GFillMashingTubWithGrapes"],
            executionCounter);
    }
}
