/// <summary>
/// The abstract base sets the goal state shared by all heat-source goals, NPC_managedHeatSource
/// true, and the firewood icon. Each subclass must set goalName and priorityLayer.
/// GManageHeatSourceNormal does so with the Standard layer and always returns its base priority.
/// </summary>
public abstract class GManageHeatSource : AIGoal {
    public GManageHeatSource(ActiveOrganization activeOrganization) : base(null, activeOrganization) {
        AddGoalState("NPC_managedHeatSource", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Firewood);
    }
}

public class GManageHeatSourceNormal : GManageHeatSource {
    public GManageHeatSourceNormal(ActiveOrganization activeOrganization) : base(activeOrganization) {
        goalName = "GManageHeatSourceNormal";
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        return AIGoalPriorities.basePriorities[goalName];
    }
}
