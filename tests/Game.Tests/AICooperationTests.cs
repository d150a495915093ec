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
        internal static Dictionary<AIAgent, HashSet<string>> Run(AIWorld world, int frames, System.Func<bool> done)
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
            // Both were satisfied, the one that finished a frame later too.
            Assert.All(pair, a => Assert.True(a.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() < 0.1f));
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
            ActiveNPC[] couple = RulerAndWife(world);
            ActiveNPC ruler = couple[0], wife = couple[1];
            ActiveOrganization family = ruler.GetActiveOrganization();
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
            Assert.All(couple, n => Assert.Contains("ACNPCHaveSex", seen[n.AIAgent]));
            Assert.All(couple, n => Assert.Equal(0f, n.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue()));
            Assert.Same(ruler.baseNPC, wife.nextChildFather);
            Assert.InRange(wife.hoursTillBirth, 12u, 36u);

            // An hour before the birth.
            wife.hoursTillBirth = 1;
            List<ActiveNPC> members = family.GetActiveMembers().ToList();
            seen = Run(world, 900, () => family.GetActiveMembers().Count > members.Count);

            Assert.Contains("ACNPCGiveBirth", seen[wife.AIAgent]);
            // A child, or twins or triplets as chance has it (the birth rolls for them).
            List<ActiveNPC> born = family.GetActiveMembers().Where(n => !members.Contains(n)).ToList();
            Assert.NotEmpty(born);
            Assert.All(born, child =>
            {
                Assert.Equal(NPCAgeGroup.Young, child.ageGroup);
                Assert.Equal(0u, child.baseNPC.GetAgeInYears());
                Assert.Contains(child.baseNPC, wife.baseNPC.children);
                Assert.Contains(child.baseNPC, ruler.baseNPC.children);
            });
            Assert.False(wife.isPregnant);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ACoupleWithTwoChildrenMoreThanTheLifetimeShareIsNotCertainToConceive()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveNPC[] couple = RulerAndWife(world);
            ActiveNPC ruler = couple[0], wife = couple[1];
            // Their manor's double bed, as above, and 22:00 of the first day.
            StructureAsset bed = scene.Structure(StructureName.StrawDoubleBed, 2, 1);
            bed.maxUsers = 2;
            bed.accessPointsWithDirection = new[] { new AccessPointPosition { relativePosition = new Vector2Int(0, -1) }, new AccessPointPosition { relativePosition = new Vector2Int(1, -1) } };
            bed.CreateInstanceOf(new Vector3Int(10, 10, 0), new List<Vector3Int>());
            Zone(WorldScene.Zone(ZoneName.Manor), new RectInt(9, 9, 4, 4)).SetTenure(new ZoneTenure(new ZoneTenureSaveData(), ruler.GetActiveOrganization()));
            // The ruling family starts with two children, two more than a lifetime share of none; the base chance is tiny.
            Assert.Equal(2, wife.baseNPC.children.Count(c => c.HasActiveNPC()));
            world.npcs.npcData.lifetimeKids = 0;
            world.npcs.npcData.pregnancyChance = 1e-6f;
            var love = (Needs.ProcreateNeedNPCDefinition)ruler.AIAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
            love.procreationHaveSexThreshold.percentage = 0.5f;
            ruler.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            wife.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            world.game.SetWorldTime(world.game.GetWorldTime() + 16 * 3600);

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => couple.All(n => n.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() == 0f));

            Assert.All(couple, n => Assert.Contains("ACNPCHaveSex", seen[n.AIAgent]));
            // A quarter of the tiny chance (one over 2 - 0 + 2), not a certain pregnancy.
            Assert.False(wife.isPregnant);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void NobleCouplesHaveChildrenAtTheYearlyChanceOfTheirAdultYears()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            world.OpenWorkGroup(WorkGroupName.NobleFamily, WorkGroupCategory.Noble, OrganizationType.NobleHouse);
            Random.InitState(1);
            // Twenty houses of a married head with no children, as a new world makes them, a year on.
            WorldOrganization[] houses = null;
            world.NewGame(16, 16, w => houses = Enumerable.Range(0, 20).Select(_ => w.npcs.GenerateRandomNobleHouse(1, 1)).ToArray());
            WorldNPC[] heads = houses.Select(house => house.GetMembers().Single(n => n.baseNPC.IsDirectLineageMember(house.baseOrganization))).ToArray();
            world.game.SetWorldTime(world.game.GetWorldTime() + WorldTime.daysInYear * (uint)WorldTime.SecondsPerDay);
            Assert.All(heads, n => Assert.True(n.baseNPC.GetAgeInYears() > world.npcs.GetAdulthoodStartAge() && n.baseNPC.ageGroup == NPCAgeGroup.Adult));

            // Three years of days: three children over the adult years from 4 to 15 make about one a couple, twenty in all, not sixty.
            for (int day = 0; day < 3 * WorldTime.daysInYear; day++)
                foreach (WorldNPC head in heads)
                    head.GetWorldOrganization().NobelFamilyOnDayTick();
            Assert.InRange(heads.Sum(n => n.baseNPC.children.Count), 1, 39);
            world.AssertNoExceptionsLogged();
        }

        /// <summary>Two people who get to like each other and fall in love, as their talks lead them to.</summary>
        static PersonalRelationship Lovers(AIWorld world, ActiveNPC one, ActiveNPC other)
        {
            PersonalRelationship relationship = world.npcs.CreatePersonalRelationship(one.worldNPC, other.worldNPC);
            relationship.TryForceSpecialInterests();
            relationship.ChangeValue(1f);
            Assert.True(relationship.TryCreateRomance());
            return relationship;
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
            PersonalRelationship relationship = Lovers(world, lovers[0], lovers[1]);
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

        [Fact]
        public void TheWinemakersOfTheHouseholdHarvestTheRipeGrapesOfItsCellar()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // The servants are the household's winemakers, which makes them winemakers by trade.
            world.OpenWorkGroup(WorkGroupName.Winemakers, WorkGroupCategory.Servant);
            world.npcs.workGroupFactory.GetWorkGroupDefinition(WorkGroupName.Winemakers).associatedProfessions.Add(world.npcs.professionFactory.professionDefinitionLib[NPCProfessionName.Winemaking]);
            world.NewGame(16, 16);
            ActiveOrganization family = world.player.GetActiveRulingOrganization();
            // The household's cellar (with the goods a cellar yields) and a trellis of ripe grapes.
            ZoneAsset cellar = WorldScene.Zone(ZoneName.Cellar);
            foreach (ResourceName made in new[] { ResourceName.WineBarrel, ResourceName.MeadBarrel })
                cellar.resourceProduction.Add(new ZoneResourceProduction { resourceAsset = world.economy.resourceFactory.GetResourceDefinition(made) });
            Zone(cellar, new RectInt(3, 3, 3, 3)).SetTenure(new ZoneTenure(new ZoneTenureSaveData(), family));
            Structure trellis = BuildManager.instance.structureAssetLibrary[StructureName.Trellis].CreateInstanceOf(new Vector3Int(4, 4, 0), new List<Vector3Int>());
            var grapes = (StructureBehavior.PlantBehavior)trellis.GetStructureBehavior();
            grapes.SetPlantTypeAndGrowthLevel(CropName.Grape, 3);
            Assert.True(grapes.CanBeHarvested());

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => !grapes.CanBeHarvested());

            // A winemaker picked them: four bunches (the harvest recipe's yield) in the basket, and the vine
            // grows on from one level lower. Nobody outside the work group picks grapes.
            ActiveNPC picker = family.GetActiveMembers().Single(n => seen[n.AIAgent].Contains("ACHarvestCropsWinemaking"));
            Assert.Equal(WorkGroupName.Winemakers, picker.GetAssignedWorkGroupName());
            Assert.Equal(4, picker.GetInventory().GetFreeResourceAmount(ResourceName.Grapes));
            Assert.Equal(2f / 3, grapes.GetPercentageGrowthLevel(), 3);
            world.AssertNoExceptionsLogged();
        }

        /// <summary>A new game whose ruler and wife (and only they) have the family goals of their work group.</summary>
        static ActiveNPC[] RulerAndWife(AIWorld world)
        {
            world.OpenWorkGroup(WorkGroupName.Ruler, WorkGroupCategory.Ruler);
            world.NewGame(16, 16, null, t =>
            {
                t.organizationHeadData.sexID = (int)Gender.Male;
                t.organizationHeadPartnerData.sexID = (int)Gender.Female;
            });
            ActiveNPC ruler = world.player.GetActiveRulingOrganization().GetHeadOfOrganization().activeNPC;
            return new[] { ruler, ruler.GetPartner().activeNPC };
        }

        [Fact]
        public void AReservationOfAPartnerDisplacesTheEarlierOneAndACooperativeGoalLastsOnlyWhileLinked()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveNPC[] couple = RulerAndWife(world);
            AIAgent ruler = couple[0].AIAgent, wife = couple[1].AIAgent;
            AIAgent servant = world.player.GetActiveRulingOrganization().GetActiveMembers().First(n => n.baseNPC.IsServant()).AIAgent;

            // The ruler reserves his wife; a servant who reserves her later takes her over.
            wife.ReserveAsPartner(ruler, 5);
            Assert.Same(wife, ruler.reservedPartner);
            Assert.Same(ruler, wife.reservedByPartner);
            wife.ReserveAsPartner(servant, 5);
            Assert.Null(ruler.reservedPartner);
            Assert.Same(servant, wife.reservedByPartner);
            Assert.Same(wife, servant.reservedPartner);
            // Only the one who reserved her can let her go, and then both links are gone.
            wife.FreeAsPartner(ruler);
            Assert.Same(servant, wife.reservedByPartner);
            wife.FreeAsPartner(servant);
            Assert.Null(wife.reservedByPartner);
            Assert.Null(servant.reservedPartner);

            // At 23:00, wanting each other, the couple's mating goal counts; once it runs, only while they are linked.
            var love = (Needs.ProcreateNeedNPCDefinition)ruler.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
            love.procreationHaveSexThreshold.percentage = 0.5f;
            ruler.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            world.game.SetWorldTime(world.game.GetWorldTime() + 17 * 3600);
            AIGoal mating = ruler.availableGoals["GNPCProcreate"];
            float wanted = mating.CalculatePriority(ruler);
            Assert.True(wanted >= 0);
            ruler.currentGoal = mating;
            Assert.Equal(-1f, mating.CalculatePriority(ruler));
            wife.ReserveAsPartner(ruler, 0);
            Assert.Equal(wanted, mating.CalculatePriority(ruler));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void CouplesMateOnlyAtNightAndNotWhilePregnantOrAngryAndDateAgainOnlyAfterTheCooldown()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveNPC[] couple = RulerAndWife(world);
            AIAgent wife = couple[1].AIAgent;
            var love = (Needs.ProcreateNeedNPCDefinition)wife.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
            love.procreationHaveSexThreshold.percentage = 0.5f;
            wife.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            AIGoal mating = wife.availableGoals["GNPCProcreate"], date = wife.availableGoals["GDate"];
            uint midnight = world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() * WorldTime.GetDayLengthInSeconds() + WorldTime.GetDayLengthInSeconds();
            float At(AIGoal goal, uint secondsOfDay)
            {
                world.game.SetWorldTime(midnight + secondsOfDay);
                return goal.CalculatePriority(wife);
            }

            // From 22:00 until 6:00.
            Assert.True(At(mating, 22 * 3600) >= 0);
            Assert.True(At(mating, 3 * 3600) >= 0);
            Assert.Equal(-1f, At(mating, 6 * 3600));
            Assert.Equal(-1f, At(mating, 21 * 3600 + 3599));
            couple[1].isPregnant = true;
            Assert.Equal(-1f, At(mating, 23 * 3600));
            couple[1].isPregnant = false;
            wife.GetDebuffModule().AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.AngryWithPartner));
            Assert.Equal(-1f, At(mating, 23 * 3600));

            // A married woman dates again four times the single cooldown (a day) after her last date.
            couple[1].worldNPC.lastDateTimestamp = midnight;
            Assert.Equal(-1f, At(date, 3 * 24 * 3600));
            Assert.True(At(date, 4 * 24 * 3600 + 1) >= 0);
            couple[1].marrigeRequestActive = true;
            Assert.Equal(-1f, date.CalculatePriority(wife));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ApprovingTheMarriageRequestOfEngagedLoversMarriesThemAndTheBrideJoinsTheGroomsFamily()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization brides = null, grooms = null;
            world.NewGame(16, 16, w =>
            {
                // Each a couple with one unmarried child.
                var family = new OrganizationTemplateData();
                family.RandomizeDefaultValues(true, 1, new List<bool> { false }, new List<int> { 0 });
                brides = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateDefinedFamilyBusiness(family, NPCProfessionName.Farming, false), new Vector3Int(4, 4, 0));
                family.RandomizeDefaultValues(true, 1, new List<bool> { false }, new List<int> { 0 });
                grooms = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateDefinedFamilyBusiness(family, NPCProfessionName.Fishing, false), new Vector3Int(10, 10, 0));
            });
            // A grown-up child of each family, engaged to the other.
            ActiveNPC bride = brides.GetActiveMembers().First(n => n.ageGroup == NPCAgeGroup.Young), groom = grooms.GetActiveMembers().First(n => n.ageGroup == NPCAgeGroup.Young);
            foreach (ActiveNPC child in new[] { bride, groom })
            {
                child.baseNPC.birthTime = world.game.GetWorldTime() - 5 * WorldTime.GetYearLengthInSeconds();
                world.npcs.UpdateNPCByAge(child.worldNPC);
            }
            Lovers(world, bride, groom).SetBecomeEngaged();
            int bridesMembers = brides.GetActiveMembers().Count, groomsMembers = grooms.GetActiveMembers().Count;

            // The lord approves the request in its dialogue (which has a button of its own for each answer).
            var request = world.Prefab<UIMarriageRequest>("Marriage Request").GetComponent<UIMarriageRequest>();
            request.okButton = world.Make<UnityEngine.UI.Button>("OK");
            request.cancelButton = world.Make<UnityEngine.UI.Button>("Cancel");
            request.Init(bride, groom);
            request.okButton.onClick.Invoke();

            Assert.Same(groom.worldNPC, bride.GetPartner());
            Assert.Same(bride.worldNPC, groom.GetPartner());
            Assert.Same(grooms, bride.GetActiveOrganization());
            Assert.Equal(bridesMembers - 1, brides.GetActiveMembers().Count);
            Assert.Equal(groomsMembers + 1, grooms.GetActiveMembers().Count);
            Assert.True(bride.worldNPC.professions.ContainsKey(NPCProfessionName.Fishing));
            world.AssertNoExceptionsLogged();
        }
    }
}
