using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The finances book's trade tab in a new game, opened from the HUD as a user clicks it.</summary>
    [Collection("Game singletons")]
    public class UITradeTabTests
    {
        /// <summary>Each item of the list is chosen when clicked, the one before it no longer is; the page shows the
        /// chosen item's action, and one click on Sell sets that item to sell on the local market.</summary>
        [Fact]
        public void EachItemClickedIsChosenWithItsActionAndOneClickOnSellSellsIt()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(SocietyTestScene.Get<Button>(Object.FindObjectOfType<FinancesBookButton>(), "financesBookButton"));
            UIFinancesBook book = StartGame.Open<UIFinancesBook>();
            game.Frames(30);
            StartGame.Click(book.financeTabsController.tabItems.Cast<UIFinancesBookTabItem>().Single(item => item.tabName == FinancesTabName.Trade).button);
            game.Frames(30);
            UIWarehouseSellTab tab = book.GetComponentInChildren<UIWarehouseSellTab>();
            var items = tab.GetComponentsInChildren<UIWarehouseResourceItemToggle>();
            Assert.Contains(items, item => item.resource != null);
            Assert.Contains(items, item => item.animal != null);
            foreach (UIWarehouseResourceItemToggle item in items.Append(items[0]))
            {
                StartGame.Click(item.toggle);
                Assert.Equal((item.resource, item.animal), (tab.activeResource, tab.activeAnimal));
                Assert.Equal(new[] { item }, items.Where(other => other.toggle.isOn));
            }

            MarketActionData Local(UIWarehouseResourceItemToggle item) => MarketManager.instance.warehouseResourceLocalMarketData[(int)item.resource.resourceName];
            UIWarehouseResourceItemToggle first = items[0], second = items[1];
            Assert.Equal(WarehouseMarketAction.Ignore, Local(first).marketAction);
            StartGame.Click(tab.sellMode);
            Assert.Equal(WarehouseMarketAction.Sell, Local(first).marketAction);
            // The next item still ignored shows so, and one click sets it to sell.
            StartGame.Click(second.toggle);
            Assert.Equal(new[] { false, false, true }, new[] { tab.buyMode, tab.sellMode, tab.ignoreMode }.Select(mode => mode.isOn));
            StartGame.Click(tab.sellMode);
            Assert.Equal(WarehouseMarketAction.Sell, Local(second).marketAction);
            Assert.Equal(new[] { false, true, false }, new[] { tab.buyMode, tab.sellMode, tab.ignoreMode }.Select(mode => mode.isOn));
            game.AssertNoExceptionsLogged();
        }
    }
}
