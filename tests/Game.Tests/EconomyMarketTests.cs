using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyMarketTests
    {
        /// <summary>Wood and stone cost 100; the year is expected to bring 1 a day and want half of it.</summary>
        static void TwoGoods(EconomyWorld world)
        {
            foreach (ResourceName name in new[] { ResourceName.Wood, ResourceName.Stone })
            {
                world.definitions[name].startingPrice = 100;
                world.definitions[name].estimatedProduceAmountPerYear = (int)WorldTime.daysInYear;
            }
        }

        [Fact]
        public void WhatAFamilyOffersAndSellsInADayMovesThePricesOfTheNextMorning()
        {
            using var world = new EconomyWorld(TwoGoods);
            world.OpenMarket();
            ActiveOrganization seller = world.Family();
            var crate = new Crate();
            seller.storageInventoryCollection.AddTargetable(crate);
            crate.inventory.AddResource(ResourceName.Wood, 50);
            crate.inventory.AddResource(ResourceName.Stone, 50);

            world.game.onEarlyDayTick.Invoke(1, 1);
            Assert.Equal(50, seller.remainingSellDict[ResourceName.Wood]);
            Assert.Equal(100, world.market.GetMarketPrice(ResourceName.Wood));

            world.market.OnResourcesSold(new Dictionary<ResourceName, int> { { ResourceName.Wood, 40 } }, seller, true);
            Assert.Equal(10, seller.remainingSellDict[ResourceName.Wood]);

            world.game.onEarlyDayTick.Invoke(2, 1);
            Assert.Equal(110, world.market.GetMarketPrice(ResourceName.Wood));
            Assert.Equal(95, world.market.GetMarketPrice(ResourceName.Stone));
        }
    }
}
