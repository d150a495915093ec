/// <summary>
/// An organization-bound goal that sets NPC_cleanGravePersonal. It returns -1 for agents whose
/// world NPC is a non-labourer of the demesne, and a flat base priority for everyone else. Its
/// execution hooks do nothing.
/// </summary>
public class GCleanGravePersonal : AIGoal
{
	public GCleanGravePersonal(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GCleanGravePersonal";
		AddGoalState("NPC_cleanGravePersonal", true);

		speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Graveyardkeeping);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if(((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		return AIGoalPriorities.basePriorities["GCleanGravePersonal"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
