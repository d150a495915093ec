/*
 * A zone goal to hunt animals while the organization's animal corpse count is below its wanted
 * stock. Reserve and FreeReservation keep a list of reserving agents, and each entry in that list
 * lowers the priority by one.
 */
#region

using System.Collections.Generic;
using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHuntAnimal : AIGoal
{
    /// <summary>
    /// Public, and changed by Reserve and FreeReservation; its count is subtracted from the
    /// priority.
    /// </summary>
    public List<AIAgent> reservedAgents = new List<AIAgent>();

    public GHuntAnimal(Zone zone) : base(zone, null)
    {
        goalName = "GHuntAnimal";
        AddGoalState("NPC_huntAnimal");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Hunting);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveOrganization activeOrganization = (aiAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        float wantedCorpseStock = activeOrganization.GetWantedCorpseStock();
        // Strict less-than: at or above the wanted stock, the goal scores -1.
        if (activeOrganization.GetCurrentAnimalCorpses() < wantedCorpseStock)
        {
            // Each reservation subtracts one; for example, a base of 50 with 3 reserved agents
            // gives 47.
            return AIGoalPriorities.basePriorities["GHuntAnimal"] - reservedAgents.Count;
        }

        return -1;
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <inheritdoc />
    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }

    /// <inheritdoc />
    public override void Reserve(AIAgent aiAgent)
    {
        // List.Add keeps duplicates, so an agent reserved twice counts twice.
        reservedAgents.Add(aiAgent);
        base.Reserve(aiAgent);
    }

    /// <inheritdoc />
    public override void FreeReservation(AIAgent aiAgent)
    {
        // List.Remove drops only the first match and does nothing when the agent is absent.
        reservedAgents.Remove(aiAgent);
        base.FreeReservation(aiAgent);
    }
}
