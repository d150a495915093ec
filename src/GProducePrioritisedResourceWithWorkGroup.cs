/// <summary>
/// Variant of the prioritised-resource goal limited to NPCs assigned to one work group, with its
/// own goal name. Matching agents get the inherited production score; all other agents get -1.
/// </summary>
public class GProducePrioritisedResourceWithWorkGroup : GProducePrioritisedResource
{
    private WorkGroupName workGroupPurpose;

    public GProducePrioritisedResourceWithWorkGroup(Zone zone, ResourceName resource, WorkGroupName workGroupPurpose, bool timeBasedBonus = false) : base(zone, resource, timeBasedBonus)
    {
        this.workGroupPurpose = workGroupPurpose;
        goalName = $"GProducePrioritisedResourceWithWorkGroup{resource.ToString()}";
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if ((aiAgent.AIAgentType as ActiveNPC).GetAssignedWorkGroupName() == workGroupPurpose)
        {
            return base.CalculatePriority(aiAgent);
        }

        return -1f;
    }
}
