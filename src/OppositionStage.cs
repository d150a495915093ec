/// <summary>
/// Stage of an opposition, with None = 0 as the default value.
/// </summary>
public enum OppositionStage
{
    None,
    Rumored,
    Dangerous,
    Active,
}
