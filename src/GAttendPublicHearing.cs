/// <summary>
/// Gives an NPC base priority to attend the public hearing only if it has or had an encounter
/// there, or UsesCouncilerChair holds for it. In addition, PublicHearingManager must say to prepare
/// and encounters must remain. Every other case returns -1.
/// </summary>
public class GAttendPublicHearing : AIGoal
{
	public GAttendPublicHearing() : base(null, null)
	{
		goalName = "GAttendPublicHearing";
		AddGoalState("NPC_attendPublicHearing");

		this.speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

		this.priorityLayer = AIGoalPriorityLayer.Important;
	}

	//PRIORITY-------------------------------------------------

	public override float CalculatePriority(AIAgent aiAgent)
	{
		ActiveNPC npc = (aiAgent.AIAgentType as ActiveNPC);

		if (PublicHearingManager.instance.HaveOrHadEncounterForPublicHearing(npc) ||
            PublicHearingManager.instance.UsesCouncilerChair(npc))
			if (PublicHearingManager.instance.ShouldPrepareForPublicHearing() && PublicHearingManager.instance.RemainingEncountersExist())
				return AIGoalPriorities.basePriorities["GAttendPublicHearing"];
		
		return -1f;
	}
}
