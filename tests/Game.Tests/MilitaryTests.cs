using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class MilitaryTests
    {
        /// <summary>A new game with a farming family of two; the demesne's soldiers take military members.</summary>
        static ActiveOrganization Town(AIWorld world)
        {
            world.OpenWorkGroup(WorkGroupName.Soldiers, WorkGroupCategory.Military);
            return SocietyTown.NewGameWithFamily(world, 1);
        }

        [Fact]
        public void AnEnlistedVillagerLeavesHisFamilyForTheDemesnesSoldiers()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = Town(world);
            ActiveNPC recruit = family.GetActiveMembers()[0];
            MilitaryManager.instance.JoinMilitary(recruit);

            Assert.Same(PlayerManager.instance.GetActiveRulingOrganization(), recruit.GetActiveOrganization());
            Assert.Equal(WorkGroupCategory.Military, recruit.baseNPC.GetWorkGroupCategory());
            Assert.DoesNotContain(recruit, family.GetActiveMembers());
            Assert.Equal(WorkGroupName.Soldiers, recruit.GetAssignedWorkGroupName());
            Assert.Contains(recruit, recruit.GetAssignedWorkGroup().GetActiveMembers());
            world.AssertNoExceptionsLogged();
        }
    }
}
