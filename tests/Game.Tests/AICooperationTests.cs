using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class AICooperationTests
    {
        /// <summary>Runs frames of a 30th of a second at speed III until done or the frames run out; notes each agent's activities.</summary>
        static Dictionary<AIAgent, HashSet<string>> Run(AIWorld world, int frames, System.Func<bool> done)
        {
            var seen = new Dictionary<AIAgent, HashSet<string>>();
            world.game.SetGameSpeedLvl(3);
            for (int frame = 0; frame < frames && !done(); frame++)
            {
                PlayerLoopDriver.RunFrame(1f / 30);
                foreach (AIAgent agent in world.npcs.activeNPC.Select(n => n.AIAgent).Concat(world.animals.activeAnimals.Select(a => a.AIAgent)))
                {
                    if (!seen.TryGetValue(agent, out HashSet<string> names))
                        seen[agent] = names = new HashSet<string>();
                    names.Add(agent.GetCurrentActivityFullName());
                }
            }
            return seen;
        }

        [Fact]
        public void ABoarAndASowOfAWildHerdMateAndTheSowGivesBirthToAPiglet()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            Herd herd = null;
            world.NewGame(16, 16, w =>
            {
                // A herd of one boar and one sow; a sow always conceives and gives birth to one piglet an hour later.
                AnimalAsset pig = w.animals.GetAnimalAsset(AnimalName.Pig);
                pig.pregnancyMaxRoll = 1;
                pig.minMaxHoursToGiveBirth = new Vector2Int(1, 1);
                pig.minMaxKidsWhenBirth = new Vector2Int(1, 1);
                AnimalData.Data pigs = w.animals.animalData.spawnData[(int)AnimalName.Pig];
                pigs.chanceToSpawnWithPartner = 1f;
                pigs.chanceToSpawnWithKids = -1f;
                herd = w.animals.GenerateHerd(pigs);
                // The herd spawns from the end of its list, so the sow comes first and has the lower id: a partner
                // with the higher id can start a frame after the other and lose it before it is done.
                herd.GetAnimals()[0].baseAnimal.gender = Gender.Male;
                herd.GetAnimals()[1].baseAnimal.gender = Gender.Female;
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(8, 8, 0));
            });
            List<ActiveAnimal> pair = world.animals.activeAnimals.ToList();
            ActiveAnimal sow = pair.Single(a => a.baseAnimal.gender == Gender.Female), boar = pair.Single(a => a.baseAnimal.gender == Gender.Male);
            // Both want to mate (above a threshold of 0.5).
            foreach (ActiveAnimal animal in pair)
            {
                var mate = (Needs.ProcreateNeedAnimalDefinition)animal.AIAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
                mate.procreationHaveSexThreshold.percentage = mate.procreationHaveSexMinThreshold.percentage = 0.5f;
                animal.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            }

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => herd.GetAnimals().Count > 2);

            Assert.All(pair, a => Assert.Contains("ACAnimalHaveSex", seen[a.AIAgent]));
            Assert.Contains("ACAnimalGiveBirth", seen[sow.AIAgent]);
            Assert.Equal(3, herd.GetAnimals().Count);
            ActiveAnimal piglet = world.animals.activeAnimals.Single(a => !pair.Contains(a));
            Assert.Equal(AnimalAgeGroup.Kid, piglet.baseAnimal.animalAgeGroup);
            Assert.Same(herd, piglet.GetHerd());
            Assert.Equal(new[] { sow.baseAnimal, boar.baseAnimal }, piglet.baseAnimal.parents);
            Assert.False(sow.isFertalized);
            Assert.True(sow.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() < 0.5f);
            world.AssertNoExceptionsLogged();
        }
    
        /// <summary>
        /// A zone as the zone tool makes one (its label, which waits for the player's input states that this
        /// world leaves out, stays off).
        /// </summary>
        static Zone Zone(ZoneAsset asset, RectInt cells)
        {
            var tiles = new List<Vector3Int>();
            for (int x = cells.x; x < cells.x + cells.width; x++)
                for (int y = cells.y; y < cells.y + cells.height; y++)
                    tiles.Add(new Vector3Int(x, y, 0));
            int id = BuildManager.instance.zoneDB.GetNewID();
            var zone = new Zone(id, asset.zoneName.ToString(), asset, tiles);
            Transform labels = BuildManager.instance.zonesTilemap.transform;
            labels.GetChild(labels.childCount - 1).GetComponent<ZoneIconOverlay>().enabled = false;
            zone.InitData();
            zone.AfterLoadingFinished().MoveNext();
            BuildManager.instance.zoneDB.AddToDB(id, zone);
            return zone;
        }

        [Fact]
        public void AtNightTheRulerAndHisWifeGoToTheirDoubleBedAndTheChildSheConceivesIsBornIntoTheFamily()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // The ruler's work group gives the family goals to the ruler and his wife.
            world.OpenWorkGroup(WorkGroupName.Ruler, WorkGroupCategory.Ruler);
            world.NewGame(16, 16, null, t =>
            {
                t.organizationHeadData.sexID = (int)Gender.Male;
                t.organizationHeadPartnerData.sexID = (int)Gender.Female;
            });
            ActiveOrganization family = world.player.GetActiveRulingOrganization();
            ActiveNPC ruler = family.GetHeadOfOrganization().activeNPC, wife = ruler.GetPartner().activeNPC;
            // The family's manor with a straw double bed for two, reached from below.
            StructureAsset bed = scene.Structure(StructureName.StrawDoubleBed, 2, 1);
            bed.maxUsers = 2;
            bed.accessPointsWithDirection = new[] { new AccessPointPosition { relativePosition = new Vector2Int(0, -1) }, new AccessPointPosition { relativePosition = new Vector2Int(1, -1) } };
            bed.CreateInstanceOf(new Vector3Int(10, 10, 0), new List<Vector3Int>());
            Zone(WorldScene.Zone(ZoneName.Manor), new RectInt(9, 9, 4, 4)).SetTenure(new ZoneTenure(new ZoneTenureSaveData(), family));
            Assert.True(ruler.HasDoubleBed());
            Assert.Same(ruler.GetBed(), wife.GetBed());
            // Both want each other; she conceives at the first try and carries for a day.
            var love = (Needs.ProcreateNeedNPCDefinition)ruler.AIAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
            love.procreationHaveSexThreshold.percentage = 0.5f;
            ruler.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            wife.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            world.npcs.npcData.pregnancyChance = 1f;
            world.npcs.npcData.lifetimeKids = 10;
            world.npcs.npcData.pregnancyDaysLength = 1;
            // 22:00 of the first day, when couples go to bed.
            world.game.SetWorldTime(world.game.GetWorldTime() + 16 * 3600);

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => wife.isPregnant);

            Assert.True(wife.isPregnant);
            Assert.Contains("ACNPCHaveSex", seen[ruler.AIAgent]);
            Assert.Contains("ACNPCHaveSex", seen[wife.AIAgent]);
            Assert.Same(ruler.baseNPC, wife.nextChildFather);
            Assert.InRange(wife.hoursTillBirth, 12u, 36u);

            // An hour before the birth.
            wife.hoursTillBirth = 1;
            List<ActiveNPC> members = family.GetActiveMembers().ToList();
            seen = Run(world, 900, () => family.GetActiveMembers().Count > members.Count);

            Assert.Contains("ACNPCGiveBirth", seen[wife.AIAgent]);
            ActiveNPC child = family.GetActiveMembers().Single(n => !members.Contains(n));
            Assert.Equal(NPCAgeGroup.Young, child.ageGroup);
            Assert.Equal(0u, child.baseNPC.GetAgeInYears());
            Assert.Contains(child.baseNPC, wife.baseNPC.children);
            Assert.Contains(child.baseNPC, ruler.baseNPC.children);
            Assert.False(wife.isPregnant);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TwoLoversOfTheHouseholdGoOnADateInThePublicArea()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // The stablehands' work group gives the family goals to the ruling family's servants.
            world.OpenWorkGroup(WorkGroupName.Stablehands, WorkGroupCategory.Servant);
            world.NewGame(16, 16);
            ActiveOrganization family = world.player.GetActiveRulingOrganization();
            ActiveNPC[] lovers = family.GetActiveMembers().Where(n => n.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Servant).ToArray();
            PersonalRelationship relationship = world.npcs.CreatePersonalRelationship(lovers[0].worldNPC, lovers[1].worldNPC);
            relationship.TryForceSpecialInterests();
            relationship.ChangeValue(1f);
            Assert.True(relationship.TryCreateRomance());
            // Their last dates were a day ago.
            foreach (ActiveNPC lover in lovers)
                lover.worldNPC.lastDateTimestamp = world.game.GetWorldTime() - world.npcs.relationshipData.directPersonalDateCooldownMinutes * 60;
            uint start = world.game.GetWorldTime();
            // A public area: a zone with a shared structure, where anyone may go.
            ZoneAsset publicArea = WorldScene.Zone(ZoneName.PublicArea);
            publicArea.buildableObjectsInZone.Add(new ZoneAsset.BuildableObjectInZone { isShared = true });
            Zone park = Zone(publicArea, new RectInt(2, 2, 4, 4));

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => lovers.All(n => n.worldNPC.lastDateTimestamp >= start));

            Assert.All(lovers, n => Assert.Contains("ACGoOnDate", seen[n.AIAgent]));
            // They met at a spot of the park (the one who joins stands on it or next to it).
            Assert.True(Vector3Int.Distance(lovers[0].GetPosInGrid(), lovers[1].GetPosInGrid()) < 1.5f);
            Assert.All(lovers, n => Assert.Contains(park.GetZoneTiles(), cell => Vector3Int.Distance(cell, n.GetPosInGrid()) < 1.5f));
            Assert.NotEqual(0u, relationship.GetLastPerformedDate());
            world.AssertNoExceptionsLogged();
        }
    }
}
