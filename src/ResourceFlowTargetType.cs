/// <summary>
/// Target of a resource flow: an agent, one other target or several other targets.
/// </summary>
public enum ResourceFlowTargetType
{
    Agent,
    Other,
    MultipleOthers
}
