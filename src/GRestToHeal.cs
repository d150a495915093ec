/*
 * Goal for an NPC to rest in order to heal, shown with the nursing profession icon. It yields the
 * base priority while ShouldRestToHeal is true and -1 otherwise, and the agent must be an
 * ActiveNPC.
 */
using UnityEngine;


public class GRestToHeal : AIGoal
{
    public GRestToHeal() : base(null)
    {
        goalName = "GRestToHeal";

        AddGoalState("Agent_restToHeal", true, true);

        speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Nursing);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;

        if (npc.ShouldRestToHeal())
            return AIGoalPriorities.basePriorities["GRestToHeal"];

        return -1;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
