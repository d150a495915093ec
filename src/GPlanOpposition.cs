/*
 * Gives an opposition leader a Standard-layer goal toward NPC_planOpposition.
 */
using UnityEngine;

public class GPlanOpposition : AIGoal {
    public GPlanOpposition() : base(null, null) {
        goalName = "GPlanOpposition";
        AddGoalState("NPC_planOpposition", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        // Only the NPC that GetOppositionLeaderForNPC returns as its own leader qualifies, and
        // only while ShouldPlanForOpposition holds for it.
        if (OppositionManager.instance.GetOppositionLeaderForNPC(npc) == npc && OppositionManager.instance.ShouldPlanForOpposition(npc)) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }
}
