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
    
        [Fact]
        public void TheMorticiansOfTheGraveyardBuryAStrangerWhoDiedWithoutFamily()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            // The ruling family's servants are its morticians, graveyard keepers by trade.
            world.OpenWorkGroup(WorkGroupName.Morticians, WorkGroupCategory.Servant);
            world.npcs.workGroupFactory.GetWorkGroupDefinition(WorkGroupName.Morticians).associatedProfessions.Add(world.npcs.professionFactory.professionDefinitionLib[NPCProfessionName.Graveyardkeeping]);
            ActiveOrganization stranger = null;
            world.NewGame(16, 16, w => stranger = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(12, 8, 0)));
            ActiveOrganization rulers = world.player.GetActiveRulingOrganization();
            AIHusbandryTests.OwnedZone(ZoneName.Graveyard, new RectInt(2, 2, 3, 4), rulers);
            StructureBehavior.GraveBehavior grave = Grave(new Vector3Int(3, 3, 0));
            ActiveNPC dying = Assert.Single(stranger.GetActiveMembers());
            BaseNPC dead = dying.baseNPC;
            dying.AIAgent.ReceiveDamage(10f, AIAgentDamageType.Fight);
            AIHusbandryTests.Run(world, 300, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            // Nobody is left to bury him: his body lies among the strangers' (once).
            Corpse corpse = Assert.Single(world.corpses.CorpseDB.GetAllItems());
            Assert.Null(corpse.GetOwningActiveOrganization());
            Assert.Equal(new[] { corpse }, world.corpses.unownedNPCCorpses);

            Dictionary<AIAgent, HashSet<string>> seen = AIHusbandryTests.Run(world, 900, () => !grave.IsGraveEmpty());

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
            AIHusbandryTests.Run(world, 300, () => world.corpses.CorpseDB.GetAllItems().Count > 0);
            Corpse corpse = Assert.Single(world.corpses.CorpseDB.GetAllItems());

            // At the next minute the body lying in the settlement is the rulers'.
            AIHusbandryTests.Run(world, 300, () => corpse.GetOwningActiveOrganization() != null);
            Assert.Same(rulers, corpse.GetOwningActiveOrganization());
            Assert.Equal(new[] { corpse }, rulers.npcCorpses);
            Assert.Empty(world.corpses.unownedNPCCorpses);

            // Unburied, it rots away within the hour and is gone from the rulers' list too.
            AIHusbandryTests.Run(world, 900, () => corpse.GetDecayPercentage() >= 0.5f);
            Assert.InRange(corpse.GetDecayPercentage(), 0.5f, 0.99f);
            AIHusbandryTests.Run(world, 900, () => world.corpses.CorpseDB.GetAllItems().Count == 0);
            Assert.Empty(world.corpses.CorpseDB.GetAllItems());
            Assert.Empty(rulers.npcCorpses);
            Assert.Empty(world.corpses.unownedNPCCorpses);
            world.AssertNoExceptionsLogged();
        }
    }
}
