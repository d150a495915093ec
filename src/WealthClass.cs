/// <summary>
/// Wealth values Poor=1, Wealthy=2, Rich=4; no member is zero.
/// </summary>
public enum WealthClass
{
    Poor = 1, Wealthy = 2, Rich = 4
}
