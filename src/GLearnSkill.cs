/*
 * A per-skill study goal: the skill name is appended to goalName, to the goal state and to the
 * priority key, so a skill X gives GLearnSkillX and NPC_learnSkillX. It is offered only within the
 * study hours from the NPC data, and it reports time-based current-goal bonus usage.
 */
#region

using System.Collections.Generic;
using UnityEngine.Scripting;

#endregion

[Preserve]
public class GLearnSkill : AIGoal
{
    private List<AIAgent> reservedAgents;
    private Skills.SkillName skillName;

    public GLearnSkill(Skills.SkillName skillName) : base(null, null)
    {
        this.skillName = skillName;
        reservedAgents = new List<AIAgent>();
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Manuscript);
        priorityLayer = AIGoalPriorityLayer.Standard;
        goalName = "GLearnSkill" + skillName;
        AddGoalState("NPC_learnSkill" + skillName);
    }


    /// <inheritdoc />
    public override CurrentGoalBonusUsage currentGoalBonusUsage => CurrentGoalBonusUsage.TimeBased;

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        uint hoursOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());

        // The start hour is inclusive and the end hour exclusive, within one day only; a start at
        // or after the end leaves no study hours.
        if (hoursOfDay >= NPCManager.instance.npcData.studySkillStartingHour &&
            hoursOfDay < NPCManager.instance.npcData.studySkillEndingHour)
        {
            // Each skill needs its own priority table entry, because the key includes the skill
            // name.
            return AIGoalPriorities.basePriorities["GLearnSkill" + skillName];
        }

        return -1;
    }
}
