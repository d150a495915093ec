/*
 * Checks the ruler's warehouse, whose MarketActionData, indexed by the resource's enum value, says
 * whether it sells or buys, how much, and at what price. The first test replays what a family's
 * purchase at the warehouse does after payment: the market's record of the sale, a ground contract
 * on the ruler's crate, and the buyer's record. It then checks stock, reservations and both
 * finance ledgers. The second test walks one MarketActionData through its modes and pricing types
 * against a crate holding 50 wood priced at 100.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyWarehouseTests
    {
        /// <summary>
        /// Wood at 100 makes discounted prices easy to check, for example a 10% discount gives 90.
        /// </summary>
        static void PricedWood(EconomyWorld world) => world.definitions[ResourceName.Wood].startingPrice = 100;

        [Fact]
        public void AFamilyBuysWhatTheWarehouseOffersAtTheWarehousePrice()
        {
            using var world = new EconomyWorld(PricedWood);
            world.OpenMarket();
            // The ruler is set as the ruling organization, and its crate becomes the warehouse
            // stock.
            ActiveOrganization ruler = world.Ruler();
            var crate = new Crate();
            ruler.storageInventoryCollection.AddTargetable(crate);
            crate.inventory.AddResource(ResourceName.Wood, 50);
            MarketActionData offer = world.market.warehouseResourceLocalMarketData[(int)ResourceName.Wood];
            offer.marketAction = WarehouseMarketAction.Sell;
            offer.sellMarketMode = WarehouseMarketMode.Specific;
            // The warehouse sells exactly 20 wood at 10% off the market price, which is 90 a unit.
            offer.specificAmountToSell = 20;
            offer.discount = 0.1f;
            ActiveOrganization buyer = world.Family();

            // What ACPurchaseResources does at the warehouse store once the buyer has paid.
            var bought = new Dictionary<ResourceName, int> { { ResourceName.Wood, 15 } };
            world.market.OnResourcesSoldThroughWarehouse(bought, ruler, false);
            // The contracts call gets its own copy of the purchase, so whatever it does with that
            // dictionary cannot change what OnResourcePurchased receives.
            ACPurchaseResources.CreateContractsThroughWarehouse(new Dictionary<ResourceName, int>(bought), buyer, EconomyWorld.Agent(), false, false);
            buyer.OnResourcePurchased(bought, true);

            // 20 offered less 15 bought leaves 5.
            Assert.Equal(5, world.market.GetLocalWarehouseSellAmount(ResourceName.Wood));
            // The contract reserves 15 of the 50 in the crate, so 35 remain free.
            Assert.Equal(35, world.player.playerInventory.GetInventory().GetFreeResourceAmount(ResourceName.Wood));
            // The buyer's contract is kept under the crate it collects from.
            GroundResourceContract contract = buyer.availableContracts[crate];
            Assert.Equal(15, contract.ticket.reservedResources[ResourceName.Wood]);
            // 15 units at 90 is 1350, booked as earned by the ruler and as spent by the buyer.
            Assert.Equal(15 * 90, ruler.GetCurrentSeasonFinanceData().moneyMadeOnResources[ResourceName.Wood]);
            Assert.Equal(15 * 90, buyer.GetCurrentSeasonFinanceData().moneySpentOnResources[ResourceName.Wood]);
        }

        [Fact]
        public void TheWarehouseModesSetHowMuchIsOfferedOrWantedAndThePricingSetsThePrice()
        {
            using var world = new EconomyWorld(PricedWood);
            world.market.marketData.caravanBuyPricePercentage = 0.5f;
            world.OpenMarket();
            ActiveOrganization ruler = world.Ruler();
            var crate = new Crate();
            ruler.storageInventoryCollection.AddTargetable(crate);
            crate.inventory.AddResource(ResourceName.Wood, 50);
            MarketActionData data = world.market.warehouseResourceLocalMarketData[(int)ResourceName.Wood];
            MarketManager market = world.market;

            // Before any action is chosen, the warehouse offers nothing.
            Assert.Equal(0, market.GetLocalWarehouseSellAmount(ResourceName.Wood));
            data.marketAction = WarehouseMarketAction.Sell;
            // Sell with its default mode sets no limit, shown as int.MaxValue.
            Assert.Equal(int.MaxValue, market.GetLocalWarehouseSellAmount(ResourceName.Wood));
            data.sellMarketMode = WarehouseMarketMode.Limited;
            data.sellUntilStockLimit = 20;
            // Limited keeps 20 of the 50 held and offers the other 30.
            Assert.Equal(30, market.GetLocalWarehouseSellAmount(ResourceName.Wood));
            data.sellUntilStockLimit = 60;
            // A limit of 60 is above the 50 held, so nothing is offered, and the amount never goes
            // negative.
            Assert.Equal(0, market.GetLocalWarehouseSellAmount(ResourceName.Wood));
            data.sellMarketMode = WarehouseMarketMode.Specific;
            data.sellUntilStockLimit = 0;
            data.specificAmountToSell = 4;
            // Removing 6 sold units from an offer of 4 leaves 0, not −2.
            market.RemoveSoldResourceFromWarehouse(ResourceName.Wood, 6, false);
            Assert.Equal(0, market.GetLocalWarehouseSellAmount(ResourceName.Wood));
            // While the warehouse sells, it wants to buy nothing.
            Assert.Equal(0, market.GetLocalWarehouseBuyAmount(ResourceName.Wood));

            data.marketAction = WarehouseMarketAction.Buy;
            data.buyMarketMode = WarehouseMarketMode.Limited;
            data.buyUntilStockLimit = 80;
            // Buying until there are 80 while 50 are held wants 30.
            Assert.Equal(30, market.GetLocalWarehouseBuyAmount(ResourceName.Wood));
            // While the warehouse buys, it offers nothing.
            Assert.Equal(0, market.GetLocalWarehouseSellAmount(ResourceName.Wood));

            data.discount = 0.25f;
            // A 25% discount on 100 gives 75.
            Assert.Equal(75, market.GetLocalWarehousePrice(ResourceName.Wood));
            data.pricingType = WarehousePricingType.CaravanThresholdPrice;
            // 38 matches half the base price, 50, with the 25% discount still applied, 37.5,
            // rounded.
            Assert.Equal(38, market.GetLocalWarehousePrice(ResourceName.Wood));
            data.pricingType = WarehousePricingType.Custom;
            data.customPrice = 42;
            Assert.Equal(42, market.GetLocalWarehousePrice(ResourceName.Wood));
            data.pricingType = WarehousePricingType.Free;
            // Free gives the wood away whatever its discount or custom price.
            Assert.Equal(0, market.GetLocalWarehousePrice(ResourceName.Wood));
        }
    }
}
