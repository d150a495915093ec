/*
 * Drives the population book UI in a shared world to create a second Soldiers regiment, then
 * promotes one guard from each of two guard groups to general through the promote dialogue. The
 * first promotion must see both regiments in the dropdown, and the second must list only the
 * regiment still without a general, so the order of the two promotions matters. Exceptions are
 * checked only from the log length taken at construction.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The promote general dialogue with two regiments: a general for each.</summary>
    [Collection("Game singletons")]
    public class MilitaryTwoGeneralsTests : IClassFixture<StandardWorldMenuGame>
    {
        /// <summary>
        /// Shared by every test in the class through the xUnit class fixture, so state left by one
        /// test is seen by the next.
        /// </summary>
        readonly WorldMenuGame world;
        readonly int logFrom;

        public MilitaryTwoGeneralsTests(StandardWorldMenuGame world)
        {
            this.world = world;
            // Records where the log ends now, so the final check looks only at messages logged
            // during this test.
            logFrom = world.game.Log.Length;
        }

        [Fact]
        public void ASecondRegimentIsOfferedInThePromoteDialogueAndGetsItsOwnGeneral()
        {
            // The population book on the demesne, a second regiment of soldiers created beside the first.
            StartGame.Click(SocietyTestScene.Get<Button>(Object.FindObjectOfType<NPCListButton>(), "npcListButton"));
            UIPopulationBook book = StartGame.Open<UIPopulationBook>();
            StartGame.Click(book.familyTypeToggleGroup.demesneToggle.button);
            StartGame.Click(book.initiateRegimentCreationButton);
            book.regimentNameInputField.text = "Iron Pikes";
            StartGame.Click(book.regimentTogglesParent.GetComponentsInChildren<RegimentItemToggle>().Single(type => type.definition.workGroupName == WorkGroupName.Soldiers).toggle);
            StartGame.Click(book.confirmCreation);
            var regiments = PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.Soldiers];
            // The demesne starts with one Soldiers regiment; confirming the creation adds the
            // second.
            Assert.Equal(2, regiments.Count);

            // A guard promoted from the book, to the regiment the dialogue offers first.
            UIPromoteImportantPersonDialogue Promote(WorkGroupName guards)
            {
                // Picks the family list entry of the given guard work group; Single fails the test
                // if there is none or more than one.
                StartGame.Click(book.familyList.GetActiveFamilyList().Single(group => group.activeWorkGroup?.GetWorkGroupName() == guards).button);
                // Takes the first tree item that has an NPC, skipping items with none.
                StartGame.Click(book.GetComponentsInChildren<NPCTreeItem>().First(item => item.npc != null).npcButton);
                StartGame.Click(book.promoteToGeneral);
                return StartGame.Open<UIPromoteImportantPersonDialogue>();
            }
            UIPromoteImportantPersonDialogue promote = Promote(WorkGroupName.DayGuard);
            Assert.Equal(2, promote.dropdown.options.Count);
            StartGame.Click(promote.okButton);
            WorkGroup first = regiments.Single(regiment => regiment.HasImportantPerson(ImportantPersonType.General));
            WorkGroup second = regiments.Single(regiment => regiment != first);

            // Again: only the regiment without a general is listed, and its general is made.
            promote = Promote(WorkGroupName.NightGuard);
            Assert.Equal(new[] { second.GetDisplayName() }, promote.dropdown.options.Select(option => option.text));
            StartGame.Click(promote.okButton);
            Assert.All(regiments, regiment => Assert.True(regiment.HasImportantPerson(ImportantPersonType.General)));
            Assert.NotSame(first.GetWorldImportantPerson(ImportantPersonType.General), second.GetWorldImportantPerson(ImportantPersonType.General));
            StartGame.Click(book.closeButton);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }
    }
}
