/*
 * Single-buyer goal for purchasing a build service for one buildable tier on behalf of the agent's
 * organisation. The reserver keeps the base priority and blocks others. Otherwise, non-labourers
 * of the demesne and clergy who are neither monks nor novitiates are excluded. The goal applies
 * when the organisation's unrequested non-buildable blueprints for the tier include a started or
 * queued blueprint.
 */
using System.Collections.Generic;

public class GPurchaseBuildService : AIGoal
{
    private BuildableTierName buildableTierName;

    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseBuildService(ActiveOrganization activeOrganization, BuildableTierName buildableTierName) : base(null, activeOrganization)
    {
        this.buildableTierName = buildableTierName;
        goalName = "GPurchaseBuildService";
        // Each tier gets its own goal state, for example a tier named X gives
        // NPC_purchaseBuildServiceX, while goalName is the same for all tiers.
        AddGoalState($"NPC_purchaseBuildService{buildableTierName.ToString()}");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (reservingAgents.Contains(aiAgent))
        {
            return AIGoalPriorities.basePriorities["GPurchaseBuildService"];
        }

        if (reservingAgents.Count > 0)
        {
            return -1;
        }

        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.worldNPC.IsNonLabourerOfDemesne())
        {
            return -1;
        }

        if (activeNPC.worldNPC.IsNonMonkOrNovitiateOfClergy())
        {
            return -1;
        }

        // The dictionary indexer throws KeyNotFoundException if the organisation has no entry for
        // this tier.
        AvailableBlueprintsModule blueprintsModule = activeNPC.GetActiveOrganization().nonBuildableUnrequestedBlueprints[buildableTierName];
        if (blueprintsModule.startedBlueprints.Count > 0 || blueprintsModule.blueprintPriorityList.Count > 0)
        {
            return AIGoalPriorities.basePriorities["GPurchaseBuildService"];
        }

        return -1;
    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        return reservingAgents.Count == 0;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        reservingAgents.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservingAgents.Remove(aiAgent);
    }
}
