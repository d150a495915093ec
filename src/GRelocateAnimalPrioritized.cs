/*
 * Zone-bound cooperative animal-relocation goal that shares the Agent_relocatedAnimal goal state
 * with GRelocateAnimal but reads its own priority key. Agents get the base priority while the zone
 * holds animals. NPCs excluded as non-labourers-or-stablehands of the demesne get -1 instead.
 */
using UnityEngine;


public class GRelocateAnimalPrioritized : AICooperativeGoal
{
    public GRelocateAnimalPrioritized(Zone parent, ActiveOrganization activeOrganization = null) : base(parent, activeOrganization)
    {
        goalName = "GRelocateAnimalPrioritized";

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);

        priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("Agent_relocatedAnimal", true, true);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        // With no zone there are no animals to count, so this returns 0 before the zone cast
        // below.
        if (zone == null)
            return 0;

        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc != null && npc.worldNPC.IsNonLabourerOrStablehandOfDemesne())
            return -1;

        if (((ZoneBehaviors.IAnimalZone)zone.GetZoneBehaviour()).GetAnimalsInZone().Count == 0)
            return -1;

        return AIGoalPriorities.basePriorities[goalName];
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses[goalName];
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
}
