/// <summary>
/// An emergency goal that scores its base priority only while the agent is out of combat, with
/// combat state None, and still cooling down from fleeing; otherwise it scores -1.
/// </summary>
public class GCoolDownFromFleeing : AIGoal
{
	public GCoolDownFromFleeing() : base(null, null)
	{
		goalName = "GCoolDownFromFleeing";
		AddGoalState("Agent_cooldownFromFleeing", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegative);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (aiAgent.GetCombatState() == AIAgent.CombatState.None
			&& aiAgent.IsCoolingDownFromFleeing())
		{
			return AIGoalPriorities.basePriorities["GCoolDownFromFleeing"];
		}

		return -1;
	}
}
