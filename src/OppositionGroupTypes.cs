/// <summary>
/// Kinds of opposition group, resistance or coup, with Undefined = 0 as the default.
/// </summary>
public enum OppositionGroupTypes
{
    Undefined,
    Resistance,
    Coup,
}
