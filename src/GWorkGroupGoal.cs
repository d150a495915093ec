/// <summary>
/// Base for goals tied to one work-group purpose. The sealed CalculatePriority returns -1 unless
/// the NPC's assigned work group name equals workGroupPurpose, and only then asks the subclass's
/// CalculatePriorityByWorkGroup.
/// </summary>
public abstract class GWorkGroupGoal : AIGoal
{
    private WorkGroupName workGroupPurpose;

    public GWorkGroupGoal(Zone zone, WorkGroupName workGroupPurpose) : base(zone, null)
    {
        this.workGroupPurpose = workGroupPurpose;
    }

    protected abstract float CalculatePriorityByWorkGroup(AIAgent aiAgent);

    public sealed override float CalculatePriority(AIAgent aiAgent)
    {
        if ((aiAgent.AIAgentType as ActiveNPC).GetAssignedWorkGroupName() == workGroupPurpose)
        {
            return CalculatePriorityByWorkGroup(aiAgent);
        }
        return -1f;
    }
}
