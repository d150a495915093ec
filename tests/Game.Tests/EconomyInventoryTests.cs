/*
 * Tests the player's warehouse view, which adds up the ruler's storage, and inventory reservations
 * through resource tickets. Reserving is all-or-nothing. A reserver counts its own reservation as
 * free, and spending or freeing removes the ticket from the economy's ticket database. Tickets can
 * be split and merged. Blocked amounts are kept from being put away but can still be spent.
 * Capacity limits, and the weight of equipment already in storage, also show through the warehouse
 * view.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyInventoryTests
    {
        /// <summary>
        /// Turns name and amount pairs into the list of cost tuples the inventory methods take.
        /// </summary>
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
            // The player's inventory view adds up the ruler's storage, so it sees the crate as
            // soon as the crate is registered.
            IInventoryView warehouse = world.player.playerInventory.GetInventory();

            Assert.True(crate.inventory.AddResources(Goods((ResourceName.Wood, 30), (ResourceName.Stone, 10))));
            Assert.Equal(30, warehouse.GetResourceAmount(ResourceName.Wood));
            Assert.Equal(40, warehouse.GetTotalResourceAmount());

            ResourceTicket ticket = crate.inventory.ReserveResources(Goods((ResourceName.Wood, 20)), buyer);
            // Of 30 wood with 20 reserved, others see 10 free while the buyer also counts its own
            // 20.
            Assert.Equal(10, warehouse.GetFreeResourceAmount(ResourceName.Wood));
            Assert.Equal(30, warehouse.GetFreeResourceAmount(ResourceName.Wood, buyer));
            // Eleven wood exceed the 10 free, so the whole request fails and the 5 stone are not
            // reserved either.
            Assert.Null(crate.inventory.ReserveResources(Goods((ResourceName.Stone, 5), (ResourceName.Wood, 11)), buyer));
            Assert.Equal(10, warehouse.GetFreeResourceAmount(ResourceName.Stone));

            // Spending consumes the reserved goods and also drops the ticket from the ticket
            // database.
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

        [Fact]
        public void TicketsAreSplitMergedAndFreedAndEachReserverCountsItsOwnReservationAsFree()
        {
            using var world = new EconomyWorld();
            ActiveOrganization family = world.Family();
            ActiveOrganization other = world.Family();
            var crate = new Crate();
            Inventory inventory = crate.inventory;
            ResourceTicketDB tickets = world.economy.resourceTicketDB;
            inventory.AddResources(Goods((ResourceName.Wood, 10), (ResourceName.Stone, 10)));

            ResourceTicket ticket = inventory.ReserveResources(Goods((ResourceName.Wood, 6), (ResourceName.Stone, 4)), family);
            // The family counts its own 6 reserved wood as free, seeing 10; the other family sees
            // 10 minus 6, which is 4.
            Assert.Equal(10, inventory.GetFreeResourceAmount(ResourceName.Wood, family));
            Assert.Equal(4, inventory.GetFreeResourceAmount(ResourceName.Wood, other));

            // Splitting moves 2 wood into a new ticket and leaves 4 on the original; nothing is
            // released, so 4 wood stay free.
            Assert.False(inventory.DivideTicket(ticket, new Dictionary<ResourceName, int> { { ResourceName.Wood, 2 } }, out ResourceTicket part));
            Assert.Equal(4, ticket.reservedResources[ResourceName.Wood]);
            Assert.Equal(2, part.reservedResources[ResourceName.Wood]);
            Assert.Equal(4, inventory.GetFreeResourceAmount(ResourceName.Wood));

            ResourceTicket otherTicket = inventory.ReserveResource(ResourceName.Wood, 1, other);
            // Tickets held by different reservers are not merged.
            Assert.Null(inventory.CombineTickets(ticket, otherTicket));
            ResourceTicket merged = inventory.CombineTickets(ticket, part);
            Assert.Equal(6, merged.reservedResources[ResourceName.Wood]);
            Assert.Equal(4, merged.reservedResources[ResourceName.Stone]);
            // A merge replaces both source tickets; neither ID remains in the database.
            Assert.False(tickets.ContainsKey(ticket.GetNumID()));
            Assert.False(tickets.ContainsKey(part.GetNumID()));

            inventory.FreeResources(merged);
            // Nine wood are free rather than 10, because the other family's 1 is still reserved.
            Assert.Equal(9, inventory.GetFreeResourceAmount(ResourceName.Wood));
            Assert.Equal(10, inventory.GetFreeResourceAmount(ResourceName.Stone));
            Assert.False(tickets.ContainsKey(merged.GetNumID()));

            // A carried purse is blocked: it is kept from being put away, not from being spent.
            Assert.True(inventory.BlockResources(ResourceName.Stone, 8));
            Assert.Equal(2, inventory.GetUnblockedResourceAmount(ResourceName.Stone));
            ResourceTicket spent = inventory.ReserveResource(ResourceName.Stone, 9, family);
            inventory.SpendResources(spent);
            // Of 10 stone, 8 are blocked and 2 unblocked. Spending 9 used the 2 unblocked and 7
            // blocked ones, leaving a single stone that is blocked.
            Assert.Equal(1, inventory.GetBlockedResourceAmount(ResourceName.Stone));
        }

        [Fact]
        public void ASwordAlreadyOnARackCountsInTheWarehouseWeightUntilTheRackLeaves()
        {
            using var world = new EconomyWorld(w =>
            {
                // Weapon racks are made able to hold equipment and given the capacity a sword
                // needs.
                w.inventories[InventoryType.WeaponRack].canHaveEquipment = true;
                w.inventories[InventoryType.WeaponRack].maxCapacity = 5000;
            });
            ActiveOrganization ruler = world.Ruler();
            var rack = new Crate(InventoryType.WeaponRack);
            // The sword is added while the rack is not yet part of the ruler's storage.
            Assert.True(rack.inventory.AddEquipment(EconomyManager.instance.CreateEquipment(ResourceName.Sword)));
            IInventoryView warehouse = world.player.playerInventory.GetInventory();

            ruler.storageInventoryCollection.AddTargetable(rack);
            Assert.True(rack.inventory.GetTotalWeight() > 0);
            // Registering the rack brings in the weight of what it already holds, so the warehouse
            // total matches the rack's.
            Assert.Equal(rack.inventory.GetTotalWeight(), warehouse.GetTotalWeight());

            ruler.storageInventoryCollection.RemoveTargetable(rack);
            // Removing the rack takes its weight back out of the warehouse total, down to zero.
            Assert.Equal(0, warehouse.GetTotalWeight());
        }
    }
}
