using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The books of the program's scene in a new game, opened by their HUD openers as a user clicks them: the
    /// population book and the dialogues it opens, the king's report, the finances book and a family's market
    /// presence.
    /// </summary>
    [Collection("Game singletons")]
    public class UIBookTests
    {
        [Fact]
        public void PopulationBookListsTheFamiliesAndTheirMembersAndRenamesAFamily()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Hud<NPCListButton>("npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            game.Frames(30);
            // The peasants' tab lists their families; the first is shown with its members in its tree.
            var families = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Peasant);
            Assert.NotEmpty(families);
            Assert.Equal(families.Select(family => family.GetOrganizationName()), book.familyList.GetActiveFamilyList().Select(item => item.FamilyListItemText.text));
            WorldOrganization shown = families[0];
            Assert.Equal(shown.GetOrganizationName(), book.familyName.text);
            Assert.Equal(shown.GetHeadOfOrganization().baseNPC.firstName, book.villagerName.text);
            Assert.Equal(shown.GetMembers().OrderBy(npc => npc.baseNPC.firstName),
                book.familytreeContent.GetComponentsInChildren<NPCTreeItem>().Select(item => item.npc).Where(npc => npc != null).OrderBy(npc => npc.baseNPC.firstName));
            StartGame.Click(book.changeFamilyNameButton);
            book.familyName.text = "Oakley";
            StartGame.Click(book.changeFamilyNameConfirm);
            Assert.Equal("Oakley", shown.GetOrganizationName());
            Assert.Equal("Oakley", book.familyList.GetActiveFamilyList()[0].FamilyListItemText.text);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void PopulationBookOpensThePersonsLineageTreeRelationshipsAndInventory()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Hud<NPCListButton>("npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            game.Frames(30);
            WorldNPC person = book.selectedNPC;
            StartGame.Click(book.NPCNameAndActions.GetComponentInChildren<Start.BookButtonCall>().button);
            Assert.Equal(person.baseNPC.GetFullNameWithTitle(), StartGame.Open<UINPCLineageTree>().NPCname.text);
            // The book keeps its relationships button hidden; its click still opens them.
            Assert.False(book.relationships.gameObject.activeSelf);
            book.relationships.onClick.Invoke();
            var relationships = StartGame.Open<UIRelationshipDetail>();
            Assert.Equal(person.baseNPC.GetFullName(), relationships.npcName.text);
            Assert.Equal(person.baseNPC.personalRelationships.GetDictionary().Count, relationships.relationshipsItemsParent.GetComponentsInChildren<UIRelationshipItemDetail>().Length);
            StartGame.Click(book.inventoryButton);
            Assert.EndsWith(person.GetInventoryOwnerName(), StartGame.Open<UIInventoryDetail>().storageNameText.text);
            StartGame.Click(book.familyInventoryButton);
            Assert.EndsWith(book.selectedWorldOrganization.activeOrganization.GetInventoryOwnerName(), StartGame.Open<UIInventoryDetail>().storageNameText.text);
            game.Frames(30);
            game.AssertNoExceptionsLogged();
        }

        /// <summary>The button of a HUD piece of the scene (its inspector field).</summary>
        static Button Hud<T>(string field) where T : Component
            => (Button)typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<T>());
    }
}
