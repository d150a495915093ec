/*
 * The store counterpart of the caravan storage goal: same Arrival gate and Trading icon, but its
 * own goal state NPC_fillStore and base priority key GFillCaravanStore.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillCaravanStore : AIGoal
{
    public GFillCaravanStore() : base(null, null)
    {
        goalName = "GFillCaravanStore";
        AddGoalState("NPC_fillStore");

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Only CaravanFamilyState.Arrival passes; any other state falls through to the final
        // return.
        if ((aiAgent.AIAgentType as ActiveNPC).GetActiveOrganization().caravanFamilyState ==
            ActiveOrganization.CaravanFamilyState.Arrival)
        {
            return AIGoalPriorities.basePriorities["GFillCaravanStore"];
        }

        // Returns -1 unless the caravan family is arriving.
        return -1;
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
