/*
 * Structure-repair goal whose priority falls as more agents reserve it, while each reserving agent
 * gets one point back. Non-labourers of the demesne get -1. A clergy novitiate NPC reads the
 * GRepairStructureAfterLearning key instead, but only while the organization's first monks work
 * group has active members.
 */
using System.Collections.Generic;
using UnityEngine;


public class GRepairStructure : AIGoal
{
    private List<AIAgent> reservedAgents;

    public GRepairStructure(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GRepairStructure";

        AddGoalState("NPC_repairStructure", true, true);

        reservedAgents = new List<AIAgent>();

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Construct);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc.worldNPC.IsNonLabourerOfDemesne())
            return -1;

        if (npc.GetWorldOrganization().IsClergyOrganization() && npc.GetAssignedWorkGroupName() == WorkGroupName.Novitiate &&
            npc.GetWorldOrganization().GetWorkGroups()[WorkGroupName.Monks][0].GetActiveMembers().Count > 0)
            return AIGoalPriorities.basePriorities["GRepairStructureAfterLearning"] - reservedAgents.Count + (reservedAgents.Contains(aiAgent) ? 1 : 0);
        
        return AIGoalPriorities.basePriorities["GRepairStructure"] - reservedAgents.Count + (reservedAgents.Contains(aiAgent) ? 1 : 0);
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        //No real reservation, just priority
        return true;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        // Every reservation lowers the priority that all agents see for this instance by one.
        reservedAgents.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservedAgents.Remove(aiAgent);
    }
}
