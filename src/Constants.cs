/// <summary>
/// Fixed values shared by activities. TimeInSeconds holds lengths of world time in the uint seconds
/// that WorldTime counts (one minute is 60 seconds).
/// </summary>
public static class Constants
{
    public static class TimeInSeconds
    {
        public const uint oneMinute = 60;
        public const uint fiveMinutes = 5 * oneMinute;
    }
}
