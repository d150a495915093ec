using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyBurialTests
    {
        /// <summary>A wooden grave built at the cell (its head one cell above, its access from below).</summary>
        static StructureBehavior.GraveBehavior Grave(Vector3Int cell)
        {
            Structure grave = BuildManager.instance.structureAssetLibrary[StructureName.WoodenGrave].CreateInstanceOf(cell, new List<Vector3Int>());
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
            StructureBehavior.GraveBehavior grave = Grave(new Vector3Int(3, 3, 0));
            Assert.Equal(new[] { grave.GetStructure() }, ClergyManager.instance.GetFreeGraveDict()[StructureName.WoodenGrave]);
            ActiveNPC dying = family.GetActiveMembers().First(n => n.ageGroup == NPCAgeGroup.Adult);
            BaseNPC dead = dying.baseNPC;
            dying.AIAgent.ReceiveDamage(10f, AIAgentDamageType.Fight);
            AIHusbandryTests.Run(world, 300, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            // The body is the family's to bury, not one of the strangers' that the morticians fetch.
            Corpse corpse = Assert.Single(world.corpses.CorpseDB.GetAllItems());
            Assert.Same(family, corpse.GetOwningActiveOrganization());
            Assert.Empty(world.corpses.unownedNPCCorpses);

            Dictionary<AIAgent, HashSet<string>> seen = AIHusbandryTests.Run(world, 900, () => !grave.IsGraveEmpty());

            // A relative carried him to the grave and buried him there.
            Assert.Same(dead, grave.buriedNPC);
            Assert.Contains(family.GetActiveMembers(), n => seen[n.AIAgent].Contains("ACBuryNPC"));
            Assert.Empty(world.corpses.CorpseDB.GetAllItems());
            Assert.Empty(ClergyManager.instance.GetFreeGraveDict()[StructureName.WoodenGrave]);
            Assert.Same(grave.GetStructure(), ClergyManager.instance.GetFilledGravesDict()[dead]);
            world.AssertNoExceptionsLogged();
        }
    }
}
