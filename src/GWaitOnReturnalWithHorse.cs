/// <summary>
/// Mounted counterpart of waiting for a returning work group, run in the Emergency layer and
/// allowed to stay mounted. Animals get Animal_remainMounted and priority 0, and NPCs get
/// NPC_waitOnSpecificSpot. An NPC qualifies only while its work group returns from a departure and
/// it IsMounting. Important persons then read the GWaitOnReturnalWithHorsePrioritized key, and
/// others read plain goalName. Any other NPC gets -1. The partner bonus is fixed.
/// </summary>
public class GWaitOnReturnalWithHorse : AICooperativeGoal
{
    public override bool CanBeMountedWhileExecuting => true;

    public GWaitOnReturnalWithHorse(IAIAgentType aiAgentType) : base(zone: null, activeOrganization: null)
    {
        goalName = "GWaitOnReturnalWithHorse";
        if (aiAgentType is ActiveAnimal)
        {
            AddGoalState("Animal_remainMounted", true, true);
        }
        else
        {
            AddGoalState("NPC_waitOnSpecificSpot", true, true);
        }
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        if (aiAgent.AIAgentType is ActiveNPC activeNPC)
        {
            if (activeNPC.GetAssignedWorkGroup().IsReturningFromDeparture() && activeNPC.IsMounting())
            {
                if (activeNPC.baseNPC.IsImportantPerson())
                {
                    return AIGoalPriorities.basePriorities[goalName + "Prioritized"];
                }
                return AIGoalPriorities.basePriorities[goalName];
            }
            return -1f;
        }
        return 0f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GWaitOnReturnalWithHorse"];
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }
}
