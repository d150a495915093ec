using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The accounting report of a standard new game, closed while its Products tab is shown.</summary>
    [Collection("Game singletons")]
    public class UIAccountingReportClosedTests
    {
        [Fact]
        public void ClosedOnItsProductsTabTheReportLetsTheFamilysGoodsChangeAndBeCounted()
        {
            using StartGame game = StartGame.NewGame(standard: true);
            game.Frames(1);
            StartGame.Click(Object.FindObjectOfType<UIIntroScreen>().confirmName);
            StartGame.Click(Object.FindObjectOfType<AccountingReportsButton>().button);
            var report = StartGame.Open<UIAccountingReport>();
            report.familyDropdown.value = 1;
            StartGame.Click(report.tabController.tabItems.Cast<UIAccountingReportTabItem>().Single(tab => tab.tabName == AccountingReportTabName.Products).button);
            StartGame.Click(report.closeButton);

            // The report is gone; the ruling family's members take goods and spend them, and their takes are counted.
            game.Frames(300);
            Assert.True(report == null);
            Assert.NotEmpty(PlayerManager.instance.GetActiveRulingOrganization().nonZoneGoalTransactedResources);
            game.AssertNoExceptionsLogged();
        }
    }
}
