/*
 * Runs a small AI world through hour ticks and checks the opposition and intelligence rules. The
 * first test makes joining the opposition certain and marks a family with a lasting crime debuff,
 * then checks that one hour tick puts every member in the opposition under a leader of their own,
 * in a Resistance group. The second test starts collecting intelligence on a family and moves the
 * clock to check that the report waits until its days are past and the hour is inside the
 * collection window.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyUnrestTests
    {
        [Fact]
        public void AnUnhappyFarmerTurnsAgainstTheLordOnTheHourLeadsTheResistanceAndHisWrongedFamilyFollows()
        {
            // Both the scene and the world are disposed when the test ends.
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 1);
            world.game.activeGameModules = GameManager.DefaultGameModules;
            // Every villager is unhappy enough and turns at the first roll; the family has suffered a serious crime.
            OppositionData data = OppositionManager.instance.oppositionData;
            data.joinOppositionHappinessThresholdPeasant = 1f;
            data.oppositionInclinedBaseProbabilityRate = 1f;
            data.maxOppositionInclinedOnHourProbability = 1f;
            // The shared debuff definition is made infinite so the debuff cannot run out before
            // the hour tick.
            Debuffs.DebuffManager.instance.debuffFactory.GetOrganizationDebuffDefinition(Debuffs.FamilyDebuffType.FamilyExperiencedSeriousCrime).durationType = Debuffs.DebuffDefinition.DurationType.Infinite;
            family.debuffModule.AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.FamilyDebuffType.FamilyExperiencedSeriousCrime));
            OppositionManager opposition = OppositionManager.instance;
            // No member is in the opposition before the tick.
            Assert.DoesNotContain(family.GetActiveMembers(), opposition.IsInOpposition);

            SocietyTown.RunThroughHourTick(world);
            Assert.All(family.GetActiveMembers(), npc => Assert.True(opposition.IsInOpposition(npc)));
            // The leader is one of the family's own members.
            Assert.Contains(opposition.GetOppositionLeaderForNPC(family.GetActiveMembers()[0]), family.GetActiveMembers());
            Assert.Equal(OppositionGroupTypes.Resistance, opposition.GetBelongingOppositionGroupType(family));
            // The first member's opposition holds two members.
            Assert.Equal(2, opposition.GetOppositionMembers(family.GetActiveMembers()[0]).Count);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void IntelligenceOnAFamilyIsReportedOnceItsDaysArePastAtTheFirstHourAllowed()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 1);
            DemesneData data = DemesneManager.instance.demesneData;
            // A report takes one day and is only delivered between hours 8 and 18.
            data.collectIntelligenceDays = 1;
            data.intellegenceCollectHourStart = 8;
            data.intellegenceCollectHourEnd = 18;
            // Integer division drops the part of the day already run, so midnight is the start of
            // the current day; at two and a half days in, it gives two days.
            uint day = WorldTime.GetDayLengthInSeconds(), midnight = world.game.GetWorldTime() / day * day;
            // Collection starts at 20:00.
            world.game.SetWorldTime(midnight + 20 * 3600);
            DemesneManager.instance.CollectNewIntelligence(family);

            // A day later it is evening: the report waits for the morning.
            world.game.SetWorldTime(midnight + day + 20 * 3600);
            SocietyTown.RunThroughHourTick(world);
            Assert.True(DemesneManager.instance.IsCollectingIntelligence());
            Assert.False(family.HasAnOrganizationIntelligenceReport());

            // Two days after midnight at 07:00, an hour before the window opens; after the hour
            // tick the report is there and collecting has stopped.
            world.game.SetWorldTime(midnight + 2 * day + 7 * 3600);
            SocietyTown.RunThroughHourTick(world);
            Assert.True(family.HasAnOrganizationIntelligenceReport());
            Assert.False(DemesneManager.instance.IsCollectingIntelligence());
            world.AssertNoExceptionsLogged();
        }
    }
}
