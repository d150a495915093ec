/*
 * Standard goal for relocating prioritized resources, with Other as its first resource-flow
 * target. Non-labourers of the demesne get -1. Everyone else gets the base priority read under the
 * GRelocatePrioritizedResources key, which differs from the goalName set below.
 */
using UnityEngine;


public class GRelocatePrioritizedResources : AIGoal
{
    public override ResourceFlowTargetType firstResourceFlowTarget { get => ResourceFlowTargetType.Other; }

    public GRelocatePrioritizedResources(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GCollectWrongStoredResources";

        AddGoalState("NPC_relocatePrioritizedResources", true, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.AutoStorage);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if(((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne()))
            return -1;

        return AIGoalPriorities.basePriorities["GRelocatePrioritizedResources"];
    }
}
