using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyCrimeTests
    {
        /// <summary>A theft that any unhappy villager commits at once, at any hour, from a family it does not love.</summary>
        static CriminalActDefinition Theft()
        {
            var theft = ScriptableObject.CreateInstance<CriminalActDefinition>();
            theft.criminalActName = CriminalActName.Theft;
            theft.criminalActRateInHours = 1;
            theft.relationshipThreshold = 0.5f;
            theft.targetSentenceLengthInDays = 2;
            NPCManager.instance.criminalActDefinitions[CriminalActName.Theft] = theft;
            CriminalityData data = CriminalityManager.instance.criminalityData;
            data.criminalActHappinessThreshold = 1000f;
            data.buildingTargetMaxDistance = 30;
            data.maxStolenWealth = 50;
            return theft;
        }

        [Fact]
        public void AnUnhappyVillagerStealsFromAnotherFamilyWhoSpotHimAndHeIsMarkedForArrest()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization thieves = null, victims = null;
            SocietyTown.FamilyWorkGroup(world).canCommitCrime = true;
            world.NewGame(16, 16, w =>
            {
                thieves = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(10, 8, 0));
                victims = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(5, 8, 0));
            });
            world.game.activeGameModules = GameManager.DefaultGameModules;
            Theft();
            CriminalityManager.instance.criminalityData.onCaughtInCriminalActSurrenderChance = 1f;
            CriminalityManager.instance.criminalityData.nonGuardDetectionRadius = 16;
            CriminalityManager.instance.criminalityData.baseNonGuardDetectionProbabilityPerMinute = 1f;
            CriminalityManager.instance.criminalityData.detectionFunctionCurveByDistance = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
            world.economy.resourceFactory.GetResourceDefinition(ResourceName.GoldIngot).canBeLootedForThievery = true;
            world.game.gameSettings.inventoryCartThreshold = 0.5f;
            ActiveNPC thief = thieves.GetActiveMembers()[0];
            // The two families have met and do not like each other; the thieves like their lord.
            world.npcs.CreateOrganizationRelationship(thieves.worldOrganization, victims.worldOrganization);
            thieves.worldOrganization.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].SetValue(1f);
            world.economy.DropTrashpile(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.GoldIngot, 5) }, null, new Vector3Int(6, 8, 0), victims, false);

            // On the hour the unhappy villager decides to steal; he takes the gold and runs.
            SocietyTown.RunThroughHourTick(world);
            Assert.Equal(ActiveNPC.CriminalActState.Executing, thief.GetCriminalActState());
            Assert.Equal(CriminalActName.Theft, thief.GetCriminalAct().criminalActName);
            for (int minute = 0; minute < 60 && !CriminalityManager.instance.GetNPCsMarkedForArresting().Contains(thief); minute++)
                SocietyTown.RunMinutes(world, 1);

            // The robbed family saw him while he fled and he gave himself up.
            Assert.Same(thief.baseNPC, victims.GetLastCrimeAgainstFamilyCriminal());
            Assert.Contains(thief, CriminalityManager.instance.GetNPCsMarkedForArresting());
            // The gold is with the thieves now.
            Assert.Equal(0, victims.GetOrganizationInanimateCollection().GetInventory().GetResourceAmount(ResourceName.GoldIngot));
            Assert.Equal(5, thieves.GetOrganizationInanimateCollection().GetInventory().GetResourceAmount(ResourceName.GoldIngot));

            // He starts no other crime within the days of the cooldown.
            for (int minute = 0; minute < 180; minute++)
            {
                SocietyTown.RunMinutes(world, 1);
                Assert.NotEqual(ActiveNPC.CriminalActState.Executing, thief.GetCriminalActState());
            }
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void AnArrestedVillagerSitsOnAJailBenchForHisSentenceUnlessTheJailIsFull()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            CriminalityManager.instance.criminalityData.defaultJailTimeDaysWithoutCrime = 2;
            ActiveNPC[] couple = SocietyTown.NewGameWithFamily(world, 1).GetActiveMembers().ToArray();
            // A jail of the lord's with one seat.
            SocietyTown.DrawZone(ZoneName.Jail, new Vector3Int(2, 2, 0), new Vector3Int(4, 4, 0), true);
            Structure bench = SocietyTown.Build(scene, StructureName.JailBench, new Vector3Int(3, 3, 0));
            bench.GetStructureAsset().maxUsers = 1;

            // The guards bring in the first, who takes the seat; there is none for the second, who goes free.
            CriminalityManager.instance.ArrestNPC(couple[0]);
            CriminalityManager.instance.ArrestNPC(couple[1]);
            Assert.True(couple[0].IsInJail());
            Assert.Same(bench, couple[0].GetAssignedJailBench().GetStructure());
            Assert.True(couple[0].worldNPC.debuffModule.HasDebuff(Debuffs.AgentDebuffType.Imprisoned));
            Assert.False(couple[1].IsInJail());
            Assert.Equal(new[] { couple[0] }, CriminalityManager.instance.GetPrisoners());

            // Two mornings later his time is served, unless he waits for the gallows.
            SocietyTown.RunThroughMorning(world);
            Assert.False(couple[0].ShouldBeReleasedFromJail());
            SocietyTown.RunThroughMorning(world);
            Assert.True(couple[0].ShouldBeReleasedFromJail());
            CriminalityManager.instance.ScheduleForExecution(couple[0]);
            Assert.False(couple[0].ShouldBeReleasedFromJail());
            CriminalityManager.instance.RemoveScheduleForExecution(couple[0]);

            // The jailor lets him out and the seat is free again.
            CriminalityManager.instance.FreeFromJail(couple[0]);
            Assert.False(couple[0].IsInJail());
            Assert.False(couple[0].worldNPC.debuffModule.HasDebuff(Debuffs.AgentDebuffType.Imprisoned));
            Assert.True(CriminalityManager.instance.HasFreePrisonerSeat());
            world.AssertNoExceptionsLogged();
        }
    }
}
