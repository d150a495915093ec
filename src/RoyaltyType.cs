/// <summary>
/// The ruler's kind, King at zero and Queen at one.
/// </summary>
public enum RoyaltyType
{
    King,
    Queen
}
