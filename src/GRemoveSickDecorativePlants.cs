/*
 * Standard goal for removing sick decorative plants, shown with the treat-decorative-crops icon.
 * Every agent gets the same base priority, read under the GRemoveSickDecorativePlants key rather
 * than under goalName. The execution hooks do nothing.
 */
using UnityEngine;


public class GRemoveSickDecorativePlants : AIGoal
{
    public GRemoveSickDecorativePlants() : base(null)
    {
        goalName = "G_RemoveSickDecorativePlants";

        AddGoalState("NPC_RemoveSickDecorativePlant", true, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TreatDecorativeCrops);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GRemoveSickDecorativePlants"];
    }
}
