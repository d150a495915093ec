using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyBurialTests
    {
        /// <summary>A grave (wooden unless said) built at the cell (its head one cell above, its access from below).</summary>
        static StructureBehavior.GraveBehavior Grave(Vector3Int cell, StructureName kind = StructureName.WoodenGrave)
        {
            Structure grave = BuildManager.instance.structureAssetLibrary[kind].CreateInstanceOf(cell, new List<Vector3Int>());
            return (StructureBehavior.GraveBehavior)grave.GetStructureBehavior();
        }

        [Fact]
        public void TheFamilyCarriesItsDeadToAFreeGraveAndBuriesHim()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = null;
            world.NewGame(16, 16, w => family = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(2, NPCProfessionName.Farming, false, 0, false), new Vector3Int(8, 8, 0)));
            // A peasant is laid in the humblest free grave, even with a stone one nearer.
            StructureBehavior.GraveBehavior grave = Grave(new Vector3Int(3, 3, 0)), stone = Grave(new Vector3Int(8, 4, 0), StructureName.StoneGrave);
            Assert.Equal(new[] { grave.GetStructure() }, ClergyManager.instance.GetFreeGraveDict()[StructureName.WoodenGrave]);
            ActiveNPC dying = family.GetActiveMembers().First(n => n.ageGroup == NPCAgeGroup.Adult);
            BaseNPC dead = dying.baseNPC;
            dying.AIAgent.ReceiveDamage(10f, AIAgentDamageType.Fight);
            AICooperationTests.Run(world, 300, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            // The body is the family's to bury, not one of the strangers' that the morticians fetch.
            Corpse corpse = Assert.Single(world.corpses.CorpseDB.GetAllItems());
            Assert.Same(family, corpse.GetOwningActiveOrganization());
            Assert.Empty(world.corpses.unownedNPCCorpses);

            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 900, () => !grave.IsGraveEmpty());

            // A relative carried him to the grave and buried him there.
            Assert.Same(dead, grave.buriedNPC);
            Assert.Contains(family.GetActiveMembers(), n => seen[n.AIAgent].Contains("ACBuryNPC"));
            Assert.Empty(world.corpses.CorpseDB.GetAllItems());
            Assert.Empty(ClergyManager.instance.GetFreeGraveDict()[StructureName.WoodenGrave]);
            Assert.Same(grave.GetStructure(), ClergyManager.instance.GetFilledGravesDict()[dead]);
            Assert.True(stone.IsGraveEmpty());
            world.AssertNoExceptionsLogged();
        }
    
        /// <summary>
        /// A new game whose ruling family's servants are its morticians (graveyard keepers by trade), with its
        /// graveyard holding a wooden grave, and a stranger without family who has just died far from it.
        /// </summary>
        static (ActiveOrganization rulers, StructureBehavior.GraveBehavior grave, Corpse corpse) MorticiansAndADeadStranger(AIWorld world)
        {
            world.OpenWorkGroup(WorkGroupName.Morticians, WorkGroupCategory.Servant);
            world.npcs.workGroupFactory.GetWorkGroupDefinition(WorkGroupName.Morticians).associatedProfessions.Add(world.npcs.professionFactory.professionDefinitionLib[NPCProfessionName.Graveyardkeeping]);
            ActiveOrganization stranger = null;
            world.NewGame(16, 16, w => stranger = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(12, 8, 0)));
            ActiveOrganization rulers = world.player.GetActiveRulingOrganization();
            AIHusbandryTests.OwnedZone(ZoneName.Graveyard, new RectInt(2, 2, 3, 4), rulers);
            StructureBehavior.GraveBehavior grave = Grave(new Vector3Int(3, 3, 0));
            Assert.Single(stranger.GetActiveMembers()).AIAgent.ReceiveDamage(10f, AIAgentDamageType.Fight);
            AICooperationTests.Run(world, 300, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            return (rulers, grave, Assert.Single(world.corpses.CorpseDB.GetAllItems()));
        }

        [Fact]
        public void TheMorticiansOfTheGraveyardBuryAStrangerWhoDiedWithoutFamily()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (rulers, grave, corpse) = MorticiansAndADeadStranger(world);
            var dead = (BaseNPC)corpse.mortalBase;
            // Nobody is left to bury him: his body lies among the strangers' (once).
            Assert.Null(corpse.GetOwningActiveOrganization());
            Assert.Equal(new[] { corpse }, world.corpses.unownedNPCCorpses);

            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 900, () => !grave.IsGraveEmpty());

            Assert.Same(dead, grave.buriedNPC);
            ActiveNPC mortician = rulers.GetActiveMembers().Single(n => seen[n.AIAgent].Contains("ACBuryNPC"));
            Assert.Equal(WorkGroupName.Morticians, mortician.GetAssignedWorkGroupName());
            Assert.Empty(world.corpses.unownedNPCCorpses);
            Assert.Empty(world.corpses.CorpseDB.GetAllItems());
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void AStrangersBodyLeftInTheSettlementBecomesTheRulersToBuryAndDecaysAwayUnburied()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization stranger = null;
            world.NewGame(16, 16, w => stranger = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(12, 8, 0)));
            ActiveOrganization rulers = world.player.GetActiveRulingOrganization();
            // He dies in the rulers' graveyard, which has no grave yet; a body lasts an hour.
            AIHusbandryTests.OwnedZone(ZoneName.Graveyard, new RectInt(8, 2, 7, 12), rulers);
            world.game.gameSettings.npcCorpseDamageMinute = 1f / 60;
            stranger.GetActiveMembers()[0].AIAgent.ReceiveDamage(10f, AIAgentDamageType.Fight);
            AICooperationTests.Run(world, 300, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            Corpse corpse = Assert.Single(world.corpses.CorpseDB.GetAllItems());

            // At the next minute the body lying in the settlement is the rulers'.
            AICooperationTests.Run(world, 300, () => corpse.GetOwningActiveOrganization() != null);
            Assert.Same(rulers, corpse.GetOwningActiveOrganization());
            Assert.Equal(new[] { corpse }, rulers.npcCorpses);
            Assert.Empty(world.corpses.unownedNPCCorpses);

            // Unburied, it rots away within the hour and is gone from the rulers' list too.
            AICooperationTests.Run(world, 900, () => corpse.GetDecayPercentage() >= 0.5f);
            Assert.InRange(corpse.GetDecayPercentage(), 0.5f, 0.99f);
            AICooperationTests.Run(world, 900, () => world.corpses.CorpseDB.GetAllItems().Count == 0);
            Assert.Empty(world.corpses.CorpseDB.GetAllItems());
            Assert.Empty(rulers.npcCorpses);
            Assert.Empty(world.corpses.unownedNPCCorpses);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void AMorticianCleansAGraveLeftUntendedForFourDays()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (_, grave, corpse) = MorticiansAndADeadStranger(world);
            // The stranger is laid in the grave as burying him does; it is tended that day.
            grave.BuryCorpse(corpse);
            corpse.Remove();
            Assert.False(grave.IsNotClean());
            world.game.SetWorldTime(world.game.GetWorldTime() + 4 * 24 * 3600 + 60);
            Assert.True(grave.IsNotClean());

            Dictionary<AIAgent, HashSet<string>> seen = AICooperationTests.Run(world, 900, () => !grave.IsNotClean());

            Assert.False(grave.IsNotClean());
            ActiveNPC mortician = world.player.GetActiveRulingOrganization().GetActiveMembers().Single(n => seen[n.AIAgent].Contains("ACCleanGraveClergy"));
            Assert.Equal(WorkGroupName.Morticians, mortician.GetAssignedWorkGroupName());
            world.AssertNoExceptionsLogged();
        }
    }
}
