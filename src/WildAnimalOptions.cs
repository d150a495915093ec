/// <summary>
/// Responses to wild animals: Ignore at zero, LeashAway, or Kill.
/// </summary>
public enum WildAnimalOptions
{
    Ignore, LeashAway, Kill
}
