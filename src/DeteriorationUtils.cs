/// <summary>
/// Maps an object's HP as a share of its maximum to a damage level: 75% or more is None, 50% or
/// more is Low, above 25% is Medium, and anything lower is High. A maximum of 0 counts as None.
/// </summary>
public static class DeteriorationUtils
{
    public static DamageLevel GetDamageLevel(IDeteriorable deteriorable)
    {
        if (deteriorable.GetMaxHP() == 0)
        {
            return DamageLevel.None;
        }

        float healthPercentage = deteriorable.GetHP() / deteriorable.GetMaxHP();

        if (healthPercentage >= 0.75)
        {
            return DamageLevel.None;
        }

        if (healthPercentage >= 0.5)
        {
            return DamageLevel.Low;
        }

        if (healthPercentage > 0.25)
        {
            return DamageLevel.Medium;
        }

        return DamageLevel.High;
    }
}
