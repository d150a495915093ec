/*
 * A zone goal to harvest crops, grouped as FarmFieldWork and offered to any agent at the
 * GHarvestCrops base priority.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHarvestCrops : AIGoal
{
    public GHarvestCrops(Zone zone) : base(zone, null)
    {
        goalName = "GHarvestCrops";
        AddGoalState("NPC_harvestCrops", true);
        priorityLayer = AIGoalPriorityLayer.Standard;

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HarvestCrops);
    }

    /// <inheritdoc />
    public override AIGoalGroup GoalGroup => AIGoalGroup.FarmFieldWork;

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Both work-group harvest goals read this key as well, so changing the entry moves all
        // three.
        return AIGoalPriorities.basePriorities["GHarvestCrops"];
    }
}
