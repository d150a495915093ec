/*
 * Runs UI control tests against two shared xUnit class fixtures: MainMenuGame keeps one first
 * start at its main menu, and StandardWorldMenuGame keeps a standard game world. xUnit builds one
 * fixture per test class and disposes it after the last test, but builds a new test-class instance
 * for every test. So every test finds the state the previous one left: each closes its screens and
 * stops the clock at the end. The game tests also record the log length in their constructor, so
 * each test checks only the exceptions logged during its own run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A first start, at its main menu.</summary>
    public sealed class MainMenuGame : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the game already exists when
        /// its frames are run up to the main menu.
        /// </summary>
        internal readonly StartGame game = StartGame.First();

        public MainMenuGame() => game.FramesUntilMainMenu();

        /// <summary>
        /// Disposing the fixture disposes the only start it holds.
        /// </summary>
        public void Dispose() => game.Dispose();
    }

    /// <summary>The main menu's controls: its version and links, the settings' font list and the key
    /// bindings' conflict panel.</summary>
    [Collection("Game singletons")]
    public class UIMainMenuControlTests : IClassFixture<MainMenuGame>
    {
        readonly StartGame game;

        public UIMainMenuControlTests(MainMenuGame menu) => game = menu.game;

        /// <summary>The items of a dropdown's open list, in order (none while it is closed).</summary>
        internal static Toggle[] Items(TMP_Dropdown dropdown) => dropdown.GetComponentsInChildren<Toggle>();

        [Fact]
        public void TheMainMenuShowsTheBuildsVersionAndItsLinkButtonsOpenTheirPages()
        {
            Assert.Equal("Build v1.3.0", UnityEngine.Object.FindObjectOfType<UIBuildVersion>().GetComponent<TMP_Text>().text);
            // The link buttons' effect can only be seen in the log, as one Application.OpenURL
            // line per click.
            StartGame.Click(StartGame.MenuButtons.discordButton);
            StartGame.Click(StartGame.MenuButtons.mailingListButton);
            Assert.Contains("Application.OpenURL: https://community.example/", game.Log);
            Assert.Contains("Application.OpenURL: https://mailinglist.example/", game.Log);
        }

        [Fact]
        public void TheSettingsFontListShowsAnItemPerFontInItsFont()
        {
            StartGame.Click(StartGame.MenuButtons.settingsButton);
            UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
            // One frame after the click, so that the open list has been built.
            StartGame.Click(settings.fontMainDropdown);
            game.Frames(1);
            Toggle[] items = Items(settings.fontMainDropdown);
            // The list's labels must match mainFontOptions' display names in the same order.
            Assert.Equal(FontManger.instance.mainFontOptions.Select(font => font.displayName), items.Select(item => item.GetComponentInChildren<TMP_Text>().text));
            // Each label is sized to fit its font (FontDropdownItem), the chosen font's item is on.
            Assert.All(items, item => Assert.True(item.GetComponentInChildren<TMP_Text>().enableAutoSizing));
            // The dropdown's value is an index into the items, so the item at that index is the
            // one switched on.
            Assert.True(items[settings.fontMainDropdown.value].isOn);
            StartGame.Click(items[0]);
            Assert.Equal(0, settings.fontMainDropdown.value);
            // The list closes one frame after an item is picked, and then no items are left.
            game.Frames(1);
            Assert.Empty(Items(settings.fontMainDropdown));
            StartGame.Click(settings.goBackButton);
            // 30 frames let the settings screen finish closing before the next test uses the same
            // main menu.
            game.Frames(30);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AKeyOfAnotherActionShowsTheConflictPanelWithItsMessage()
        {
            StartGame.Click(StartGame.MenuButtons.settingsButton);
            StartGame.Click(StartGame.Open<UIMainMenuSettings>().rebindKeysButton);
            UIMainMenuKeybinding keyBindings = StartGame.Open<UIMainMenuKeybinding>();
            InputAction pause = PlayerManager.instance.mainInputActions.Global.Pause;
            StartGame.Click(keyBindings.GetComponentsInChildren<UIMainMenuRebindActionItem>().First(item => item.GetAction() == pause).GetComponentInChildren<Button>());
            game.Frames(1);
            // "<Keyboard>/2" is another action's key, so Pause cannot take it without a conflict.
            InputActionRebindingExtensions.RebindingOperation.current.SelectControl("<Keyboard>/2");
            UIRebindOverlay overlay = UIManager.instance.rebindOverlay;
            Assert.True(overlay.conflicting.activeInHierarchy);
            // The conflict message is read one frame after the panel appears.
            game.Frames(1);
            TMP_Text message = overlay.conflicting.GetComponentInChildren<TMP_Text>();
            Assert.Equal(LocalizationManager.GetUIText("MainMenu_bindingConflict"), message.text);
            Assert.True(overlay.confirmConflictingButton.gameObject.activeInHierarchy);

            // Confirming rebinds Pause in the shared game, and the binding stays for the later
            // tests of this class.
            StartGame.Click(overlay.confirmConflictingButton);
            Assert.False(overlay.gameObject.activeSelf);
            StartGame.Click(keyBindings.goBackButton);
            game.Frames(30);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ACancelledConflictGivesTheActionBackItsOwnKey()
        {
            StartGame.Click(StartGame.MenuButtons.settingsButton);
            StartGame.Click(StartGame.Open<UIMainMenuSettings>().rebindKeysButton);
            UIMainMenuKeybinding keyBindings = StartGame.Open<UIMainMenuKeybinding>();
            InputAction speed = PlayerManager.instance.mainInputActions.Global.SpeedI;
            UIMainMenuRebindActionItem item = keyBindings.GetComponentsInChildren<UIMainMenuRebindActionItem>().First(i => i.GetAction() == speed);
            // ResolveActionAndBinding gives the index of the binding this row edits, so the key is
            // read from the same binding before and after.
            Assert.True(item.ResolveActionAndBinding(out _, out int bindingIndex));
            string ownKey = speed.bindings[bindingIndex].effectivePath;
            StartGame.Click(item.GetComponentInChildren<Button>());
            game.Frames(1);
            // "<Keyboard>/3" belongs to another action, so the conflict panel appears, and it is
            // cancelled at once.
            InputActionRebindingExtensions.RebindingOperation.current.SelectControl("<Keyboard>/3");
            StartGame.Click(UIManager.instance.rebindOverlay.cancelConflictingButton);
            // After the cancel the operation waits again; escape is fed, and SpeedI must still
            // have its own key.
            InputActionRebindingExtensions.RebindingOperation.current.SelectControl("<Keyboard>/escape");
            Assert.Equal(ownKey, speed.bindings[bindingIndex].effectivePath);
            StartGame.Click(keyBindings.goBackButton);
            game.Frames(30);
            game.AssertNoExceptionsLogged();
        }
    }

    /// <summary>The controls of the game's screens in a standard game: the zone menu's edit and erase
    /// buttons, the input fields' hold on the keys, the dropdowns' lists, the finances book's donation and
    /// the population book's people.</summary>
    [Collection("Game singletons")]
    public class UIGameControlTests : IClassFixture<StandardWorldMenuGame>
    {
        readonly WorldMenuGame world;
        /// <summary>
        /// The length of the fixture log when this test's instance was built; only entries written
        /// after it count for this test.
        /// </summary>
        readonly int logFrom;

        public UIGameControlTests(StandardWorldMenuGame world)
        {
            this.world = world;
            // xUnit builds the class once per test, so this is taken fresh for every test.
            logFrom = world.game.Log.Length;
        }

        static MainInputActions Input => PlayerManager.instance.mainInputActions;

        /// <summary>An inn on free ground, with a free row above it; at is a cell of it with nothing on it.</summary>
        static Zone Inn(out Vector3Int at)
        {
            // The inn covers a 3 by 3 square, from corner to corner + (2, 2), on the free ground
            // found.
            Vector3Int corner = WorldMenuGame.FreeGround(3, 4, bare: false);
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/Peasantry/Inn"), corner, corner + new Vector3Int(2, 2, 0));
            // The zone is looked up through the map cell at its corner.
            Zone zone = WorldManager.instance.mapData[corner.x, corner.y].zone;
            // First throws if every cell of the inn already has a structure on it.
            at = zone.GetZoneTiles().First(cell => WorldManager.instance.mapData[cell.x, cell.y].structure == null);
            return zone;
        }

        [Fact]
        public void AZonesEditButtonRepaintsItAndItsEraseButtonRemovesItOnceConfirmed()
        {
            Zone zone = Inn(out Vector3Int at);
            List<Vector3Int> tiles = zone.GetZoneTiles().ToList();
            // A click on an empty cell of the zone opens its context menu.
            WorldMenuGame.ClickAt(at);
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().GetComponentInChildren<EditZoneButton>().button);
            Assert.Same(zone, PlayerManager.instance.GetZoneSelection());
            Assert.Equal(PlayerManagerState.BuildZone, PlayerManager.instance.stateMachine.currentStateName);
            // The row above it painted joins it.
            int row = tiles.Max(cell => cell.y) + 1;
            WorldMenuGame.PointAt(new Vector3Int(tiles.Min(cell => cell.x), row, 0));
            // Place is pressed at the row's left end and released at its right end, painting the
            // whole row as one drag.
            WorldMenuGame.Frame(() => Input.Building.Place.Trigger(1f));
            WorldMenuGame.PointAt(new Vector3Int(tiles.Max(cell => cell.x), row, 0));
            WorldMenuGame.Frame(() => Input.Building.Place.Trigger(0f));
            WorldMenuGame.CancelSelection();
            Assert.Contains(zone.GetZoneTiles(), cell => cell.y == row);
            // xUnit's Superset checks that the new tiles contain all the old ones, so painting
            // only added cells.
            Assert.Superset(new HashSet<Vector3Int>(tiles), new HashSet<Vector3Int>(zone.GetZoneTiles()));

            WorldMenuGame.ClickAt(at);
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().GetComponentInChildren<EraseZoneButton>().button);
            // Before the dialogue is confirmed, the zone is still on the map.
            Assert.Same(zone, WorldManager.instance.mapData[at.x, at.y].zone);
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
            WorldMenuGame.Frame();
            // After the confirm and one frame, every old cell has lost its zone and the zone
            // database no longer holds it.
            Assert.All(tiles, cell => Assert.Null(WorldManager.instance.mapData[cell.x, cell.y].zone));
            Assert.DoesNotContain(zone, BuildManager.instance.zoneDB.GetAllItems());
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void WhileAFieldHasTheFocusTheCameraSpeedAndQuicksaveKeysDoNothing()
        {
            // The button is read through SocietyTestScene.Get by its field name, "npcListButton".
            StartGame.Click(SocietyTestScene.Get<Button>(UnityEngine.Object.FindObjectOfType<NPCListButton>(), "npcListButton"));
            UIPopulationBook book = StartGame.Open<UIPopulationBook>();
            UIClock clock = UnityEngine.Object.FindObjectOfType<UIClock>();
            string quicksave = Path.Combine(StartGame.SaveFolder, "quicksave.sgz");
            // The quicksave is deleted first, so a file existing afterwards proves a quicksave was
            // made.
            File.Delete(quicksave);
            Vector3 camera = Camera.main.transform.position;
            // Presses move-camera, speed II and quicksave in one frame, releases the two keys in
            // the next, waits a frame, then stops the camera movement.
            void Keys()
            {
                WorldMenuGame.Frame(() => { Input.Global.MoveCamera.Trigger(new Vector2(1f, 0f)); Input.Global.SpeedII.Trigger(1f); Input.Global.Quicksave.Trigger(1f); });
                WorldMenuGame.Frame(() => { Input.Global.SpeedII.Trigger(0f); Input.Global.Quicksave.Trigger(0f); });
                WorldMenuGame.Frame();
                WorldMenuGame.Frame(() => Input.Global.MoveCamera.Trigger(Vector2.zero));
            }

            // The family's name being typed.
            StartGame.Click(book.changeFamilyNameButton);
            // The rename button puts the focus in the family name field.
            Assert.True(book.familyName.isFocused);
            Keys();
            // With the field focused, the camera has not moved, speed II is not on and no
            // quicksave exists.
            Assert.Equal(camera, Camera.main.transform.position);
            Assert.False(clock.speedII.isOn);
            Assert.False(File.Exists(quicksave));

            // Confirmed, the field gives up the focus and the keys act.
            StartGame.Click(book.changeFamilyNameConfirm);
            Assert.False(book.familyName.isFocused);
            Keys();
            // Without the focus, the same key sequence moves the camera, turns on speed II and
            // writes the quicksave.
            Assert.NotEqual(camera, Camera.main.transform.position);
            Assert.True(clock.speedII.isOn);
            Assert.True(File.Exists(quicksave));
            File.Delete(quicksave);
            // speedS is clicked and the book closed, so the shared world is handed on in that
            // state.
            StartGame.Click(clock.speedS);
            StartGame.Click(book.closeButton);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void TheTenureScrollsFamilyListShowsAnItemPerFamilyAndPreviewsTheOneUnderThePointer()
        {
            Inn(out Vector3Int at);
            WorldMenuGame.ClickAt(at);
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().zoneDetailButton);
            WorldMenuGame.Frame();
            UIZoneTenure tenure = StartGame.Open<UIZoneTenure>();
            TMP_Dropdown families = tenure.familyDropdown;
            StartGame.Click(families);
            Toggle[] items = UIMainMenuControlTests.Items(families);
            Assert.Equal(families.options.Select(option => option.text), items.Select(item => item.GetComponentInChildren<TMP_Text>().text));
            // At least two families are needed, so another option than the current one exists.
            Assert.True(items.Length > 1);

            // The family under the pointer is previewed; the one chosen is shown once the list closes.
            int other = families.value == 0 ? 1 : 0;
            // Reads the tenure screen's familiesInDropdown list by option index; this lines up
            // only while that list follows the dropdown's option order.
            ActiveOrganization Family(int option) => SocietyTestScene.Get<List<ActiveOrganization>>(tenure, "familiesInDropdown")[option];
            // A pointer-enter event alone, with no click, must show the family in the preview.
            ExecuteEvents.Execute(items[other].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(Family(other).worldOrganization.GetFamilyHeadFullName(), tenure.familyPreview.nameLabel.text);
            StartGame.Click(items[other]);
            WorldMenuGame.Frame();
            Assert.Equal(other, families.value);
            Assert.Empty(UIMainMenuControlTests.Items(families));
            // After the click and the list closing, the preview stays on the chosen family.
            Assert.Equal(Family(other).worldOrganization.GetFamilyHeadFullName(), tenure.familyPreview.nameLabel.text);
            StartGame.Click(tenure.closeScrollButton);
            // Runs up to 120 frames while the scroll still exists, so it is destroyed before the
            // next test.
            for (int i = 0; i < 120 && tenure; i++)
                WorldMenuGame.Frame();
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void TheTenureScrollDoesNotApproveAFeeFarmWithANegativeCopperAmount()
        {
            Zone zone = Inn(out Vector3Int at);
            WorldMenuGame.ClickAt(at);
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().zoneDetailButton);
            WorldMenuGame.Frame();
            UIZoneTenure tenure = StartGame.Open<UIZoneTenure>();
            // Chooses fee farm by its localized label; FindIndex gives -1 if no option has that
            // text.
            tenure.tenureTypeDropdown.value = tenure.tenureTypeDropdown.options.FindIndex(o => o.text == LocalizationManager.GetUIText("Tenancy_FF"));
            tenure.feeFarmGoldInput.text = "0";
            tenure.feeFarmSilverInput.text = "1";
            // A negative copper amount, together with valid gold and silver, must block the
            // approval.
            tenure.feeFarmCopperInput.text = "-500";
            StartGame.Click(tenure.approveButton);
            // The zone still has no tenure after Approve is clicked.
            Assert.Null(zone.GetZoneTenure());
            StartGame.Click(tenure.closeScrollButton);
            // Closing the scroll without an approved tenure opens a confirm dialogue, which has to
            // be okayed.
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
            for (int i = 0; i < 120 && tenure; i++)
                WorldMenuGame.Frame();
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void TheCheatScreensResourceListFiltersByTheTypedText()
        {
            StartGame.Click(GameObject.Find("Cheat Screen Button").GetComponent<Button>());
            UICheatDialogue cheats = UnityEngine.Object.FindObjectOfType<UICheatDialogue>();
            WorldMenuGame.Frame();
            // Picks the search field whose inner dropdown, read by the field name "dropdown", is
            // the resource dropdown; Single throws unless exactly one matches.
            TMP_InputField search = cheats.GetComponentsInChildren<UISearchDropdown>()
                .Single(field => SocietyTestScene.Get<TMP_Dropdown>(field, "dropdown") == cheats.resourceDropdown).GetComponentInChildren<TMP_InputField>();
            search.text = "wood";
            // The expected list is every ResourceName containing "wood" in any case, in enum
            // order.
            var woods = Enum.GetNames(typeof(ResourceName)).Where(name => name.Contains("wood", StringComparison.OrdinalIgnoreCase)).ToList();
            Assert.NotEmpty(woods);
            // The options must equal that list exactly, same order and nothing more.
            Assert.Equal(woods, cheats.resourceDropdown.options.Select(option => option.text));
            StartGame.Click(cheats.resourceDropdown);
            Assert.Equal(woods, UIMainMenuControlTests.Items(cheats.resourceDropdown).Select(item => item.GetComponentInChildren<TMP_Text>().text));
            // The list is closed before the search text is cleared.
            cheats.resourceDropdown.Hide();
            search.text = "";
            // With the text empty, the options grow back to one per ResourceName.
            Assert.Equal(Enum.GetNames(typeof(ResourceName)).Length, cheats.resourceDropdown.options.Count);
            StartGame.Click(cheats.closeScrollButton);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        /// <summary>The donation is a delivery that the ruling family's labourers carry from the ruler's warehouse to the
        /// family, onto the land it holds.</summary>
        [Fact]
        public void ADonationOf25CopperIsDeliveredFromTheRulerToTheFamily()
        {
            // The book's button is read through SocietyTestScene.Get by its field name.
            StartGame.Click(SocietyTestScene.Get<Button>(UnityEngine.Object.FindObjectOfType<FinancesBookButton>(), "financesBookButton"));
            UIFinancesBook financesBook = StartGame.Open<UIFinancesBook>();
            UIWarehouseGenericTab tab = financesBook.GetComponentInChildren<UIWarehouseGenericTab>(true);
            // 60 frames let the book settle on its donate tab.
            for (int i = 0; i < 60; i++)
                WorldMenuGame.Frame();
            Assert.Equal(FinancesTabName.Donate, tab.activeTab);
            ActiveOrganization family = tab.selectedWorldOrganization.activeOrganization;
            var deliveries = PlayerManager.instance.rulingActiveOrganization.deliveryContracts;
            // The money in the ruler's delivery contract to the family, or 0 when no contract
            // exists yet.
            int Delivered() => deliveries.TryGetValue(family, out DeliveryContract contract) ? contract.deliveryResources.GetValueOrDefault(ResourceName.Money) : 0;
            // Money in an organization's own inventory, used to follow the coins from ruler to
            // family.
            int Money(ActiveOrganization organization) => organization.GetOrganizationInanimateCollection(false).GetInventory().GetResourceAmount(ResourceName.Money);
            // Baselines taken before donating, so every check is a difference of exactly 25.
            int before = Delivered(), donated = family.totalyReceivedDonations.GetValueOrDefault(ResourceName.Money);
            int ruler = Money(PlayerManager.instance.rulingActiveOrganization), received = Money(family);

            UIWarehouseResourceListItem copper = tab.categoryItemsPlayer[ResourceType.Money].GetCategoryResourceItems()[ResourceName.CopperCoins];
            copper.amountInput.text = "25";
            StartGame.Click(copper.actionButton);
            // 25 copper coins entered add 25 to the contract's Money amount.
            Assert.Equal(before + 25, Delivered());
            Assert.Equal(donated + 25, family.totalyReceivedDonations[ResourceName.Money]);
            // The spent amount rises from the row.
            Assert.Equal("25", copper.confirmButton.GetComponentInChildren<UISpendingLabel>().uiLabel.text);
            StartGame.Click(financesBook.closeBookButton);

            // The family is given an inn on its tenure scroll; at speed, the money comes to lie there.
            Inn(out Vector3Int at);
            WorldMenuGame.ClickAt(at);
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().zoneDetailButton);
            WorldMenuGame.Frame();
            UIZoneTenure tenure = StartGame.Open<UIZoneTenure>();
            // IndexOf places the donating family in the tenure dropdown, so the inn becomes its
            // land.
            tenure.familyDropdown.value = SocietyTestScene.Get<List<ActiveOrganization>>(tenure, "familiesInDropdown").IndexOf(family);
            StartGame.Click(tenure.approveButton);
            StartGame.Click(tenure.closeScrollButton);
            UIClock clock = UnityEngine.Object.FindObjectOfType<UIClock>();
            StartGame.Click(clock.speedIII);
            // Runs up to 3000 frames at speed III until the family holds 25 more; the assertions
            // after the clock stops catch a guard that ran out.
            for (int i = 0; i < 3000 && Money(family) < received + 25; i++)
                WorldMenuGame.Frame();
            StartGame.Click(clock.speedS);
            Assert.Equal(received + 25, Money(family));
            // The ruler's own money falls by the same 25.
            Assert.Equal(ruler - 25, Money(PlayerManager.instance.rulingActiveOrganization));
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void AfterACancelledPromotionThePeopleOfSeveralGroupsClickedInARowAreEachSelected()
        {
            StartGame.Click(SocietyTestScene.Get<Button>(UnityEngine.Object.FindObjectOfType<NPCListButton>(), "npcListButton"));
            UIPopulationBook book = StartGame.Open<UIPopulationBook>();
            WorldMenuGame.Frame();
            // The demesne toggle fills the list with its groups, which are then taken in the order
            // they are shown.
            StartGame.Click(book.familyTypeToggleGroup.demesneToggle.button);
            var groups = book.familyList.GetActiveFamilyList().ToList();
            // Only tree items that have an NPC count as people.
            NPCTreeItem[] People() => book.GetComponentsInChildren<NPCTreeItem>().Where(item => item.npc != null).ToArray();

            // The High Council's seats shown, then a guard offered the command of a regiment, who declines.
            StartGame.Click(groups.Single(group => group.activeWorkGroup?.GetWorkGroupName() == WorkGroupName.HighCouncil).button);
            // Single throws unless exactly one group is the day guard.
            StartGame.Click(groups.Single(group => group.activeWorkGroup?.GetWorkGroupName() == WorkGroupName.DayGuard).button);
            StartGame.Click(People().First().npcButton);
            StartGame.Click(book.promoteToGeneral);
            UIPromoteImportantPersonDialogue promote = StartGame.Open<UIPromoteImportantPersonDialogue>();
            // The label that all regiments have a general shows only when no regiment is offered.
            Assert.NotEqual(promote.dropdown.gameObject.activeInHierarchy, promote.fullInformationLabel.gameObject.activeInHierarchy);
            StartGame.Click(promote.cancelButton);

            // After the cancelled dialogue, every person of every group, clicked in turn, becomes
            // both the selected tree item and the selected NPC.
            foreach (UIPopulationBookNPCListItem group in groups)
            {
                StartGame.Click(group.button);
                foreach (NPCTreeItem person in People())
                {
                    StartGame.Click(person.npcButton);
                    Assert.Same(person, book.selectedTreeItem);
                    Assert.Same(person.npc, book.selectedNPC);
                }
            }
            StartGame.Click(book.closeButton);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }
    }
}
