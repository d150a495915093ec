/*
 * Runs a small AI world in which the lord's family is created through LordsFamily or SocietyTown,
 * then exercises the important person manager. The tests cover assigning and dismissing a seat,
 * the partner succeeding a dead ruler, and dismissing the intelligence officer. They also cover
 * the promotion and relationship effects of losing a seat, a general losing his rank when his
 * family is expelled, and a guard collecting his pay from the lord's chest. Each test ends by
 * asserting that no exceptions were logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyImportantPersonTests
    {
        /// <summary>
        /// A new game whose lord's family is the ruler, the ruler's partner (as the game generates them) and a grown child, all in
        /// the family's Ruler work group; then the manager's new-game step, which the program runs after the world is made.
        /// </summary>
        static WorldOrganization LordsFamily(AIWorld world)
        {
            // The work group is opened before NewGame, which is where the family is created.
            world.OpenWorkGroup(WorkGroupName.Ruler, WorkGroupCategory.Ruler);
            world.NewGame(16, 16, null, family =>
            {
                family.RandomizeDefaultValues(true, 1, new List<bool> { false }, new List<int> { 0 });
                family.childrenData[0].ageGroupID = (int)NPCAgeGroup.Adult;
            });
            // InitNewGameData runs before AfterLoadingFinished, whose enumerator is stepped only
            // once.
            ImportantPersonManager.instance.InitNewGameData();
            ImportantPersonManager.instance.AfterLoadingFinished().MoveNext();
            return PlayerManager.instance.GetWorldRulingOrganization();
        }

        [Fact]
        public void TheLordAppointsHisGrownChildMasterOfCoinAndDismissesHim()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            WorldOrganization lord = LordsFamily(world);
            ImportantPersonManager persons = ImportantPersonManager.instance;
            WorldNPC ruler = lord.GetHeadOfOrganization(), partner = ruler.GetPartner();
            // Single requires exactly one member who has a work group but no seat; the ruler and
            // partner hold seats, so this is the child.
            WorldNPC child = lord.GetMembers().Single(npc => npc.GetAssignedWorkGroup() != null && !npc.baseNPC.IsImportantPerson());
            WorkGroup group = child.GetAssignedWorkGroup();
            // The game starts with the lord and his partner in their seats.
            Assert.Same(ruler, persons.GetImportantPerson(ImportantPersonType.Ruler));
            Assert.Same(partner, persons.GetImportantPerson(ImportantPersonType.RulerPartner));
            var added = new List<WorldNPC>();
            // Registered after the game starts, so only the assignment below is recorded.
            persons.onWorldImportantPersonAdded.AddListener(added.Add);

            // The population book offers the seat to the child, not to the ruler who holds one already.
            Assert.False(persons.CanBeAssignedImportantPerson(ruler, ImportantPersonType.MasterOfCoin, group));
            Assert.True(persons.CanBeAssignedImportantPerson(child, ImportantPersonType.MasterOfCoin, group));
            persons.AssignImportantPerson(child, ImportantPersonType.MasterOfCoin, group, true);
            Assert.Equal(ImportantPersonType.MasterOfCoin, child.baseNPC.GetImportantPersonType());
            Assert.Same(child, persons.GetImportantPerson(ImportantPersonType.MasterOfCoin));
            Assert.Equal(new[] { child }, added);
            // There is one Master of Coin in the world.
            Assert.False(persons.CanBeAssignedImportantPerson(partner, ImportantPersonType.MasterOfCoin, group));

            // Dismissed, he leaves the seat empty.
            persons.AssignImportantPerson(child, ImportantPersonType.Undefined, null, true);
            // Assigning Undefined with no work group dismisses him; the ruler's seat is left as it
            // was.
            Assert.False(child.baseNPC.IsImportantPerson());
            Assert.False(persons.ImportantPersonExists(ImportantPersonType.MasterOfCoin));
            Assert.Same(ruler, persons.GetImportantPerson(ImportantPersonType.Ruler));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void WhenTheRulerDiesThePartnerTakesTheSeat()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            WorldOrganization lord = LordsFamily(world);
            ImportantPersonManager persons = ImportantPersonManager.instance;
            WorldNPC ruler = lord.GetHeadOfOrganization(), partner = ruler.GetPartner();

            // Deals 100000 hunger damage to the ruler's agent; the death is then processed by
            // running frames.
            ruler.activeNPC.AIAgent.ReceiveDamage(100000f, AIAgentDamageType.Hunger);
            world.game.SetGameSpeedLvl(3);
            // Runs at most 300 frames of 1/30 s, 10 seconds of frame time at speed level 3,
            // stopping as soon as the ruler has left the organisation.
            for (int frame = 0; frame < 300 && lord.GetMembers().Contains(ruler); frame++)
                PlayerLoopDriver.RunFrame(1f / 30);

            Assert.DoesNotContain(ruler, lord.GetMembers());
            Assert.Same(partner, lord.GetHeadOfOrganization());
            Assert.Equal(ImportantPersonType.Ruler, partner.baseNPC.GetImportantPersonType());
            // Exactly one Ruler remains, and the partner seat is empty because the partner moved
            // out of it.
            Assert.Equal(new[] { partner }, persons.GetImportantPersons(ImportantPersonType.Ruler));
            Assert.Empty(persons.GetImportantPersons(ImportantPersonType.RulerPartner));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void DismissingTheIntelligenceOfficerStopsTheIntelligenceBeingCollected()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            WorldOrganization lord = LordsFamily(world);
            ImportantPersonManager persons = ImportantPersonManager.instance;
            WorldNPC child = lord.GetMembers().Single(npc => npc.GetAssignedWorkGroup() != null && !npc.baseNPC.IsImportantPerson());
            WorldNPC soldier = lord.GetMembers().First(npc => npc.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Military);
            DemesneManager demesne = DemesneManager.instance;
            // With no officers seated, intelligence cannot be collected.
            Assert.False(demesne.CanCollectNewIntelligence());
            // Both a Master of Affairs and an Intelligence Officer are seated before
            // CanCollectNewIntelligence turns true.
            persons.AssignImportantPerson(child, ImportantPersonType.MasterOfAffairs);
            persons.AssignImportantPerson(soldier, ImportantPersonType.IntelligenceOfficer);
            Assert.True(demesne.CanCollectNewIntelligence());
            demesne.CollectNewIntelligence(PlayerManager.instance.GetActiveRulingOrganization());
            Assert.True(demesne.IsCollectingIntelligence());

            // Dismissing only the officer ends the collection in progress and blocks new ones.
            persons.AssignImportantPerson(soldier, ImportantPersonType.Undefined);
            Assert.False(demesne.IsCollectingIntelligence());
            Assert.False(demesne.CanCollectNewIntelligence());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ACouncillorDismissedIsDemotedAndThinksLessOfTheRulerUnlessUnseatedByForce()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            WorldOrganization lord = LordsFamily(world);
            ImportantPersonManager persons = ImportantPersonManager.instance;
            WorldNPC ruler = lord.GetHeadOfOrganization();
            WorldNPC child = lord.GetMembers().Single(npc => npc.GetAssignedWorkGroup() != null && !npc.baseNPC.IsImportantPerson());
            // A Master of Coin whose seat comes with a promotion and whose loss costs him his standing with the ruler.
            var definitions = SocietyTestScene.Get<Dictionary<ImportantPersonType, ImportantPersonDefinition>>(persons, "importantPersonDefinitions");
            // Object.Instantiate clones the definition, and the clone replaces the dictionary
            // entry, so the flags set below change the manager's definition for this type without
            // editing the original object.
            ImportantPersonDefinition coin = definitions[ImportantPersonType.MasterOfCoin] = Object.Instantiate(definitions[ImportantPersonType.MasterOfCoin]);
            coin.grantsPromotionAndDemotionDebuffs = coin.hasRulerPersonalRelationshipBonusAndPenalty = true;
            // The single penalty is set to -0.2 so the drop in standing can be checked exactly.
            world.npcs.relationshipData.importantPersonRulerPersonalRelationshipSinglePenalty = -0.2f;
            float standing = child.GetPersonalRelationshipValue(ruler);

            persons.AssignImportantPerson(child, ImportantPersonType.MasterOfCoin, child.GetAssignedWorkGroup(), true);
            Assert.True(child.debuffModule.HasDebuff(Debuffs.AgentDebuffType.Promoted));
            // Taking the seat leaves standing unchanged, compared to 4 decimal places.
            Assert.Equal(standing, child.GetPersonalRelationshipValue(ruler), 4);

            persons.AssignImportantPerson(child, ImportantPersonType.Undefined, null, true);
            Assert.True(child.debuffModule.HasDebuff(Debuffs.AgentDebuffType.Demoted));
            // Losing the seat costs the penalty once, leaving standing - 0.2.
            Assert.Equal(standing - 0.2f, child.GetPersonalRelationshipValue(ruler), 4);

            // Unseated by force (his family fell out with the lord) he goes without penalty.
            persons.AssignImportantPerson(child, ImportantPersonType.MasterOfCoin, child.GetAssignedWorkGroup(), true);
            // The flag is set after he is seated again, so the forced unassignment removes him
            // without a second penalty and standing stays at standing - 0.2.
            coin.unassignOnNegativeDemesneRelationship = true;
            persons.TryUnassignOnNegativeDemesneRelationship(child);
            Assert.False(child.baseNPC.IsImportantPerson());
            Assert.Equal(standing - 0.2f, child.GetPersonalRelationshipValue(ruler), 4);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AnExpelledFamilysGeneralLosesHisRank()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 1);
            ImportantPersonManager persons = ImportantPersonManager.instance;
            persons.AfterLoadingFinished().MoveNext();
            // The family's first active member is the one made general.
            WorldNPC general = family.GetActiveMembers()[0].worldNPC;
            persons.AssignImportantPerson(general, ImportantPersonType.General);
            Assert.Same(general, persons.GetImportantPerson(ImportantPersonType.General));

            world.npcs.ExpelFamily(family, false);
            Assert.False(persons.ImportantPersonExists(ImportantPersonType.General));
            Assert.False(general.baseNPC.IsImportantPerson());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void OnPayDayAGuardOfTheLordTakesHisPayForTheDaysHeServedFromTheLordsChest()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // Day guards and cooks are opened before LordsFamily builds the world, so the lord's
            // members include day guards.
            world.OpenWorkGroup(WorkGroupName.DayGuard, WorkGroupCategory.Military);
            world.OpenWorkGroup(WorkGroupName.Cooks, WorkGroupCategory.Servant);
            WorldOrganization lord = LordsFamily(world);
            WorldNPC[] guards = lord.GetMembers().Where(npc => npc.GetAssignedWorkGroupName() == WorkGroupName.DayGuard).ToArray();
            WorldNPC guard = guards[0];
            // Per the comment below, 150 over a 15-day season gives 150 / 15 = 10 for each day
            // served.
            guard.GetAssignedWorkGroup().SetIndividualPayAmount(150);
            // A warehouse zone is drawn, and the chest is built inside it at (12, 3) and given 100
            // money.
            SocietyTown.DrawZone(ZoneName.Warehouse, new Vector3Int(11, 2, 0), new Vector3Int(13, 4, 0), true);
            Structure chest = SocietyTown.Build(scene, StructureName.Chest, new Vector3Int(12, 3, 0), InventoryType.Chest);
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Money, 100);
            // Tomorrow is pay day; he has served one day of the season's 15 by then.
            DemesneManager.instance.demesneData.demesnePaymentDayIndex = (int)WorldTime.GetDayOfSeasonIndex(world.game.GetWorldTime()) + 1;

            SocietyTown.RunThroughMorning(world);
            // After the morning the guard has 10 to collect, one day's share.
            Assert.Equal(10, guard.activeNPC.GetDemesnePrivatePaymentToCollect());
            // Runs 5 minutes at a time, for at most 120 minutes, until his amount to collect
            // reaches 0.
            for (int minute = 0; minute < 120 && guard.activeNPC.GetDemesnePrivatePaymentToCollect() > 0; minute += 5)
                SocietyTown.RunMinutes(world, 5);
            Assert.Equal(0, guard.activeNPC.GetDemesnePrivatePaymentToCollect());
            Assert.Equal(10, guard.GetInventory().GetResourceAmount(ResourceName.Money));
            // Every day guard takes 10, so the chest keeps 100 - 10 × the number of guards.
            Assert.Equal(100 - 10 * guards.Length, chest.GetInventory().GetResourceAmount(ResourceName.Money));

            // At the end of pay day his pay is weighed against the season's pay that contents a guard (40) and the most that
            // can please him (100), for the part of the season he served: 10 for one day in 15 is more than the most.
            DemesneData data = DemesneManager.instance.demesneData;
            data.demesnePayHappinessThreshold = 40;
            data.demesnePayMaxHappinessThreshold = 100;
            uint day = WorldTime.GetDayLengthInSeconds();
            // Integer division rounds down to the start of today; adding a day less 30 seconds
            // puts the clock 30 seconds before the day ends, so running one minute crosses into
            // the next day.
            world.game.SetWorldTime(world.game.GetWorldTime() / day * day + day - 30);
            SocietyTown.RunMinutes(world, 1);
            // Prorated to one day in 15, the thresholds are 40 / 15 ≈ 2.7 and 100 / 15 ≈ 6.7; the
            // 10 paid is above the second, giving the top value of 1.
            Assert.Equal(1f, guard.activeNPC.GetDemesnePrivatePayTargetDistance());
            Assert.Equal(0, guard.activeNPC.GetDemesnePrivatePaymentToCollect());
            world.AssertNoExceptionsLogged();
        }
    }
}
