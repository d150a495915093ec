/*
 * An Emergency goal that fires when an NPC or an animal is due to give birth, meaning pregnant or
 * fertilized with zero hours left. The agent type is tried as ActiveNPC first and as ActiveAnimal
 * only when that cast gives null; any other type gets -1.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GGiveBirth : AIGoal
{
    public GGiveBirth() : base(null, null)
    {
        goalName = "GGiveBirth";
        AddGoalState("NPC_GiveBirth");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.GivingBirth);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        // An NPC that is not due returns -1 without reaching the animal check, since the two
        // branches exclude each other.
        if (activeNPC != null)
        {
            //Npc
            if (activeNPC.isPregnant && activeNPC.hoursTillBirth == 0)
            {
                return AIGoalPriorities.basePriorities["GGiveBirth"];
            }
        }
        else
        {
            //NPC has to be animal
            ActiveAnimal activeAnimal = aiAgent.AIAgentType as ActiveAnimal;
            if (activeAnimal != null)
            {
                // Zero hours left marks the due moment; any positive count keeps the result at -1.
                if (activeAnimal.isFertalized && activeAnimal.hoursTillBirth == 0)
                {
                    return AIGoalPriorities.basePriorities["GGiveBirth"];
                }
            }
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
}
