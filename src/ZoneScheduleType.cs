/// <summary>
/// Default schedule types an agent can have (used to call the default schedules)
/// </summary>
public enum ZoneScheduleType
{
    /// <summary>
    /// Sleep is 0, so a default schedule type is Sleep.
    /// </summary>
    Sleep, Work, FreeTime
}
