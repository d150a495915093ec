using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The goals of the Housing chapter in a tutorial game of the program's scene, played through its
    /// Intro: a goal's how-to sequence glowing each step up to the tenure the goal asks for. The zones are placed
    /// as a build menu button places them (the menu's own steps wait for the buildables' unlock data).</summary>
    [Collection("Game singletons")]
    public class UITutorialGlowTests : IClassFixture<TutorialGame>
    {
        readonly TutorialGame tutorialGame;

        public UITutorialGlowTests(TutorialGame tutorialGame)
        {
            this.tutorialGame = tutorialGame;
            if (GameManager.instance.activeGoalGroup.chapterName == GoalGroupChapterName.Intro)
                PlayIntro(tutorialGame);
        }

        /// <summary>The Intro's goals done: the camera moved each way and zoomed both ways, the clock paused and sped
        /// up, the zones shown and hidden, the tutorial book opened.</summary>
        internal static void PlayIntro(TutorialGame tutorialGame)
        {
            MainInputActions input = PlayerManager.instance.mainInputActions;
            foreach (Vector2 direction in new[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right })
            {
                WorldMenuGame.Frame(() => input.Global.MoveCamera.Trigger(direction));
                WorldMenuGame.Frame(() => input.Global.MoveCamera.Trigger(Vector2.zero));
            }
            foreach (float zoom in new[] { 1f, -1f })
            {
                WorldMenuGame.Frame(() => input.Global.Zoom.Trigger(zoom));
                WorldMenuGame.Frame(() => input.Global.Zoom.Trigger(0f));
            }
            UIClock clock = Object.FindObjectOfType<UIClock>();
            StartGame.Click(clock.speedS);
            StartGame.Click(clock.speedII);
            Toggle zones = TutorialGame.Hud<Toggle>("zoneVisibleToggle");
            StartGame.Click(zones);
            tutorialGame.game.Frames(1);
            StartGame.Click(zones);
            tutorialGame.game.Frames(1);
            tutorialGame.Close(tutorialGame.OpenTutorial());
            StartGame.Click(clock.speedS);
            Assert.Equal(GoalGroupName.AssignHouseholds, GameManager.instance.activeGoalGroup.groupName);
        }

        internal static PlayerGoalsListItem[] Goals() => UIManager.instance.GetGoalsListTransform().GetComponentsInChildren<PlayerGoalsListItem>();

        internal static Vector3Int BuildZone(string zone)
        {
            Vector3Int corner = WorldMenuGame.FreeGround(3, 3, bare: false);
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/" + zone), corner, corner + new Vector3Int(2, 2, 0));
            return corner;
        }

        /// <summary>The sequence's active step, glowing on the given control.</summary>
        internal static void AssertGlows(GlowElementID step, Component control)
        {
            Assert.Equal(step, TutorialSequenceManager.instance.GetActiveGlowElement());
            Assert.True(control.GetComponents<UITutorialElementGlow>().Single(glow => glow.glowID == step).glowImage.gameObject.activeSelf, step.ToString());
        }

        /// <summary>A how-to of granting a zone followed as it glows: the zones shown, the zone's icon, the tenure
        /// button of its menu, the family list and in it the family items that glow (the given one of them
        /// clicked), the socage's slider and the seal. The families of the list and whether each glowed.</summary>
        (string family, bool glowing)[] GrantAsTheGlowsAsk(PlayerGoalsListItem goal, Vector3Int zone, int glowingItem)
        {
            // The zones that placing a zone shows, hidden.
            Toggle zones = TutorialGame.Hud<Toggle>("zoneVisibleToggle");
            if (zones.isOn)
                StartGame.Click(zones);
            StartGame.Click(goal.howToButton);
            AssertGlows(GlowElementID.ZoneVisibility, zones);
            StartGame.Click(zones);
            tutorialGame.game.Frames(1);
            AssertGlows(GlowElementID.ZoneHighlight, SocietyTestScene.Get<ZoneIconOverlay>(WorldManager.instance.mapData[zone.x, zone.y].zone, "zoneIconOverlay"));
            WorldMenuGame.ClickAt(zone);
            UIZoneContextMenu menu = WorldMenuGame.Menu<UIZoneContextMenu>();
            AssertGlows(GlowElementID.FeafButton, menu.zoneDetailButton);
            StartGame.Click(menu.zoneDetailButton);
            WorldMenuGame.Frame();
            UIZoneTenure tenure = StartGame.Open<UIZoneTenure>();
            AssertGlows(GlowElementID.FeafFamilyDropdown, tenure.familyDropdown);
            ExecuteEvents.Execute(tenure.familyDropdown.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            WorldMenuGame.Frame();
            Toggle[] items = UIMainMenuControlTests.Items(tenure.familyDropdown);
            var families = items.Select(item => (item.GetComponentInChildren<TMPro.TMP_Text>().text, item.GetComponent<UITutorialElementGlow>().glowImage.gameObject.activeSelf)).ToArray();
            ExecuteEvents.Execute(items.Where(item => item.GetComponent<UITutorialElementGlow>().glowImage.gameObject.activeSelf).ElementAt(glowingItem).gameObject,
                new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            AssertGlows(GlowElementID.FeafSocageSlider, tenure.socageSlider);
            tenure.socageSlider.value = tenure.socageSlider.maxValue;
            AssertGlows(GlowElementID.FeafConfirm, tenure.approveButton);
            StartGame.Click(tenure.approveButton);
            Assert.Equal(GlowSequenceID.Undefined, TutorialSequenceManager.instance.GetActiveGlowSequence());
            StartGame.Click(tenure.closeScrollButton);
            tutorialGame.FramesUntil(() => !UIManager.instance.HasUIDialogueQueuedOrOpened(), 300);
            return families;
        }

        [Fact]
        public void TheWorkingZonesHowToGlowsEachStepUpToTheFamilyOfTheProfessionThatItAsksFor()
        {
            // The households granted to three families as the household goal's how-to glows (any family), the manor placed.
            for (int household = 0; household < 3; household++)
            {
                PlayerGoalsListItem households = Goals().Single(goal => goal.label.text.Contains(LocalizationManager.GetDisplayNameAkuzativ(ZoneName.Household)));
                Assert.All(GrantAsTheGlowsAsk(households, BuildZone("Essentials/Household"), household), item => Assert.True(item.glowing));
            }
            BuildZone("Manor/Manor");
            Assert.Equal(GoalGroupName.AssignWorkingZones, GameManager.instance.activeGoalGroup.groupName);

            // The farmland's how-to glows the farmers' family alone in the list.
            PlayerGoalsListItem farmland = Goals().Single(goal => goal.label.text.Contains(LocalizationManager.GetDisplayNameAkuzativ(ZoneName.Farmland)));
            string[] farmers = NPCManager.instance.activeOrganizationDB.GetAllItems().Where(family => family.GetFamilyProfession() == NPCProfessionName.Farming)
                .Select(family => family.GetOrganizationName()).ToArray();
            var families = GrantAsTheGlowsAsk(farmland, BuildZone("Essentials/Farmland"), 0);
            Assert.Equal(families.Select(item => farmers.Contains(item.family)), families.Select(item => item.glowing));
            Assert.Contains(families, item => !item.glowing);
            Assert.True(farmland.completedImage.activeSelf);
            tutorialGame.game.AssertNoExceptionsLogged();
        }
    }

    /// <summary>The ticks of the Housing chapter's first goals, in a tutorial game played through its Intro.</summary>
    [Collection("Game singletons")]
    public class UITutorialGoalTickTests : IClassFixture<TutorialGame>
    {
        readonly TutorialGame tutorialGame;

        public UITutorialGoalTickTests(TutorialGame tutorialGame)
        {
            this.tutorialGame = tutorialGame;
            UITutorialGlowTests.PlayIntro(tutorialGame);
        }

        static PlayerGoalsListItem[] Goals() => UITutorialGlowTests.Goals();

        [Fact]
        public void ANewGoalShowsNoTickUntilItIsDone()
        {
            PlayerGoalsListItem manor = Goals().Single(goal => goal.label.text.Contains(LocalizationManager.GetDisplayNameAkuzativ(ZoneName.Manor)));
            Assert.All(Goals(), goal => Assert.False(goal.completedImage.activeSelf));
            UITutorialGlowTests.BuildZone("Manor/Manor");
            Assert.True(manor.completedImage.activeSelf);
            Assert.All(Goals().Where(goal => goal != manor), goal => Assert.False(goal.completedImage.activeSelf));
            tutorialGame.game.AssertNoExceptionsLogged();
        }
    }

    /// <summary>The first servant's and a sell goal's how-tos in the Housing chapter of a tutorial game, played up to them through the screens.</summary>
    [Collection("Game singletons")]
    public class UITutorialServantAndSellGlowTests : IClassFixture<TutorialGame>
    {
        readonly TutorialGame tutorialGame;

        public UITutorialServantAndSellGlowTests(TutorialGame tutorialGame) => this.tutorialGame = tutorialGame;

        static Zone Zone(string zone) => ProductionGame.Cell(UITutorialGlowTests.BuildZone(zone)).zone;

        [Fact]
        public void TheFirstServantsHowToGlowsAnActionThatCanBeTakenAndTheWoodsSaleHowToTheWoodOnTheTradeTab()
        {
            UITutorialGlowTests.PlayIntro(tutorialGame);
            UITutorialGlowTests.BuildZone("Manor/Manor");
            foreach (var (zone, profession) in new[] { ("Essentials/Household", NPCProfessionName.Farming), ("Essentials/Household", NPCProfessionName.Foraging), ("Essentials/Household", NPCProfessionName.Fishing),
                ("Essentials/Farmland", NPCProfessionName.Farming), ("Essentials/RoyalForest", NPCProfessionName.Foraging), ("Essentials/FishingPool", NPCProfessionName.Fishing) })
                ProductionGame.GiveZone(Zone(zone), ProductionGame.Family(profession));
            tutorialGame.FramesUntil(() => GameManager.instance.activeGoalGroupName == GoalGroupName.EnlistFirstServant, 3000);
            StartGame.Click(UITutorialGlowTests.Goals()[0].howToButton);
            StartGame.Click(Object.FindObjectOfType<NPCListButton>().GetComponentInChildren<Button>());
            UIPopulationBook book = StartGame.Open<UIPopulationBook>();
            tutorialGame.game.Frames(30);
            // The servant's how-to: the book opens on a family's head, and the action that it glows can be taken on them.
            UITutorialGlowTests.AssertGlows(GlowElementID.RulingActionEnlistServant, book.forceToServantButton);
            Assert.True(book.forceToServantButton.interactable);
            ActiveOrganization farmers = ProductionGame.Family(NPCProfessionName.Farming);
            book.familyList.GetActiveFamilyList().Single(item => item.FamilyListItemText.text == farmers.worldOrganization.GetOrganizationName()).button.onClick.Invoke();
            StartGame.Click(book.familytreeContent.GetComponentsInChildren<NPCTreeItem>().First(item => item.npc != null && item.npc != farmers.worldOrganization.GetHeadOfOrganization()
                && item.npc.activeNPC.NPCStateAllowsToJoinServantOrMilitary()).npcButton);
            StartGame.Click(book.forceToServantButton);
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
            StartGame.Click(book.closeButton);
            tutorialGame.FramesUntil(() => GameManager.instance.activeGoalGroupName == GoalGroupName.SetupWarehouse && !UIManager.instance.HasUIDialogueQueuedOrOpened(), 3000);

            // The wood's goal (after the storefront's): the finances book, its trade tab, and there the wood alone glows, no category.
            StartGame.Click(UITutorialGlowTests.Goals()[1].howToButton);
            StartGame.Click(SocietyTestScene.Get<Button>(Object.FindObjectOfType<FinancesBookButton>(), "financesBookButton"));
            UIFinancesBook finances = StartGame.Open<UIFinancesBook>();
            tutorialGame.FramesUntil(() => finances.bookopened, 600);
            StartGame.Click(finances.financeTabsController.tabItems.Cast<UIFinancesBookTabItem>().Single(item => item.tabName == FinancesTabName.Trade).button);
            tutorialGame.game.Frames(2);
            Assert.Equal(GlowElementID.WarehouseTradeItem, TutorialSequenceManager.instance.GetActiveGlowElement());
            UIWarehouseResourceCategoryOptionsItem[] categories = finances.GetComponentsInChildren<UIWarehouseResourceCategoryOptionsItem>();
            Assert.Equal(new[] { ResourceName.Wood }, categories.SelectMany(category => category.items).Where(item => item.tutorialGlow.glowImage.gameObject.activeSelf).Select(item => item.resource.resourceName));
            Assert.DoesNotContain(categories, category => category.categoryGlow.activeSelf);
            tutorialGame.game.AssertNoExceptionsLogged();
        }
    }
}
