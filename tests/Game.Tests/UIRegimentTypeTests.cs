using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The population book's new regiments, created one after another in a standard new game, each of the type clicked on.</summary>
    [Collection("Game singletons")]
    public class UIRegimentTypeTests
    {
        [Fact]
        public void RegimentsCreatedInARowAreEachOfTheTypeClickedOn()
        {
            using StartGame game = StartGame.NewGame(true);
            StartGame.Click(SocietyTestScene.Get<Button>(Object.FindObjectOfType<NPCListButton>(), "npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            StartGame.Click(book.familyTypeToggleGroup.demesneToggle.button);
            game.Frames(1);
            var types = book.regimentTogglesParent.GetComponentsInChildren<RegimentItemToggle>(true);
            // A type after the first (the one each creation begins on), the first, then that type again.
            foreach (RegimentItemToggle type in new[] { types[1], types[0], types[1] })
            {
                StartGame.Click(book.initiateRegimentCreationButton);
                StartGame.Click(type.toggle);
                Assert.Equal(new[] { type }, types.Where(other => other.toggle.isOn));
                StartGame.Click(book.confirmCreation);
                Assert.DoesNotContain(types, other => other.gameObject.activeInHierarchy);
                Assert.Equal(type.definition.workGroupName, book.selectedWorkGroup.GetWorkGroupName());
            }
            game.AssertNoExceptionsLogged();
        }
    }
}
