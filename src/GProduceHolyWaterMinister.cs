/*
 * Fallback holy-water goal for the minister. It fires only on a Sunday service day when the
 * minister's organisation has a Monks work group and the first such group has no members. It
 * shares the GProduceHolyWater base priority key with the work-group goal, and its first resource
 * flow targets Other.
 */
using System.Collections.Generic;

public class GProduceHolyWaterMinister : AIGoal
{
    public override ResourceFlowTargetType firstResourceFlowTarget { get => ResourceFlowTargetType.Other; }

    public GProduceHolyWaterMinister(Zone zone) : base(zone, null)
    {
        goalName = "GProduceHolyWaterMinister";

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.HolyWater);
        AddProduceGoalState(ResourceName.HolyWater);
        priorityLayer = AIGoalPriorityLayer.Standard;

    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        int dayOfSeason = (int)WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        List<WorkGroup> workGroups;
        // The Count check guards the workGroups[0] index. A missing Monks key makes TryGetValue
        // false and short-circuits before that point.
        if (activeNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Minister && ClergyManager.instance.IsSundayServiceDay()
            && activeNPC.GetWorldOrganization().GetWorkGroups().TryGetValue(WorkGroupName.Monks, out workGroups)
            && workGroups.Count > 0 && workGroups[0].GetMemberCount() == 0)
        {
            return AIGoalPriorities.basePriorities["GProduceHolyWater"];
        }

        return -1;

    }
}
