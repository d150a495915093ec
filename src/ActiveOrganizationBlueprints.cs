using System.Collections.Generic;

/// <summary>
/// What the family does when a blueprint joins or leaves the set it may build itself.
/// </summary>
public partial class ActiveOrganization
{
    /// <summary>
    /// The blueprint is now this family's to build: agents of other organizations that still hold
    /// it for a building activity have their plans interrupted.
    /// </summary>
    public void OnBuildableBlueprintAdded(Blueprint blueprint)
    {
        InterruptBlueprintBuilders(blueprint, false);
    }

    /// <summary>
    /// The family may no longer build the blueprint: its own agents that hold it for a building
    /// activity have their plans interrupted.
    /// </summary>
    public void OnBuildableBlueprintRemoved(Blueprint blueprint)
    {
        InterruptBlueprintBuilders(blueprint, true);
    }

    private void InterruptBlueprintBuilders(Blueprint blueprint, bool ownMembers)
    {
        foreach (ReserverWithActivity reserver in blueprint.GetCurrentAndPlannedReserversWithActivity())
        {
            if (!(reserver.activity is BuildBlueprint))
            {
                continue;
            }
            ActiveNPC builder = reserver.agent.AIAgentType as ActiveNPC;
            bool isOwnMember = builder != null && builder.GetActiveOrganization() == this;
            if (isOwnMember == ownMembers)
            {
                reserver.agent.InterruptCurrentPlan();
            }
        }
    }
}
