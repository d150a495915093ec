/*
 * Cooperative goal for passing on one skill, built once per skill. It returns base priority only
 * during library hours, from libraryOpenHour inclusive to libraryCloseHour exclusive, and -1
 * outside them. Partners from a clergy organization add ten to the bonus.
 */
using System.Collections.Generic;

public class GTransferSkill : AICooperativeGoal
{
    private List<AIAgent> reservedAgents;

    private Skills.SkillName skillName;

    public GTransferSkill(Skills.SkillName skillName) : base(null, null)
    {
        this.skillName = skillName;
        reservedAgents = new List<AIAgent>();
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Manuscript);
        priorityLayer = AIGoalPriorityLayer.Standard;
        // The skill is appended to the name and the state, so HorseRiding gives
        // GTransferSkillHorseRiding. The priority and bonus lookups below use the shared
        // GTransferSkill key instead.
        goalName = "GTransferSkill" + skillName.ToString();
        AddGoalState("NPC_transferSkill" + skillName.ToString(), true, true);
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (hourOfDay >= ClergyManager.instance.clergyData.libraryOpenHour && hourOfDay < ClergyManager.instance.clergyData.libraryCloseHour)
        {
            return AIGoalPriorities.basePriorities["GTransferSkill"];
        }
        return -1f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        if (aiAgentThem.AIAgentType.GetActiveOrganization().IsClergyOrganization())
        {
            // Example: with a base bonus of 5, a clergy partner yields 15 and any other partner 5.
            return AIGoalPriorities.partnerBonuses["GTransferSkill"] + 10;
        }
        return AIGoalPriorities.partnerBonuses["GTransferSkill"];
    }
}
