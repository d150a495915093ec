/*
 * An Emergency goal to flee a fight, offered only while the agent's combat state is Fleeing.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFleeFromCombat : AIGoal
{
    public GFleeFromCombat() : base(null, null)
    {
        goalName = "GFleeFromCombat";
        AddGoalState("Agent_fleeFight", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegative);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (aiAgent.GetCombatState() == AIAgent.CombatState.Fleeing)
        {
            // Adds 100 while the agent's current goal is GMoveToFight or GFight; for example, a
            // base of 80 scores 180, so leaving an active fight scores higher than fleeing
            // otherwise.
            return AIGoalPriorities.basePriorities["GFleeFromCombat"] +
                   (aiAgent.currentGoal is GMoveToFight or GFight ? 100 : 0);
        }

        return -1;
    }
}
