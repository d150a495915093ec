using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyCaravanTests
    {

        static readonly ResourceName[] Luxuries = { ResourceName.GoldenJewelry, ResourceName.SilverJewelry, ResourceName.BronzeJewelry, ResourceName.GoldenStatue };

        /// <summary>
        /// A caravan marketplace with a storefront and a caravan storage; every good but money and meals is traded
        /// (jewelry and statues as luxuries). A caravan member carries 60 weight and 500 coins; the caravan brings 3 to 5
        /// of a good and 2 to 11 of a luxury, luxuries first once half its load is filled, and comes a day after the last.
        /// </summary>
        static CaravanManager Marketplace(EconomyTown town, out Structure store, out Structure storage)
        {
            town.NewGame(null);
            store = town.Build(StructureName.Storefront, new Vector3Int(6, 6, 0), InventoryType.Store);
            storage = town.Build(StructureName.CaravanStorage, new Vector3Int(8, 6, 0), InventoryType.CaravanStorage);
            town.Zone(ZoneName.CaravanMarketplace, new Vector3Int(5, 4, 0), new Vector3Int(9, 8, 0));
            foreach (ResourceName name in System.Enum.GetValues(typeof(ResourceName)))
                EconomyTown.Resource(name).isMarketTradeable = name != ResourceName.Money && !name.ToString().EndsWith("Meal");
            foreach (ResourceName luxury in Luxuries)
                EconomyTown.Resource(luxury).luxuryTier = luxury == ResourceName.GoldenJewelry ? LuxuryTier.Precious : LuxuryTier.Luxurious;
            CaravanData data = CaravanManager.instance.caravanData;
            data.MinDaysToNextSpawn = 1;
            data.memberCarryWeight = 60;
            data.goldPerPerson = 500;
            data.resourceMinRandomAmount = 3;
            data.resourceMaxRandomAmount = 6;
            data.resourceMinRandomAmountLuxury = 2;
            data.resourceMaxRandomAmountLuxury = 12;
            data.chanceForLuxuryResources = 1f;
            return CaravanManager.instance;
        }

        [Fact]
        public void ACaravanComesWhenItsTimeRunsOutWithCoinsAndALoadOfGoodsForTheFreeMarketStall()
        {
            using var town = new EconomyTown();
            CaravanManager caravans = Marketplace(town, out Structure store, out Structure storage);
            ActiveOrganization caravan = null;
            caravans.OnCaravanSpawned.AddListener(c => caravan = c);
            caravans.caravanSpawnTimer = 1;
            town.RunUntil(() => caravan != null, 100);

            Assert.NotNull(caravan);
            Assert.Equal(24, caravans.caravanSpawnTimer);
            Assert.Same(store, caravan.GetCaravanStore().GetStructure());
            Assert.Same(storage, caravan.GetCaravanStorage().GetStructure());
            // Each member's coins and goods are held for trade; together they are what the caravan sells.
            List<WorldNPC> members = caravan.worldOrganization.GetMembers();
            var carried = new Dictionary<ResourceName, int>();
            foreach (WorldNPC member in members)
            {
                foreach (KeyValuePair<ResourceName, Resource> goods in ((Inventory)member.GetInventory()).GetExistingResourceContent())
                {
                    Assert.Equal(0, goods.Value.GetUnblockedAmount());
                    if (goods.Key != ResourceName.Money)
                        carried[goods.Key] = goods.Value.GetAmount();
                }
                Assert.Equal(500, member.GetInventory().GetResourceAmount(ResourceName.Money));
            }
            Assert.Equal(carried.Where(g => g.Value > 0).OrderBy(g => g.Key), caravan.remainingSellDict.OrderBy(g => g.Key));
            // The load weighs three quarters to all of what the members carry.
            int capacity = members.Count * 60;
            Assert.InRange(carried.Values.Sum(), capacity * 3 / 4, capacity);
            // Every luxury is there, each between the least and the most a caravan brings of one (drawn, not all the least).
            foreach (ResourceName luxury in Luxuries)
                Assert.InRange(carried[luxury], 2, 11);
            Assert.Contains(Luxuries, luxury => carried[luxury] > 2);
            town.world.AssertNoExceptionsLogged();
        }

        static uint Day(EconomyTown town) => WorldTime.GetDayOfSeasonIndex(town.world.game.GetWorldTime());
        static uint Hour(EconomyTown town) => WorldTime.GetHourOfDay(town.world.game.GetWorldTime());

        [Fact]
        public void ACaravanThatSoldOnAMarketDayKeepsSellingThenBuysForADayAndLeavesWithWhatItKept()
        {
            using var town = new EconomyTown();
            CaravanManager caravans = Marketplace(town, out Structure store, out Structure storage);
            caravans.caravanData.caravanStayDays = 3;
            caravans.caravanData.caravanStayPurchasingDays = 1;
            // Meals for the days the members stay, at 0.625 of a day's hunger each.
            caravans.caravanData.mealResourcesPerPerson = new ResourceCostTuple(ResourceName.NormalMeal, 16);
            ActiveOrganization caravan = null;
            caravans.OnCaravanSpawned.AddListener(c => caravan = c);
            caravans.caravanSpawnTimer = 1;
            town.RunUntil(() => caravan != null, 100);
            caravans.caravanSpawnTimer = int.MaxValue;

            // The members put their coins and goods into the caravan's storage, then it sells.
            town.RunUntil(() => caravan.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Selling, 500);
            Assert.Equal(ActiveOrganization.CaravanFamilyState.Selling, caravan.caravanFamilyState);
            Assert.Equal(caravan.GetActiveMembers().Count * 500, storage.GetInventory().GetResourceAmount(ResourceName.Money));
            foreach (ActiveNPC member in caravan.GetActiveMembers())
                Assert.All(member.GetInventory().GetAllowedResourceContentAmounts(), goods => Assert.True(goods.Value == 0 || goods.Key == ResourceName.NormalMeal));

            // Day 0 is the day of the service; on the second market day the ruler buys from it at the warehouse.
            town.RunUntil(() => Day(town) == 2 && Hour(town) >= 10, 5000);
            ResourceName good = caravan.remainingSellDict.First(g => g.Value > 2).Key;
            int offered = caravan.remainingSellDict[good];
            MarketManager.instance.RulerBuyResources(caravan, caravan.GetCaravanStore(), good, 2, true, false);
            Assert.Equal(offered - 2, caravan.remainingSellDict[good]);

            // Having sold, it sells another day; after a day without a sale it buys for a day, then packs up and leaves.
            town.RunUntil(() => Day(town) == 3 && Hour(town) >= 1, 2000);
            Assert.Equal(ActiveOrganization.CaravanFamilyState.Selling, caravan.caravanFamilyState);
            town.RunUntil(() => caravan.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Purchasing, 2000);
            Assert.Equal(4u, Day(town));
            town.RunUntil(() => caravan.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Leaving && caravan.GetActiveMembers().Count == 0, 4000);
            Assert.Equal(5u, Day(town));
            Assert.Empty(caravan.GetActiveMembers());
            // What the ruler bought waits in the storage for the ruler's carriers.
            Assert.Equal(2, storage.GetInventory().GetResourceAmount(good));
            Assert.Equal(2, storage.GetInventory().GetAllowedResourceContentAmounts().Values.Sum());
            town.world.AssertNoExceptionsLogged();
        }
    }
}
