/// <summary>
/// Sends NPCs to the Sunday service on service days from sundayServiceStartWalkHour up to, but not
/// including, sundayServiceStopHour, so hours 9 and 11 admit hours 9 and 10. Members of non-clergy
/// organizations qualify. Clergy qualify too, except the organization's active bishop and the
/// active Minister. An agent already pursuing this goal keeps base priority whatever the day or
/// hour, so the goal can continue past the stop hour.
/// </summary>
public class GAttendSundayService : AIGoal
{
    public GAttendSundayService() : base(null, null)
    {
        goalName = "GAttendSundayService";
        AddGoalState("NPC_attendSundayService");

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

        priorityLayer = AIGoalPriorityLayer.Important;
    }

    //PRIORITY-------------------------------------------------

    public override float CalculatePriority(AIAgent aiAgent)
	{
        if (aiAgent.currentGoal == this)
            return AIGoalPriorities.basePriorities["GAttendSundayService"];

        uint worldTime = GameManager.instance.GetWorldTime();
        var activeNPC = aiAgent.AIAgentType as ActiveNPC;
        var activeOrg = activeNPC.GetActiveOrganization();
        if (ClergyManager.instance.IsSundayServiceDay())
		{
			uint hourOfDay = WorldTime.GetHourOfDay(worldTime);
			if (hourOfDay >= ClergyManager.instance.clergyData.sundayServiceStartWalkHour &&
				hourOfDay < ClergyManager.instance.clergyData.sundayServiceStopHour)
                if (activeOrg.GetOrganizationType() != OrganizationType.Clergy ||
                    (activeNPC != activeOrg.GetActiveBishop() && activeNPC != ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister)))
					return AIGoalPriorities.basePriorities["GAttendSundayService"];
        }

		return -1f;
	}

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }
}
