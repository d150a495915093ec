/// <summary>
/// Callback that receives a WorkGroupDefinition when a regiment item toggle turns true.
/// </summary>
public delegate void RegimentItemToggleOnValueChangedTrueDelegate(WorkGroupDefinition definition);
