using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyTheatreTests
    {
        /// <summary>
        /// A new game with a family of actors and a family of farmers; the actors hold a theatre with a stage and one chair.
        /// The play is walked to at 17, starts at 18 and ends at 20; a seat costs 5.
        /// </summary>
        static (ActiveOrganization actors, ActiveOrganization farmers, Zone theatre, Structure stage, Structure chair) Theatre(WorldScene scene, AIWorld world)
        {
            ActiveOrganization actors = null, farmers = null;
            world.NewGame(16, 16, w =>
            {
                WorldOrganization acting = w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Acting, false, 2, false);
                acting.GetHeadOfOrganization().baseNPC.ageGroup = NPCAgeGroup.Adult;
                actors = w.npcs.SpawnFamilyImmediate(acting, new Vector3Int(6, 8, 0));
                farmers = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(10, 8, 0));
            });
            TheatreData data = TheatreManager.instance.theatreData;
            data.theatreStartWalkHour = 17;
            data.theatreStartHour = 18;
            data.theatreEndHour = 20;
            data.theatreChairReservationMinutes = 240;
            data.theatrePrice = 5;
            Zone theatre = SocietyTown.DrawZone(ZoneName.Theatre, new Vector3Int(2, 2, 0), new Vector3Int(6, 6, 0), false, actors);
            // The stage keeps what the audience pays until the actors take it (the shipped stage has neither an inventory nor room for more than one).
            Structure stage = SocietyTown.Build(scene, StructureName.TheatreStage, new Vector3Int(3, 5, 0), InventoryType.WorkStation);
            stage.GetStructureAsset().maxUsers = 10;
            Structure chair = SocietyTown.Build(scene, StructureName.WoodenChair, new Vector3Int(3, 3, 0));
            return (actors, farmers, theatre, stage, chair);
        }

        [Fact]
        public void AtEveningTheActorPlaysAVisitorPaysForASeatWatchesAndFeelsBetter()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (actors, farmers, theatre, stage, chair) = Theatre(scene, world);
            TheatreManager theatres = TheatreManager.instance;
            Assert.Equal(new[] { theatre }, theatres.GetTheatreZones());
            Assert.Equal(new[] { stage }, theatres.GetTheatreScenes(theatre));
            Assert.Equal(new[] { chair }, theatres.GetTheatreChairs(theatre));
            ActiveNPC actor = actors.GetActiveMembers()[0], visitor = farmers.GetActiveMembers()[0];
            ((Inventory)visitor.GetInventory()).AddResource(ResourceName.Money, 20);
            // The visitor longs for art; the actor has played his fill.
            visitor.AIAgent.SetNeed(Needs.AgentNeedName.SelfExpression, 0.9f);
            actor.AIAgent.SetNeed(Needs.AgentNeedName.SelfExpression, 0.1f);
            var selfExpression = (Needs.SelfExpressionNeedNPCDefinition)visitor.AIAgent.needs[Needs.AgentNeedName.SelfExpression].GetNeedDefinition();
            bool watched = false;

            // From half a minute before the walk-in hour the game runs through the evening to half past eight.
            world.game.SetWorldTime(world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() * WorldTime.GetDayLengthInSeconds() + WorldTime.GetDayLengthInSeconds() + 17 * 3600 - 30);
            world.game.SetGameSpeedLvl(3);
            for (int frame = 0; frame < 20000 && world.game.GetWorldTime() % WorldTime.GetDayLengthInSeconds() < 20 * 3600 + 1800; frame++)
            {
                PlayerLoopDriver.RunFrame(0.1f);
                watched |= visitor.AIAgent.GetCurrentActivityFullName() == "ACSeeTheatrePlay";
            }

            // The visitor paid for the seat he keeps for a while and watched the play; the actor took the ticket money off the stage.
            Assert.True(watched);
            Assert.Same(chair.GetStructureBehavior(), visitor.GetTheatreChair());
            Assert.Equal(5, actor.GetInventory().GetResourceAmount(ResourceName.Money) + actors.GetOrganizationInanimateCollection().GetInventory().GetResourceAmount(ResourceName.Money));
            Assert.Equal(0, stage.GetInventory().GetResourceAmount(ResourceName.Money));
            Assert.Equal(1, theatres.GetRecentVisitors(theatre));
            Assert.Equal(actor.worldNPC.GetProfessionLevel(NPCProfessionName.Acting), theatres.GetRecentActorAverageSkill(theatre));
            // Watching took the play's worth off his longing (it had grown to the full while he waited); playing the actor's.
            Assert.InRange(visitor.AIAgent.needs[Needs.AgentNeedName.SelfExpression].GetValue(), 0.5f, 1f - selfExpression.performActionRestore.percentage);
            Assert.InRange(actor.AIAgent.needs[Needs.AgentNeedName.SelfExpression].GetValue(), 0f, 0.05f);
            world.AssertNoExceptionsLogged();
        }
    }
}
