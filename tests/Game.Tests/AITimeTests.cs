/*
 * Tests the game clock in three ways: the tick events GameManager raises as world time advances,
 * the speed toggles and pause handling of UIClock, and the static calendar arithmetic of
 * WorldTime. The first two tests drive real-time frames through PlayerLoopDriver.RunFrame and then
 * read the world time and the recorded events. The third calls WorldTime directly and builds no
 * world.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class AITimeTests
    {
        /// <summary>
        /// One raised event: the frame it fired in, which event it was, and the value and passed
        /// arguments it carried.
        /// </summary>
        record Tick(int frame, string name, uint value, uint passed);

        /// <summary>
        /// Adds one listener per tick event, all appending to one shared list, so the list keeps
        /// the order in which the events fired. The frame number is read through a function when
        /// each event fires, so it reflects the current loop counter rather than its value at
        /// subscription time.
        /// </summary>
        static List<Tick> Record(GameManager game, System.Func<int> frame)
        {
            var ticks = new List<Tick>();
            void Listen(TickEvent tickEvent, string name) => tickEvent.AddListener((value, passed) => ticks.Add(new Tick(frame(), name, value, passed)));
            Listen(game.onSecondsTick, "second");
            Listen(game.onMinuteTick, "minute");
            Listen(game.onLateMinuteTick, "lateMinute");
            Listen(game.onHourTick, "hour");
            Listen(game.onEarlyDayTick, "earlyDay");
            Listen(game.onDayTick, "day");
            Listen(game.onLateDayTick, "lateDay");
            Listen(game.onSeasonTick, "season");
            Listen(game.onYearTick, "year");
            Listen(game.onEarlyMorningStartTick, "earlyMorning");
            Listen(game.onMorningStartTick, "morning");
            Listen(game.onLateMorningStartTick, "lateMorning");
            Listen(game.onEveningStartTick, "evening");
            return ticks;
        }

        [Fact]
        public void AGameDayPassesThroughTheTicksInOrder()
        {
            using var world = new AIWorld();
            GameManager game = world.game;
            // 20:40 on the last day of the last season of a year.
            uint start = WorldTime.GetYearLengthInSeconds() * 101 - WorldTime.GetDayLengthInSeconds() + 20 * 3600 + 40 * 60;
            game.SetWorldTime(start);
            game.SetGameSpeedLvl(4);
            int frame = 0;
            // The lambda captures frame, so the loop below updates the frame number each tick is
            // stamped with.
            List<Tick> ticks = Record(game, () => frame);

            // Speed level 4 is 8x: one real second is 8 * 128 = 1024 game seconds.
            for (frame = 1; game.GetWorldTime() < start + WorldTime.GetDayLengthInSeconds(); frame++)
                PlayerLoopDriver.RunFrame(1f);

            Assert.Equal(start + 85 * 1024, game.GetWorldTime());
            // The passed counts of all second ticks add up to the whole advance, so frames of 1024
            // seconds neither lose nor double count time.
            Assert.Equal(85 * 1024u, (uint)ticks.Where(t => t.name == "second").Sum(t => t.passed));
            // Minute ticks account for exactly the whole minutes between the start and the final
            // time.
            Assert.Equal(WorldTime.GetWorldTimeInMinutes(game.GetWorldTime()) - WorldTime.GetWorldTimeInMinutes(start),
                (uint)ticks.Where(t => t.name == "minute").Sum(t => t.passed));
            // Hour ticks pass exactly 24 hours, although the clock ended 640 seconds beyond one
            // full day.
            Assert.Equal(24u, (uint)ticks.Where(t => t.name == "hour").Sum(t => t.passed));

            Tick evening = Assert.Single(ticks, t => t.name == "evening");
            Tick midnight = Assert.Single(ticks, t => t.name == "day");
            // Within the frame that crosses midnight, the events fire in this fixed order, from
            // the finest tick to the year tick.
            Assert.Equal(new[] { "second", "minute", "lateMinute", "hour", "earlyDay", "day", "lateDay", "season", "year" },
                ticks.Where(t => t.frame == midnight.frame).Select(t => t.name));
            // The new year starts on the first day of spring.
            Assert.Equal(0u, midnight.value);
            Assert.Equal(0u, Assert.Single(ticks, t => t.name == "season").value);
            // Each morning stage fires once, in this order; the filter matches every tick name
            // that ends in "orning".
            Assert.Equal(new[] { "earlyMorning", "morning", "lateMorning" },
                ticks.Where(t => t.name.EndsWith("orning")).Select(t => t.name));
            Tick morning = ticks.First(t => t.name == "morning");
            Assert.True(evening.frame < midnight.frame && midnight.frame < morning.frame);
            // The evening tick fires in the frame whose last hour tick reports hour 21.
            Assert.Equal(21u, ticks.Last(t => t.name == "hour" && t.frame == evening.frame).value);
            // The morning tick fires in the frame whose last hour tick reports hour 5.
            Assert.Equal(5u, ticks.Last(t => t.name == "hour" && t.frame == morning.frame).value);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheClockSetsTheGameSpeedAndPauseGoesBackToIt()
        {
            using var world = new AIWorld();
            GameManager game = world.game;
            UIClock clock = world.MakeClock();
            var multipliers = new List<float>();
            // Records every multiplier the game announces, so each speed change can be checked in
            // order.
            game.onGameSpeedChanged.AddListener(multipliers.Add);
            uint noon = WorldTime.GetYearLengthInSeconds() * 100 + 12 * 3600;
            game.SetWorldTime(noon);

            clock.speedIII.isOn = true;
            PlayerLoopDriver.RunFrame(1f);
            Assert.Equal(3, game.GetGameSpeedLvl());
            Assert.Equal(new[] { 4f }, multipliers);
            // One real second at speed III is 4 * 128 = 512 game seconds past noon.
            Assert.Equal(noon + 4 * 128, game.GetWorldTime());

            // Pausing shows speed S and stops the clock; unpausing returns to III.
            game.PauseGamePlayer(true);
            Assert.True(clock.speedS.isOn);
            PlayerLoopDriver.RunFrame(1f);
            // While paused, a whole real second leaves the world time where it was.
            Assert.Equal(noon + 4 * 128, game.GetWorldTime());
            game.PauseGamePlayer(false);
            Assert.True(clock.speedIII.isOn);
            // Pausing announces 0 and unpausing announces 4 again, giving the sequence 4, 0, 4.
            Assert.Equal(new[] { 4f, 0f, 4f }, multipliers);

            // Paused twice, the second pause remembers speed 0: unpausing then runs at normal speed.
            game.PauseGamePlayer(true);
            game.PauseGamePlayer(true);
            game.PauseGamePlayer(false);
            // The second pause stores the already-paused speed 0, so unpausing ends at level 1.
            Assert.Equal(1, game.GetGameSpeedLvl());

            // The night speed is offered only in the sleeping hours and falls back to IV when they end.
            clock.ToggleSpeed(5);
            // At noon the night speed toggle has no effect and the speed stays at level 1.
            Assert.Equal(1, game.GetGameSpeedLvl());
            // Eleven hours after noon is 23:00, which the calendar test shows to be inside
            // sleeping hours.
            game.SetWorldTime(noon + 11 * 3600);
            // A short frame lets the game and the clock see the new time before the toggle is
            // tried again.
            PlayerLoopDriver.RunFrame(0.01f);
            clock.ToggleSpeed(5);
            Assert.Equal(32f, game.GetGameSpeedMultiplierBySpeedLvl());
            // Runs until the sleeping hours are over; the extra short frame after it lets the
            // clock react and fall back to speed IV.
            while (WorldTime.IsNightSleepTime(game.GetWorldTime()))
                PlayerLoopDriver.RunFrame(1f);
            PlayerLoopDriver.RunFrame(0.01f);
            Assert.True(clock.speedIV.isOn);
            Assert.Equal(4, game.GetGameSpeedLvl());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheCalendarCountsYearsSeasonsDaysAndHours()
        {
            // Sets 15 days per season on the static WorldTime, which every calculation below
            // depends on.
            WorldTime.UpdateDaysInSeason(15);
            uint year = WorldTime.GetYearLengthInSeconds();
            // A new game starts at 6:00 on the first day of spring of the year 1400.
            uint start = year * WorldTime.startingYearsPassed + WorldTime.startingSecondsPassed;
            Assert.Equal(1400u, WorldTime.GetWorldYearNumber(start));
            Assert.Equal(SeasonName.Spring, WorldTime.GetSeasonOfYearAsName(start));
            Assert.Equal(SeasonName.Winter, WorldTime.GetPreviousSeasonOfYearAsName(start));
            Assert.Equal("1", WorldTime.PrintDayOfSeason(start));
            Assert.Equal("6:00", WorldTime.PrintTimeOfDay(start));
            // All 15 days of the first season are counted as remaining on its first day.
            Assert.Equal(15u, WorldTime.GetRemainingDaysOfSeason(start));

            // 23:00 on the last day of winter: one hour (60 minutes) is left of the season.
            uint lastHour = start + year - 7 * 3600;
            Assert.Equal(SeasonName.Winter, WorldTime.GetSeasonOfYearAsName(lastHour));
            Assert.Equal(SeasonName.Spring, WorldTime.GetNextSeasonOfYearAsName(lastHour));
            // The last day of the year is day 60, which is 4 seasons of 15 days.
            Assert.Equal("60", WorldTime.PrintDayOfYear(lastHour));
            Assert.Equal(60u, WorldTime.GetMinutesToEndOfSeason(lastHour));
            Assert.True(WorldTime.IsNightSleepTime(lastHour));
            Assert.False(WorldTime.IsNightSleepTime(start));
            // lastHour plus two hours is 1:00 the next day, which is halfway through the night.
            Assert.Equal(0.5f, WorldTime.GetNightProgress(lastHour + 2 * 3600));

            // An hour is passed by the frame that reaches it, also when the frame spans midnight.
            Assert.True(WorldTime.HourWasPassed(5, 1, 5));
            Assert.False(WorldTime.HourWasPassed(5, 1, 4));
            // A frame that reached hour 1 after three hours covers hours 23, 0 and 1, but neither
            // 22 nor 2.
            Assert.True(WorldTime.HourWasPassed(1, 3, 23));
            Assert.True(WorldTime.HourWasPassed(1, 3, 0));
            Assert.False(WorldTime.HourWasPassed(1, 3, 2));
            Assert.False(WorldTime.HourWasPassed(1, 3, 22));

            // Ages count whole years.
            Assert.Equal(19u, WorldTime.GetAgeInYears(start, start - 20 * year + 3600));
            Assert.Equal(20u, WorldTime.GetAgeInYears(start, start - 20 * year));
        }
    }
}
