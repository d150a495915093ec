/// <summary>
/// Organization goal to bury an NPC corpse, shown with the graveyard-keeping profession icon.
/// Non-labourers of the demesne get -1 and all other agents get base priority. Reservation is
/// always allowed, and the begin and end hooks do nothing.
/// </summary>
public class GBuryNPC : AIGoal
{
    public GBuryNPC(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
        this.goalName = "GBuryNPC";
        AddGoalState("NPC_buriedNPCCorpse");

		this.speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Graveyardkeeping);

		this.priorityLayer = AIGoalPriorityLayer.Standard;
    }

	//PRIORITY-------------------------------------------------

	public override float CalculatePriority(AIAgent aiAgent)
	{
		var npc = aiAgent.AIAgentType as ActiveNPC;
		if (npc.worldNPC.IsNonLabourerOfDemesne())
			return -1f;

		return AIGoalPriorities.basePriorities["GBuryNPC"];
	}

	//BEGIN---------------------------------

	public override void BeginExecution()
	{

	}

    public override void EndExecution()
    {

    }

	//RESERVATIONS ---------------------------

	public override bool CanReserve(AIAgent aiAgent)
    {
		return true;
    }
}
