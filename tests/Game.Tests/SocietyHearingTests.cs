using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyHearingTests
    {
        /// <summary>
        /// A new game whose next day is a hearing day, with a couple of a family that has gone hungry, the lord's stock of
        /// meals and the encounter in which a hungry family asks for five meals a head (it always comes up).
        /// </summary>
        static (ActiveNPC[] couple, PublicHearingManager hearings) HungryFamilyBeforeAHearing(AIWorld world)
        {
            ActiveOrganization family = SocietyTown.NewGameWithFamily(world, 1);
            PublicHearingManager hearings = PublicHearingManager.instance;
            PublicHearingData data = hearings.publicHearingData;
            data.publicHearingDayOneIndex = (int)WorldTime.GetDayOfSeasonIndex(world.game.GetWorldTime()) + 1;
            data.publicHearingDayTwoIndex = data.publicHearingDayOneIndex + 7;
            data.delayedEncounterExpirationDays = 2;
            data.minMaxPublicHearingEncounters = new Vector2Int(1, 2);
            var hungry = ScriptableObject.CreateInstance<HungryPeopleEncounter>();
            hungry.encounterName = PublicHearingEncounterName.HungryPeople;
            hungry.encounterType = PublicHearingEncounterType.Personal;
            hungry.requestProbability = 1f;
            hungry.organizationToDemesneRelationshipBonusAndPenalty = 0.1f;
            SocietyTestScene.Get<Dictionary<PublicHearingEncounterType, List<PublicHearingEncounterDefinition>>>(hearings, "possiblePublicHearingEncounters")[PublicHearingEncounterType.Personal].Add(hungry);
            hearings.publicHearingEncounterDict[hungry.encounterName] = hungry;
            ActiveNPC[] couple = family.GetActiveMembers().ToArray();
            couple[0].AIAgent.needs[Needs.AgentNeedName.Eat].SetNeedDeprevation(0.5f);
            world.economy.DropTrashpile(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.NormalMeal, 30) }, null, new Vector3Int(14, 14, 0), PlayerManager.instance.GetActiveRulingOrganization(), false);
            return (couple, hearings);
        }

        static PublicHearingEncounter Encounter(PublicHearingManager hearings, ActiveNPC presenter) =>
            SocietyTestScene.Get<Dictionary<ActiveNPC, PublicHearingEncounter>>(hearings, "unresolvedEncounters")[presenter];

        [Fact]
        public void OnAHearingDayAHungryFamilyAsksForMealsAndTheLordsGiftIsSentToThem()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (couple, hearings) = HungryFamilyBeforeAHearing(world);
            ActiveOrganization family = couple[0].GetActiveOrganization(), lord = PlayerManager.instance.GetActiveRulingOrganization();
            float relationship = family.worldOrganization.organizationRelationships[lord.worldOrganization].GetRelationshipValue();
            Assert.False(hearings.RemainingEncountersExist());

            // On the morning of the hearing one of them is chosen to bring the family's request.
            SocietyTown.RunThroughMorning(world);
            Assert.True(hearings.IsPublicHearingDay());
            ActiveNPC presenter = Assert.Single(couple, hearings.HasUnresolvedEncounter);
            Assert.True(hearings.HaveOrHadEncounterForPublicHearing(presenter));

            // Presented, it asks five meals for each of the two; the lord grants it from his stock.
            PublicHearingEncounter encounter = Encounter(hearings, presenter);
            // Answering a request unpauses the game through the clock and gives the controls back.
            world.MakeClock();
            SocietyTown.Controls();
            encounter.GenerateContextData(presenter);
            Assert.Equal(new[] { (ResourceName.NormalMeal, 10) }, encounter.publicHearingEncounterContextData.transaction.Select(t => (t.first, t.second)));
            Assert.True(encounter.publicHearingEncounterDefinition.CanResolveEncounter(presenter, family, encounter.publicHearingEncounterContextData));
            hearings.ResolveEncounter(presenter, encounter);

            Assert.False(hearings.RemainingEncountersExist());
            Assert.Equal(10, lord.deliveryContracts[family].deliveryResources[ResourceName.NormalMeal]);
            Assert.Equal(relationship + 0.1f, family.worldOrganization.organizationRelationships[lord.worldOrganization].GetRelationshipValue(), 3);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void ARequestNoLongerValidIsDroppedWhenPresentedAndOneRefusedCostsTheLordsStanding()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            var (couple, hearings) = HungryFamilyBeforeAHearing(world);
            ActiveOrganization family = couple[0].GetActiveOrganization();
            WorldOrganization lord = PlayerManager.instance.GetWorldRulingOrganization();
            float relationship = family.worldOrganization.organizationRelationships[lord].GetRelationshipValue();
            world.MakeClock();
            SocietyTown.Controls();

            // A hungry family fed before its turn no longer asks: the request is dropped without effect.
            SocietyTown.RunThroughMorning(world);
            ActiveNPC presenter = couple.Single(hearings.HasUnresolvedEncounter);
            couple[0].AIAgent.needs[Needs.AgentNeedName.Eat].SetNeedDeprevation(0f);
            Assert.False(hearings.ValidateCanPresentIssue(presenter));
            Assert.False(hearings.RemainingEncountersExist());
            Assert.Equal(relationship, family.worldOrganization.organizationRelationships[lord].GetRelationshipValue(), 3);

            // Hungry again at the next hearing and refused, the family thinks less of its lord.
            couple[0].AIAgent.needs[Needs.AgentNeedName.Eat].SetNeedDeprevation(0.5f);
            hearings.publicHearingData.publicHearingDayTwoIndex = hearings.publicHearingData.publicHearingDayOneIndex + 1;
            SocietyTown.RunThroughMorning(world);
            presenter = couple.Single(hearings.HasUnresolvedEncounter);
            Assert.True(hearings.ValidateCanPresentIssue(presenter));
            PublicHearingEncounter encounter = Encounter(hearings, presenter);
            encounter.GenerateContextData(presenter);
            hearings.NeglectEncounter(presenter, encounter);
            Assert.Equal(relationship - 0.1f, family.worldOrganization.organizationRelationships[lord].GetRelationshipValue(), 3);
            Assert.False(hearings.RemainingEncountersExist());
            world.AssertNoExceptionsLogged();
        }
    }
}
