/*
 * Important-layer goal for relieving an NPC's loneliness. It fires when the social need exceeds
 * its threshold or when the NPC's normal drink-alcohol cooldown has expired. It also fires when
 * the celebration cooldown has expired while the NPC should attend a public celebration. Both
 * cooldown helpers follow one pattern: they interpolate a minute range by the NPC's cooldown
 * alpha, convert the result to seconds, and compare it with the time since the last drink.
 */
using UnityEngine;
using Needs;

public class GRemoveLoneliness : AIGoal
{
    public GRemoveLoneliness() : base(null)
    {
        goalName = "GRemoveLoneliness";

        AddGoalState("NPC_isLonely", false, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.LoseLoneliness);

        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC npc = (aiAgent.AIAgentType as ActiveNPC);
        AgentNeed socialNeed = aiAgent.needs[AgentNeedName.Social];
        SocialNeedNPCDefinition socialNeedDefinition = (socialNeed.GetNeedDefinition() as SocialNeedNPCDefinition);
        uint worldTime = GameManager.instance.GetWorldTime();

        if (HasNormalSocialNeedDeficiency(socialNeed, socialNeedDefinition) ||
            ShouldRemoveLonelinessByCooldown(npc, worldTime) ||
            ShouldRemoveLonelinessByCelebrationCooldown(npc, worldTime))
        {
            return AIGoalPriorities.basePriorities["GRemoveLoneliness"];
        }

        return -1;
    }

    private bool HasNormalSocialNeedDeficiency(AgentNeed socialNeed, SocialNeedNPCDefinition socialNeedDefinition)
    {
        // The comparison is strict, so a value exactly equal to the threshold does not count,
        // unlike the >= hunger checks.
        return socialNeed.GetValue() > socialNeedDefinition.socialNeedThreshold.percentage;
    }

    private bool ShouldRemoveLonelinessByCooldown(ActiveNPC npc, uint worldTime)
    {
        float alpha = npc.GetDrinkCooldownAlpha();
        DurationMinMax cooldownDuration = VisitorManager.instance.visitorData.drinkAlcoholNormalCooldown;
        // Minutes are lerped by alpha, rounded, then multiplied into seconds. For example, a 30 to
        // 90 minute range at alpha 0.5 gives 60 minutes, which is 3600 seconds.
        uint cooldownDurationSeconds = (uint)(Mathf.RoundToInt(Mathf.Lerp(cooldownDuration.durationMinutes.x, cooldownDuration.durationMinutes.y, alpha)) * 60);

        return worldTime >= npc.GetLastDrinkAlcoholTimestamp() + cooldownDurationSeconds;
    }

    private bool ShouldRemoveLonelinessByCelebrationCooldown(ActiveNPC npc, uint worldTime)
    {
        // The celebration cooldown applies only while the NPC should attend a celebration.
        if (!PublicCelebrationManager.instance.ShouldAttendPublicCelebration(npc))
            return false;

        float alpha = npc.GetDrinkCooldownAlpha();
        DurationMinMax cooldownDuration = VisitorManager.instance.visitorData.drinkAlcoholCelebrationCooldown;
        uint cooldownDurationSeconds = (uint)(Mathf.RoundToInt(Mathf.Lerp(cooldownDuration.durationMinutes.x, cooldownDuration.durationMinutes.y, alpha)) * 60);

        return worldTime >= npc.GetLastDrinkAlcoholTimestamp() + cooldownDurationSeconds;
    }
}
