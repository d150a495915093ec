/*
 * A cooperative Emergency goal to hand over a child, offered while the NPC's world organization
 * has an adoption target set.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHandOverChild : AICooperativeGoal
{
    public GHandOverChild() : base(null, null)
    {
        goalName = "GHandOverChild";
        AddGoalState("NPC_handOverChild");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.GivingBirth);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC.GetWorldOrganization().adoptionTargetNPC != null)
        {
            return AIGoalPriorities.basePriorities["GHandOverChild"];
        }

        // Returns 0, not -1, when there is no adoption target.
        return 0;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        // A fixed 20 for any pair of agents, rather than an entry from the partner bonus table.
        return 20f;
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
