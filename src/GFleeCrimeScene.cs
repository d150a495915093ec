/*
 * An Emergency-layer goal that moves an NPC away from a crime scene, offered only while the NPC's
 * criminal act state is Returning.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFleeCrimeScene : AIGoal
{
    public GFleeCrimeScene() : base(null, null)
    {
        goalName = "GFleeCrimeScene";
        AddGoalState("NPC_fleeCrimeScene");

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Any other criminal act state yields -1.
        if ((aiAgent.AIAgentType as ActiveNPC).GetCriminalActState() ==
            ActiveNPC.CriminalActState.Returning)
        {
            return AIGoalPriorities.basePriorities["GFleeCrimeScene"];
        }

        return -1;
    }
}
