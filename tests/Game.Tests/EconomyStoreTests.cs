using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyStoreTests
    {
        [Fact]
        public void AFamilyBuysWhatItLacksAtTheStallAnotherFamilyKeepsOnTheMarketplace()
        {
            using var town = new EconomyTown();
            ActiveOrganization buyers = null, sellers = null;
            town.NewGame(w =>
            {
                buyers = town.Family(NPCProfessionName.Glassmaking, new Vector3Int(5, 12, 0));
                sellers = town.Family(NPCProfessionName.Foraging, new Vector3Int(12, 12, 0));
            });
            EconomyTown.MarketHours();
            EconomyTown.Resource(ResourceName.Sand).isMarketTradeable = true;
            // Each family lives in its cottage with a chest: the buyers' holds coins, the sellers' sand.
            Structure coins = town.Build(StructureName.Chest, new Vector3Int(3, 13, 0), InventoryType.Chest);
            EconomyTown.Grant(town.Zone(ZoneName.Cottage, new Vector3Int(2, 12, 0), new Vector3Int(4, 14, 0)), buyers, ZoneTenure.TenureType.feefarm);
            Structure sand = town.Build(StructureName.Chest, new Vector3Int(12, 13, 0), InventoryType.Chest);
            EconomyTown.Grant(town.Zone(ZoneName.Cottage, new Vector3Int(11, 12, 0), new Vector3Int(13, 14, 0)), sellers, ZoneTenure.TenureType.feefarm);
            Structure stall = town.Build(StructureName.Storefront, new Vector3Int(8, 6, 0), InventoryType.Store);
            town.Zone(ZoneName.Marketplace, new Vector3Int(6, 4, 0), new Vector3Int(10, 8, 0));
            ((Inventory)coins.GetInventory()).AddResource(ResourceName.Money, 500);
            ((Inventory)sand.GetInventory()).AddResource(ResourceName.Sand, 20);

            // Day 0 is the day of the service; the next morning the sellers offer their sand and the buyers'
            // market update leaves them to buy 6.
            town.RunUntil(() => WorldTime.GetDayOfSeasonIndex(town.world.game.GetWorldTime()) == 1, 2000);
            Assert.Equal(20, sellers.remainingSellDict[ResourceName.Sand]);
            buyers.buyMaterialsList.Add(new ResourceCostTuple(ResourceName.Sand, 6));

            // A seller keeps the stall; a buyer pays the market price there and takes the sand home.
            town.RunUntil(() => buyers.GetInventory().GetResourceAmount(ResourceName.Sand) == 6, 1500);
            Assert.Equal(6, buyers.GetInventory().GetResourceAmount(ResourceName.Sand));
            Assert.Equal(440, buyers.GetInventory().GetResourceAmount(ResourceName.Money));
            Assert.Equal(60, sellers.GetInventory().GetResourceAmount(ResourceName.Money));
            Assert.Equal(14, sellers.GetInventory().GetResourceAmount(ResourceName.Sand));
            // The sellers offer what is left.
            Assert.Equal(14, sellers.remainingSellDict[ResourceName.Sand]);
            town.world.AssertNoExceptionsLogged();
        }
    }
}
