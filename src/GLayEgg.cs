/*
 * An Emergency goal that has a female adult animal lay an egg once its hours until the next egg
 * reach zero.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GLayEgg : AIGoal
{
    public GLayEgg() : base(null, null)
    {
        goalName = "GLayEgg";
        AddGoalState("Agent_eggLaid");

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HaveSex);

        priorityLayer = AIGoalPriorityLayer.Emergency;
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
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The agent is cast to ActiveAnimal; all three conditions must hold, or the result is -1.
        ActiveAnimal parent = aiAgent.AIAgentType as ActiveAnimal;

        if (parent.baseAnimal.gender == Gender.Female &&
            parent.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult &&
            parent.hoursTillNextEgg == 0)
        {
            return AIGoalPriorities.basePriorities["GLayEgg"];
        }

        return -1;
    }
}
