/*
 * A goal to hunt a marked animal, built with no zone or organization and always scored at the
 * GHuntMarkedAnimal base priority for any agent.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHuntMarkedAnimal : AIGoal
{
    public GHuntMarkedAnimal() : base(null, null)
    {
        goalName = "GHuntMarkedAnimal";
        AddGoalState("NPC_huntMarkedAnimal");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Hunting);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GHuntMarkedAnimal"];
    }
}
