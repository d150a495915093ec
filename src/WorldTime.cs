/*
 * Converts the world clock, a uint count of seconds from time 0, into days, seasons, years and
 * clock times, and builds display strings from them. A day is fixed at 86400 seconds. A season
 * lasts daysInSeason days and a year four seasons, so season and year values are computed on each
 * call from that public static field, which UpdateDaysInSeason changes at runtime. Most index
 * getters divide the total time by a unit and then take a remainder, and the Print methods format
 * those results, with season names and labels looked up through LocalizationManager. The remaining
 * helpers compare timestamps for ages, cooldowns, hour ranges and thresholds crossed within one
 * frame.
 */
using System.Globalization;
using UnityEngine;

/**
 * Helper class to perform calculations with game ticks.
 * Any method accepting seconds uses our uint seconds, not Unity's float.
 * Most calculations are limited to the level of seconds but when necessary operations can do the following:
 * => seconds to days of hours
 * => seconds to years
 * => seconds to calendar dates (seasons)
 */
public static class WorldTime
{
    /// <summary>
    /// GetWorldYearNumber adds this to the whole years elapsed, so world time 0 is shown as year
    /// 1300.
    /// </summary>
    public static uint bigBangYear = 1300; // start of zero year
    public static uint startingYearsPassed = 100; // start of world one year
    /// <summary>
    /// 21600 seconds is 06:00 on the first day.
    /// </summary>
    public static uint startingSecondsPassed = 21600; // start of simulation (where the camera first focuses)
    public static uint daysInSeason = 15;
    public static uint seasonsInYear = 4; // can change settings season to all if changed
    /// <summary>
    /// Computed once from the initial values as 4 * 15 = 60; it is recomputed only by
    /// UpdateDaysInSeason, so assigning daysInSeason directly leaves it at its old value.
    /// </summary>
    public static uint daysInYear = seasonsInYear * daysInSeason;
    public static uint realTimeMultiplier = 128; // global world time variable
    /// <summary>
    /// 68400 is 19:00 and 25200 the following 07:00; GetNightProgress and GetNightLengthInSeconds
    /// treat the span between them, wrapping past midnight, as night.
    /// </summary>
    public static uint startEveningInSeconds = 68400;
    public static uint endEveningInSeconds = 25200;
    public const int hoursInDay = 24;
    /// <summary>
    /// World time counts seconds, so one minute is 60 ticks.
    /// </summary>
    public const int ticksPerMinute = 60;
    public static int SecondsPerDay => (int)GetDayLengthInSeconds();

    /// <summary>
    /// Days of the season on which the taxes are gathered (the season's record is closed) and on
    /// which what is still owed is settled.
    /// </summary>
    public enum DayName
    {
        taxGatherDay = 0,
        taxPayDay = 2
    }

    public static int ConvertFromHours(int hours)
    {
        return hours * 60 * 60;
    }

    /// <summary>
    /// Season, year and age lengths read daysInSeason on every call, so they follow the new value
    /// at once, and indexes derived from elapsed time, such as the current season, can shift for
    /// the same world time.
    /// </summary>
    public static void UpdateDaysInSeason(uint daysInSeason)
    {
        WorldTime.daysInSeason = daysInSeason;
        daysInYear = seasonsInYear * WorldTime.daysInSeason;
    }

    public static bool IsNightSleepTime(uint worldTimeInSeconds)
    {
        // The value is seconds since midnight; sleep time runs from 79200 (22:00) up to 21600
        // (06:00), wrapping past midnight.
        uint hourOfDay = GetSecondsOfDay(worldTimeInSeconds);
        return hourOfDay >= 79200 || hourOfDay < 21600;
    }

    public static bool IsTimeAM(uint worldTimeInSeconds)
    {
        // 43200 seconds is noon.
        return GetSecondsOfDay(worldTimeInSeconds) < 43200;
    }

    public static uint GetRemainingDaysOfSeason(uint worldTimeIneconds)
    {
        // The current day is counted as remaining, so the first day of a 15-day season returns 15
        // and the last returns 1.
        return daysInSeason - GetDayOfSeasonIndex(worldTimeIneconds);
    }

