/*
 * Drives MarketManager by hand through an EconomyWorld: definitions are set first, goods go into a
 * crate a family owns, and NewDay stands in for the game's daily tick. Each test calls OpenMarket
 * before making families. It then alternates NewDay with market calls such as OnResourcesSold, and
 * reads a price only after a later NewDay, because what a day offers and sells shows up in the
 * next morning's price. Starting prices of 100 make changes of a few percent visible as whole
 * numbers. The last test round-trips the market's save data through binary serialization into a
 * second, fresh world.
 */
using System.Collections.Generic;
using OdinSerializer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which they must not, because every
    /// EconomyWorld sets the managers' static instances.
    /// </summary>
    [Collection("Game singletons")]
    public class EconomyMarketTests
    {
        /// <summary>Wood and stone cost 100; the year is expected to bring 1 a day and want half of it.</summary>
        static void TwoGoods(EconomyWorld world)
        {
            // Both goods get the same price and yearly estimate, so any later difference between
            // their prices comes only from what was offered and sold.
            foreach (ResourceName name in new[] { ResourceName.Wood, ResourceName.Stone })
            {
                world.definitions[name].startingPrice = 100;
                // One unit for each day of the year, as the summary says.
                world.definitions[name].estimatedProduceAmountPerYear = (int)WorldTime.daysInYear;
            }
        }

        [Fact]
        public void WhatAFamilyOffersAndSellsInADayMovesThePricesOfTheNextMorning()
        {
            // Disposing the world at the end of the method destroys every manager object it made.
            using var world = new EconomyWorld(TwoGoods);
            // The market is opened before the family exists and before any day passes, so starting
            // prices and day listeners are already in place.
            world.OpenMarket();
            ActiveOrganization seller = world.Family();
            var crate = new Crate();
            // Registering the crate with the family's storage makes its stock count as the
            // family's, so the market sees it as goods on offer.
            seller.storageInventoryCollection.AddTargetable(crate);
            crate.inventory.AddResource(ResourceName.Wood, 50);
            crate.inventory.AddResource(ResourceName.Stone, 50);

            // On day 1 the family offers its whole stock of 50, and with no sales behind it, wood
            // is still at its starting price of 100.
            world.NewDay(1);
            Assert.Equal(50, seller.remainingSellDict[ResourceName.Wood]);
            Assert.Equal(100, world.market.GetMarketPrice(ResourceName.Wood));

            // The clock is moved inside day 1 so that the sale's timestamp can be compared with a
            // known value.
            world.SetWorldTime(90000);
            world.market.OnResourcesSold(new Dictionary<ResourceName, int> { { ResourceName.Wood, 40 } }, seller, true);
            // 50 offered less 40 sold leaves 10 for the rest of the day.
            Assert.Equal(10, seller.remainingCurrentDaySellDict[ResourceName.Wood]);
            Assert.Equal(90000u, seller.GetLastSellTimestamp());

            // 40 of 50 wood sold raises wood from 100 to 110, and 0 of 50 stone sold lowers stone
            // to 95, a smaller step than the rise.
            world.NewDay(2);
            Assert.Equal(110, world.market.GetMarketPrice(ResourceName.Wood));
            Assert.Equal(95, world.market.GetMarketPrice(ResourceName.Stone));
        }

        /// <summary>Carrots grow in spring only: 10 a day are expected then, none in the rest of the year.</summary>
        static Crate SpringCropSoldByAFamily(EconomyWorld world, int carrots, out ActiveOrganization seller)
        {
            // The crop is tied to the carrot's primary recipe through BuildManager's library; its
            // spring-only planting is what makes the expected supply depend on the day of the
            // year.
            var recipe = ScriptableObject.CreateInstance<ProductionRecipe>();
            var crop = ScriptableObject.CreateInstance<CropAsset>();
            crop.plantableSeasons = SeasonName.Spring;
            BuildManager.instance.cropsByRecipieLibrary.Add(recipe, crop);
            world.definitions[ResourceName.Carrot].primaryProductionRecipe = recipe;
            world.definitions[ResourceName.Carrot].startingPrice = 100;
            // 150 carrots a year, all expected in spring.
            world.definitions[ResourceName.Carrot].estimatedProduceAmountPerYear = 150;
            // The market opens only after the carrot's definition is complete, so its starting
            // price and expectations are the ones set here.
            world.OpenMarket();
            seller = world.Family();
            var crate = new Crate();
            seller.storageInventoryCollection.AddTargetable(crate);
            crate.inventory.AddResource(ResourceName.Carrot, carrots);
            return crate;
        }

        [Fact]
        public void APriceFollowsTheExpectationsOfTheDayOfTheYear()
        {
            using var world = new EconomyWorld();
            // The crate holds 10 carrots, which are offered but not yet sold.
            SpringCropSoldByAFamily(world, 10, out ActiveOrganization seller);

            // Summer: what the family offers it sells at once.
            world.NewDay(20);
            world.market.OnResourcesSold(new Dictionary<ResourceName, int> { { ResourceName.Carrot, 10 } }, seller, true);
            world.NewDay(21);
            // A full sale on a day expected to bring no carrots lifts the price from 100 to 105.
            Assert.Equal(105, world.market.GetMarketPrice(ResourceName.Carrot));
        }

        [Fact]
        public void SupplyFallingBelowYesterdaysTakesOnlyTheShortfallOffTheExpectedSupply()
        {
            using var world = new EconomyWorld();
            Crate crate = SpringCropSoldByAFamily(world, 50, out ActiveOrganization seller);

            // In summer the family offers 50 carrots and sells none, then keeps only 5 to offer.
            world.NewDay(20);
            // Reserving 45 carrots and spending the reservation takes them out of the crate,
            // leaving 5 to offer on the next day.
            crate.inventory.SpendResources(crate.inventory.ReserveResource(ResourceName.Carrot, 45, seller));
            world.NewDay(21);
            // The offer falling from 50 to 5 with nothing sold still lowers the price to 95 on day
            // 21; on day 22 the price recovers only to 96.
            Assert.Equal(95, world.market.GetMarketPrice(ResourceName.Carrot));
            world.NewDay(22);
            // The 45 missing are spread over the days expected to bring more than is wanted.
            Assert.Equal(96, world.market.GetMarketPrice(ResourceName.Carrot));
        }

        [Fact]
        public void AFamilyPutsMoreOfWhatSellsWellOnOfferAndLessOfWhatDoesNot()
        {
            using var world = new EconomyWorld(TwoGoods);
            // Caps each family's daily offer of each good at 20, which is the wanted stock before
            // any sale.
            world.definitions[ResourceName.Wood].dailyBaseMaxSellAmountPerFamily = 20;
            world.definitions[ResourceName.Stone].dailyBaseMaxSellAmountPerFamily = 20;
            MarketData data = world.market.marketData;
            // Between 40% and 80% of the offer sold, the stock is left as it is; outside that band
            // it changes by 1% for each percentage point outside.
            data.familyDesiredSoldStockPercentage = new UnityEngine.Vector2(0.4f, 0.8f);
            data.familySellStockIncreaseRatePerPercentage = 0.01f;
            data.familySellStockDecreasesRatePerPercentage = 0.01f;
            world.OpenMarket();
            ActiveOrganization seller = world.Family();
            Assert.Equal(20, seller.GetWantedResourceStock(ResourceName.Wood));

            // 18 of the 20 offered is 90% sold.
            world.market.OnResourcesSold(new Dictionary<ResourceName, int> { { ResourceName.Wood, 18 } }, seller, true);
            world.NewDay(1);
            // 90% sold, 10 points above the band: +10%; nothing sold, 40 points below: -40%.
            Assert.Equal(22, seller.GetWantedResourceStock(ResourceName.Wood));
            Assert.Equal(12, seller.GetWantedResourceStock(ResourceName.Stone));

            world.NewDay(2);
            // Another day with no stone sold takes 40% off 12 again, which is 7.2, and the stock
            // is expected to be 7.
            Assert.Equal(7, seller.GetWantedResourceStock(ResourceName.Stone));
        }

        [Fact]
        public void PricesAndWarehouseSettingsComeBackFromASavedGame()
        {
            MarketManagerSaveData saved;
            using (var world = new EconomyWorld(TwoGoods))
            {
                // Meals get known starting prices so that their approximated prices can be checked
                // after loading.
                world.definitions[ResourceName.GoodMeal].startingPrice = 30;
                world.definitions[ResourceName.ExcellentMeal].startingPrice = 50;
                world.OpenMarket();
                ActiveOrganization seller = world.Family();
                var crate = new Crate();
                seller.storageInventoryCollection.AddTargetable(crate);
                crate.inventory.AddResource(ResourceName.Wood, 50);
                world.NewDay(1);
                world.market.OnResourcesSold(new Dictionary<ResourceName, int> { { ResourceName.Wood, 40 } }, seller, true);
                world.NewDay(2);
                // The warehouse settings are changed after the price has moved, so the save has to
                // carry both kinds of state.
                world.market.warehouseResourceLocalMarketData[(int)ResourceName.Wood].marketAction = WarehouseMarketAction.Sell;
                world.market.warehouseResourceLocalMarketData[(int)ResourceName.Wood].customPrice = 77;
                // The cast picks the save type, and the byte round trip means only what the
                // serializer keeps reaches the loaded world.
                byte[] bytes = SerializationUtility.SerializeValue((MarketManagerSaveData)world.market.Serialize(), DataFormat.Binary);
                saved = SerializationUtility.DeserializeValue<MarketManagerSaveData>(bytes, DataFormat.Binary);
            }

            // The loaded world is configured like the saved one, but its market is never opened,
            // so no new-game prices are set before the load.
            using var loaded = new EconomyWorld(TwoGoods);
            loaded.definitions[ResourceName.GoodMeal].startingPrice = 30;
            loaded.definitions[ResourceName.ExcellentMeal].startingPrice = 50;
            // The load consults the version LoadingManager reports, so it is set before
            // LoadSaveData is called.
            loaded.SaveOfThisVersion();
            System.Collections.IEnumerator load = loaded.market.LoadSaveData(saved);
            // Draining the coroutine runs the whole load at once, without any frames passing.
            while (load.MoveNext()) { }
            // 110 is the wood price the saved world reached on day 2 after 40 of 50 was sold.
            Assert.Equal(110, loaded.market.GetMarketPrice(ResourceName.Wood));
            Assert.Equal(WarehouseMarketAction.Sell, loaded.market.warehouseResourceLocalMarketData[(int)ResourceName.Wood].marketAction);
            Assert.Equal(77, loaded.market.warehouseResourceLocalMarketData[(int)ResourceName.Wood].customPrice);
            Assert.Equal(30, loaded.market.GetApproximatedGoodMealPrice());
            Assert.Equal(50, loaded.market.GetApproximatedExcellentMealPrice());
        }
    }
}
