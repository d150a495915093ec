/// <summary>
/// Roof kinds; zero is StrawRoof, and Undefined sits at value 4.
/// </summary>
public enum RoofName
{
    StrawRoof,
    WoodenRodRoof,
    BrickRoof,
    MountainRoof,
    Undefined,
    WoodenPlanksRoof
}
