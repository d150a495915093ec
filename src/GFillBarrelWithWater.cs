/*
 * Defines a zone-bound goal whose target state is NPC_fillCasketWithWater, scored at a flat base
 * priority on the Standard layer for every agent.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFillBarrelWithWater : AIGoal
{
    public GFillBarrelWithWater(Zone zone) : base(zone, null)
    {
        goalName = "G_FillBarrelWithWater";
        AddGoalState("NPC_fillCasketWithWater");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Water);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }


    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The lookup key has no underscore, unlike goalName, so the table entry read is
        // GFillBarrelWithWater and not G_FillBarrelWithWater.
        return AIGoalPriorities.basePriorities["GFillBarrelWithWater"];
    }
}
