/*
 * Checks that a ruling family's stablehands, driven by the AI, tame, milk, butcher and breed
 * cattle in zones the family holds. Each test opens a WorldScene and an AIWorld and starts a 16 by
 * 16 game with StablehandsAndWildCattle, which leaves one wild cow and one wild bull near cell
 * (10, 10). It then draws an owned stables or butchery with OwnedZone. Most tests then hand the
 * world to AICooperationTests.Run with a limit and a condition, and read the names of the actions
 * each agent was seen doing from the dictionary it returns. Every test ends by checking that no
 * exception was logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel. These all go through shared instances
    /// such as BuildManager.instance, EconomyManager.instance and AnimalManager.instance, so they
    /// run one at a time.
    /// </summary>
    [Collection("Game singletons")]
    public class AIHusbandryTests
    {
        /// <summary>A zone drawn over the cells and held by the family, as the zone tool leaves it, making the goods given (all wanted alike).</summary>
        internal static Zone OwnedZone(ZoneName name, RectInt cells, ActiveOrganization family, params ResourceName[] made)
        {
            ZoneAsset asset = WorldScene.Zone(name);
            foreach (ResourceName resource in made)
                asset.resourceProduction.Add(new ZoneResourceProduction { resourceAsset = EconomyManager.instance.resourceFactory.GetResourceDefinition(resource), defaultPriority = 1 });
            // Cells are listed column by column, with x outer, y inner and z at 0. For example,
            // RectInt(2, 2, 4, 4) gives the 16 cells from (2, 2) to (5, 5).
            var tiles = new List<Vector3Int>();
            for (int x = cells.x; x < cells.x + cells.width; x++)
                for (int y = cells.y; y < cells.y + cells.height; y++)
                    tiles.Add(new Vector3Int(x, y, 0));
            // The same id is used to build the zone and, once it is set up, as its key in zoneDB.
            int id = BuildManager.instance.zoneDB.GetNewID();
            var zone = new Zone(id, name.ToString(), asset, tiles);
            // Disables the icon overlay on the last child of the zones tilemap, which is taken to
            // be the label the Zone constructor just made. Anything that adds a child between the
            // two lines would switch off the wrong overlay.
            Transform labels = BuildManager.instance.zonesTilemap.transform;
            labels.GetChild(labels.childCount - 1).GetComponent<ZoneIconOverlay>().enabled = false;
            zone.InitData();
            // AfterLoadingFinished is an enumerator. One MoveNext runs it at once, only up to its
            // first yield, and nothing drives the rest.
            zone.AfterLoadingFinished().MoveNext();
            BuildManager.instance.zoneDB.AddToDB(id, zone);
            // The zone is handed to the family only after it is set up and registered.
            zone.SetTenure(new ZoneTenure(new ZoneTenureSaveData(), family));
            return zone;
        }

        /// <summary>
        /// A new game whose ruling family's servants are its stablehands, with a wild herd of a bull and a cow
        /// (three cows wanted per bull) in the middle of the map.
        /// </summary>
        static (ActiveOrganization family, ActiveAnimal cow, ActiveAnimal bull) StablehandsAndWildCattle(AIWorld world)
        {
            world.OpenWorkGroup(WorkGroupName.Stablehands, WorkGroupCategory.Servant);
            // Filled in by the callback that NewGame runs. If the callback never runs, herd stays
            // null and the GetActiveAnimals call below throws.
            Herd herd = null;
            world.NewGame(16, 16, w =>
            {
                AnimalAsset cattle = w.animals.GetAnimalAsset(AnimalName.Cow);
                // A tameChance of 1 is what lets the tests assert that every TameAttempt succeeds.
                cattle.femaleMaleRatio = 3;
                cattle.tameChance = 1;
                // A cow gives milk every hour.
                cattle.produceMilk = true;
                cattle.minutesToProduceMilk = 60;
                AnimalData.Data spawn = w.animals.animalData.spawnData[(int)AnimalName.Cow];
                // The herd is expected to hold a pair. The Single calls below throw unless it
                // holds exactly one female and one male.
                spawn.chanceToSpawnWithPartner = 1;
                herd = w.animals.GenerateHerd(spawn);
                // The herd is placed at (10, 10), clear of the zones the tests draw, which reach
                // no further than (6, 6).
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(10, 10, 0));
            });
            List<ActiveAnimal> pair = herd.GetActiveAnimals().ToList();
            return (world.player.GetActiveRulingOrganization(), pair.Single(a => a.baseAnimal.gender == Gender.Female), pair.Single(a => a.baseAnimal.gender == Gender.Male));
        }

        [Fact]
        public void AStablehandTamesTheWildCowHisStablesWantAndSheIsPennedThere()
        {
            // Using declarations are disposed in reverse order, so the world is disposed before
            // the scene.
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (family, cow, bull) = StablehandsAndWildCattle(world);
            // The player's stables (which make butter and cheese), set to hold one head of cattle: with three cows per bull that is a cow.
            Zone stables = OwnedZone(ZoneName.Stables, new RectInt(2, 2, 4, 4), family, ResourceName.Butter, ResourceName.Cheese);
            var pen = (ZoneBehaviors.StablesBehavior)stables.GetZoneBehaviour();
            pen.GetAnimalZone().zoneAnimalData[AnimalName.Cow].SetMaxAnimalsInZone(1);

            // Run has up to 900 to reach the condition that the family owns the cow. seen maps
            // each agent to the names of the actions it was seen doing.
            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 900, () => cow.ActiveOrganization == family);

            Assert.Same(family, cow.ActiveOrganization);
            // At least one member must have tamed the cow, and every member who did must be a
            // stablehand.
            ActiveNPC[] tamers = family.GetActiveMembers().Where(n => seen[n.AIAgent].Contains("ACTameCow")).ToArray();
            Assert.NotEmpty(tamers);
            Assert.All(tamers, tamer => Assert.Equal(WorkGroupName.Stablehands, tamer.GetAssignedWorkGroupName()));
            Assert.Same(stables, cow.GetZone());
            // The stables hold exactly the cow, since their limit of one leaves no room for
            // another.
            Assert.Equal(new[] { cow }, pen.GetAnimalsInZone(AnimalName.Cow));
            // The bull stays wild: the stables want no bull.
            Assert.Null(bull.ActiveOrganization);
            // Single also fails the test unless exactly one free herd of cattle remains.
            Assert.Contains(bull, AnimalManager.instance.freeHerds[AnimalName.Cow].Single().GetActiveAnimals());
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void AStablehandMilksTheFamilysCowInItsStables()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (family, cow, _) = StablehandsAndWildCattle(world);
            Zone stables = OwnedZone(ZoneName.Stables, new RectInt(2, 2, 4, 4), family, ResourceName.Butter, ResourceName.Cheese);
            ((ZoneBehaviors.StablesBehavior)stables.GetZoneBehaviour()).GetAnimalZone().zoneAnimalData[AnimalName.Cow].SetMaxAnimalsInZone(1);
            ActiveNPC[] stablehands = family.GetActiveMembers().Where(n => n.GetAssignedWorkGroupName() == WorkGroupName.Stablehands).ToArray();
            // The cow is tamed directly rather than through Run, so the test starts from a family
            // cow already in its stables.
            Assert.True(cow.TameAttempt(stablehands[0].AIAgent, family));
            Assert.Same(stables, cow.GetZone());
            // A grown cow is ready to be milked from the first minute.
            AICooperationTests.Run(world, 30, () => cow.HasMilk());
            Assert.True(cow.HasMilk());

            // Run now waits until the milk is gone, which the asserts below check was the work of
            // a stablehand.
            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 900, () => !cow.HasMilk());

            // A stablehand milked her: three jugs of milk (the milking's yield) are the family's.
            ActiveNPC milker = stablehands.Single(n => seen[n.AIAgent].Contains("ACMilkCow"));
            // The cow's own agent also records ACMilkCow, so both the cow and the milker take part
            // in the milking.
            Assert.Contains("ACMilkCow", seen[cow.AIAgent]);
            Assert.Equal(3, milker.GetInventory().GetFreeResourceAmount(ResourceName.Milk));
            Assert.False(cow.HasMilk());
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void TheButcherSlaughtersTheFamilysCowInItsButcheryAndHerCarcassIsTheFamilys()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // The stablehands are butchers by trade; cattle are butchered when grown.
            world.npcs.workGroupFactory.GetWorkGroupDefinition(WorkGroupName.Stablehands).associatedProfessions.Add(world.npcs.professionFactory.professionDefinitionLib[NPCProfessionName.Butchering]);
            // Set on the asset before StablehandsAndWildCattle starts the game that spawns the
            // cow.
            world.animals.GetAnimalAsset(AnimalName.Cow).butcherable = true;
            var (family, cow, _) = StablehandsAndWildCattle(world);
            // The family's butchery (with a butcher's table), where a cow with no pen to go to is kept.
            Zone butchery = OwnedZone(ZoneName.Butchery, new RectInt(2, 2, 5, 5), family, ResourceName.Meat, ResourceName.Sausage);
            // The butcher's table at (4, 4) lies inside the butchery, whose cells run from (2, 2)
            // to (6, 6).
            BuildManager.instance.structureAssetLibrary[StructureName.ButchersTable].CreateInstanceOf(new Vector3Int(4, 4, 0), new List<Vector3Int>());
            ActiveNPC butcher = family.GetActiveMembers().First(n => n.GetAssignedWorkGroupName() == WorkGroupName.Stablehands);
            Assert.True(cow.TameAttempt(butcher.AIAgent, family));
            Assert.Same(butchery, cow.GetZone());
            // Kept before the run because the cow is removed once she is slaughtered. The carcass
            // must carry this same BaseAnimal object.
            BaseAnimal slaughtered = cow.baseAnimal;

            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 900, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            Assert.Contains(family.GetActiveMembers(), n => seen[n.AIAgent].Contains("ACButcherAnimal"));
            Assert.DoesNotContain(cow, world.animals.activeAnimals);
            // Assert.Single returns the one corpse and fails if there are none or several.
            Corpse carcass = Assert.Single(world.corpses.CorpseDB.GetAllItems());
            Assert.Same(slaughtered, carcass.mortalBase);
            Assert.Same(family, carcass.GetOwningActiveOrganization());
            Assert.Empty(world.corpses.unownedAnimalCorpses);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void TheFamilysCowOfferedForButcheringDiesAndHerCarcassIsOfferedInstead()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (family, cow, _) = StablehandsAndWildCattle(world);
            Zone stables = OwnedZone(ZoneName.Stables, new RectInt(2, 2, 4, 4), family, ResourceName.Butter, ResourceName.Cheese);
            ((ZoneBehaviors.StablesBehavior)stables.GetZoneBehaviour()).GetAnimalZone().zoneAnimalData[AnimalName.Cow].SetMaxAnimalsInZone(1);
            ActiveNPC stablehand = family.GetActiveMembers().First(n => n.GetAssignedWorkGroupName() == WorkGroupName.Stablehands);
            Assert.True(cow.TameAttempt(stablehand.AIAgent, family));
            // Puts the cow on the family's list of cattle offered for butchering, which the
            // killing below must update.
            family.butcherAnimalSellDict[AnimalName.Cow].Add(cow);

            // There is no Run here. Marking the cow to be destroyed must make the carcass and move
            // the offer straight away, because the asserts below check both without advancing the
            // world.
            AnimalManager.instance.activeAnimalDB.MarkItemToBeDestroyed(cow);

            Corpse carcass = Assert.Single(world.corpses.CorpseDB.GetAllItems());
            Assert.Same(family, carcass.GetOwningActiveOrganization());
            Assert.Contains(carcass, family.corpseAnimalSellDict[AnimalName.Cow]);
            Assert.DoesNotContain(cow, family.butcherAnimalSellDict[AnimalName.Cow]);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void TheFamilysBullAndCowMateInTheStablesAndTheCalfIsBornIntoTheFamily()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (family, cow, bull) = StablehandsAndWildCattle(world);
            // Stables for a bull and two cows; a cow always conceives and calves (one calf) an hour later.
            AnimalAsset cattle = world.animals.GetAnimalAsset(AnimalName.Cow);
            cattle.femaleMaleRatio = 1;
            cattle.pregnancyMaxRoll = 1;
            cattle.minMaxHoursToGiveBirth = new Vector2Int(1, 1);
            cattle.minMaxKidsWhenBirth = new Vector2Int(1, 1);
            Zone stables = OwnedZone(ZoneName.Stables, new RectInt(2, 2, 5, 5), family, ResourceName.Butter, ResourceName.Cheese);
            ((ZoneBehaviors.StablesBehavior)stables.GetZoneBehaviour()).GetAnimalZone().zoneAnimalData[AnimalName.Cow].SetMaxAnimalsInZone(3);
            AIAgent stablehand = family.GetActiveMembers().First(n => n.GetAssignedWorkGroupName() == WorkGroupName.Stablehands).AIAgent;
            foreach (ActiveAnimal animal in new[] { cow, bull })
            {
                Assert.True(animal.TameAttempt(stablehand, family));
                // The cast throws unless the animal's procreate need has the animal definition
                // type.
                var mate = (Needs.ProcreateNeedAnimalDefinition)animal.AIAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
                mate.procreationHaveSexThreshold.percentage = mate.procreationHaveSexMinThreshold.percentage = 0.5f;
                animal.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            }

            // Run has up to 1500 to reach a third active animal, which is the calf.
            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 1500, () => world.animals.activeAnimals.Count > 2);

            Assert.Contains("ACAnimalHaveSex", seen[cow.AIAgent]);
            Assert.Contains("ACAnimalGiveBirth", seen[cow.AIAgent]);
            ActiveAnimal calf = world.animals.activeAnimals.Single(a => a != cow && a != bull);
            // The calf's parents are listed mother first, then father.
            Assert.Equal(new[] { cow.baseAnimal, bull.baseAnimal }, calf.baseAnimal.parents);
            Assert.Same(family, calf.ActiveOrganization);
            Assert.Contains(calf, family.GetActiveFamilyAnimals(AnimalName.Cow));
            // Although the calf belongs to the family, it is in no herd.
            Assert.Null(calf.GetHerd());
            Assert.Same(stables, calf.GetZone());
            world.AssertNoExceptionsLogged();
        }
    }
}
