/*
 * A fruit-harvest goal built for an organization rather than a zone, grouped as FarmFieldWork.
 * Non-labourers of the demesne get -1 and every other NPC gets the base priority. Reservation is
 * allowed for every agent.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHarvestFruits : AIGoal
{
    /// <summary>
    /// Passes the organization as the second base argument and null for the zone.
    /// </summary>
    public GHarvestFruits(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GHarvestFruits";
        AddGoalState("NPC_harvestedFruits", true);
        priorityLayer = AIGoalPriorityLayer.Standard;

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HarvestFruits);
    }

    /// <inheritdoc />
    public override AIGoalGroup GoalGroup => AIGoalGroup.FarmFieldWork;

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
        //Exclude workers and staff
        if ((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne())
        {
            return -1;
        }

        return AIGoalPriorities.basePriorities["GHarvestFruits"];
    }

    /// <inheritdoc />
    public override bool CanReserve(AIAgent aiAgent)
    {
        // Returns true for every agent without checking any state of the goal.
        return true;
    }
}
