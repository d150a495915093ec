/*
 * Drives the public celebration manager by hand: the world clock is moved with SetWorldTime and
 * each new day is announced through the early-morning tick event. That is how the manager counts
 * down to a scheduled celebration and later ends it. The celebration is scheduled two mornings
 * ahead, checked for attendance within its hours, and then checked against its cooldown.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyCelebrationTests
    {
        [Fact]
        public void ScheduledCelebrationStartsOnItsDayIsAttendedInItsHoursAndThenCoolsDown()
        {
            using var scene = new SocietyTestScene();
            SocietyWeatherTests.World(scene, 4);
            NotificationManager notifications = SocietyNotificationTests.Notifications(scene, NotificationName.CelebrationStarted);
            GameManager game = GameManager.instance;
            game.SetWorldTime(SocietyWeatherTests.At(1, 2, 4));
            var data = ScriptableObject.CreateInstance<PublicCelebrationData>();
            data.publicCelebrationStartHour = 10;
            data.publicCelebrationEndHour = 20;
            data.publicCelebrationCooldownDays = 3;
            PublicCelebrationManager celebrations = scene.Add<PublicCelebrationManager>(c => c.publicCelebrationData = data);
            celebrations.AfterLoadingFinished().MoveNext();
            // The schedule only holds the chosen square (a zone needs the economy's data to be built).
            var square = (Zone)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Zone));

            void Morning()
            {
                game.SetWorldTime(game.GetWorldTime() + 24 * 3600);
                // Advances a whole day, then fires the tick with that day's index in the season.
                game.onEarlyMorningStartTick.Invoke(WorldTime.GetDayOfSeasonIndex(game.GetWorldTime()), 1);
            }

            celebrations.ScheduleNextCelebration(square, null, 2);
            Morning();
            Assert.False(celebrations.IsPublicCelebrationDay());
            // Before its day comes a scheduled celebration can still be cancelled; once it has
            // started it cannot.
            Assert.True(celebrations.CanCancelScheduledCelebration());
            Morning();
            Assert.True(celebrations.IsPublicCelebrationDay());
            Assert.False(celebrations.CanCancelScheduledCelebration());
            Assert.Single(SocietyNotificationTests.Titles(notifications), "<0, CelebrationStarted>");

            game.SetWorldTime(game.GetWorldTime() + 8 * 3600);
            Assert.True(celebrations.ShouldAttendPublicCelebration(null));
            // Eight hours on, attendance is expected; ten hours further on, it is not.
            game.SetWorldTime(game.GetWorldTime() + 10 * 3600);
            Assert.False(celebrations.ShouldAttendPublicCelebration(null));

            // The next morning it is over, and the next one can only be held after the cooldown.
            game.SetWorldTime(game.GetWorldTime() - 18 * 3600);
            Morning();
            Assert.False(celebrations.IsPublicCelebrationDaySet());
            Assert.False(celebrations.CanScheduleAgainstCooldown(3));
            Assert.True(celebrations.CanScheduleAgainstCooldown(4));
        }
    }
}