    public static float GetDayProgress(uint worldTimeInSeconds)
    {
        // Seconds since midnight over 86400: at 06:00 this is 21600 / 86400 = 0.25. A result of
        // exactly 1 is returned as 0.
        float dayProgress = (float) GetSecondsOfDay(worldTimeInSeconds) / WorldTime.GetDayLengthInSeconds();
        if (dayProgress != 1)
            return dayProgress;
        return 0;
    }

    // use: for displaying the remaining minutes of ongoing season count
    public static uint GetMinutesToEndOfSeason(uint worldTimeInSeconds)
    {
        // The >= 0 check below can never fail on a uint, but the modulo keeps the subtraction from
        // going below zero anyway.
        uint remainingMinutes = GetSeasonLengthInMinutes() - GetMinutesOfSeason(worldTimeInSeconds);
        return remainingMinutes >= 0 ? remainingMinutes : 0;
    }

    public static float GetSeasonProgress(uint worldTimeInSeconds)
    {
        // Same ratio as GetDayProgress over one season: with 15-day seasons, 648000 seconds into
        // the season gives 0.5.
        float seasonProgress = (float) GetSecondsOfSeason(worldTimeInSeconds) / WorldTime.GetSeasonLengthInSeconds();
        if (seasonProgress != 1)
            return seasonProgress;
        return 0;
    }

    public static float GetYearProgress(uint worldTimeInSeconds)
    {
        float yearProgress = (float) GetSecondsOfYear(worldTimeInSeconds) / WorldTime.GetYearLengthInSeconds();
        if (yearProgress != 1)
            return yearProgress;
        return 0;
    }

    public static float GetNightProgress(uint worldTimeInSeconds)
    {
        // Night spans midnight, so there are two cases. After 19:00 the elapsed night is measured
        // from the evening start; before 07:00 the 18000 evening seconds before midnight are
        // added; daytime returns 0. At 20:00 this gives 3600 / 43200 ≈ 0.083, and at 01:00 (18000
        // + 3600) / 43200 = 0.5.
        uint secondsOfDay = worldTimeInSeconds % 86400;

        if (secondsOfDay >= WorldTime.startEveningInSeconds)
        {
            return (float) (secondsOfDay - WorldTime.startEveningInSeconds) / WorldTime.GetNightLengthInSeconds();
        }
        else if (secondsOfDay < WorldTime.endEveningInSeconds)
        {
            return (float) (86400 - WorldTime.startEveningInSeconds + secondsOfDay) /
                   WorldTime.GetNightLengthInSeconds();
        }

        return 0;
    }

    public static string PrintSeasonName(uint worldTimeInSeconds)
    {
        return LocalizationManager.GetDisplayName(WorldTime.GetSeasonOfYearAsName(worldTimeInSeconds));
    }

    public static string PrintDayOfYear(uint worldTimeInSeconds)
    {
        // Indexes are zero-based, so the displayed day adds one: day index 0 prints 1.
        return (WorldTime.GetDayOfYearIndex(worldTimeInSeconds) + 1).ToString();
    }

    public static string PrintTimeOfDay(uint worldTimeInSeconds)
    {
        var hour = GetHourOfDay(worldTimeInSeconds);
        var minute = GetMinutesOfHour(worldTimeInSeconds);
        // Only the minute is zero-padded, so 07:05 prints as 7:05 and 17:30 as 17:30.
        return hour + ":" + (minute < 10 ? "0" + minute.ToString() : minute.ToString());
    }

