/// <summary>
/// Lets NPCs train fighting from trainFightingSkillStartHour (inclusive) to an end hour (exclusive)
/// taken from the military data. It returns base priority inside that window and -1 outside it. The
/// end hour switches to trainFightingSkillEndHourIfKnown when the NPC already knows the skill it
/// would fight with. That skill belongs to the right-hand item, or is fist fighting if the hand is
/// empty or the item has no skill. Agents that are not NPCs keep the default end hour. The
/// current-goal bonus is time-based.
/// </summary>
public class GTrainFightingSkill : AIGoal
{
    public override CurrentGoalBonusUsage currentGoalBonusUsage => CurrentGoalBonusUsage.TimeBased;

    public GTrainFightingSkill() : base(zone: null, activeOrganization: null)
    {
        goalName = "GTrainFightingSkill";
        AddGoalState("NPC_trainFightingSkill", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        ulong endHour = MilitaryManager.instance.militaryData.trainFightingSkillEndHour;
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC != null)
        {
            Equipment equipment = activeNPC.equipments[EquipmentSlot.RightHand];
            if (((equipment == null || equipment.GetAssociatedSkill() == Skills.SkillName.Undefined) && activeNPC.worldNPC.aquiredSkills.Contains(Skills.SkillName.FistFighting)) || (equipment != null && activeNPC.worldNPC.aquiredSkills.Contains(equipment.GetAssociatedSkill())))
            {
                endHour = MilitaryManager.instance.militaryData.trainFightingSkillEndHourIfKnown;
            }
        }
        if (hourOfDay >= MilitaryManager.instance.militaryData.trainFightingSkillStartHour && hourOfDay < endHour)
        {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }
}
