using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyBuildServiceTests
    {
        [Fact]
        public void AFamilyHiresTheCarpentersAtTheirStallToBuildAWoodworkersTableInItsCottage()
        {
            using var town = new EconomyTown();
            ActiveOrganization clients = null, carpenters = null;
            town.NewGame(w =>
            {
                clients = town.Family(NPCProfessionName.Glassmaking, new Vector3Int(5, 12, 0));
                carpenters = town.Family(NPCProfessionName.Carpenting, new Vector3Int(12, 12, 0));
            });
            // A carpenter takes up to 5 orders.
            EconomyTown.MarketHours();
            town.world.game.gameSettings.buildServiceMaxCapPerMember = 5;
            town.world.game.gameSettings.buildServiceAllowedWorkloadRatio = 1f;
            EconomyTown.Resource(ResourceName.Wood).isMarketTradeable = true;
            // Woodwork is built by whoever keeps a carpentry: 50 for the work and 0.01 a second of it, the
            // materials at their price and a fifth more, and 5 for keeping them.
            town.world.game.activeGameModules |= GameModuleName.ConstructionTiers;
            ZoneAsset carpentry = WorldScene.Zone(ZoneName.Carpentry);
            carpentry.resourceProduction = new List<ZoneResourceProduction> { new ZoneResourceProduction { resourceAsset = EconomyTown.Resource(ResourceName.BasicRepairKit), minimumDemandPerPerson = new List<ResourceCostTupleSO>() } };
            var woodwork = ScriptableObject.CreateInstance<BuildableTierDefinition>();
            woodwork.buildableTierName = BuildableTierName.Woodworking;
            woodwork.builtByZone = carpentry;
            woodwork.serviceFixedFinishedBuildingPrice = 50;
            woodwork.serviceByBuildTimeSecondsPrice = 0.01f;
            woodwork.serviceFixedStoringAllResourcesPrice = 5;
            woodwork.serviceByPercentageOfResourceCostPrice = 0.2f;
            BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Woodworking] = woodwork;

            // The clients' cottage with their coins; the carpenters' workshop with wood to sell at their stall.
            Structure coins = town.Build(StructureName.Chest, new Vector3Int(3, 13, 0), InventoryType.Chest);
            EconomyTown.Grant(town.Zone(ZoneName.Cottage, new Vector3Int(1, 11, 0), new Vector3Int(5, 14, 0)), clients, ZoneTenure.TenureType.feefarm);
            Structure wood = town.Build(StructureName.Chest, new Vector3Int(12, 13, 0), InventoryType.Chest);
            EconomyTown.Grant(town.Place(carpentry, new Vector3Int(11, 12, 0), new Vector3Int(13, 14, 0)), carpenters, ZoneTenure.TenureType.feefarm);
            town.Build(StructureName.Storefront, new Vector3Int(8, 6, 0), InventoryType.Store);
            town.Zone(ZoneName.Marketplace, new Vector3Int(6, 4, 0), new Vector3Int(10, 8, 0));
            ((Inventory)coins.GetInventory()).AddResource(ResourceName.Money, 500);
            ((Inventory)wood.GetInventory()).AddResource(ResourceName.Wood, 20);

            // A table of the woodwork tier (an hour's work, one wood) planned in the cottage: the clients cannot build it.
            StructureAsset table = town.scene.Structure(StructureName.WoodenTable);
            table.buildableTier = woodwork;
            Assert.True(BlueprintManager.instance.TrySpawnBlueprints(table, new List<Vector3Int> { new Vector3Int(2, 12, 0) }));
            Blueprint blueprint = WorldManager.instance.mapData[2, 12].structureBlueprint;
            Assert.Equal(1, clients.nonBuildableUnrequestedBlueprints[BuildableTierName.Woodworking].GetTotalAmountOfBlueprints());

            // On the market day a client goes to the carpenters' open stall and orders the work.
            town.RunUntil(() => blueprint.ExternalBuildingActiveOrganization != null, 2500);
            Assert.Same(carpenters, blueprint.ExternalBuildingActiveOrganization);
            Assert.Equal(0, clients.nonBuildableUnrequestedBlueprints[BuildableTierName.Woodworking].GetTotalAmountOfBlueprints());
            Assert.Equal(1, clients.nonBuildableRequestedBlueprints[BuildableTierName.Woodworking].GetTotalAmountOfBlueprints());
            Assert.Equal(1, carpenters.buildableBlueprints[BuildableTierName.Woodworking].GetTotalAmountOfBlueprints());
            // The clients owe 50 + 36 for the work and 12 + 5 for the wood.
            Assert.Equal(103, clients.GetTotalServiceFeeDebt());
            town.world.AssertNoExceptionsLogged();
        }
    }
}
