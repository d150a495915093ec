/*
 * Emergency-layer goal that drives an agent toward not having a bad body temperature. The goal
 * gets its base priority when the agent already pursues it. It also gets that priority when the
 * magnitude of the agent's body temperature reaches the threshold in its stable-temperature need
 * definition. In every other case it returns -1.
 */
using UnityEngine;
using Needs;

public class GRegulateBodyTemperature : AIGoal
{
    public GRegulateBodyTemperature() : base(null)
    {
        goalName = "GRegulateBodyTemperature";

        AddGoalState("NPC_hasBadTemperature", false, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.WarmUp);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Once chosen, the goal keeps its priority even after the temperature falls back under the
        // threshold.
        if (aiAgent.currentGoal is GRegulateBodyTemperature)
            return AIGoalPriorities.basePriorities[goalName];

        //Check if exposure absolute temperature is above threshold to regulate
        ActiveNPC npc = (aiAgent.AIAgentType as ActiveNPC);
        StableTemperatureAgentNeedDefinition tempNeedDefinition =
            (aiAgent.needs[AgentNeedName.StableTemperature].GetNeedDefinition() as StableTemperatureAgentNeedDefinition);
        // Abs makes hot and cold deviations count alike: with a threshold of 5, a body temperature
        // of -6 gives 6 and qualifies.
        if (Mathf.Abs(npc.AIAgent.bodyTemperature) >= tempNeedDefinition.regulateBodyTempAbsThreshold)
            return AIGoalPriorities.basePriorities[goalName];

        return -1;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
