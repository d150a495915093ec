/*
 * Drives a running game scene through its UI to check the tutorial book's chapters and pages, the
 * king's speech bubble key hints, guided glow sequences, and several scene effects. TutorialGame
 * is an xUnit class fixture. Its field initializer starts a new game after picking the second main
 * font in the main-menu settings, and its constructor confirms the intro name, so each test begins
 * at the first goal. Each test class gets one fixture and shares that one game across all its
 * tests, so every test must leave the HUD usable for the next: tutorial closed, dialogues gone,
 * clock restored. The "Game singletons" collection keeps these classes from running in parallel
 * with others in that collection. Waits are bounded frame loops that end by asserting their
 * condition.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A tutorial game, the second main font chosen on the main menu's settings screen before it
    /// starts, its letter confirmed: the first goal (moving the camera) in play.</summary>
    public sealed class TutorialGame : IDisposable
    {
        /// <summary>
        /// Runs before the constructor body. The inMainMenu callback sets the main font dropdown to
        /// index 1 before leaving the settings, which is why the font test later expects
        /// mainFontOptions[1].
        /// </summary>
        internal readonly StartGame game = StartGame.NewGame(inMainMenu: game =>
        {
            StartGame.Click(StartGame.MenuButtons.settingsButton);
            UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
            settings.fontMainDropdown.value = 1;
            StartGame.Click(settings.goBackButton);
        });

        public TutorialGame()
        {
            // Screen.width / 2 is integer division, so an odd width rounds down: 1921 gives 960.
            PlayerManager.instance.mainInputActions.Global.MousePosition.Trigger(new Vector2(Screen.width / 2, Screen.height / 2));
            game.Frames(1);
            // The intro screen is looked up after one frame. The two frames after confirming let
            // the first goal come into play.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIIntroScreen>().confirmName);
            game.Frames(2);
        }

        public void Dispose() => game.Dispose();

        /// <summary>
        /// Reads the member of UIManager.instance with the given name through SocietyTestScene.Get,
        /// typed as T.
        /// </summary>
        public static T Hud<T>(string field) => SocietyTestScene.Get<T>(UIManager.instance, field);

        /// <summary>
        /// Checks done before every frame and steps at most `most` frames, then asserts. With done
        /// already true, no frame runs. With most 300 and done turning true after 5 frames, exactly
        /// 5 run.
        /// </summary>
        public void FramesUntil(Func<bool> done, int most)
        {
            for (int i = 0; i < most && !done(); i++)
                game.Frames(1);
            Assert.True(done());
        }

        /// <summary>The help toggle clicked, once it can be: the tutorial book, open.</summary>
        public UITutorialScreen OpenTutorial()
        {
            Toggle help = Hud<HelpMenuToggle>("helpMenuToggle").toggle;
            // The help toggle is not always interactable, for instance right after the book
            // closes, so this waits up to 300 frames.
            FramesUntil(() => help.interactable, 300);
            StartGame.Click(help);
            return Opened();
        }

        /// <summary>The tutorial book that opens, once it has opened.</summary>
        public UITutorialScreen Opened()
        {
            // Used both after the help toggle and after buttons elsewhere that open the book. It
            // waits for the book's opening animation to end so that later clicks land on a settled
            // book.
            UITutorialScreen tutorial = StartGame.Open<UITutorialScreen>();
            FramesUntil(() => !tutorial.UIBookScreenScript.IsAnimating(), 300);
            return tutorial;
        }

        /// <summary>The tutorial closed, once the HUD's buttons can be used again.</summary>
        public void Close(UITutorialScreen tutorial)
        {
            StartGame.Click(tutorial.closeUIButton);
            // Waits for both the screen to go inactive and the help toggle to become usable again,
            // so the next test sharing this game can call OpenTutorial at once.
            FramesUntil(() => !tutorial.gameObject.activeSelf && Hud<HelpMenuToggle>("helpMenuToggle").toggle.interactable, 300);
        }

        /// <summary>The chapter's tab clicked: its first page shown.</summary>
        public static Transform Chapter(UITutorialScreen tutorial, TutorialChapters chapter)
        {
            // Single throws unless exactly one tab has this chapter. The returned transform is the
            // chapter whose child pages are switched active one at a time.
            UITutorialChapterButton tab = tutorial.chapterButtonsParent.GetComponentsInChildren<UITutorialChapterButton>().Single(button => button.chapterName == chapter);
            StartGame.Click(tab.chapterToggle);
            return tab.chapterScript.transform;
        }

        /// <summary>
        /// Single throws unless exactly one child page is active, so this also checks that only one
        /// page is shown.
        /// </summary>
        public static Transform ShownPage(Transform chapter) => chapter.Cast<Transform>().Single(page => page.gameObject.activeSelf);
    }

    /// <summary>The tutorial's pages and the ruler's key hints, and the scene's effects (night, clouds, click
    /// sounds, fonts, the status monitor), in a tutorial game of the program's scene.</summary>
    [Collection("Game singletons")]
    public class UITutorialEffectsTests : IClassFixture<TutorialGame>
    {
        /// <summary>
        /// The class fixture shared by every test of this class; game is cached from it.
        /// </summary>
        readonly TutorialGame tutorialGame;
        readonly StartGame game;

        public UITutorialEffectsTests(TutorialGame tutorialGame)
        {
            this.tutorialGame = tutorialGame;
            game = tutorialGame.game;
        }

        [Fact]
        public void TheSpeechBubbleShowsTheKeysOfTheFirstGoalAndGreysADirectionOnceTheCameraMovesThatWay()
        {
            KingSpeechBubble bubble = TutorialGame.Hud<KingSpeechBubble>("kingSpeechBubble");
            // Page 1 of the bubble holds the camera-moving hint, and Single requires exactly one
            // controls display on it.
            UITutorialControlsDisplay moveCamera = bubble.kingspeechPages[1].GetComponentsInChildren<UITutorialControlsDisplay>().Single();
            // The labels are compared in the order up, left, down, right, matching the default W A
            // S D.
            Assert.Equal(new[] { "W", "A", "S", "D" }, new[] { moveCamera.upKeyLabel.text, moveCamera.leftKeyLabel.text, moveCamera.downKeyLabel.text, moveCamera.rightKeyLabel.text });
            InputAction move = PlayerManager.instance.mainInputActions.Global.MoveCamera;
            // One frame with the camera moved right, then one with the input released. Only the
            // right arrow should switch to disableSprite.
            WorldMenuGame.Frame(() => move.Trigger(new Vector2(1, 0)));
            WorldMenuGame.Frame(() => move.Trigger(Vector2.zero));
            Assert.Same(moveCamera.disableSprite, moveCamera.rightImage.sprite);
            Assert.NotSame(moveCamera.disableSprite, moveCamera.upImage.sprite);
            // Each test ends by requiring that the game logged no exception.
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheControlsChapterListsEachActionsKeyAsRebound()
        {
            // Speed I rebound to 9 on the key bindings screen of the pause menu's settings.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<MainMenuToggle>().menuButton);
            game.Frames(1);
            StartGame.Click(StartGame.MenuButtons.settingsButton);
            UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
            StartGame.Click(settings.rebindKeysButton);
            UIMainMenuKeybinding keyBindings = StartGame.Open<UIMainMenuKeybinding>();
            InputAction speedI = PlayerManager.instance.mainInputActions.Global.SpeedI;
            StartGame.Click(keyBindings.GetComponentsInChildren<UIMainMenuRebindActionItem>().First(item => item.GetAction() == speedI).GetComponentInChildren<Button>());
            game.Frames(1);
            // Completes the rebinding with the keyboard's 9 key.
            InputActionRebindingExtensions.RebindingOperation.current.SelectControl("<Keyboard>/9");
            // Back out of key bindings and settings, then continue, so the game is running again
            // before the tutorial opens.
            StartGame.Click(keyBindings.goBackButton);
            StartGame.Click(settings.goBackButton);
            StartGame.Click(StartGame.MenuButtons.continueButton);
            game.Frames(1);

            // The time controls' page: a row per action, with its key.
            UITutorialScreen tutorial = tutorialGame.OpenTutorial();
            Transform controls = TutorialGame.Chapter(tutorial, TutorialChapters.Controls);
            // The enum value is the page's index, so clicking next that many times from the
            // chapter's first page lands on the time controls.
            for (int page = 0; page < (int)ControlsListPage.TimeControls; page++)
                StartGame.Click(tutorial.nextSlideButton);
            game.Frames(1);
            UITutorialControlsDisplay[] rows = TutorialGame.ShownPage(controls).GetComponentsInChildren<UITutorialControlsDisplay>();
            // Rows are expected in the order Speed I, Speed II, Speed III, Pause, named as
            // LocalizationManager names the Basic control type.
            Assert.Equal(new[] { "Speed I", "Speed II", "Speed III", "Pause" }.Select(action => LocalizationManager.GetInputActionName(PlayerManager.instance.mainInputActions.FindAction(action), ControlTypeName.Basic)),
                rows.Select(row => row.actionNameLabel.text));
            Assert.Equal(new[] { "9", "2", "3", "Space" }, rows.Select(row => row.singleKeyLabel.text));
            tutorialGame.Close(tutorial);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AChaptersLastPageLinksToTheNextChapter()
        {
            UITutorialScreen tutorial = tutorialGame.OpenTutorial();
            Transform families = TutorialGame.Chapter(tutorial, TutorialChapters.Families);
            // One next click reaches the Families chapter's last page, which carries the link
            // button.
            StartGame.Click(tutorial.nextSlideButton);
            StartGame.Click(TutorialGame.ShownPage(families).GetComponentInChildren<UISetChapterButton>().button);
            Transform zones = tutorial.chapterButtonsParent.GetComponentsInChildren<UITutorialChapterButton>().Single(button => button.chapterName == TutorialChapters.Zones).chapterScript.transform;
            Assert.False(families.gameObject.activeSelf);
            // The link hides Families and shows Zones from its first page, sibling index 0.
            Assert.Equal(0, TutorialGame.ShownPage(zones).GetSiblingIndex());
            tutorialGame.Close(tutorial);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void APopulationBooksTutorialButtonOpensThePeopleChapter()
        {
            // The population book is opened from the HUD's NPC list button, and two frames pass
            // before its tutorial button is clicked.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<NPCListButton>().GetComponentInChildren<Button>());
            UIPopulationBook book = StartGame.Open<UIPopulationBook>();
            game.Frames(2);
            StartGame.Click(book.GetComponentInChildren<UIOpenTutorialChapterButton>().button);
            UITutorialScreen tutorial = tutorialGame.Opened();
            UITutorialChapterButton people = tutorial.chapterButtonsParent.GetComponentsInChildren<UITutorialChapterButton>().Single(button => button.chapterName == TutorialChapters.People);
            Assert.True(people.chapterScript.gameObject.activeSelf);
            // GetComponentsInChildren skips inactive objects by default, so this asserts that
            // People is the only chapter shown.
            Assert.Single(tutorial.GetComponentsInChildren<UITutorialChapter>());
            StartGame.Click(tutorial.closeUIButton);
            // The tutorial is closed first and the book second. Waiting until UIManager reports no
            // dialogue queued or open leaves the HUD free for the next test.
            tutorialGame.FramesUntil(() => !tutorial.gameObject.activeSelf, 300);
            StartGame.Click(book.closeButton);
            tutorialGame.FramesUntil(() => !UIManager.instance.HasUIDialogueQueuedOrOpened(), 300);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheResourcesAndHealthPagesListTheirItems()
        {
            UITutorialScreen tutorial = tutorialGame.OpenTutorial();
            Transform resources = TutorialGame.Chapter(tutorial, TutorialChapters.Resources);
            // Page 2: food and drink, the pies as one.
            StartGame.Click(tutorial.nextSlideButton);
            // Two next clicks move from page 0 to page 2.
            StartGame.Click(tutorial.nextSlideButton);
            string pies = LocalizationManager.GetUIText("UI_Tutorial_VariousPies");
            var foods = TutorialGame.ShownPage(resources).GetComponentsInChildren<UIIconWithLabelItem>();
            Assert.Contains(foods, item => item.resource == ResourceName.NormalMeal && item.resourceLabel.text == LocalizationManager.GetDisplayName(ResourceName.NormalMeal));
            // The various pies appear as one item under a single shared label rather than one item
            // per pie.
            Assert.Single(foods, item => item.resourceLabel.text == pies);
            // Every other item's resource type must share a flag with Food or Drink. A type
            // carrying only Drink gives a nonzero AND and passes.
            Assert.All(foods.Where(item => item.resourceLabel.text != pies), item => Assert.NotEqual((ResourceType)0, EconomyManager.instance.GetResourceType(item.resource) & (ResourceType.Food | ResourceType.Drink)));

            Transform people = TutorialGame.Chapter(tutorial, TutorialChapters.People);
            // Switching to People shows its first page, and one next click shows page 1 with the
            // health lists.
            StartGame.Click(tutorial.nextSlideButton);
            UIHealthConditionList[] health = TutorialGame.ShownPage(people).GetComponentsInChildren<UIHealthConditionList>();
            // Picks the single list filtered to the given condition type and returns its items'
            // labels.
            string[] Labels(Debuffs.HealthConditionType type) => health.Single(list => list.healthTypeFilter == type).GetComponentsInChildren<UIIconWithLabelItem>().Select(item => item.resourceLabel.text).ToArray();
            Assert.Contains(LocalizationManager.GetDisplayName(Debuffs.AgentHealthConditionDebuffType.Flu), Labels(Debuffs.HealthConditionType.Sickness));
            Assert.Contains(LocalizationManager.GetDisplayName(Debuffs.AgentHealthConditionDebuffType.Cut), Labels(Debuffs.HealthConditionType.Injury));
            tutorialGame.Close(tutorial);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheNightTintsTheLightAndTheDayDoesNot()
        {
            // A new game starts before dawn.
            Color.RGBToHSV(GameManager.instance.nightShader.GetComponent<UnityEngine.Rendering.Universal.Light2D>().color, out _, out float nightSaturation, out float nightValue);
            Assert.True(WorldTime.GetNightProgress(GameManager.instance.GetWorldTime()) > 0);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedIV);
            tutorialGame.FramesUntil(() => WorldTime.GetNightProgress(GameManager.instance.GetWorldTime()) == 0, 600);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedI);
            game.Frames(1);
            Color.RGBToHSV(GameManager.instance.nightShader.GetComponent<UnityEngine.Rendering.Universal.Light2D>().color, out _, out float daySaturation, out float dayValue);
            // Night must be more saturated and darker than day. The message carries all four
            // values for a failing run.
            Assert.True(nightSaturation > daySaturation && nightValue < dayValue, $"night {nightSaturation} {nightValue}, day {daySaturation} {dayValue}");
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheCloudsCoverTheMapAndMoveAsTimePasses()
        {
            Clouds clouds = WorldManager.instance.clouds;
            // The clouds' rect must match the world size, compared as a Vector2.
            Assert.Equal((Vector2)WorldManager.instance.GetWorldSize(), clouds.rectTransform.sizeDelta);
            int cloudTime = Shader.PropertyToID("_CloudTime");
            float before = clouds.cloudsMaterial.GetFloat(cloudTime);
            uint start = GameManager.instance.GetWorldTime();
            // Waits for more than 600 world-time units past start, bounded at 600 frames, then
            // expects the shader's _CloudTime to have grown.
            tutorialGame.FramesUntil(() => GameManager.instance.GetWorldTime() > start + 600, 600);
            Assert.True(clouds.cloudsMaterial.GetFloat(cloudTime) > before);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AButtonClickPlaysTheClickSoundUnlessTheSoundEffectsAreMuted()
        {
            // Only audio sources routed to the mixer group named GlobalSFX count as sound-effect
            // channels.
            AudioSource[] channels = SoundManager.instance.GetComponentsInChildren<AudioSource>().Where(channel => channel.outputAudioMixerGroup.name == "GlobalSFX").ToArray();
            // A channel counts as clicking when it is playing a clip named after
            // SFXName.UI_ButtonClick.
            bool Clicking() => channels.Any(channel => channel.isPlaying && channel.clip.name == nameof(SFXName.UI_ButtonClick));
            // True only when the exposed AllSFXControlVolume parameter can be read and equals -80.
            bool Muted() => SoundManager.instance.audioMixer.GetFloat("AllSFXControlVolume", out float volume) && volume == -80f;
            Button clearNotifications = UnityEngine.Object.FindObjectOfType<ClearAllNotificationsButton>().button;
            void Click()
            {
                // Waits for any earlier click sound to stop, so a click heard after the press
                // comes from this press.
                tutorialGame.FramesUntil(() => !Clicking(), 300);
                StartGame.Click(clearNotifications);
                Assert.True(Clicking());
            }
            // Goes through the pause menu's settings to flip the sound-effects toggle, then
            // returns to the game.
            void ToggleSoundEffects()
            {
                StartGame.Click(UnityEngine.Object.FindObjectOfType<MainMenuToggle>().menuButton);
                game.Frames(1);
                StartGame.Click(StartGame.MenuButtons.settingsButton);
                UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
                StartGame.Click(settings.sfxToggle);
                StartGame.Click(settings.goBackButton);
                StartGame.Click(StartGame.MenuButtons.continueButton);
                game.Frames(1);
            }
            Click();
            Assert.False(Muted());
            // Muted in the settings, the click plays into the muted sound effects.
            ToggleSoundEffects();
            // The click still plays on its source while muted, so Clicking holds and only the
            // mixer volume shows the mute.
            Click();
            Assert.True(Muted());
            // Toggling again unmutes, leaving the shared game as it was.
            ToggleSoundEffects();
            Assert.False(Muted());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheHudsTextsAreInTheMainFontChosenInTheSettings()
        {
            // Index 1 matches the dropdown value set in the fixture's main menu.
            FontOption chosen = FontManger.instance.mainFontOptions[1];
            Assert.Same(chosen, FontManger.instance.GetMainFontOption());
            // Collects the text of every active TextFontController under the HUD. NotEmpty guards
            // against a vacuous All.
            TMPro.TMP_Text[] texts = UIManager.instance.GetComponentsInChildren<TextFontController>().Select(text => text.GetComponent<TMPro.TMP_Text>()).ToArray();
            Assert.NotEmpty(texts);
            Assert.All(texts, text => Assert.Same(chosen.fontAsset, text.font));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheStatusMonitorCountsTheVillagersWhoAreStarving()
        {
            Debuffs.DebuffDefinition starving = Debuffs.DebuffManager.instance.debuffFactory.GetAgentDebuffDefinition(Debuffs.AgentDebuffType.Starving);
            // The counter display for the Starving definition, found by that definition.
            UIDebuffCounterDiplay counter = UIManager.instance.debuffCounterDisplays[starving];
            // A hidden counter counts as zero; a shown one's text is parsed as an integer.
            int Count() => counter.gameObject.activeSelf ? int.Parse(counter.counter.text) : 0;
            int before = Count();
            WorldNPC[] villagers = PlayerManager.instance.GetActiveRulingOrganization().GetActiveMembers().Select(npc => npc.worldNPC)
                .Where(npc => !npc.debuffModule.HasDebuff(Debuffs.AgentDebuffType.Starving)).Take(2).ToArray();
            Assert.Equal(2, villagers.Length);
            // speedS pauses the clock, as in the guidance test, while the debuffs are added and
            // removed.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            foreach (WorldNPC villager in villagers)
                villager.debuffModule.AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.Starving));
            game.Frames(1);
            // Both added debuffs are counted after a frame: with before at 0, the counter reads 2.
            Assert.Equal(before + 2, Count());
            Assert.True(counter.gameObject.activeInHierarchy);
            // Removing one starving debuff brings the count to before + 1 after a frame.
            villagers[0].debuffModule.RemovePresistentDebuff(Debuffs.AgentDebuffType.Starving);
            game.Frames(1);
            Assert.Equal(before + 1, Count());
            villagers[1].debuffModule.RemovePresistentDebuff(Debuffs.AgentDebuffType.Starving);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedI);
            game.AssertNoExceptionsLogged();
        }
    }

    /// <summary>A guided sequence of the tutorial's goals, asked for again and cancelled, in a tutorial game of the
    /// program's scene played through its first goals; a sequence that steps into a dropdown's list.</summary>
    [Collection("Game singletons")]
    public class UITutorialGuidanceTests : IClassFixture<TutorialGame>
    {
        /// <summary>
        /// The class fixture this class shares. It is a separate game from the effects tests' one.
        /// </summary>
        readonly TutorialGame tutorialGame;

        public UITutorialGuidanceTests(TutorialGame tutorialGame) => this.tutorialGame = tutorialGame;

        [Fact]
        public void AGuidedSequenceAskedAgainGlowsAgainAndItsCancelButtonEndsIt()
        {
            StartGame game = tutorialGame.game;
            // The first goals played: the camera moved each way and zoomed both ways, the clock paused and sped
            // up, the zones shown and hidden, the tutorial book opened.
            MainInputActions input = PlayerManager.instance.mainInputActions;
            // Each direction is held for one frame and then released, so every direction registers
            // as its own move.
            foreach (Vector2 direction in new[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right })
            {
                WorldMenuGame.Frame(() => input.Global.MoveCamera.Trigger(direction));
                WorldMenuGame.Frame(() => input.Global.MoveCamera.Trigger(Vector2.zero));
            }
            foreach (float zoom in new[] { 1f, -1f })
            {
                // Zooms in, then out, each followed by a release frame.
                WorldMenuGame.Frame(() => input.Global.Zoom.Trigger(zoom));
                WorldMenuGame.Frame(() => input.Global.Zoom.Trigger(0f));
            }
            UIClock clock = UnityEngine.Object.FindObjectOfType<UIClock>();
            // speedS pauses the clock, then speedII speeds it up.
            StartGame.Click(clock.speedS);
            StartGame.Click(clock.speedII);
            Toggle zones = TutorialGame.Hud<Toggle>("zoneVisibleToggle");
            // The zones are shown and then hidden, one frame each, ending hidden as they started.
            StartGame.Click(zones);
            game.Frames(1);
            StartGame.Click(zones);
            game.Frames(1);
            tutorialGame.Close(tutorialGame.OpenTutorial());

            // A goal of building a zone shows its how-to button: the zones' category of the build menu glows.
            PlayerGoalsListItem goal = UIManager.instance.GetGoalsListTransform().GetComponentsInChildren<PlayerGoalsListItem>().First(item => item.howToButton.gameObject.activeSelf);
            StartGame.Click(goal.howToButton);
            // The build menu toggle named Zones, and the glow component on it that the BuildZone
            // sequence lights.
            UITutorialElementGlow category = UIManager.instance.GetMenuPanel().GetComponentsInChildren<BuildMenuToggle>().Single(toggle => toggle.name == "Zones").GetComponent<UITutorialElementGlow>();
            Assert.Equal(GlowSequenceID.BuildZone, TutorialSequenceManager.instance.GetActiveGlowSequence());
            Assert.True(category.glowImage.gameObject.activeSelf);
            // Sixty frames pass before asking again, so the second ask meets a glow that is
            // already running.
            game.Frames(60);
            // Asked again, the glow pops up large and shrinks back.
            StartGame.Click(goal.howToButton);
            game.Frames(1);
            // One frame after the second ask, the glow's scale exceeds 5, because it pops up large
            // before shrinking.
            Assert.True(category.glowImage.transform.localScale.x > 5);
            Assert.True(category.glowImage.gameObject.activeSelf);

            // The HUD's cancel button ends the sequence: no active glow sequence and the glow
            // hidden.
            StartGame.Click(UIManager.instance.cancelGuidingSequenceButton);
            Assert.Equal(GlowSequenceID.Undefined, TutorialSequenceManager.instance.GetActiveGlowSequence());
            Assert.False(category.glowImage.gameObject.activeSelf);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ADropdownsListGlowsAtTheItemThatTheSequenceAsksFor()
        {
            StartGame game = tutorialGame.game;
            // A household's tenure scroll, opened from its menu, with another tenure than socage chosen.
            Vector3Int corner = WorldMenuGame.FreeGround(3, 3, bare: false);
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/Essentials/Household"), corner, corner + new Vector3Int(2, 2, 0));
            WorldMenuGame.ClickAt(corner);
            // The zone's context menu leads to its detail, which opens the tenure scroll one frame
            // later.
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().zoneDetailButton);
            WorldMenuGame.Frame();
            UIZoneTenure tenure = StartGame.Open<UIZoneTenure>();
            TMPro.TMP_Dropdown types = tenure.tenureTypeDropdown;
            StartGame.Click(types);
            // Opens the tenure list and picks item 1, so a tenure other than socage is chosen.
            StartGame.Click(UIMainMenuControlTests.Items(types)[1]);

            // The zones hidden, the housing goals' sequence of granting a household asked for (as a goal's how-to button
            // asks): the open scroll points it at the tenure's list, and in the list opened, at the socage alone.
            Toggle zones = TutorialGame.Hud<Toggle>("zoneVisibleToggle");
            StartGame.Click(zones);
            // Starts the AssignFeaf sequence linked to the Household zone directly, as a goal's
            // how-to button would.
            TutorialSequenceManager.instance.StartSequence(new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.AssignFeaf, linkedZone: ZoneName.Household));
            Assert.Equal(GlowElementID.FeafFealtyTypeDropdown, TutorialSequenceManager.instance.GetActiveGlowElement());
            // The pointer-click event is sent straight to the dropdown, opening its list, and one
            // frame lets the items appear.
            ExecuteEvents.Execute(types.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            WorldMenuGame.Frame();
            Toggle[] items = UIMainMenuControlTests.Items(types);
            bool[] glowing = items.Select(item => item.GetComponent<UITutorialElementGlow>().glowImage.gameObject.activeSelf).ToArray();
            // Items are compared with options position by position: only the option whose text
            // equals the localized Tenancy_SC may glow.
            Assert.Equal(types.options.Select(option => option.text == LocalizationManager.GetUIText("Tenancy_SC")), glowing);
            // Requires at least one glowing item, so an all-false list cannot pass.
            Assert.Contains(true, glowing);

            // The list is hidden and the sequence cancelled before the scroll closes. Closing with
            // the changed tenure asks for confirmation, which OK accepts.
            types.Hide();
            StartGame.Click(UIManager.instance.cancelGuidingSequenceButton);
            StartGame.Click(tenure.closeScrollButton);
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
            tutorialGame.FramesUntil(() => !UIManager.instance.HasUIDialogueQueuedOrOpened(), 300);
            // The zones are shown again once no dialogue remains, restoring the HUD for the next
            // test.
            StartGame.Click(zones);
            game.AssertNoExceptionsLogged();
        }
    }
}
