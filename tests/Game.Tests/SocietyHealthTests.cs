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
    }
}
