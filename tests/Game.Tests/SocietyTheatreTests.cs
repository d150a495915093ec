using System.Collections.Generic;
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
                // A one-person family whose head is generated grown up (the young do not act), with an adult's age, so that a birthday leaves him one.
                var acting = new OrganizationTemplateData();
                acting.RandomizeDefaultValues(false, 0, new List<bool>(), new List<int> { 0 });
                acting.startingProfessionLvl = 2;
                actors = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateDefinedFamilyBusiness(acting, NPCProfessionName.Acting, false), new Vector3Int(6, 8, 0));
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

        [Fact]
        public void AVisitorBuysHisSeatAtTheNearestPlayingTheatreThatHasOneFree()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (actors, farmers, far, farStage, farChair) = Theatre(scene, world);
            // A second theatre of the actors', near the farmers' home.
            Zone near = SocietyTown.DrawZone(ZoneName.Theatre, new Vector3Int(10, 10, 0), new Vector3Int(13, 13, 0), false, actors);
            Structure nearStage = SocietyTown.Build(scene, StructureName.TheatreStage, new Vector3Int(11, 12, 0), InventoryType.WorkStation);
            Structure nearChair = SocietyTown.Build(scene, StructureName.WoodenChair, new Vector3Int(12, 11, 0));
            ActiveNPC actor = actors.GetActiveMembers()[0], visitor = farmers.GetActiveMembers()[0];
            // The actor is at both stages for his play.
            actor.AIAgent.currentGoal = new GPlayAtTheatre(far);
            farStage.ReserveAsTarget(actor.AIAgent);
            nearStage.ReserveAsTarget(actor.AIAgent);
            // The visitor's plan to see a play asks where a seat is sold.
            visitor.AIAgent.currentGoal = visitor.AIAgent.availableGoals["GSeeTheatrePlay"];
            AIActivity pay = visitor.AIAgent.availableActivities["ACPayForTheatre"];

            Assert.Equal(new IAITargetable[] { nearStage, farStage }, pay.GetValidTargets(null));

            // With its seat taken, the near theatre has none to sell.
            ((StructureBehavior.ChairBehavior)nearChair.GetStructureBehavior()).ReserveAsTheatreChair(actor);
            Assert.Equal(new IAITargetable[] { farStage }, pay.GetValidTargets(null));

            // With its stage taken down, the far theatre has no play to sell either.
            farStage.Remove();
            Assert.Empty(TheatreManager.instance.GetTheatreScenes(far));
            Assert.Null(pay.GetValidTargets(null));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheEveningsActorsAndAudienceAreKeptThroughASaveUntilTheDayIsOverAndAnUnusedSeatIsGivenBack()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (actors, farmers, theatre, stage, chair) = Theatre(scene, world);
            TheatreManager theatres = TheatreManager.instance;
            ActiveNPC actor = actors.GetActiveMembers()[0], visitor = farmers.GetActiveMembers()[0];
            var seat = (StructureBehavior.ChairBehavior)chair.GetStructureBehavior();
            // The visitor bought a seat at eight; the actor played and the visitor watched.
            world.game.SetWorldTime(world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() * WorldTime.GetDayLengthInSeconds() + WorldTime.GetDayLengthInSeconds() + 20 * 3600);
            seat.ReserveAsTheatreChair(visitor);
            theatres.MarkActorPerformedOnScene(actor.baseNPC, theatre);
            theatres.MarkVisitorAttendedTheatre(visitor.baseNPC, theatre);

            // Saved and loaded, the manager has the same theatre, evening and audience.
            ISerializableItem saved = theatres.Serialize();
            foreach (System.Collections.IDictionary list in new System.Collections.IDictionary[] { theatres.sceneStructures, theatres.chairStructuers, theatres.recentActorsInZone, theatres.recentVisitorsInZone })
                list.Clear();
            for (var step = theatres.BindSaveData(saved); step.MoveNext();) { }
            Assert.Equal(new[] { stage }, theatres.GetTheatreScenes(theatre));
            Assert.Equal(new[] { chair }, theatres.GetTheatreChairs(theatre));
            Assert.Equal(new[] { actor.baseNPC }, theatres.recentActorsInZone[theatre]);
            Assert.Equal(new[] { visitor.baseNPC }, theatres.recentVisitorsInZone[theatre]);

            // Four hours on (past midnight) the seat is for sale again and the evening is forgotten.
            SocietyTown.RunMinutes(world, 241);
            Assert.False(visitor.HasTheatreChair());
            Assert.True(seat.CanBePurchased());
            Assert.Equal(0, theatres.GetRecentVisitors(theatre));
            Assert.Equal(0f, theatres.GetRecentActorAverageSkill(theatre));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TicketMoneyLeftOnTheStageIsTakenByTheActorsInTheMorning()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (actors, farmers, theatre, stage, chair) = Theatre(scene, world);
            ActiveNPC actor = actors.GetActiveMembers()[0];
            ((Inventory)stage.GetInventory()).AddResource(ResourceName.Money, 7);
            int Earned() => actor.GetInventory().GetResourceAmount(ResourceName.Money) + actors.GetOrganizationInanimateCollection().GetInventory().GetResourceAmount(ResourceName.Money);
            uint midnight = world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() * WorldTime.GetDayLengthInSeconds() + WorldTime.GetDayLengthInSeconds();

            // In the morning the actor takes it.
            world.game.SetWorldTime(midnight + 9 * 3600);
            for (int minute = 0; minute < 120 && stage.GetInventory().GetResourceAmount(ResourceName.Money) > 0; minute += 5)
                SocietyTown.RunMinutes(world, 5);
            Assert.Equal(0, stage.GetInventory().GetResourceAmount(ResourceName.Money));
            Assert.Equal(7, Earned());
            world.AssertNoExceptionsLogged();
        }
    }
}
