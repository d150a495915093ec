using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyClergyTests
    {
        [Fact]
        public void AVillagerWhoJoinsTheClergyLeavesHisFamilyAsANovice()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 1);
            ActiveNPC novice = family.GetActiveMembers()[0];
            ActiveOrganization clergy = ClergyManager.instance.GetActiveClergyFamily();

            ClergyManager.instance.JoinClergy(novice);

            Assert.Same(clergy, novice.GetActiveOrganization());
            Assert.Contains(novice, clergy.GetActiveMembers());
            Assert.DoesNotContain(novice, family.GetActiveMembers());
            Assert.Single(family.GetActiveMembers());
            Assert.Equal(WorkGroupCategory.Clergy, novice.baseNPC.GetWorkGroupCategory());
            Assert.Equal(WorkGroupHierarchyType.Novice, novice.baseNPC.GetWorkGroupHierarchyType());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AfterTheSundayServiceAFamilyThatMissedItAndTheClergyThinkLessOfTheLord()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 1);
            // The clergy keeps the hours once the game has loaded (the test world's new game leaves it out).
            ClergyManager.instance.AfterLoadingFinished().MoveNext();
            ClergyData data = ClergyManager.instance.clergyData;
            data.serviceDayOneIndex = data.serviceDayTwoIndex = (int)WorldTime.GetDayOfSeasonIndex(world.game.GetWorldTime());
            data.sundayServiceStartWalkHour = 9;
            data.sundayServiceStartHour = 10;
            data.sundayServiceStopHour = 12;
            data.peasantSundayServiceRChange = 0.1f;
            data.noServiceChurchRPenaltyChurch = 0.2f;
            data.attendanceThresholdForNoPenaltyChurch = 0.5f;
            // The settlement's minister is one of the clergy; no one comes to a church without one.
            ActiveNPC minister = family.GetActiveMembers()[1];
            ClergyManager.instance.JoinClergy(minister);
            ImportantPersonManager.instance.AssignImportantPerson(minister.worldNPC, ImportantPersonType.Minister);
            WorldOrganization lord = PlayerManager.instance.GetWorldRulingOrganization(), clergy = ClergyManager.instance.GetWorldClergyFamily();
            // The lord and the clergy are on neutral terms.
            clergy.organizationRelationships[lord].SetValue(0f);
            float familyStanding = family.worldOrganization.organizationRelationships[lord].GetRelationshipValue();
            float clergyStanding = clergy.organizationRelationships[lord].GetRelationshipValue();

            // The hour after the service is over (no one came) it is weighed.
            world.game.SetWorldTime(world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() * WorldTime.GetDayLengthInSeconds() + 13 * 3600 - 30);
            SocietyTown.RunMinutes(world, 1);

            // With no goodwill between lord and clergy to make up for it, the family loses the whole change and the clergy the whole penalty.
            Assert.Equal(familyStanding - 0.1f, family.worldOrganization.organizationRelationships[lord].GetRelationshipValue(), 3);
            Assert.Equal(clergyStanding - 0.2f, clergy.organizationRelationships[lord].GetRelationshipValue(), 3);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void EachMorningTheClergyThinksBetterOfALordWhoGaveEnoughAndWorseOfOneWhoGaveTooLittle()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            SocietyTown.NewGameWithFamily(world, 1);
            world.game.activeGameModules = GameManager.DefaultGameModules;
            ClergyManager.instance.AfterLoadingFinished().MoveNext();
            ClergyData data = ClergyManager.instance.clergyData;
            // The clergy expects 100 in gifts; no service day comes (gifts would age on it).
            data.serviceDayOneIndex = data.serviceDayTwoIndex = (int)WorldTime.GetDayOfSeasonIndex(world.game.GetWorldTime()) + 5;
            data.clergyBaseDonation = 100f;
            data.clergyDonationPerPerson = 0f;
            WorldOrganization lord = PlayerManager.instance.GetWorldRulingOrganization(), clergy = ClergyManager.instance.GetWorldClergyFamily();
            OrganizationRelationship standing = clergy.organizationRelationships[lord];
            standing.SetValue(0f);

            // Half as much again as expected earns the daily bonus, no more.
            clergy.AddDonationRelationshipChange(150);
            SocietyTown.RunThroughMorning(world);
            Assert.Equal(data.donationClergyDailyBonus, standing.GetRelationshipValue(), 4);

            // After taking back 100 only half is given: half the daily penalty.
            ClergyManager.instance.OnSeizedFromClergy(100, PlayerManager.instance.GetActiveRulingOrganization());
            SocietyTown.RunThroughMorning(world);
            Assert.Equal(data.donationClergyDailyBonus - data.donationClergyDailyPenalty / 2, standing.GetRelationshipValue(), 4);
            world.AssertNoExceptionsLogged();
        }
    }
}
