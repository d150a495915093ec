/*
 * Emergency cooperative goal for moving a criminal to a bench, and it forbids storing away before
 * it runs. NPCs for which ACRelocateCriminalToBench.RequireRelocationToBench holds get the base
 * priority. Military NPCs of the demesne get 0, and all others get -1.
 */
using UnityEngine;


public class GRelocateCriminalToBench : AICooperativeGoal
{
    public override bool ForbidStoreAwayBeforeRunning { get => true; }

    public GRelocateCriminalToBench() : base(null)
    {
        goalName = "GRelocateCriminalToBench";

        AddGoalState("NPC_relocatedCriminal", true, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        // An agent already running this goal keeps it at base priority without the checks below.
        if (aiAgent.currentGoal is GRelocateCriminalToBench)
            return AIGoalPriorities.basePriorities["GRelocateCriminalToBench"];

        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (ACRelocateCriminalToBench.RequireRelocationToBench(npc))
            return AIGoalPriorities.basePriorities["GRelocateCriminalToBench"];

        if (npc.worldNPC.IsMilitaryOfDemesne())
            return 0;

        return -1;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GRelocateCriminalToBench"];
    }
}
