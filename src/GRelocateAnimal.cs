/*
 * Cooperative goal for relocating an animal. NPCs of caravan families qualify when the family has
 * active animals, and they read a separate caravan priority key. Other NPCs qualify when the
 * goal's zone holds animals. NPCs excluded as non-stablehands of the demesne get -1, and every
 * pairing earns this goal's fixed partner bonus.
 */
using UnityEngine;


public class GRelocateAnimal : AICooperativeGoal
{
    public GRelocateAnimal(Zone parent, ActiveOrganization activeOrganization = null) : base(parent, activeOrganization)
    {
        goalName = "GRelocateAnimal";

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);

        priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("Agent_relocatedAnimal", true, true);
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        // Non-NPC agents get 0, which differs from the -1 rejections below.
        if (npc == null)
            return 0;

        if (npc.worldNPC.IsNonStablehandOfDemesne())
            return -1;

        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        if (activeOrganization.baseOrganization.IsCaravanFamily())
        {
            // A caravan family with no active animals has nothing to move, so the goal is
            // rejected.
            if (activeOrganization.GetActiveFamilyAnimals(AnimalName.Undefined).Count == 0)
                return -1;

            return AIGoalPriorities.basePriorities["GRelocateAnimalCaravan"];
        }

        // The zone's behaviour must implement IAnimalZone, or this cast throws.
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
