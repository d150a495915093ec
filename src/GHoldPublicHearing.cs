/*
 * An Emergency goal that has the ruler or the master of affairs hold a public hearing. The manager
 * must report both that preparation is due and that encounters remain; any other person type
 * scores -1.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHoldPublicHearing : AIGoal
{
    public GHoldPublicHearing() : base(null, null)
    {
        goalName = "GHoldPublicHearing";
        AddGoalState("NPC_holdPublicHearing");

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        ImportantPersonType importantPersonType =
            (aiAgent.AIAgentType as ActiveNPC).baseNPC.GetImportantPersonType();

        if (importantPersonType == ImportantPersonType.Ruler ||
            importantPersonType == ImportantPersonType.MasterOfAffairs)
        {
            // Both checks must be true: with preparation due but no encounters left, the result is
            // -1.
            if (PublicHearingManager.instance.ShouldPrepareForPublicHearing() &&
                PublicHearingManager.instance.RemainingEncountersExist())
            {
                return AIGoalPriorities.basePriorities["GHoldPublicHearing"];
            }
        }

        return -1;
    }
}
