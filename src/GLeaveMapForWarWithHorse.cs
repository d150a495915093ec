/// <summary>
/// Cooperative war-departure goal whose goal state depends on the agent type passed in: animals get
/// Animal_remainMounted, every other type gets Agent_leaveVillageForWar. For an NPC whose work
/// group IsLeavingMap, the personal priority is the "GLeaveMapForWarWithHorsePrioritized" entry if
/// it is an important person, otherwise this goal's own base value. An NPC whose group is not
/// leaving gets -1, and any non-NPC agent gets 0. The partner bonus is one fixed value, whichever
/// two agents are paired.
/// </summary>
public class GLeaveMapForWarWithHorse : AICooperativeGoal {
    public override bool CanBeMountedWhileExecuting => true;
    public GLeaveMapForWarWithHorse(IAIAgentType aiAgentType) : base(null, null) {
        goalName = "GLeaveMapForWarWithHorse";
        if (aiAgentType is ActiveAnimal) {
            AddGoalState("Animal_remainMounted", true);
        }
        else {
            AddGoalState("Agent_leaveVillageForWar", true);
        }

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }
    protected override float CalculatePriorityPersonal(AIAgent aiAgent) {
        ActiveNPC activeNpc = aiAgent.AIAgentType as ActiveNPC;
        if (activeNpc != null) {
            if (activeNpc.GetAssignedWorkGroup().IsLeavingMap()) {
                if (activeNpc.baseNPC.IsImportantPerson()) {
                    return AIGoalPriorities.basePriorities["GLeaveMapForWarWithHorsePrioritized"];
                }
                return AIGoalPriorities.basePriorities[goalName];
            }
        }
        else {
            return 0;
        }
        return -1f;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem) {
        return AIGoalPriorities.partnerBonuses[goalName];
    }

}
