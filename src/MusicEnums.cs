/// <summary>
/// Holds a delegate that takes a confirmed money value, plus the names of the menu, season and
/// season-transition music tracks.
/// </summary>
public delegate void OnMoneyValueConfirmed(int moneyValue);
public enum MusicName
{
    Undefined,
    MainMenu,
    Spring,
    Summer,
    Autumn,
    Winter,
    SpringToSummer,
    SummerToAutumn,
    AutumnToWinter,
    WinterToSpring,
}
