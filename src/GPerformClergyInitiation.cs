/*
 * Cooperative, emergency-layer goal toward NPC_performedClergyInitiation, using the Monks work
 * group icon. It becomes available only late on Sunday service days, or late on any day in
 * Tutorial mode.
 */
using System.Collections.Generic;

public class GPerformClergyInitiation : AICooperativeGoal {
    private List<AIAgent> reservedAgents;
    public GPerformClergyInitiation() : base(null, null) {
        reservedAgents = new List<AIAgent>();
        speechBubbleIcon = NPCManager.instance.workGroupFactory.GetWorkGroupIcon(WorkGroupName.Monks);
        priorityLayer = AIGoalPriorityLayer.Emergency;

        goalName = "GPerformClergyInitiation";
        AddGoalState("NPC_performedClergyInitiation", true);
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent) {
        uint worldTime = GameManager.instance.GetWorldTime();
        WorldTime.GetDayOfSeasonIndex(worldTime);
        // Tutorial mode skips the Sunday check, but the hour check still applies. If
        // sundayServiceStopHour is 12, hour 11 gives -1 and hour 12 or later gives the base
        // priority.
        if (GameManager.instance.gameMode == GameMode.Tutorial || ClergyManager.instance.IsSundayServiceDay()) {
            if (WorldTime.GetHourOfDay(worldTime) >= ClergyManager.instance.clergyData.sundayServiceStopHour) {
                return AIGoalPriorities.basePriorities["GPerformClergyInitiation"];
            }
            
        }
        return -1f;
    }

    /// <summary>
    /// Every pairing gets the same fixed bonus.
    /// </summary>
    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem) {
        return AIGoalPriorities.partnerBonuses["GPerformClergyInitiation"];
    }
}
