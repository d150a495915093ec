/*
 * An Emergency goal for the Sunday service. It is taken by the bishop of the NPC's organization,
 * the active minister or any monk, during the hours from the walk start to the stop hour on a
 * service day. An agent already running this instance keeps the base priority, and the day and
 * hour checks are skipped.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHoldSundayService : AIGoal
{
    public GHoldSundayService() : base(null, null)
    {
        goalName = "GHoldSundayService";
        AddGoalState("NPC_holdSundayService");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Compares instances, not types, so another GHoldSundayService instance does not count;
        // while this one runs, the stop hour is not checked.
        if (aiAgent.currentGoal == this) //Avoid switching from curch to bell
        {
            return AIGoalPriorities.basePriorities["GHoldSundayService"];
        }

        uint worldTime = GameManager.instance.GetWorldTime();
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        ActiveOrganization activeChurch = activeNPC.GetActiveOrganization();

        if (ClergyManager.instance.IsSundayServiceDay())
        {
            uint hour = WorldTime.GetHourOfDay(worldTime);

            // The start hour is inclusive and the stop hour exclusive; for example, 9 and 12 admit
            // hours 9, 10 and 11.
            if (hour >= ClergyManager.instance.clergyData.sundayServiceStartWalkHour &&
                hour < ClergyManager.instance.clergyData.sundayServiceStopHour)
            {
                // Any one of the three roles is enough; the bishop is taken from the NPC's own
                // organization.
                if (activeNPC == activeChurch.GetActiveBishop() ||
                    activeNPC == ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister) ||
                    activeNPC.GetAssignedWorkGroupName() == WorkGroupName.Monks)
                {
                    return AIGoalPriorities.basePriorities["GHoldSundayService"];
                }
            }
        }

        return -1;
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }
}
