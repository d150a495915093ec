using System.Linq;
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
        public void PopulationBookListsTheFamiliesAndTheirMembersRenamesAFamilyAndSaysWhenAKindHasNone()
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
            // A new settlement has no artisans: their tab says so, with no one to show.
            Assert.Empty(NPCManager.instance.worldOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Artisan));
            StartGame.Click(book.familyTypeToggleGroup.artisanFamiliesToggle.button);
            Assert.Empty(book.familyList.GetActiveFamilyList());
            Assert.Equal(LocalizationManager.GetUIText("NoArtisanFamiliesLabel"), book.leftPageErrorText.text);
            Assert.True(book.leftPageErrorText.gameObject.activeSelf);
            Assert.False(book.rightPageStandardContent.activeSelf);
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
            StartGame.Click(book.NPCNameAndActions.GetComponentInChildren<Start.InspectorCall>().button);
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

        [Fact]
        public void PopulationBookFamilyTreeSelectsTheClickedPartnerInTheirOwnFamily()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Hud<NPCListButton>("npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            game.Frames(30);
            WorldNPC partner = book.selectedNPC.GetPartner();
            Assert.NotNull(partner);
            // The family tree page shows the partner; a click on them goes through lineage selection, which selects
            // them in their family's list, not the tree's slot.
            StartGame.Click(book.familyTreeSubType.button);
            game.Frames(5);
            Assert.Same(partner, book.familyTreePartner.npc);
            StartGame.Click(book.familyTreePartner.npcButton);
            game.Frames(5);
            Assert.Same(partner, book.selectedNPC);
            Assert.NotSame(book.familyTreePartner, book.selectedTreeItem);
            Assert.Contains(book.selectedTreeItem, book.familytreeContent.GetComponentsInChildren<NPCTreeItem>());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void PopulationBookPromotionConfirmedIsNotAlsoCancelled()
        {
            using StartGame game = StartGame.NewGame(standard: true);
            // In the tutorial's promotion steps a cancel points back at the promote button; a confirm must not.
            TutorialSequenceManager tutorial = TutorialSequenceManager.instance;
            tutorial.StartSequence(new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.PromoteGeneral));
            StartGame.Click(Hud<NPCListButton>("npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            StartGame.Click(book.familyTypeToggleGroup.demesneToggle.button);
            StartGame.Click(book.familyList.GetActiveFamilyList().Single(group => group.activeWorkGroup?.GetWorkGroupName() == WorkGroupName.DayGuard).button);
            NPCTreeItem item = book.GetComponentsInChildren<NPCTreeItem>().First(person => person.npc != null);
            WorldNPC guard = item.npc;
            StartGame.Click(item.npcButton);
            StartGame.Click(book.promoteToGeneral);
            UIPromoteImportantPersonDialogue promote = StartGame.Open<UIPromoteImportantPersonDialogue>();
            Assert.True(tutorial.IsGlowElementActive(GlowElementID.SelectGeneralRegimentDropdown));
            StartGame.Click(promote.okButton);
            Assert.True(guard.baseNPC.IsImportantPerson());
            Assert.False(tutorial.IsGlowElementActive(GlowElementID.RulingActionPromoteGeneral));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void KingsReportSaysWhenTheKingHasAskedNothingAndShowsTheYearsTaxQuests()
        {
            using StartGame game = StartGame.NewGame(standard: true);
            Toggle toggle = Object.FindObjectOfType<KingsTaxesToggle>().toggle;
            // Before the first autumn the king has asked nothing, and his report says so.
            StartGame.Click(toggle);
            var report = StartGame.Open<UIKingsReportScreen>();
            Assert.Equal(LocalizationManager.GetUIText("UI_king_speech_report_noReport"), report.speechBubble.text.text);
            Assert.True(report.questManager.noQuestsAvailable.gameObject.activeSelf);
            StartGame.Click(report.closeButton);
            Assert.False(toggle.isOn);
            // At noon of autumn's first day the king asks the year's taxes, with quests for the royal family.
            uint time = GameManager.instance.GetWorldTime();
            uint autumn = time - WorldTime.GetSecondsOfYear(time) + (uint)WorldTime.GetSeasonIndexFromName(SeasonName.Autumn) * WorldTime.daysInSeason * (uint)WorldTime.SecondsPerDay;
            GameManager.instance.SetWorldTime(autumn + 12 * 3600 - 1);
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedI);
            for (int i = 0; i < 600 && RoyaltyManager.instance.GetCurrentYearKingTaxData() == null; i++)
                game.Frames(1);
            Assert.NotNull(RoyaltyManager.instance.GetCurrentYearKingTaxData());
            var quests = RoyaltyManager.instance.royalFamily.availableQuests.Select(quest => quest.questType).OfType<QuestTypeDelivery>().ToList();
            Assert.NotEmpty(quests);
            // The king's report opens on the toggle with the year's goals; closed, the toggle opens it again.
            Assert.True(toggle.isOn);
            game.Frames(30);
            StartGame.Click(StartGame.Open<UIKingsReportScreen>().closeButton);
            game.Frames(30);
            StartGame.Click(toggle);
            report = StartGame.Open<UIKingsReportScreen>();
            Assert.Equal(quests.Count, report.questManager.GetComponentsInChildren<QuestDeliveryItem>().Length);
            Assert.False(report.questManager.noQuestsAvailable.gameObject.activeSelf);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void FinancesBookShowsTheRulingFamilysMoneyBesideTheChosenFamilysAndSaysWhenThatOwnsNothing()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Hud<FinancesBookButton>("financesBookButton"));
            var tab = StartGame.Open<UIFinancesBook>().GetComponentInChildren<UIWarehouseGenericTab>(true);
            game.Frames(60);
            // It opens on giving: the ruling family's money in coins on the left page...
            Assert.Equal(FinancesTabName.Donate, tab.activeTab);
            MoneyDistribution money = Utils.GetMoneyDistribution(PlayerManager.instance.rulingActiveOrganization.inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money));
            Assert.True(money.gold + money.silver + money.copper > 0);
            var coins = tab.categoryItemsPlayer[ResourceType.Money].GetCategoryResourceItems();
            Assert.Equal(new[] { money.gold, money.silver, money.copper }, new[] { ResourceName.GoldCoins, ResourceName.SilverCoins, ResourceName.CopperCoins }.Select(coin => coins[coin].resAmount));
            Assert.True(tab.leftPageContentParentTransform.gameObject.activeSelf);
            // ... and on the right what the first peasant family owns: a new family has neither money nor goods, and the page says so.
            WorldOrganization family = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Peasant)[0];
            Assert.Same(family, tab.selectedWorldOrganization);
            Assert.Equal(0, family.activeOrganization.inanimateWithStoreInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money));
            Assert.Equal(0, tab.categoryItemsOrganization[ResourceType.Money].GetTotalMoneyAmount());
            Assert.True(tab.rightPageContentError.gameObject.activeSelf);
            Assert.False(tab.rightPageContentParentTransform.gameObject.activeSelf);
            game.AssertNoExceptionsLogged();
        }

        /// <summary>Nothing in the game opens a family's market presence: it opens as the UI manager opens any dialogue.</summary>
        [Fact]
        public void FamilyMarketPresenceShowsTheFamilyAndSaysWhenItTradesNothing()
        {
            using StartGame game = StartGame.NewGame();
            ActiveOrganization family = NPCManager.instance.worldOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Peasant)[0].activeOrganization;
            var presence = (UIFamilyMarketList)UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyMarketPresence);
            presence.Init(family);
            presence.Open();
            game.Frames(30);
            Assert.Same(presence, StartGame.Open<UIFamilyMarketList>());
            Assert.EndsWith(family.GetOrganizationName(), presence.familyNameLabel.text);
            Assert.True(presence.lookingToBuyLabel.activeSelf);
            Assert.False(presence.rulingFamilyLabel.activeSelf);
            // A new family neither buys nor sells yet.
            Assert.Empty(family.GetCompletePurchaseList());
            Assert.True(presence.noPurchaseLabel.activeSelf);
            Assert.False(presence.buyList.gameObject.activeSelf);
            Assert.True(presence.noSellLabel.activeSelf);
            StartGame.Click(presence.closeButton);
            game.Frames(30);
            Assert.False(presence);
            game.AssertNoExceptionsLogged();
        }

        /// <summary>The button of a HUD piece of the scene (its inspector field).</summary>
        static Button Hud<T>(string field) where T : Component
            => SocietyTestScene.Get<Button>(Object.FindObjectOfType<T>(), field);
    }
}
