/*
 * Defines an emergency-layer goal that has an NPC present an issue at a public hearing.
 */
using UnityEngine;

public class GPresentPublicHearingIssue : AIGoal
{
    public GPresentPublicHearingIssue() : base(null, null)
    {
        goalName = "GPresentPublicHearingIssue";
        AddGoalState("NPC_presentPublicHearingIssue", true, true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        // All three conditions must hold: the NPC has an unresolved encounter, a hearing should be
        // active, and no coup opposition is in its active state. Any one of them failing returns
        // -1.
        if (PublicHearingManager.instance.HasUnresolvedEncounter(activeNPC) && PublicHearingManager.instance.PublicHearingShouldBeActive() && !OppositionManager.instance.IsOppositionInActiveState(OppositionGroupTypes.Coup))
        {
            return AIGoalPriorities.basePriorities["GPresentPublicHearingIssue"];
        }
        else
        {
            return -1;
        }
    }
}
