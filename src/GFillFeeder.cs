/*
 * A zone-bound goal for filling a feeder, always scored at the GFillFeeder base priority with no
 * agent checks.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillFeeder : AIGoal
{
    public GFillFeeder(Zone zone) : base(zone, null)
    {
        goalName = "GFillFeeder";
        AddGoalState("NPC_feederFilled");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override ResourceFlowTargetType firstResourceFlowTarget => ResourceFlowTargetType.Other;

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // GFillFeederWithWorkGroup reads this same key, so changing the entry changes both goals.
        return AIGoalPriorities.basePriorities["GFillFeeder"];
    }
}
