using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyVisitorTests
    {
        [Fact]
        public void VisitorsComeWhenTheInnHasBedsStayTheirHoursAndLeave()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            NPCData data = world.npcs.npcData;
            // Visitors come when their time is up (not before the test says so), stay an hour and do not settle.
            data.peasantRandomSpawnBaseHours = data.artisanRandomSpawnBaseHours = 1000;
            data.peasantMinMaxVisitorsStayHours = new Vector2Int(1, 1);
            data.peasantMinMaxChanceToStay = Vector2.zero;
            data.waitingForSettlingDecisionInMinutes = 60;
            ActiveOrganization innkeepers = SocietyTown.NewGameWithFamily(world, 0);
            // What arriving families bring with them (nothing) in a game without a scenario.
            WorldManager.instance.worldGenerator.tutorialStartingConditions = ScriptableObject.CreateInstance<StartingConditionsData>();
            // The innkeepers' inn: a bar and four beds, one of which the innkeeper sleeps in.
            SocietyTown.DrawZone(ZoneName.Inn, new Vector3Int(2, 2, 0), new Vector3Int(5, 5, 0), false, innkeepers);
            SocietyTown.Build(scene, StructureName.Bar, new Vector3Int(2, 2, 0), InventoryType.Bar);
            foreach (int x in new[] { 2, 3, 4, 5 })
                SocietyTown.Build(scene, StructureName.StrawBed, new Vector3Int(x, 5, 0));
            VisitorManager visitors = VisitorManager.instance;
            Assert.Equal(3, visitors.GetFreeAmountOfInnBeds());
            // The inn had its beds free last night (counted at 3 o'clock).
            world.game.SetWorldTime(world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() * WorldTime.GetDayLengthInSeconds() + WorldTime.GetDayLengthInSeconds() + 3 * 3600 - 30);
            SocietyTown.RunMinutes(world, 1);
            var families = world.npcs.activeOrganizationDB.GetAllItems().ToList();

            // At ten the time for visitors has come: a family of them arrives from the edge of the map.
            world.game.SetWorldTime(world.game.GetWorldTime() + 7 * 3600);
            visitors.peasantHoursToNextStandardSpawn = 1;
            SocietyTown.RunThroughHourTick(world);
            ActiveOrganization guests = null;
            for (int minute = 0; minute < 30 && guests == null; minute++)
            {
                SocietyTown.RunMinutes(world, 1);
                guests = world.npcs.activeOrganizationDB.GetAllItems().FirstOrDefault(o => !families.Contains(o));
            }
            Assert.NotNull(guests);
            Assert.Equal(OrganizationOwner.Self, guests.GetOrganizationOwner());
            Assert.NotEmpty(guests.GetActiveMembers());
            Assert.True(visitors.peasantHoursToNextStandardSpawn > 1);

            // An hour later they decide not to settle and leave the map.
            SocietyTown.RunMinutes(world, 60);
            Assert.True(guests.decidedToLeaveVillage);
            for (int minute = 0; minute < 120 && world.npcs.activeOrganizationDB.GetAllItems().Contains(guests); minute += 5)
                SocietyTown.RunMinutes(world, 5);
            Assert.DoesNotContain(guests, world.npcs.activeOrganizationDB.GetAllItems());
            world.AssertNoExceptionsLogged();
        }
    }
}
