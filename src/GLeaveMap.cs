/*
 * Decides when an NPC or animal pursues the Agent_leaveVillage state, and caps how many NPCs of
 * one organization may claim it. NPCs qualify when their organization ShouldLeaveMap and enough
 * unreserved members remain; animals qualify through their herd first, then their organization.
 * Reserve and FreeReservation maintain reservedAgents, which CalculatePriority and CanReserve both
 * subtract from the member count.
 */
using System.Collections.Generic;

public class GLeaveMap : AIGoal {
    private List<AIAgent> reservedAgents = new List<AIAgent>();

    public override bool CanBeMountedWhileExecuting => true;
    public GLeaveMap(ActiveOrganization activeOrganization = null) : base(null, activeOrganization) {
        goalName = "GLeaveMap";
        AddGoalState("Agent_leaveVillage", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.LeaveVillage);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC activeNpc = aiAgent.AIAgentType as ActiveNPC;
        if (activeNpc != null) {
            ActiveOrganization activeOrganization = activeNpc.GetActiveOrganization();
            // Counts members not yet reserved, adds this agent back if it holds a reservation, and
            // needs more than the family-animal count. With 5 members, 2 reserved and 3 animals, a
            // reserved agent gets 5-2+1=4>3 and keeps the goal; an unreserved one gets 3>3, false,
            // and receives -1.
            if (activeOrganization.ShouldLeaveMap() && activeOrganization.GetActiveMembers().Count - this.reservedAgents.Count + (this.reservedAgents.Contains(aiAgent) ? 1 : 0) > activeOrganization.GetActiveFamilyAnimals(AnimalName.Undefined).Count) {
                return AIGoalPriorities.basePriorities[goalName];
            }
        }
        else {
            ActiveAnimal activeAnimal = aiAgent.AIAgentType as ActiveAnimal;
            if (activeAnimal != null) {
                Herd herd = activeAnimal.GetHerd();
                if (herd != null && herd.ShouldLeaveMap()) {
                    return AIGoalPriorities.basePriorities[goalName];
                }

                ActiveOrganization activeOrganization = activeAnimal.GetActiveOrganization();
                if (activeOrganization != null && activeOrganization.ShouldLeaveMap()) {
                    return AIGoalPriorities.basePriorities[goalName];
                }
            }
        }
        return -1f;
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }
    public override bool CanReserve(AIAgent aiAgent) {
        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
        // Non-NPCs and NPCs without an organization can always reserve. Here the agent is not
        // added back: with 5 members and 3 animals, the first two reservations see 5 and 4, both
        // above 3, and the third sees 3 and is refused.
        return !(aiAgent.AIAgentType is ActiveNPC) || activeOrganization == null || activeOrganization.GetActiveMembers().Count - this.reservedAgents.Count > activeOrganization.GetActiveFamilyAnimals(AnimalName.Undefined).Count;
    }
    public override void Reserve(AIAgent aiAgent) {
        this.reservedAgents.Add(aiAgent);
    }
    public override void FreeReservation(AIAgent aiAgent) {
        this.reservedAgents.Remove(aiAgent);
    }
}
