/*
 * Counterpart of the build-service purchase goal for blueprints that no organisation owns. It
 * reads the world manager's shared per-tier module instead of the agent's organisation, and it
 * keeps only the demesne non-labourer exclusion, with no clergy check. Reservation works the same
 * way, one agent at a time.
 */
using System.Collections.Generic;

public class GPurchaseBuildServiceUnowned : AIGoal
{
    private BuildableTierName buildableTierName;

    private List<AIAgent> reservingAgents = new List<AIAgent>();

    public GPurchaseBuildServiceUnowned(ActiveOrganization activeOrganization, BuildableTierName buildableTierName) : base(null, activeOrganization)
    {
        this.buildableTierName = buildableTierName;
        goalName = "GPurchaseBuildServiceUnowned";
        AddGoalState($"NPC_purchaseBuildServiceUnowned{buildableTierName.ToString()}");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The reservation check comes before the blueprint test, so a reserver keeps the goal even
        // after the tier's lists empty, until it frees the reservation.
        if (reservingAgents.Contains(aiAgent))
        {
            return AIGoalPriorities.basePriorities["GPurchaseBuildServiceUnowned"];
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

        AvailableBlueprintsModule blueprintsModule = WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[buildableTierName];
        if (blueprintsModule.startedBlueprints.Count > 0 || blueprintsModule.blueprintPriorityList.Count > 0)
        {
            return AIGoalPriorities.basePriorities["GPurchaseBuildServiceUnowned"];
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
