/*
 * Work-group variant of the feeder goal. It shares GFillFeeder's goal state and base priority, and
 * differs in taking a work group and in going through the work-group priority hook.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillFeederWithWorkGroup : GWorkGroupGoal
{
    public GFillFeederWithWorkGroup(Zone zone, WorkGroupName workGroupName) : base(zone, workGroupName)
    {
        goalName = "GFillFeederWithWorkGroup";
        AddGoalState("NPC_feederFilled");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override ResourceFlowTargetType firstResourceFlowTarget => ResourceFlowTargetType.Other;

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        // Reuses the GFillFeeder key; this class has no table entry of its own.
        return AIGoalPriorities.basePriorities["GFillFeeder"];
    }
}
