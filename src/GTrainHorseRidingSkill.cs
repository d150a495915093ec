/// <summary>
/// Cooperative goal for horse riding that pairs a rider with a mount and may stay mounted while
/// executing. Animals get the Animal_remainMounted state and a neutral personal priority of 0, and
/// NPCs get NPC_trainHorseRidingSkill. An NPC gets base priority in one of two cases, and -1
/// otherwise. The first is learning: its work group is marked to have horses or it is a ruling
/// member, it lacks the riding skill, and the hour falls in the fighting training window, whose
/// start is inclusive and whose default end is exclusive. The second is leisure: a ruling member
/// who already rides, within the demesne's leisure hours. The partner bonus is a fixed entry.
/// </summary>
public class GTrainHorseRidingSkill : AICooperativeGoal
{
    public override bool CanBeMountedWhileExecuting => true;

    public GTrainHorseRidingSkill(IAIAgentType aiAgentType) : base(zone: null, activeOrganization: null)
    {
        goalName = "GTrainHorseRidingSkill";
        if (aiAgentType is ActiveAnimal)
        {
            AddGoalState("Animal_remainMounted", true, true);
        }
        else
        {
            AddGoalState("NPC_trainHorseRidingSkill", true, true);
        }
        speechBubbleIcon = NPCManager.instance.skillFactory.GetSkillIcon(Skills.SkillName.HorseRiding);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    private static bool ShouldPrioritizeToLearn(AIAgent aiAgent, uint hourOfDay)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.GetAssignedWorkGroup().GetIsMarkedToHaveHorses() || activeNPC.IsRulingMember())
        {
            if (!activeNPC.worldNPC.HasSkill(Skills.SkillName.HorseRiding) && hourOfDay >= MilitaryManager.instance.militaryData.trainFightingSkillStartHour)
            {
                return hourOfDay < MilitaryManager.instance.militaryData.trainFightingSkillEndHour;
            }
            return false;
        }
        return false;
    }

    private static bool ShouldPrioritizeForLeisure(AIAgent aiAgent, uint hourOfDay)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.IsRulingMember() && activeNPC.worldNPC.HasSkill(Skills.SkillName.HorseRiding))
        {
            if (hourOfDay >= DemesneManager.instance.demesneData.horseRidingLeisureStartHour)
            {
                return hourOfDay < DemesneManager.instance.demesneData.horseRidingLeisureEndHour;
            }
            return false;
        }
        return false;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        if (aiAgent.AIAgentType is ActiveNPC)
        {
            uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
            if (ShouldPrioritizeToLearn(aiAgent, hourOfDay))
            {
                return AIGoalPriorities.basePriorities[goalName];
            }
            if (ShouldPrioritizeForLeisure(aiAgent, hourOfDay))
            {
                return AIGoalPriorities.basePriorities[goalName];
            }
            return -1f;
        }
        return 0f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GTrainHorseRidingSkill"];
    }
}
