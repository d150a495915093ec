/*
 * Emergency-layer cooperative goal for moving a family's animals when the family should leave the
 * map. An NPC gets the base priority only while its organization has active animals and also
 * reports that it should leave. Other NPCs get -1, non-NPC agents get 0, and pairs get this goal's
 * fixed partner bonus.
 */
using UnityEngine;


public class GRelocateAnimalLeaving : AICooperativeGoal
{
    public GRelocateAnimalLeaving(Zone parent, ActiveOrganization activeOrganization = null) : base(parent, activeOrganization)
    {
        goalName = "GRelocateAnimalLeaving";

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);

        priorityLayer = AIGoalPriorityLayer.Emergency;

        AddGoalState("Agent_relocatedLeavingAnimal", true, true);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc != null)
        {
            ActiveOrganization activeOrganization = npc.GetActiveOrganization();

            // Both conditions are needed: an organization that is leaving without any animals does
            // not take this goal.
            if (activeOrganization.GetActiveFamilyAnimals(AnimalName.Undefined).Count > 0 && activeOrganization.ShouldLeaveMap())
                return AIGoalPriorities.basePriorities[goalName];
        }
        else
            return 0;

        return -1;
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
