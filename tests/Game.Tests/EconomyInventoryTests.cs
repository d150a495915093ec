using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyInventoryTests
    {
        static List<ResourceCostTuple> Goods(params (ResourceName, int)[] goods)
        {
            var list = new List<ResourceCostTuple>();
            foreach (var (name, amount) in goods)
                list.Add(new ResourceCostTuple(name, amount));
            return list;
        }

        [Fact]
        public void GoodsStoredByTheRulerAreCountedInTheWarehouseAndCanBeReservedAndTaken()
        {
            using var world = new EconomyWorld();
            ActiveOrganization ruler = world.Ruler();
            ActiveOrganization buyer = world.Family();
            var crate = new Crate();
            ruler.storageInventoryCollection.AddTargetable(crate);
            IInventoryView warehouse = world.player.playerInventory.GetInventory();

            Assert.True(crate.inventory.AddResources(Goods((ResourceName.Wood, 30), (ResourceName.Stone, 10))));
            Assert.Equal(30, warehouse.GetResourceAmount(ResourceName.Wood));
            Assert.Equal(40, warehouse.GetTotalResourceAmount());

            ResourceTicket ticket = crate.inventory.ReserveResources(Goods((ResourceName.Wood, 20)), buyer);
            Assert.Equal(10, warehouse.GetFreeResourceAmount(ResourceName.Wood));
            Assert.Equal(30, warehouse.GetFreeResourceAmount(ResourceName.Wood, buyer));
            Assert.Null(crate.inventory.ReserveResources(Goods((ResourceName.Stone, 5), (ResourceName.Wood, 11)), buyer));
            Assert.Equal(10, warehouse.GetFreeResourceAmount(ResourceName.Stone));

            crate.inventory.SpendResources(ticket);
            Assert.Equal(10, warehouse.GetResourceAmount(ResourceName.Wood));
            Assert.Equal(10, warehouse.GetFreeResourceAmount(ResourceName.Wood));
            Assert.False(world.economy.resourceTicketDB.ContainsKey(ticket.GetNumID()));

            // 20 of 100 are held: 81 more do not fit at all, as much as fits is taken.
            Assert.False(crate.inventory.AddResource(ResourceName.Stone, 81));
            List<ResourceCostTuple> left = crate.inventory.AddResourcesToMax(Goods((ResourceName.Stone, 81)));
            Assert.Equal(1, Assert.Single(left).second);
            Assert.Equal(100, warehouse.GetTotalWeight());
        }
    }
}
