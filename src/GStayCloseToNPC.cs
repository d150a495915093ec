/// <summary>
/// Keeps an NPC near a chosen target: the goal returns base priority only while the agent's
/// worldNPC has a stayCloseToTarget that still has an active NPC, and -1 otherwise, under the
/// NPC_stayCloseToNPC state.
/// </summary>
public class GStayCloseToNPC : AIGoal
{
    public GStayCloseToNPC() : base(zone: null, activeOrganization: null)
    {
        goalName = "GStayCloseToNPC";
        AddGoalState("NPC_stayCloseToNPC", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.SteelShield);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        WorldNPC worldNPC = (aiAgent.AIAgentType as ActiveNPC).worldNPC;
        if (worldNPC.stayCloseToTarget != null && worldNPC.stayCloseToTarget.HasActiveNPC())
        {
            return AIGoalPriorities.basePriorities[goalName];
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
