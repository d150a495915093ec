using System;

/// <summary>
/// Marks a serialized field that the inspector shows but does not let the designer edit (its value
/// is computed or filled in by the game).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MReadOnly : Attribute
{
}
