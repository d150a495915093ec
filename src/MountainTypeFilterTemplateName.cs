/// <summary>
/// Named templates for filtering mountain types, from Standard to RichDeposits.
/// </summary>
public enum MountainTypeFilterTemplateName
{
    Standard, NoRareOres, IronMountains, RichDeposits,
}
