/// <summary>
/// Callback that rebuilds a grid at the cell indices i and j.
/// </summary>
public delegate void RebuildGridAtPosDelegate(int i, int j);
