/*
 * Cooperative goal that pairs an NPC with a wild animal in order to relocate it. NPCs get the base
 * priority unless they are excluded as non-stablehands of the demesne. An animal gets 0 only once
 * it is marked to be leashed, and any other agent gets -1. Pairs always earn this goal's fixed
 * partner bonus.
 */
using UnityEngine;


public class GRelocateWildAnimal : AICooperativeGoal
{
    public GRelocateWildAnimal(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GRelocateWildAnimal";

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);

        priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("Agent_relocatedWildAnimal", true, true);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc != null)
        {
            if (npc.worldNPC.IsNonStablehandOfDemesne())
                return -1;

            return AIGoalPriorities.basePriorities["GRelocateWildAnimal"];
        }

        ActiveAnimal animal = aiAgent.AIAgentType as ActiveAnimal;
        // An animal that is not marked falls through to -1.
        if (animal != null && animal.IsMarkedWildAnimalToBeLeashed())
            return 0;

        return -1;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GRelocateWildAnimal"];
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {
        
    }
}
