/// <summary>
/// Coloring modes for work group member content, with None at zero.
/// </summary>
public enum WorkGroupMembersContentColoringMode { None, Prisoner }
