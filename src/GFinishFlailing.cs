/*
 * A zone-bound goal whose target state is NPC_flail, offered to any agent at the fixed
 * GFinishFlailing base priority on the Standard layer.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFinishFlailing : AIGoal
{
    public GFinishFlailing(Zone parent) : base(parent, null)
    {
        goalName = "GFinishFlailing";
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.FinishFlailing);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddGoalState("NPC_flail");
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // No agent or time condition is checked, so this goal never returns -1.
        return AIGoalPriorities.basePriorities["GFinishFlailing"];
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }
}
