/*
 * Tests the military side of the game: enlisting, the assassination threat, a regiment's war,
 * melee fights, guard detection and guard posts, promotions, saving the assassination order,
 * hunting marked animals and training. Each test opens a WorldScene and an AIWorld that are
 * disposed when the method ends, then builds a new game through the shared helpers. Data tables
 * are overwritten so that outcomes are fixed, for example equal min and max ranges and a zero
 * death chance. Time is driven by SocietyTown's minute, hour and morning helpers. Every test ends
 * by checking that the world logged no exceptions.
 */
using System.Collections.Generic;
using OdinSerializer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because these tests reset
    /// and read static singletons such as MilitaryManager.instance and PlayerManager.instance.
    /// </summary>
    [Collection("Game singletons")]
    public class MilitaryTests
    {
        /// <summary>A new game with a farming family of two; the demesne's soldiers take military members.</summary>
        static ActiveOrganization Town(AIWorld world)
        {
            // The work group is opened before the game is made, so it is in place when
            // SocietyTown.NewGameWithFamily builds the ruling organization.
            world.OpenWorkGroup(WorkGroupName.Soldiers, WorkGroupCategory.Military);
            return SocietyTown.NewGameWithFamily(world, 1);
        }

        [Fact]
        public void AnEnlistedVillagerLeavesHisFamilyForTheDemesnesSoldiers()
        {
            // These using declarations dispose the scene and the world when the test method
            // returns, in the reverse order of their creation.
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = Town(world);
            ActiveNPC recruit = family.GetActiveMembers()[0];
            MilitaryManager.instance.JoinMilitary(recruit);

            // After JoinMilitary the recruit belongs to the ruling organization, has the military
            // category, is gone from his family and sits in the Soldiers group.
            Assert.Same(PlayerManager.instance.GetActiveRulingOrganization(), recruit.GetActiveOrganization());
            Assert.Equal(WorkGroupCategory.Military, recruit.baseNPC.GetWorkGroupCategory());
            Assert.DoesNotContain(recruit, family.GetActiveMembers());
            Assert.Equal(WorkGroupName.Soldiers, recruit.GetAssignedWorkGroupName());
            Assert.Contains(recruit, recruit.GetAssignedWorkGroup().GetActiveMembers());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheAssassinationThreatFallsByTheHourAndAnAssassinationSureToBeSeenIsUncoveredInTheMorning()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = Town(world);
            MilitaryManager military = MilitaryManager.instance;
            // With equal min and max, each assassination adds exactly 0.3 to the threat, so the
            // values below do not depend on the random roll.
            military.militaryData.minMaxSuspiciousnessPerAssassination = new Vector2(0.3f, 0.3f);
            military.militaryData.assainationThreatDepletionPerHour = 0.1f;
            ActiveNPC target = family.GetActiveMembers()[0];
            Assert.True(military.CanBeMarkedForAssassination(target));
            military.MarkForAssassination(target);

            // The intelligence officer has done the deed (as ACCommitMurderByAssassination reports it).
            military.OnAssassinationPerformed();
            Assert.False(military.HasAssassinationTarget());
            // One assassination from a threat of zero gives 0 + 0.3 = 0.3, checked to three
            // decimal places.
            Assert.Equal(0.3f, military.GetAssasinationThreatLevel(), 3);
            // Each hour the threat shown on the assassinate button falls by the setting, and not below nothing.
            SocietyTown.RunThroughHourTick(world);
            // One hour tick at a depletion of 0.1 brings the threat from 0.3 to 0.2.
            Assert.Equal(0.2f, military.GetAssasinationThreatLevel(), 3);
            military.militaryData.assainationThreatDepletionPerHour = 0.5f;
            SocietyTown.RunThroughHourTick(world);
            // The next tick would give 0.2 − 0.5 = −0.3, but the threat stops at 0.
            Assert.Equal(0f, military.GetAssasinationThreatLevel(), 3);

            // A second assassination that night at full threat is uncovered the next morning.
            military.militaryData.minMaxSuspiciousnessPerAssassination = new Vector2(1.5f, 1.5f);
            // With no hourly depletion, the threat is still at 1 when the morning check runs.
            military.militaryData.assainationThreatDepletionPerHour = 0f;
            // The family mourns for days.
            Debuffs.DebuffManager.instance.debuffFactory.GetDebuffDefinitions()[Debuffs.DebuffContext.Family][(int)Debuffs.FamilyDebuffType.FamilyMemberAssassinated].durationType = Debuffs.DebuffDefinition.DurationType.Infinite;
            military.MarkForAssassination(target);
            military.OnAssassinationPerformed();
            Assert.Equal(1f, military.GetAssasinationThreatLevel(), 3);
            SocietyTown.RunThroughMorning(world);
            Assert.True(PlayerManager.instance.settlementDebuffModule.HasDebuff(Debuffs.SettlementDebuffType.AssassinationUncovered));
            Assert.True(family.debuffModule.HasDebuff(Debuffs.FamilyDebuffType.FamilyMemberAssassinated));
            // The morning run clears the flag that records an assassination during the night.
            Assert.False(military.performedAssassinationTonight);
            // While the settlement bears it the threat stays full.
            SocietyTown.RunThroughHourTick(world);
            Assert.Equal(1f, military.GetAssasinationThreatLevel(), 3);
            world.AssertNoExceptionsLogged();
        }

        /// <summary>
        /// Reads the private field "workGroupState" by name through the test helper, so the string
        /// has to match the field if the field is renamed.
        /// </summary>
        static WorkGroup.WorkGroupState State(WorkGroup group) => SocietyTestScene.Get<WorkGroup.WorkGroupState>(group, "workGroupState");

        /// <summary>Runs the game minute by minute until the regiment is in the state (at most the given hours).</summary>
        static void RunUntil(AIWorld world, WorkGroup group, WorkGroup.WorkGroupState state, int hours)
        {
            // The loop runs at most hours × 60 one-minute steps and stops as soon as the state is
            // reached; with 12 hours that is 720 steps.
            for (int minute = 0; minute < hours * 60 && State(group) != state; minute++)
                SocietyTown.RunMinutes(world, 1);
            // If the time runs out before the state is reached, this assertion fails the test.
            Assert.Equal(state, State(group));
        }

        /// <summary>
        /// The demesne's regiment ordered to war as the family book does when the player confirms, with a barracks to meet at
        /// and a war of ten hours that all survive unless all die.
        /// </summary>
        static WorkGroup SendRegimentToWar(AIWorld world, float allDieChance, out List<WorldNPC> soldiers)
        {
            // The returned family is not needed here; only the ruling organization built by Town
            // is used.
            Town(world);
            ActiveOrganization ruling = PlayerManager.instance.GetActiveRulingOrganization();
            // The barracks covers the cells from (6,2) to (9,4), belongs to the ruling
            // organization, and is flagged as the place where the army meets.
            SocietyTown.DrawZone(ZoneName.Barracks, new Vector3Int(6, 2, 0), new Vector3Int(9, 4, 0), ruling: true).GetZoneAsset().isArmyMeetupZone = true;
            MilitaryData data = MilitaryManager.instance.militaryData;
            // Equal bounds make every war last exactly 10 hours, which the RunUntil windows in the
            // tests rely on.
            data.warTimeRandomMinMaxHours = new Vector2Int(10, 10);
            // The chained assignment sets both the base and the horse death chance to zero, so
            // only warAllDieChance decides whether anyone dies.
            data.warBaseDeathChance = data.warHorseDeathChance = 0f;
            data.warAllDieChance = allDieChance;
            WorkGroup regiment = ruling.worldOrganization.GetWorkGroups()[WorkGroupName.Soldiers][0];
            // The soldiers are captured as WorldNPC before leaving, because the tests later check
            // HasActiveNPC and the death fields on these same objects.
            soldiers = regiment.GetActiveMembers().ConvertAll(member => member.worldNPC);
            Assert.NotEmpty(soldiers);
            // A fresh Soldiers group from Town has members, and this check confirms the regiment
            // can go before its state is changed.
            Assert.True(regiment.IsReadyToSendToWar());
            // The state is set directly, with an interact position taken from the ruling
            // organization's own zones, which include the barracks drawn above.
            regiment.SetStateWithInteractPosition(ruling.GetOwnedZones(false), WorkGroup.WorkGroupState.PreparingToLeave, true);
            return regiment;
        }

        [Fact]
        public void ARegimentSentToWarMeetsAtTheBarracksLeavesTheMapAndComesBackAfterTheWar()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            WorkGroup regiment = SendRegimentToWar(world, 0f, out List<WorldNPC> soldiers);

            Assert.True(regiment.IsInWar());
            // The interact position must fall on the barracks cell, so the regiment meets there
            // before it leaves.
            Assert.Equal(ZoneName.Barracks, WorldManager.instance.mapData[regiment.GetWorldInteractPosition().x, regiment.GetWorldInteractPosition().y].zone.GetZoneAsset().zoneName);
            // The states are waited for in order, each with its own window; Returning comes within
            // 12 hours of Left because the war is fixed at 10 hours.
            RunUntil(world, regiment, WorkGroup.WorkGroupState.Leaving, 12);
            RunUntil(world, regiment, WorkGroup.WorkGroupState.Left, 12);
            // While the regiment is off the map, its soldiers have no active NPC.
            Assert.All(soldiers, soldier => Assert.False(soldier.HasActiveNPC()));
            RunUntil(world, regiment, WorkGroup.WorkGroupState.Returning, 12);
            RunUntil(world, regiment, WorkGroup.WorkGroupState.Default, 30);
            Assert.False(regiment.IsInWar());
            // The returning soldiers are active again and are members of the same regiment.
            Assert.All(soldiers, soldier => Assert.Contains(soldier.activeNPC, regiment.GetActiveMembers()));
            // Every soldier who comes back from the war has the WarVeteran skill.
            Assert.All(soldiers, soldier => Assert.True(soldier.HasSkill(Skills.SkillName.WarVeteran)));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ASoldierBackFromWarLosesAtMostAQuarterOfTheMoneyHeCarried()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            WorkGroup regiment = SendRegimentToWar(world, 0f, out List<WorldNPC> soldiers);
            RunUntil(world, regiment, WorkGroup.WorkGroupState.Left, 24);
            // The money is given only after the regiment has Left, so the loss is applied to what
            // a soldier carries while away.
            soldiers[0].inventory.AddResource(ResourceName.Money, 100);

            RunUntil(world, regiment, WorkGroup.WorkGroupState.Returning, 12);
            // Starting from 100, losing at most a quarter leaves between 75 and 100.
            Assert.InRange(soldiers[0].inventory.GetResourceAmount(ResourceName.Money), 75, 100);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ARegimentThatAllDiesInTheWarDoesNotComeBack()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // An all-die chance of 1 makes the whole regiment die in the war.
            WorkGroup regiment = SendRegimentToWar(world, 1f, out List<WorldNPC> soldiers);

            RunUntil(world, regiment, WorkGroup.WorkGroupState.Left, 24);
            // The regiment goes from Left to Default without being seen in Returning.
            RunUntil(world, regiment, WorkGroup.WorkGroupState.Default, 12);
            Assert.All(soldiers, soldier =>
            {
                Assert.False(soldier.HasActiveNPC());
                Assert.True(soldier.wasRemovedByDeath);
                Assert.Equal(AIAgentDamageType.War, soldier.deathDamageType);
            });
            Assert.Empty(regiment.GetActiveMembers());
            // A regiment with no members is not ready to be sent to war again.
            Assert.False(regiment.IsReadyToSendToWar());
            world.AssertNoExceptionsLogged();
        }

        /// <summary>The demesne's two soldiers, past their prime (half the health of a grown man), whose every blow lands and would kill.</summary>
        static (AIAgent, AIAgent) Fighters(AIWorld world)
        {
            Town(world);
            FightingData fighting = AIManager.instance.fightingData;
            // Every melee hit lands, none is critical, and each deals a flat 10, so a single blow
            // is enough to bring a fighter down.
            fighting.meleeHitFlatChance = 1f;
            fighting.criticalHitChance = 0f;
            fighting.flatMeleeDamage = 10f;
            List<ActiveNPC> soldiers = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups()[WorkGroupName.Soldiers][0].GetActiveMembers();
            // Both soldiers get half the maximum health, as the summary above says, so one flat
            // blow is enough to knock either of them down.
            soldiers[0].AIAgent.SetMaxHP(0.5f);
            soldiers[1].AIAgent.SetMaxHP(0.5f);
            return (soldiers[0].AIAgent, soldiers[1].AIAgent);
        }

        [Fact]
        public void TwoSoldiersWhoHateEachOtherFightUntilOneIsDown()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            (AIAgent first, AIAgent second) = Fighters(world);

            // As a bad argument between them ends (ActiveNPC_Interaction).
            first.SetFightingTarget(second);
            second.SetFightingTarget(first);
            // Runs for at most 60 minutes, and stops as soon as neither fighter has a target left.
            for (int minute = 0; minute < 60 && (first.GetFightingTarget() != null || second.GetFightingTarget() != null); minute++)
                SocietyTown.RunMinutes(world, 1);

            Assert.Null(first.GetFightingTarget());
            Assert.Null(second.GetFightingTarget());
            // One lies fainted (or, by the small chance of a blow not held back, dead); the other stands.
            Assert.True((first.isFainted || first.IsShuttingDown()) ^ (second.isFainted || second.IsShuttingDown()));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ABlowThatWouldKillLeavesTheTargetFaintedUnlessTheStrikerWantsHimDead()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            (AIAgent striker, AIAgent target) = Fighters(world);
            striker.SetFightingTarget(target);

            // A roll that holds the blow back (as it is 95 times in 100).
            Random.InitState(1);
            // The target's AIAgentType is cast to ActiveNPC, because that is the type PerformMelee
            // accepts.
            striker.PerformMelee((ActiveNPC)target.AIAgentType);
            Assert.True(target.isFainted);
            Assert.False(target.IsShuttingDown());
            // Knocked down to nine tenths of the fainting threshold of his health.
            Assert.Equal(0.09f, target.GetCurrentHealthPercentage(), 3);

            // With the intention to kill forced on, the next blow is not held back, and the
            // fainted target starts shutting down.
            striker.OverrideIntentionToKillFightingTarget(true);
            striker.PerformMelee((ActiveNPC)target.AIAgentType);
            Assert.True(target.IsShuttingDown());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void SomeoneInAHideoutRaisesNoGuardDetection()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 0);
            // A guard post would raise the detection within five cells of it.
            WorldManager.instance.pathingData.criminalGuardPostRadius = 5;
            WorldManager.instance.criminalGuardPostCircleAreaList = Utils.CreateCircleMaskList(5, false);
            Structure hideout = SocietyTown.Build(scene, StructureName.Hideout, new Vector3Int(8, 4, 0));
            var station = (StructureBehavior.ObservingStationBehavior)hideout.GetStructureBehavior();
            Vector3Int at = hideout.GetPosInGrid();

            // A family member is put into the hideout's observing station, so the hideout cell has
            // an occupier.
            station.Occupy(family.GetActiveMembers()[0].AIAgent);
            Assert.True(station.HasOccupier());
            // The hideout cell's guard detection value stays at zero while someone is inside.
            Assert.Equal(0, WorldManager.instance.mapData[at.x, at.y].guardDetectValue);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ADayGuardHoldsTheGuardPostFromTheDayWatchUntilTheNightWatch()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // The DayGuard group is opened before the new game, so the ruling organization has day
            // guards.
            world.OpenWorkGroup(WorkGroupName.DayGuard, WorkGroupCategory.Military);
            SocietyTown.NewGameWithFamily(world, 0);
            MilitaryData data = MilitaryManager.instance.militaryData;
            // The day watch runs from hour 6 to hour 20.
            data.dayGuardStart = 6;
            data.nightGuardStart = 20;
            Structure post = SocietyTown.Build(scene, StructureName.GuardPost, new Vector3Int(8, 4, 0));
            // A GuardPost built in the world is registered with the military manager.
            Assert.Contains(post, MilitaryManager.instance.GetGuardPosts());
            var station = (StructureBehavior.ObservingStationBehavior)post.GetStructureBehavior();
            List<ActiveNPC> guards = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups()[WorkGroupName.DayGuard][0].GetActiveMembers();
            Assert.NotEmpty(guards);

            // 9 × 3600 seconds puts the clock at hour 9, inside the day watch.
            world.game.SetWorldTime(9 * 3600);
            // Waits at most four hours for a day guard to take the post.
            for (int minute = 0; minute < 240 && !station.HasOccupier(); minute++)
                SocietyTown.RunMinutes(world, 1);
            Assert.Contains((ActiveNPC)station.GetOccupier(), guards);

            // At the night watch the day guard leaves his post.
            world.game.SetWorldTime(20 * 3600);
            // Waits at most two hours for the day guard to leave the post.
            for (int minute = 0; minute < 120 && station.HasOccupier(); minute++)
                SocietyTown.RunMinutes(world, 1);
            Assert.False(station.HasOccupier());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ASoldierPromotedToGeneralLeadsTheRegimentAndTheMarshalsStatsAndServiceRaiseTheSurvivalOfTheWar()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            world.OpenWorkGroup(WorkGroupName.HighCouncil, WorkGroupCategory.Military);
            Town(world);
            MilitaryManager military = MilitaryManager.instance;
            WorldOrganization ruling = PlayerManager.instance.GetWorldRulingOrganization();
            WorkGroup regiment = ruling.GetWorkGroups()[WorkGroupName.Soldiers][0];
            List<ActiveNPC> soldiers = regiment.GetActiveMembers();
            WorldNPC general = soldiers[0].worldNPC, marshal = soldiers[1].worldNPC;

            military.PromoteToGeneral(general, regiment);
            Assert.Equal(ImportantPersonType.General, general.baseNPC.GetImportantPersonType());
            // With only a general and no marshal, no soldiers can be sent to war, and the marshal
            // bonus is zero.
            Assert.False(military.CanSendSoldiersToWar());
            Assert.Equal(0f, military.GetMarshalWarAllDieSurvivalBonus());

            // The family book's promotion to marshal, into the high council.
            ImportantPersonManager.instance.AssignImportantPerson(marshal, ImportantPersonType.Marshal, ruling.GetWorkGroups()[WorkGroupName.HighCouncil][0]);
            // Once a marshal has been assigned to the high council, soldiers can be sent to war.
            Assert.True(military.CanSendSoldiersToWar());
            world.game.gameSettings.maxStatPoints = 10;
            // The stats 3, 5 and 7 average 5 out of a maximum of 10, which is half of what he
            // could have.
            marshal.baseNPC.STR = 3;
            marshal.baseNPC.DEX = 5;
            marshal.baseNPC.INT = 7;
            MilitaryData data = military.militaryData;
            data.marshalMaxStatsAllDieSurvivalBonus = 0.2f;
            data.marshalWarVeteranAllDieSurvivalBonus = 0.1f;
            data.marshalMaxStatsPersonalSurvivalBonus = 0.4f;
            data.marshalWarVeteranPersonalSurvivalBonus = 0.3f;
            // Half the stats he could have: half of each stats bonus.
            Assert.Equal(0.1f, military.GetMarshalWarAllDieSurvivalBonus(), 4);
            Assert.Equal(0.2f, military.GetMarshalWarPersonalSurvivalBonus(), 4);
            marshal.AddSkill(Skills.SkillName.WarVeteran);
            // The WarVeteran skill adds its own bonuses: 0.1 + 0.1 = 0.2 for all-die and 0.2 + 0.3
            // = 0.5 for personal survival.
            Assert.Equal(0.2f, military.GetMarshalWarAllDieSurvivalBonus(), 4);
            Assert.Equal(0.5f, military.GetMarshalWarPersonalSurvivalBonus(), 4);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheAssassinationOrderAndItsThreatComeBackFromASavedGame()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = Town(world);
            MilitaryManager military = MilitaryManager.instance;
            // Equal bounds make one assassination add exactly 0.4 to the threat.
            military.militaryData.minMaxSuspiciousnessPerAssassination = new Vector2(0.4f, 0.4f);
            ActiveNPC first = family.GetActiveMembers()[0], second = family.GetActiveMembers()[1];
            // The first member is killed, and then the second is marked, so the saved state holds
            // a target, the tonight flag and a threat of 0.4.
            military.MarkForAssassination(first);
            military.OnAssassinationPerformed();
            military.MarkForAssassination(second);
            // Serialize returns an object that is cast to the save type, then round-tripped
            // through Odin's binary format, as a save file would be.
            byte[] bytes = SerializationUtility.SerializeValue((MilitaryManagerSaveData)military.Serialize(), DataFormat.Binary);
            var saved = SerializationUtility.DeserializeValue<MilitaryManagerSaveData>(bytes, DataFormat.Binary);

            // The manager of the next session loads it, then binds it once the people are loaded.
            MilitaryManager loaded = world.Make<MilitaryManager>("Military Manager");
            // Both coroutines are run to the end at once by calling MoveNext in a loop, and
            // loading must come before binding.
            for (System.Collections.IEnumerator step = loaded.LoadSaveData(saved); step.MoveNext();) { }
            for (System.Collections.IEnumerator step = loaded.BindSaveData(saved); step.MoveNext();) { }
            Assert.True(loaded.IsMarkedForAssassination(second));
            Assert.True(loaded.performedAssassinationTonight);
            Assert.Equal(0.4f, loaded.GetAssasinationThreatLevel(), 3);
            // The bound, private targeted organization must be the very same family object that
            // was loaded.
            Assert.Same(family, SocietyTestScene.Get<ActiveOrganization>(loaded, "assassinationTargetedOrganization"));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AWildBoarMarkedToBeKilledIsHuntedDownByTheGuards()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            world.OpenWorkGroup(WorkGroupName.DayGuard, WorkGroupCategory.Military);
            Herd herd = null;
            // A 16 × 16 game whose setup callback spawns a boar herd at (4,8) before play starts.
            world.NewGame(16, 16, w =>
            {
                AnimalData.Data boars = w.animals.animalData.spawnData[(int)AnimalName.Boar];
                herd = w.animals.GenerateHerd(boars);
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(4, 8, 0));
            });
            ActiveAnimal boar = world.animals.activeAnimals[0];
            // The scene's arrow prefab, for guards with bows.
            world.npcs.arrowFactory = new ArrowFactory(world.Prefab<Arrow>("Arrow"));
            List<ActiveNPC> guards = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups()[WorkGroupName.DayGuard][0].GetActiveMembers();

            // The player picks "kill" for the wild animal.
            boar.MarkWildAnimalToBeKilled(true);
            Assert.Contains(boar, WorldManager.instance.deathMarkedAnimals);
            // Runs for at most ten hours, and stops once the boar has left the death-marked list.
            for (int minute = 0; minute < 600 && WorldManager.instance.deathMarkedAnimals.Contains(boar); minute++)
                SocietyTown.RunMinutes(world, 1);

            Assert.DoesNotContain(boar, world.animals.activeAnimals);
            Assert.True(boar.AIAgent.GetCurrentHealth() <= 0);
            // The hunt must not kill or shut down any guard.
            Assert.All(guards, guard => Assert.False(guard.AIAgent.IsShuttingDown()));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ARecruitTrainsHisFistsOnTheTrainingDummyInTheTrainingHoursUntilHeKnowsHowToFight()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = Town(world);
            ActiveNPC recruit = family.GetActiveMembers()[0];
            MilitaryManager.instance.JoinMilitary(recruit);
            MilitaryData data = MilitaryManager.instance.militaryData;
            // Training takes place from hour 8 to hour 16 for a soldier who does not yet know the
            // skill.
            data.trainFightingSkillStartHour = 8;
            data.trainFightingSkillEndHour = 16;
            // A soldier who knows the skill does not train at all.
            data.trainFightingSkillEndHourIfKnown = 8;
            // Each hit gives a large share of skill progress, so the skill is learned within the
            // loop's four hours.
            AIManager.instance.fightingData.fistFightingOnHitSkillProgressPercentage = 0.25f;
            SocietyTown.Build(scene, StructureName.TrainingDummy, new Vector3Int(8, 4, 0));

            world.game.SetWorldTime(9 * 3600);
            for (int minute = 0; minute < 240 && !recruit.worldNPC.HasSkill(Skills.SkillName.FistFighting); minute++)
                SocietyTown.RunMinutes(world, 1);
            Assert.True(recruit.worldNPC.HasSkill(Skills.SkillName.FistFighting));
            SocietyTown.RunMinutes(world, 10);
            // Once he knows the skill, the end hour for known skills (8) is already past, so ten
            // minutes later he is no longer training.
            Assert.NotEqual("ACTrainFightingSkill", recruit.AIAgent.GetCurrentActivityFullName());
            world.AssertNoExceptionsLogged();
        }
    }
}
