using static Logger;
using UnityEngine;

/// <summary>
/// An emergency goal for gathering intelligence. Only an NPC whose important-person type is
/// IntelligenceOfficer can score it, and only while DemesneManager reports collection is active and
/// the current world time falls in a collecting hour.
/// </summary>
public class GCollectIntelligence : AIGoal
{
	public GCollectIntelligence() : base(null, null)
	{
		goalName = "GCollectIntelligence";
		AddGoalState("NPC_collectedIntelligence", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Manuscript);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		// All three conditions must hold. If any one fails, the method returns -1.
		if (((ActiveNPC)aiAgent.AIAgentType).baseNPC.GetImportantPersonType() == ImportantPersonType.IntelligenceOfficer
			&& DemesneManager.instance.IsCollectingIntelligence()
			&& DemesneManager.instance.IsIntelligenceCollectingHour(GameManager.instance.GetWorldTime()))
		{
			return AIGoalPriorities.basePriorities["GCollectIntelligence"];
		}

		return -1;
	}
}
