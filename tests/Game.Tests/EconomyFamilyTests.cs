/*
 * Tests how an organization's buy lists and delivery contracts change. Planned purchases reserve
 * goods off the buy lists, dropped plans free them, and donations shrink the lists. Goods the
 * ruler donates become a delivery contract, limited by what its storage has not already promised
 * to someone else. Each test builds an EconomyWorld and configures resource definitions where a
 * test needs them.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyFamilyTests
    {
        /// <summary>
        /// Wraps one resource and amount into the list shape the reserve and free methods take.
        /// </summary>
        static List<ResourceCostTuple> Goods(ResourceName name, int amount) => new List<ResourceCostTuple> { new ResourceCostTuple(name, amount) };

        [Fact]
        public void PlannedPurchasesTakeGoodsOffTheBuyListsUntilDroppedAndDonationsShrinkThem()
        {
            using var world = new EconomyWorld(w =>
            {
                // Marks tools as equipment and carrots as a vegetable food, so they land on the
                // commodity list and the food info rather than the materials list.
                w.definitions[ResourceName.Tool].resourceType = ResourceType.Equipment;
                w.definitions[ResourceName.Carrot].resourceType = ResourceType.Food;
                w.definitions[ResourceName.Carrot].cookingIngredient = CookingIngredient.Vegetable;
            });
            ActiveOrganization family = world.Family();
            // What the family's daily market update left it to buy.
            family.buyMaterialsList.Add(new ResourceCostTuple(ResourceName.Wood, 10));
            family.buyCommodityList.Add(new ResourceCostTuple(ResourceName.Tool, 3));
            ConditionedPurchaseFood food = family.buyFoodInfo;
            food.normalMeal = true;
            food.normalMostIngridient = CookingIngredient.Meat;
            // Both the wanted weight and the remaining weight are set, because reserving draws
            // down only the remaining one.
            food.normalNonMostIngredientWeight = food.normalNonMostIngredientWeightLeft = 10;
            food.normalAnyIngredientWeight = food.normalAnyIngredientWeightLeft = 20;

            family.ReserveFromPurchaseList(ResourceType.Material, Goods(ResourceName.Wood, 4));
            // Reserving 4 of the 10 wood leaves 6 on the list.
            Assert.Equal(6, family.buyMaterialsList[0].second);
            // 15 weight of vegetables: 10 of the weight wanted beside the most used ingredient, 5 of any.
            family.ReserveFromPurchaseList(ResourceType.Food, Goods(ResourceName.Carrot, 15));
            // After the 15 is reserved, the vegetable maximum reads 5 and the simplified total
            // reads 15; once it is freed they read 20 and 30. So the 15 was taken from both
            // figures.
            Assert.Equal(5, family.GetCookingPurchaseListMaximized()[CookingIngredient.Vegetable]);
            Assert.Equal(15, family.GetCookingPurchaseListSimplified()[CookingIngredient.Undefined]);

            // Freeing the same amounts restores the lists exactly, in either order across resource
            // types.
            family.FreeToPurchaseList(ResourceType.Food, Goods(ResourceName.Carrot, 15));
            family.FreeToPurchaseList(ResourceType.Material, Goods(ResourceName.Wood, 4));
            Assert.Equal(20, family.GetCookingPurchaseListMaximized()[CookingIngredient.Vegetable]);
            Assert.Equal(30, family.GetCookingPurchaseListSimplified()[CookingIngredient.Undefined]);
            Assert.Equal(10, family.buyMaterialsList[0].second);

            family.DeductResourcesFromPurchaseListByDonation(new List<ResourceCostTuple>
            {
                new ResourceCostTuple(ResourceName.Tool, 2), new ResourceCostTuple(ResourceName.Wood, 3)
            });
            // A donation of 2 tools and 3 wood lowers the buy lists from 3 to 1 and from 10 to 7.
            Assert.Equal(1, family.buyCommodityList[0].second);
            Assert.Equal(7, family.buyMaterialsList[0].second);
        }

        [Fact]
        public void TheRulerDonatesWhatTheWarehouseCanSpareAsADeliveryContract()
        {
            using var world = new EconomyWorld();
            ActiveOrganization ruler = world.Ruler();
            // A member is added so the family is not empty; an empty recipient gets no contract,
            // as the end of the test shows.
            ruler.worldOrganization.GetMembers().Add(new WorldNPC());
            var crate = new Crate();
            ruler.storageInventoryCollection.AddTargetable(crate);
            crate.inventory.AddResource(ResourceName.Wood, 50);
            crate.inventory.AddResource(ResourceName.Money, 30000);
            ActiveOrganization family = world.Family();
            family.worldOrganization.GetMembers().Add(new WorldNPC());
            ActiveOrganization collector = world.Family();
            collector.worldOrganization.GetMembers().Add(new WorldNPC());
            // The collection contract promises 20 of the ruler's wood to the collector.
            collector.CreateCollectionContract(ruler, new Dictionary<ResourceName, int> { { ResourceName.Wood, 20 } });

            // 20 of the 50 wood are already promised to the collector.
            Assert.Equal(30, ruler.DonateToOtherFamily(ResourceName.Wood, 40, family, true, true));
            // A gold coin is donated as money, and the call returns its value in copper.
            Assert.Equal(Utils.GetGoldAsCopper(1), ruler.DonateToOtherFamily(ResourceName.GoldCoins, 1, family, true, true));
            // Contracts are keyed by the recipient family.
            DeliveryContract contract = ruler.deliveryContracts[family];
            Assert.Equal(30, contract.deliveryResources[ResourceName.Wood]);
            Assert.Equal(Utils.GetGoldAsCopper(1), contract.deliveryResources[ResourceName.Money]);

            // A carrier takes part of it on the way; a dropped plan gives it back.
            ruler.ReserveFromDeliveryContract(family, Goods(ResourceName.Wood, 30));
            // Reserving all 30 removes the wood entry from the contract, rather than leaving it at
            // zero.
            Assert.False(contract.deliveryResources.ContainsKey(ResourceName.Wood));
            ruler.FreeFromDeliveryContract(family, new Dictionary<ResourceName, int> { { ResourceName.Wood, 30 } }, true);
            Assert.Equal(30, ruler.deliveryContracts[family].deliveryResources[ResourceName.Wood]);

            // Goods for a family that has nobody left go to the ruler, who keeps them.
            ActiveOrganization empty = world.Family();
            ruler.DonateToOtherFamily(ResourceName.Wood, 5, empty, true, true);
            // Goods meant for a family with no members are kept by the ruler, so no contract is
            // created.
            Assert.False(ruler.deliveryContracts.ContainsKey(empty));
        }
    }
}
