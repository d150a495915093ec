using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyRoyaltyTests
    {
        /// <summary>
        /// The parts of the king's yearly tax that run without the king's report (the autumn hour tick that asks and
        /// judges opens it, and the test scene has no such screen): the request and the deliveries.
        /// </summary>
        [Fact]
        public void TheKingAsksAYearsValueByTheSettlementsPeopleAtLeastItsFloorAndCountsDeliveriesAtTheirBaseValue()
        {
            using var town = new EconomyTown();
            town.NewGame(w => town.Family(NPCProfessionName.Glassmaking, new Vector3Int(8, 8, 0)));
            town.world.game.activeGameModules |= GameModuleName.RoyaltyResources;
            RoyaltyManager royalty = RoyaltyManager.instance;
            RoyaltyData data = royalty.royaltyData;
            data.valuePerPerDayCitizen = 2;
            data.minMaxValuePopulationCountMultiplier = Vector2.one;
            uint year = WorldTime.GetWorldYearNumber(town.world.game.GetWorldTime());
            int people = NPCManager.instance.GetTotalSettlementPopulation();
            Assert.True(people > 0);

            // A settlement smaller than the floor is asked as if it had the floor's people.
            data.minPopulationLimit = people + 10;
            royalty.GenerateNewTaxData();
            Assert.Equal((int)(2 * WorldTime.daysInYear * (people + 10)), royalty.GetCurrentYearKingTaxData().resourceValueRequested);
            data.minPopulationLimit = 1;
            royalty.GenerateNewTaxData();
            KingsYearlyTaxData tax = royalty.GetCurrentYearKingTaxData();
            Assert.Equal((int)(2 * WorldTime.daysInYear * people), tax.resourceValueRequested);
            Assert.Equal(year + 1, tax.year);
            Assert.Equal(2, royalty.GetAllRoyalTaxData().Count);

            // Each delivery adds its goods and their base value (10 a piece).
            tax.ReceiveResources(new Dictionary<ResourceName, int> { { ResourceName.Glass, 3 } });
            tax.ReceiveResources(new Dictionary<ResourceName, int> { { ResourceName.Glass, 2 }, { ResourceName.Wood, 1 } });
            Assert.Equal(5, tax.receivedResources[ResourceName.Glass]);
            Assert.Equal(60, tax.resourceValueDelivered);
            town.world.AssertNoExceptionsLogged();
        }
    }
}