    public static string PrintDayOfSeason(uint worldTimeInSeconds)
    {
        return (WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds) + 1).ToString();
    }

    public static string PrintDayOfSeasonFull(uint worldTimeInSeconds)
    {
        return PrintDayOfSeason(worldTimeInSeconds) + ". " + LocalizationManager.GetUIText("UI_dayOfSeason") + " " +
               PrintSeasonName(worldTimeInSeconds);
    }

    public static string PrintDayOfSeasonWithYear(uint worldTimeInSeconds)
    {
        return PrintDayOfSeasonFull(worldTimeInSeconds) + ", " + WorldTime.GetWorldYearNumber(worldTimeInSeconds);
    }

    public static string PrintFullTime(uint worldTimeInSeconds)
    {
        return PrintDayOfSeasonFull(worldTimeInSeconds) + ", " + PrintTimeOfDay(worldTimeInSeconds) + ", " +
               WorldTime.GetWorldYearNumber(worldTimeInSeconds);
    }

    public static string PrintTimeAsDays(uint timeLength)
    {
        // Divides seconds by 86400 and formats with two decimals using en-US, so the separator is
        // a dot whatever the player's locale: 129600 prints 1.50.
        var timeAsDays = (float) timeLength / 60 / 60 / 24;
        return timeAsDays.ToString("F2", CultureInfo.CreateSpecificCulture("en-US"));
    }

    public static string PrintTimeHHMMSS(uint timeLength)
    {
        // Hours and then minutes are taken off in turn and the rest is seconds; no part is
        // zero-padded, so 3725 prints 1:2:5.
        var seconds = timeLength;
        var hours = (uint) ((float) seconds / 60 / 60);
        seconds -= hours * 60 * 60;
        var minutes = (uint) ((float) seconds / 60);
        seconds -= minutes * 60;
        return hours + ":" + minutes + ":" + seconds;
    }

    public static string PrintTimeHHMM(uint timeLength)
    {
        // Same split as PrintTimeHHMMSS with the leftover seconds dropped: 3725 prints 1:2.
        var seconds = timeLength;
        var hours = (uint) ((float) seconds / 60 / 60);
        seconds -= hours * 60 * 60;
        var minutes = (uint) ((float) seconds / 60);
        return hours + ":" + minutes;
    }

    public static SeasonName GetSeasonNameFromIndex(uint index)
    {
        // Addition binds tighter than shift, so this is 1 << (index + 1): index 0 casts the value
        // 2 and index 3 the value 16, one bit per season.
        return (SeasonName) (1 << (int) index + 1);
    }

    public static int GetSeasonIndexFromName(SeasonName seasonName)
    {
        // Maps the four seasons back to the indexes 0 to 3 used by the time getters; any other
        // value gives -1.
        switch (seasonName)
        {
            case SeasonName.Spring:
                return 0;
            case SeasonName.Summer:
                return 1;
            case SeasonName.Autumn:
                return 2;
            case SeasonName.Winter:
                return 3;
            default:
                return -1;
        }
    }

    public static SeasonName GetSeasonOfYearAsName(uint worldTimeInSeconds)
    {
        return GetSeasonNameFromIndex(GetSeasonOfYearIndex(worldTimeInSeconds));
    }

    public static SeasonName GetNextSeasonOfYearAsName(uint worldTimeInSeconds)
    {
        return GetSeasonNameFromIndex(GetNextSeasonOfYearIndex(worldTimeInSeconds));
    }

    public static uint GetNextSeasonOfYearIndex(uint worldTimeInSeconds)
    {
        // Total seasons elapsed plus one, wrapped to four per year, so after index 3 comes index
        // 0.
        return (GetWorldTimeInSeasons(worldTimeInSeconds) + 1) % 4;
    }

    public static SeasonName GetPreviousSeasonOfYearAsName(uint worldTimeInSeconds)
    {
        return GetSeasonNameFromIndex(GetPreviousSeasonOfYearIndex(worldTimeInSeconds));
    }

    public static uint GetPreviousSeasonOfYearIndex(uint worldTimeInSeconds)
    {
        return (GetWorldTimeInSeasons(worldTimeInSeconds) - 1) % 4;
    }

    public static uint GetSeasonOfYearIndex(uint worldTimeInSeconds)
    {
        // Seasons elapsed since time 0, modulo 4: with 15-day seasons, second 2,592,000 (day 30)
        // is index 2.
        return WorldTime.GetWorldTimeInSeasons(worldTimeInSeconds) % 4;
    }

    public static uint GetDayOfYearIndex(uint worldTimeInSeconds)
    {
        // Days elapsed modulo the days in a year, computed here as 4 * daysInSeason rather than
        // from the daysInYear field.
        return GetWorldTimeInDays(worldTimeInSeconds) % (daysInSeason * 4);
    }

    public static uint GetDayOfSeasonIndex(uint worldTimeInSeconds)
    {
        // With 15-day seasons, day 20 since time 0 is index 5 of its season.
        return GetWorldTimeInDays(worldTimeInSeconds) % daysInSeason;
    }

    public static uint GetSecondsOfYear(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds % WorldTime.GetYearLengthInSeconds();
    }

    public static uint GetSecondsOfSeason(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds % WorldTime.GetSeasonLengthInSeconds();
    }

    public static uint GetSecondsOfDay(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds % 86400;
    }

    public static uint GetHourOfDay(uint worldTimeInSeconds)
    {
        return GetWorldTimeInHours(worldTimeInSeconds) % 24;
    }

    public static uint GetMinutesOfHour(uint worldTimeInSeconds)
    {
        return GetWorldTimeInMinutes(worldTimeInSeconds) % 60;
    }

    public static long GetMinutesOfDay(uint worldTimeInSeconds)
    {
        // The result lies in 0 to 1439.
        return WorldTime.GetWorldTimeInMinutes(worldTimeInSeconds) % WorldTime.GetDayLengthInMinutes();
    }

    public static uint GetMinutesOfSeason(uint worldTimeInSeconds)
    {
        return WorldTime.GetWorldTimeInMinutes(worldTimeInSeconds) % WorldTime.GetSeasonLengthInMinutes();
    }

    public static uint GetSecondsOfMinute(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds % 60;
    }

    public static uint GetWorldTimeInMinutes(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds / 60;
    }

    public static uint GetWorldTimeInHours(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds / 60 / 60;
    }

    public static uint GetWorldTimeInDays(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds / (24 * 60 * 60);
    }

    public static uint GetWorldTimeInSeasons(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds / WorldTime.GetSeasonLengthInSeconds();
    }

    public static uint GetWorldTimeInYears(uint worldTimeInSeconds)
    {
        return worldTimeInSeconds / WorldTime.GetYearLengthInSeconds();
    }

    public static uint GetWorldYearNumber(uint worldTimeInSeconds)
    {
        return WorldTime.GetWorldTimeInYears(worldTimeInSeconds) + bigBangYear;
    }

    public static uint GetYearLengthInSeconds()
    {
        return 4 * WorldTime.GetSeasonLengthInSeconds();
    }

    public static uint GetYearLengthInMinutes()
    {
        // The year and season lengths in minutes, hours and days are computed from daysInSeason
        // directly rather than from the lengths in seconds.
        return 4 * daysInSeason * 24 * 60;
    }

    public static uint GetYearLengthInHours()
    {
        return 4 * daysInSeason * 24;
    }

    public static uint GetYearLengthInDays()
    {
        return 4 * daysInSeason;
    }

    public static uint GetSeasonLengthInSeconds()
    {
        // With the default 15 days this is 1,296,000 seconds, and a year is four times that,
        // 5,184,000.
        return daysInSeason * GetDayLengthInSeconds();
    }

    public static uint GetSeasonLengthInMinutes()
    {
        return daysInSeason * 24 * 60;
    }

    public static uint GetSeasonLengthInHours()
    {
        return daysInSeason * 24;
    }

    public static uint GetSeasonLengthInDays()
    {
        return daysInSeason;
    }

    public static uint GetDayLengthInMinutes()
    {
        return 24 * 60;
    }

    public static uint GetDayLengthInSeconds()
    {
        return 24 * 60 * 60;
    }

    public static uint GetNightLengthInSeconds()
    {
        // With the defaults this is 86400 - 68400 + 25200 = 43200 seconds, the twelve hours from
        // 19:00 to 07:00.
        return (24 * 60 * 60) - WorldTime.startEveningInSeconds + WorldTime.endEveningInSeconds;
    }

    //Use this when determining an entity lifespan or age - entitys in game are limited to the whole years
    public static uint GetAgeInYears(uint worldTimeInSeconds, uint birthTimeInSeconds)
    {
        // Elapsed seconds are divided as a float and truncated toward zero, so 1.5 years elapsed
        // (7,776,000 seconds with 15-day seasons) returns 1.
        return (uint) ((worldTimeInSeconds - birthTimeInSeconds) / (float) WorldTime.GetYearLengthInSeconds());
    }

    public static uint GetAgeInSeasons(uint worldTimeInSeconds, uint birthTimeInSeconds)
    {
        return (uint) ((worldTimeInSeconds - birthTimeInSeconds) / (float) WorldTime.GetSeasonLengthInSeconds());
    }

    public static uint GetAgeInDays(uint worldTimeInSeconds, uint birthTimeInSeconds)
    {
        // Integer division truncates the same way: an age of 129600 seconds is 1 day.
        return (worldTimeInSeconds - birthTimeInSeconds) / WorldTime.GetDayLengthInSeconds();
    }

    public static bool TimestampWasCrossedInDeltaTime(uint worldTimeInSeconds, uint timestamp, uint deltaInSeconds)
    {
        // True when the timestamp lies in the window from now - delta up to but not including now:
        // with now 1000 and delta 10, timestamps 990 to 999 are true and 1000 is false, so
        // back-to-back frames whose deltas join up do not report one timestamp twice.
        return worldTimeInSeconds > timestamp && !(worldTimeInSeconds - deltaInSeconds > timestamp);
    }

    public static bool TimestampIsInThePast(uint worldTimeInSeconds, uint timestamp)
    {
        return worldTimeInSeconds > timestamp;
    }

    public static bool TimestampIsDeltaTimeAgo(uint worldTimeInSeconds, uint timestamp, uint timeSinceTimestampInSeconds)
    {
        // The comparison is strict, so this is true only once more than the given length has
        // passed since the timestamp.
        return worldTimeInSeconds > timestamp + timeSinceTimestampInSeconds;
    }

    public static uint GetRemainingTimeOnCooldown(uint worldTimeInSeconds, uint timestamp, uint cooldownLengthInSeconds)
    {
        // For a cooldown started at 100 lasting 60 seconds, this returns 30 at time 130 and 0 from
        // time 160 on.
        uint timeSinceNow = worldTimeInSeconds - timestamp;
        return timeSinceNow < cooldownLengthInSeconds ? cooldownLengthInSeconds - timeSinceNow : 0;
    }

    public static bool IsWithinHours(uint hour, uint hourStart, uint hourStop)
    {
        // Only works if the when between start and end is not divided by 24
        if (hourStop > hourStart)
        {
            // Ordinary range such as 8 to 17: the start hour is included and the stop hour
            // excluded.
            return hour >= hourStart && hour < hourStop;
        }

        // Otherwise the range wraps past midnight: start 22 and stop 6 accept 23 and 3 but not 12,
        // and when start equals stop every hour matches.
        return hour >= hourStart || hour < hourStop;
    }

    /**
     * hour: current hour
     * deltaHour: hours since last frame
     * hourThreshold: hour when event may trigger
     * returns true if hour threshold was crossed between this frame and last frame. (Not exact! example: updateTime = 3.5h, hourThreshold = 4, returns true on 4 and 5)
     */
    public static bool HourWasPassed(uint hour, uint deltaHour, uint hourThreshold)
    {
        // Adding 24 to both values means that subtracting deltaHour cannot go below zero when
        // deltaHour is 24 or less. When the frame began the day before, the threshold may also
        // have been passed before midnight, which the last comparison checks.
        hour += 24;
        hourThreshold += 24;

        // Hour 5, delta 2, threshold 4 gives 27 < 28 with 29 not below 28, so true; with delta 1
        // it gives 28 < 28, so false, as the frame began at hour 4. Hour 1, delta 3, threshold 23
        // fails the first test but the second sees 22 < 23 and returns true.
        return hour - deltaHour < hourThreshold && !(hour < hourThreshold) || hour - deltaHour < hourThreshold - 24;
    }
}
