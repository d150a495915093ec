using System;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyHealthTests
    {
        /// <summary>The managers the health conditions go through, with the given conditions defined.</summary>
        static DebuffManager Health(SocietyTestScene scene, params DebuffDefinition[] definitions)
        {
            scene.Loading();
            scene.UI();
            scene.Game().SetWorldTime(SocietyWeatherTests.At(0, 1, 8));
            NPCManager npcs = scene.Add<NPCManager>();
            npcs.enabled = false;
            AnimalManager animals = scene.Add<AnimalManager>();
            animals.enabled = false;
            foreach (AnimalName animal in Enum.GetValues(typeof(AnimalName)))
                SocietyTestScene.Get<AnimalFactory>(animals, "animalFactory").GetAnimalAssets()[animal] = ScriptableObject.CreateInstance<AnimalAsset>();
            // The player's warehouse needs the resource data, which stops Awake before the settlement's debuffs.
            PlayerManager player = scene.Add<PlayerManager>();
            player.enabled = false;
            player.settlementDebuffModule ??= new DebuffModule<SettlementDebuffType>(null);
            scene.Add<MilitaryManager>().enabled = false;
            DebuffManager manager = scene.Add<DebuffManager>(m => m.healthConditionSpreadData = ScriptableObject.CreateInstance<HealthConditionSpreadData>());
            foreach (DebuffDefinition definition in definitions)
            {
                manager.debuffFactory.GetDebuffDefinitionsOfContext(definition.debuffContext).Add(definition.GetDebuffTypeAsInt(), definition);
                if (definition is HealthConditionDebuffDefinition condition)
                    npcs.npcData.receivableHealthConditionDebuffs.Add(condition);
            }
            return manager;
        }

        static HealthConditionDebuffDefinition Condition(AgentHealthConditionDebuffType type, HealthConditionType kind, uint hours)
        {
            var definition = ScriptableObject.CreateInstance<HealthConditionDebuffDefinition>();
            definition.debuffContext = DebuffContext.AgentHealthCondition;
            definition.agentHealthConditionDebuffDebuffType = type;
            definition.healthConditionType = kind;
            definition.durationType = DebuffDefinition.DurationType.Specified;
            definition.duration.durationMinutes = hours * 60;
            definition.probabilityPerTrigger = 1f;
            definition.movementSpeedMultiplier = 0.5f;
            definition.tendingCooldownHours = 2;
            definition.perTendingHourReductionMinMax = new Vector2Int(4, 5);
            definition.stacking = true;
            return definition;
        }

        static DebuffWithHealthCondition<AgentHealthConditionDebuffType> Single(WorldNPC npc, AgentHealthConditionDebuffType type) =>
            (DebuffWithHealthCondition<AgentHealthConditionDebuffType>)Assert.Single(npc.healthConditionDebuffModule.GetDebuffDict()[type]);

        static void Hours(WorldNPC npc, uint hours)
        {
            for (uint i = 0; i < hours * 60; i++)
            {
                GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() + 60);
                npc.healthConditionDebuffModule.OnMinuteTick();
            }
        }

        [Fact]
        public void WarInjuriesAreAppliedPerTheDataThenTendedAndCured()
        {
            using var scene = new SocietyTestScene();
            DebuffManager manager = Health(scene,
                Condition(AgentHealthConditionDebuffType.Cut, HealthConditionType.Injury, 10),
                Condition(AgentHealthConditionDebuffType.ArmFracture, HealthConditionType.Fracture, 30));
            NPCManager.instance.npcData.damageDealtHealthConditionDebuffs.AddRange(NPCManager.instance.npcData.receivableHealthConditionDebuffs);
            manager.AfterLoadingFinished().MoveNext();
            var soldier = new WorldNPC();

            // A soldier back from war takes one injury, then a fracture.
            manager.TryApplyInjuryDebuffs(soldier, soldier, 1, 1);
            Assert.Equal(new[] { AgentHealthConditionDebuffType.Cut }, soldier.healthConditionDebuffModule.GetDebuffDict().Keys);
            manager.TryApplyFractureDebuffs(soldier, soldier, 1);
            Assert.True(soldier.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.ArmFracture));

            // An hour later a doctor tends the cut, which shortens it by 4 hours; it cannot be tended again at once.
            Hours(soldier, 1);
            uint now = GameManager.instance.GetWorldTime();
            DebuffWithHealthCondition<AgentHealthConditionDebuffType> cut = Single(soldier, AgentHealthConditionDebuffType.Cut);
            Assert.True(cut.CanBeTended(now));
            cut.Tend(now);
            Assert.False(cut.CanBeTended(now));

            Hours(soldier, 6);
            Assert.False(soldier.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.Cut));
            Assert.True(soldier.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.ArmFracture));
            Hours(soldier, 24);
            Assert.Empty(soldier.healthConditionDebuffModule.GetDebuffDict());
        }
    

        static DebuffDefinition Settlement(SettlementDebuffType type, uint minutes, bool stacking = false, bool additive = false, int maxStacks = 0)
        {
            var definition = ScriptableObject.CreateInstance<DebuffDefinition>();
            definition.debuffContext = DebuffContext.Settlement;
            definition.settlementDebuffType = type;
            definition.durationType = DebuffDefinition.DurationType.Specified;
            definition.duration.durationMinutes = minutes;
            definition.stacking = stacking;
            definition.hasMaxStacks = maxStacks > 0;
            definition.maxStacks = maxStacks;
            definition.nonStackingTimeAdditive = additive;
            definition.nonStackingRefreshTime = !additive;
            return definition;
        }

        [Fact]
        public void SettlementDebuffsStackRefreshOrAddTimeExpireAndSurviveASave()
        {
            using var scene = new SocietyTestScene();
            DebuffManager manager = Health(scene,
                Settlement(SettlementDebuffType.UnsafeMarketplace, 60),
                Settlement(SettlementDebuffType.ExecutedCriminal, 60, additive: true),
                Settlement(SettlementDebuffType.CriminalOutrage, 60, stacking: true, maxStacks: 2));
            DebuffModule<SettlementDebuffType> settlement = PlayerManager.instance.settlementDebuffModule;
            var removed = new List<SettlementDebuffType>();
            settlement.onDebuffTypeRemoved.AddListener((owner, type) => removed.Add(type));
            void Minutes(uint minutes)
            {
                for (uint i = 0; i < minutes; i++)
                {
                    GameManager.instance.SetWorldTime(GameManager.instance.GetWorldTime() + 60);
                    settlement.OnMinuteTick();
                }
            }
            void AddAll()
            {
                settlement.AddDebuff(manager.CreateDebuff(SettlementDebuffType.UnsafeMarketplace));
                settlement.AddDebuff(manager.CreateDebuff(SettlementDebuffType.ExecutedCriminal));
                settlement.AddDebuff(manager.CreateDebuff(SettlementDebuffType.CriminalOutrage));
            }

            AddAll();
            Minutes(30);
            AddAll();
            Assert.False(settlement.AddDebuff(manager.CreateDebuff(SettlementDebuffType.CriminalOutrage)));
            Assert.Equal(2, settlement.GetDebuffDict()[SettlementDebuffType.CriminalOutrage].Count);
            Assert.False(settlement.HasDebuff(SettlementDebuffType.MarketsAreClosed));

            // A game saved now and loaded keeps the same debuffs.
            var loaded = new DebuffModule<SettlementDebuffType>(null);
            loaded.LoadSaveData(settlement.Serialize()).MoveNext();
            Assert.Equal(settlement.GetDebuffDict().Keys, loaded.GetDebuffDict().Keys);

            // The first outrage ends after its hour; refreshed and lengthened ones last longer.
            Minutes(30);
            Assert.Single(settlement.GetDebuffDict()[SettlementDebuffType.CriminalOutrage]);
            Assert.Empty(removed);
            Minutes(30);
            Assert.Equal(new[] { SettlementDebuffType.UnsafeMarketplace, SettlementDebuffType.CriminalOutrage }, removed);
            Assert.True(settlement.HasDebuff(SettlementDebuffType.ExecutedCriminal));
            Minutes(30);
            Assert.False(settlement.HasDebuff(SettlementDebuffType.ExecutedCriminal));
            Assert.Empty(settlement.GetDebuffDict());
        }

        [Fact]
        public void FractureTriggersItsFollowOnSicknessOnlyWithTheSicknessModule()
        {
            using var scene = new SocietyTestScene();
            HealthConditionDebuffDefinition infection = Condition(AgentHealthConditionDebuffType.Infection, HealthConditionType.Sickness, 20);
            HealthConditionDebuffDefinition fracture = Condition(AgentHealthConditionDebuffType.LegFracture, HealthConditionType.Fracture, 30);
            fracture.triggeredHealthCondition = infection;
            DebuffManager manager = Health(scene, fracture, infection);
            NPCManager.instance.npcData.damageDealtHealthConditionDebuffs.Add(fracture);
            manager.AfterLoadingFinished().MoveNext();
            var withoutModule = new WorldNPC();
            var withModule = new WorldNPC();

            GameManager.instance.activeGameModules = GameManager.DefaultGameModules & ~GameModuleName.Sickness;
            manager.TryApplyFractureDebuffs(withoutModule, withoutModule, 1);
            GameManager.instance.activeGameModules = GameManager.DefaultGameModules | GameModuleName.Sickness;
            manager.TryApplyFractureDebuffs(withModule, withModule, 1);

            Assert.Equal(new[] { AgentHealthConditionDebuffType.LegFracture }, withoutModule.healthConditionDebuffModule.GetDebuffDict().Keys);
            Assert.True(withModule.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.LegFracture | AgentHealthConditionDebuffType.Infection));
            Assert.Equal(2, withModule.healthConditionDebuffModule.GetDebuffDict().Count);
        }
    }
}
