/*
 * Offers a storage-filling goal only while the agent's organization is in the caravan Arrival
 * state, at the GFillCaravanStorage base priority. It is built with no zone and no organization.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillCaravanStorage : AIGoal
{
    public GFillCaravanStorage() : base(null, null)
    {
        goalName = "GFillCaravanStorage";
        AddGoalState("NPC_fillStorage");

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The agent is cast to ActiveNPC and its organization's caravan state is read on every
        // evaluation, so the score follows that state as it changes.
        if ((aiAgent.AIAgentType as ActiveNPC).GetActiveOrganization().caravanFamilyState ==
            ActiveOrganization.CaravanFamilyState.Arrival)
        {
            return AIGoalPriorities.basePriorities["GFillCaravanStorage"];
        }

        // Outside the arrival: -1 keeps the goal out of selection.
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
