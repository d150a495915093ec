/// <summary>
/// Gives an agent base priority to carry all inventory in four organization situations and -1
/// otherwise. Self-owned organizations qualify unless they are a caravan or noble house, and
/// caravans only while collecting. Noble houses qualify only while not hosted in a villa, and
/// settlement-owned ones only when they own no zones. The checks run in that order and the first
/// match returns, so a self-owned caravan falls through to the caravan check.
/// </summary>
public class GCarryAllInventory : AIGoal
{
    public GCarryAllInventory() : base(null, null)
	{
		goalName = "GCarryAllInventory";
		AddGoalState("NPC_carryAllInventory");

		this.speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);

		this.priorityLayer = AIGoalPriorityLayer.Standard;
	}

	//PRIORITY-------------------------------------------------

	public override float CalculatePriority(AIAgent aiAgent)
	{
		var actOrg = aiAgent.AIAgentType.GetActiveOrganization();
		var orgOwner = actOrg.GetOrganizationOwner();
		var orgType = actOrg.GetOrganizationType();

		if(orgOwner == OrganizationOwner.Self && orgType != OrganizationType.Caravan && orgType != OrganizationType.NobleHouse)
        {
			return AIGoalPriorities.basePriorities["GCarryAllInventory"];
		}
		else if(orgType == OrganizationType.Caravan && actOrg.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Collecting)
        {
			return AIGoalPriorities.basePriorities["GCarryAllInventory"];
		}
		else if(orgType == OrganizationType.NobleHouse && actOrg.worldOrganization.hostedInVilla == null)
        {
			return AIGoalPriorities.basePriorities["GCarryAllInventory"];
		}
		else if(orgOwner == OrganizationOwner.Settlement && actOrg.GetOwnedZones().Count == 0)
        {
			return AIGoalPriorities.basePriorities["GCarryAllInventory"];
		}
		return -1f;
	}

	//BEGIN---------------------------------

	public override void BeginExecution()
	{

	}

    public override void EndExecution()
    {

    }
}
