/*
 * Emergency cooperative goal for escorting a criminal to execution, gated on CriminalityManager
 * saying that leashing should start. An NPC scheduled for execution today gets the base priority.
 * Guards, jailors and executioners get 0 through CanLeashCriminal. Anyone else gets -1, and so
 * does every agent while the gate is closed.
 */
using UnityEngine;


public class GRelocateCriminalToExecution : AICooperativeGoal
{
    public override bool ForbidStoreAwayBeforeRunning { get => true; }

    public GRelocateCriminalToExecution() : base(null)
    {
        goalName = "GRelocateCriminalToExecution";

        AddGoalState("NPC_relocatedCriminalToExecution", true, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <summary>
    /// Public static check that is true for guards or jailors of the demesne, and for any NPC whose
    /// important-person type is Executioner.
    /// </summary>
    public static bool CanLeashCriminal(ActiveNPC npc)
    {
        return (npc.worldNPC.IsGuardOrJailorOfDemesne() || npc.baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        if (!CriminalityManager.instance.ShouldStartLeashingCriminalsToExecution())
            return -1;

        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        //If the criminal is scheduled for execution today, anyone can escort him to execution
        if (CriminalityManager.instance.IsScheduledForExecutionToday(npc))
            return AIGoalPriorities.basePriorities["GRelocateCriminalToExecution"];

        if (CanLeashCriminal(npc))
            return 0;
        
        return -1;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GRelocateCriminalToExecution"];
    }
}
