/// <summary>
/// Insulation levels that run from Undefined and NoInsulation up to Insulating.
/// </summary>
public enum InsulationRating
{
    Undefined,
    NoInsulation,
    Breathable,
    Resistant,
    Absorbing,
    Insulating,
}
