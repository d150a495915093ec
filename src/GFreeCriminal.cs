/*
 * A cooperative goal to relocate and free a jailed criminal. The personal score is the base
 * priority for a jailed NPC due for release, zero for guards and jailors of the demesne, and -1
 * for everyone else. The partner bonus is read from the partner bonus table.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFreeCriminal : AICooperativeGoal
{
    public GFreeCriminal() : base(null, null)
    {
        goalName = "GFreeCriminal";
        AddGoalState("NPC_relocatedAndFreedCriminal", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override bool ForbidStoreAwayBeforeRunning => true;

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;

        // The release check runs first, so a guard or jailor who is jailed and due for release
        // gets the base priority rather than zero.
        if (activeNPC.IsInJail() &&
            activeNPC.ShouldBeReleasedFromJail())
        {
            return AIGoalPriorities.basePriorities["GFreeCriminal"];
        }

        //Guards remain on their position before the NPC is either free, or the Guard is called away to arrest someone
        if (activeNPC.worldNPC.IsGuardOrJailorOfDemesne())
        {
            return 0;
        }

        return -1;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GFreeCriminal"];
    }
}
