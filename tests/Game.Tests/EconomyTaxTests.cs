using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyTaxTests
    {
        /// <summary>
        /// A glassmaking family on a glass mill held in socage (half to the land, a quarter to the clergy) with a chest
        /// of glass, and the ruler's warehouse with a regal; the mill has made the glass given this season.
        /// </summary>
        static ActiveOrganization MillOwners(EconomyTown town, int made, int inStock, out Zone mill, out Structure regal)
        {
            ActiveOrganization family = null;
            town.NewGame(w => family = town.Family(NPCProfessionName.Glassmaking, new Vector3Int(8, 10, 0)));
            EconomyTown.Resource(ResourceName.Glass).taxable = true;
            Structure chest = town.Build(StructureName.Chest, new Vector3Int(7, 5, 0), InventoryType.Chest);
            mill = town.Zone(ZoneName.GlassMill, new Vector3Int(4, 3, 0), new Vector3Int(8, 7, 0), ResourceName.Glass, ResourceName.GlassBottle, ResourceName.Sand);
            EconomyTown.Grant(mill, family, ZoneTenure.TenureType.socage, 0.5f, 0.25f);
            regal = town.Build(StructureName.Regal, new Vector3Int(12, 5, 0), InventoryType.Regal);
            ZoneAsset warehouse = WorldScene.Zone(ZoneName.Warehouse);
            warehouse.isPlayerRestrictedZone = true;
            town.Place(warehouse, new Vector3Int(11, 3, 0), new Vector3Int(13, 6, 0));
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Glass, inStock);
            ((ZoneBehaviors.IResourceProductionZone)mill.GetZoneBehaviour()).AddAmount(ResourceName.Glass, made);
            return family;
        }

        [Fact]
        public void OnTheGatherDayAFamilyOwesTheLandsShareOfItsMillsMakeAndPaysItIntoTheRulersWarehouse()
        {
            using var town = new EconomyTown();
            ActiveOrganization family = MillOwners(town, 8, 8, out Zone mill, out Structure regal);

            // The season ends: the mill closes its books and the family sees what it owes.
            town.MinuteBefore(town.NextSeason());
            town.RunUntil(() => family.GetCurrentTaxesToPay().Count > 0, 100);
            SeasonedTaxData books = mill.GetLatestSeasonedTaxData();
            Assert.Equal(4, books.landTaxedAmount[ResourceName.Glass]);
            Assert.Equal(2, books.clergyTaxedAmount[ResourceName.Glass]);
            Assert.Equal(4, family.GetCurrentTaxesToPay()[ResourceName.Glass]);
            Assert.Equal(2, family.GetCurrentClergyTaxesToPay()[ResourceName.Glass]);

            // A member carries the land's share to the warehouse; the clergy has no quarters to take its share.
            town.RunUntil(() => regal.GetInventory().GetResourceAmount(ResourceName.Glass) == 4
                && family.GetActiveMembers().All(n => n.AIAgent.currentGoal?.GetGoalName() != "GPayTaxes"), 600);
            Assert.Equal(4, regal.GetInventory().GetResourceAmount(ResourceName.Glass));
            Assert.Equal(4, books.landTaxedReceived[ResourceName.Glass]);
            Assert.Equal(0, books.GetTaxedRemainingAmount(ResourceName.Glass));
            Assert.Equal(4, family.GetInventory().GetResourceAmount(ResourceName.Glass));
            Assert.Equal(2, family.GetCurrentClergyTaxesToPay()[ResourceName.Glass]);
            town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheClergysShareIsServedFirstFromFreeStockWhatCannotBeCoveredIsNotOwedAndPayDayDropsTheRest()
        {
            using var town = new EconomyTown();
            ActiveOrganization family = MillOwners(town, 8, 5, out Zone mill, out Structure regal);
            uint seasonStart = town.NextSeason();
            town.MinuteBefore(seasonStart);
            town.RunUntil(() => family.GetCurrentTaxesToPay().Count > 0, 100);

            // 5 in stock: 2 for the clergy, the 3 left of the land's 4.
            Assert.Equal(2, family.GetCurrentClergyTaxesToPay()[ResourceName.Glass]);
            Assert.Equal(3, family.GetCurrentTaxesToPay()[ResourceName.Glass]);
            Assert.Equal(4, mill.GetLatestSeasonedTaxData().landTaxedAmount[ResourceName.Glass]);

            // On the third day of the season what is still owed is dropped.
            town.MinuteBefore(seasonStart + 2 * WorldTime.GetDayLengthInSeconds());
            town.RunUntil(() => family.GetCurrentClergyTaxesToPay().Count == 0, 100);
            Assert.Equal(2u, WorldTime.GetDayOfSeasonIndex(town.world.game.GetWorldTime()));
            Assert.Empty(family.GetCurrentClergyTaxesToPay());
            Assert.Empty(family.GetCurrentTaxesToPay());
            town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void MoneyOwedThatTheGoldDueCancelsOutCanBeOwedAgainInTheSameRecord()
        {
            // 50 Money owed against 80 gold due: the Money is cancelled and 30 stays due.
            var books = new SeasonedTaxData(1, SeasonName.Spring);
            books.AddResourceTaxes(ResourceName.Money, 50);
            var zoneBooks = new SeasonedTaxData(1, SeasonName.Spring) { goldToBeReceived = 80 };
            books.DeductGoldToBeReceived(zoneBooks);
            Assert.Equal(30, zoneBooks.goldToBeReceived);
            Assert.Equal(0, books.GetTaxedRemainingAmount(ResourceName.Money));

            books.AddResourceTaxes(ResourceName.Money, 10);
            Assert.Equal(10, books.GetTaxedRemainingAmount(ResourceName.Money));
        }
    }
}
