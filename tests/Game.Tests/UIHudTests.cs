/*
 * Plays the HUD of a new game as a player would: it clicks toggles and buttons, triggers input
 * actions frame by frame and drags from cell to cell on screen. It then checks the managers for
 * the result, such as the selection, state, walls, visibility flags or favor points. HudGame
 * starts one standard game for each test class, confirms the intro letter and waits until the
 * build menu can be used. UIHudTests and UIHoverTests each take a HudGame as a class fixture, and
 * sharing one collection, they never run at the same time. The helpers find HUD components by
 * type, read map cells, wait a bounded number of frames and list the cells on screen, nearest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A standard new game, chosen on the new game screen (the tutorial's build menu unlocks by its
    /// goals), its letter confirmed: the HUD in play.</summary>
    public sealed class HudGame : IDisposable
    {
        /// <summary>
        /// Made by the field initializer before the constructor body runs; all tests of the class
        /// share this one game.
        /// </summary>
        internal readonly StartGame game = StartGame.NewGame(standard: true);

        public HudGame()
        {
            // The mouse rests in the middle of the screen (at its corner the view would scroll away).
            PlayerManager.instance.mainInputActions.Global.MousePosition.Trigger(new Vector2(Screen.width / 2, Screen.height / 2));
            // One frame after the mouse moves, before the letter is confirmed.
            game.Frames(1);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIIntroScreen>().confirmName);
            // The game menu panel slides back in; its toggles can be used once it is there.
            Toggle walls = UIHudTests.Category("Walls").buildMenuToggle;
            // Waits up to 600 frames. If the assert below fails, the fixture cannot be built, and
            // every test of the class fails with it.
            for (int i = 0; i < 600 && !walls.interactable; i++)
                game.Frames(1);
            Assert.True(walls.interactable);
        }

        /// <summary>
        /// Ends the game once all tests of the class are done.
        /// </summary>
        public void Dispose() => game.Dispose();
    }

    /// <summary>The HUD of the program's scene in a new game: the build menu, the overlay toggles and the
    /// HUD's buttons, and the screens they open.</summary>
    [Collection("Game singletons")]
    public class UIHudTests : IClassFixture<HudGame>
    {
        readonly StartGame game;

        public UIHudTests(HudGame hud) => game = hud.game;

        /// <summary>
        /// Matches on the GameObject's name and skips inactive children; Single throws when no
        /// category, or more than one, has that name.
        /// </summary>
        public static BuildMenuToggle Category(string name) => UIManager.instance.GetMenuPanel().GetComponentsInChildren<BuildMenuToggle>().Single(category => category.name == name);

        /// <summary>
        /// The button is picked by a test on its menu asset, and exactly one button must pass it.
        /// </summary>
        static BuildMenuItemButton Item(BuildMenuToggle category, Func<IBuildMenuAsset, bool> asset) =>
            category.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => asset(button.menuAsset));

        /// <summary>
        /// includeInactive is true, so a HUD component on a hidden object is still found; exactly
        /// one must exist.
        /// </summary>
        static T Hud<T>() where T : Component => UIManager.instance.GetComponentsInChildren<T>(true).Single();

        static WorldManager.MapData Cell(Vector3Int cell) => WorldManager.instance.mapData[cell.x, cell.y];

        /// <summary>The mouse moved onto one cell, pressed, moved onto another and let go there (the
        /// cursor follows the mouse from the frame after the build state takes it).</summary>
        static void Drag(Vector3Int from, Vector3Int to)
        {
            InputAction place = PlayerManager.instance.mainInputActions.Building.Place;
            // Two frames point at the start cell before the press, so the cursor already rests
            // there when Place is pressed.
            WorldMenuGame.Frame(() => WorldScene.PointAt(from));
            WorldMenuGame.Frame(() => WorldScene.PointAt(from));
            // The pointer is set again in the same frame as the press and the release, so each
            // frame's input reads the intended cell.
            WorldMenuGame.Frame(() => { WorldScene.PointAt(from); place.Trigger(1f); });
            WorldMenuGame.Frame(() => WorldScene.PointAt(to));
            WorldMenuGame.Frame(() => { WorldScene.PointAt(to); place.Trigger(0f); });
        }

        /// <summary>The cells shown on screen (away from its edges), nearest to the cell first.</summary>
        static IOrderedEnumerable<Vector3Int> OnScreen(Vector3Int near) => Enumerable.Range(-40, 80).SelectMany(x => Enumerable.Range(-25, 50).Select(y => near + new Vector3Int(x, y, 0)))
            .Where(cell => Camera.main.ScreenToViewportPoint(Camera.main.WorldToScreenPoint(WorldManager.instance.worldGrid.GetCellCenterLocal(cell))) is var view
                && view.x > 0.05f && view.x < 0.95f && view.y > 0.05f && view.y < 0.95f)
            .OrderBy(cell => (cell - near).sqrMagnitude);

        /// <summary>Escape pressed and let go.</summary>
        static void Cancel()
        {
            InputAction cancel = PlayerManager.instance.mainInputActions.UI.Cancel;
            // Cancel pressed in one frame and released in the next.
            WorldMenuGame.Frame(() => cancel.Trigger(1f));
            WorldMenuGame.Frame(() => cancel.Trigger(0f));
        }

        void FramesUntil(Func<bool> done, int most)
        {
            // The condition is checked before each frame, for at most the given number of frames.
            // The assert then checks it once more, so a timeout fails the test.
            for (int i = 0; i < most && !done(); i++)
                game.Frames(1);
            Assert.True(done());
        }

        [Fact]
        public void TheBuildMenuListsTheShippedWallsAndAWallChosenThereIsDrawnAndBuiltByTheBuilders()
        {
            BuildMenuToggle walls = Category("Walls"), zones = Category("Zones");
            StartGame.Click(walls.buildMenuToggle);
            // Both sides are sorted, so order does not matter. Line breaks are removed from the
            // labels, so a name wrapped onto two lines still matches the asset's name.
            Assert.Equal(Resources.LoadAll<ScriptableObject>("ScriptableObjects/Walls").Select(wall => ((IBuildMenuAsset)wall).GetName()).OrderBy(name => name),
                walls.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Select(button => button.text.GetComponent<TMPro.TMP_Text>().text.Replace(Environment.NewLine, "")).OrderBy(name => name));

            // A warehouse, where the settlement's wood is stored for the builders, drawn on free ground
            // near the ruler (on screen) from the essential zones; one category is open at a time.
            Vector3Int ruler = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetHeadOfOrganization().GetNotificationPosition();
            // ToList keeps the nearest-first order for the search below.
            var shown = OnScreen(ruler).ToList();
            // A cell counts as free with no wall, structure or zone and when it can be walked.
            var free = new HashSet<Vector3Int>(shown.Where(cell => Cell(cell) is var m && m.wall == null && m.structure == null && m.zone == null && m.IsNPCWalkable()));
            // The nearest cell whose 5 by 3 block, x from 0 to 4 and y from 0 to 2, is all free.
            // The warehouse uses x 0 to 2, and the fence later goes at (4, 1).
            Vector3Int corner = shown.First(cell => Enumerable.Range(0, 5).All(x => Enumerable.Range(0, 3).All(y => free.Contains(cell + new Vector3Int(x, y, 0)))));
            StartGame.Click(zones.buildMenuToggle);
            // Opening the zones category closes the walls category.
            Assert.False(walls.buildMenuToggle.isOn);
            Assert.False(walls.buildMenuScrollview.activeSelf);
            StartGame.Click(Item(zones, asset => asset is ZoneAsset zone && zone.zoneName == ZoneName.Warehouse).GetComponent<Button>());
            Drag(corner, corner + new Vector3Int(2, 2, 0));
            // The centre cell (1, 1) of the 3 by 3 drag must belong to a warehouse zone.
            Assert.Equal(ZoneName.Warehouse, Cell(corner + new Vector3Int(1, 1, 0)).zone.GetZoneAsset().zoneName);

            // A bush fence chosen and drawn by a click beside it: a blueprint, that the builders build.
            StartGame.Click(walls.buildMenuToggle);
            BuildMenuItemButton fence = Item(walls, asset => asset is WallAsset wall && wall.wallName == WallName.BushFence);
            StartGame.Click(fence.GetComponent<Button>());
            Assert.Same(fence.menuAsset, PlayerManager.instance.GetBuildSelection());
            Assert.Equal(PlayerManagerState.BuildWall, PlayerManager.instance.stateMachine.currentStateName);
            // Inside the free block, with one free column between it and the warehouse.
            Vector3Int cell = corner + new Vector3Int(4, 1, 0);
            // A drag that starts and ends on the same cell acts as a click.
            Drag(cell, cell);
            Assert.NotNull(Cell(cell).wallBlueprint);
            // Fastest speed while waiting up to 3000 frames for the builders to finish the wall.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedIV);
            FramesUntil(() => Cell(cell).wall != null, 3000);
            Assert.Same(fence.menuAsset, Cell(cell).wall.GetWallAsset());
            Assert.Null(Cell(cell).wallBlueprint);
            // Speed is set back to speedS before cancelling, for the next test.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            Cancel();
            Assert.Null(PlayerManager.instance.GetBuildSelection());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheOverlayTogglesSwitchTheirOverlaysOnAndOffOneAtATime()
        {
            Toggle soil = Hud<SoilQualityToggle>().toggle, temperature = Hud<TemperatureToggle>().toggle, beauty = Hud<BeautyToggle>().toggle,
                underground = Hud<UndergroundMiningRichnessToggle>().toggle;
            // An overlay counts as shown when a GameObject named after it plus " Renderer" exists;
            // GameObject.Find sees only active objects.
            bool Shown(string overlay) => GameObject.Find(overlay + " Renderer") != null;
            StartGame.Click(soil);
            Assert.True(Shown("Soil Quality"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<UIOverlayLegend>());
            // Another overlay takes its place, its toggle goes off.
            StartGame.Click(temperature);
            Assert.True(Shown("Temperature"));
            Assert.False(Shown("Soil Quality"));
            Assert.False(soil.isOn);
            StartGame.Click(beauty);
            Assert.True(Shown("Beauty"));
            Assert.False(temperature.isOn);
            StartGame.Click(underground);
            Assert.True(Shown("Underground Mining Richness"));
            Assert.False(Shown("Beauty"));
            // Clicking the active overlay's toggle again turns it off and removes the legend.
            StartGame.Click(underground);
            Assert.False(Shown("Underground Mining Richness"));
            Assert.Null(UnityEngine.Object.FindObjectOfType<UIOverlayLegend>());

            // The zones show and hide, and so do the blueprints.
            Toggle zoneToggle = Hud<ZoneVisibleToggleButton>().zoneVisibleToggle;
            // The start state is read from the toggle, so the checks hold whether zones begin
            // shown or hidden.
            bool zonesShown = zoneToggle.isOn;
            StartGame.Click(zoneToggle);
            Assert.Equal(!zonesShown, UIManager.instance.IsZoneVisible());
            Assert.Equal(!zonesShown, BuildManager.instance.zonesTilemap.gameObject.activeSelf);
            StartGame.Click(zoneToggle);
            Assert.Equal(zonesShown, BuildManager.instance.zonesTilemap.gameObject.activeSelf);
            // The roofs go from none to the walls only to all.
            Button roofs = Hud<RoofVisibleToggleButton>().zoneVisibleButton;
            RoofVisibilityState roofsShown = BuildManager.instance.roofVisibilityState;
            var cycle = new[] { RoofVisibilityState.None, RoofVisibilityState.WallsOnly, RoofVisibilityState.All };
            // Expected after click i: the state i steps past the start, wrapping around. Starting
            // at WallsOnly, the clicks give All, None, then WallsOnly, so three clicks return to
            // the start.
            for (int i = 1; i <= cycle.Length; i++)
            {
                StartGame.Click(roofs);
                Assert.Equal(cycle[(Array.IndexOf(cycle, roofsShown) + i) % cycle.Length], BuildManager.instance.roofVisibilityState);
            }
            Toggle blueprints = Hud<ShowBlueprintsToggle>().toggle;
            // Blueprints start visible; two clicks hide them and show them again.
            StartGame.Click(blueprints);
            Assert.False(BlueprintManager.instance.BlueprintsAreVisible());
            StartGame.Click(blueprints);
            Assert.True(BlueprintManager.instance.BlueprintsAreVisible());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheTutorialPagesThroughAChapterAndOpensAgainWhereItWasLeft()
        {
            HelpMenuToggle help = Hud<HelpMenuToggle>();
            StartGame.Click(help.toggle);
            UITutorialScreen tutorial = StartGame.Open<UITutorialScreen>();
            game.Frames(1);
            UITutorialChapterButton resources = tutorial.chapterButtonsParent.GetComponentsInChildren<UITutorialChapterButton>().Single(chapter => chapter.chapterName == TutorialChapters.Resources);
            StartGame.Click(resources.chapterToggle);
            Transform pages = resources.chapterScript.transform;
            // The page is the index of the one active child; Single fails if none or several are
            // active.
            int Page() => Enumerable.Range(0, pages.childCount).Single(page => pages.GetChild(page).gameObject.activeSelf);
            Assert.Equal(0, Page());
            Assert.False(tutorial.prevSlideButton.gameObject.activeSelf);
            for (int page = 1; page < pages.childCount; page++)
            {
                StartGame.Click(tutorial.nextSlideButton);
                Assert.Equal(page, Page());
            }
            Assert.False(tutorial.nextSlideButton.gameObject.activeSelf);
            StartGame.Click(tutorial.prevSlideButton);
            // Going back one from the last page lands on childCount minus 2; with 5 pages it ends
            // on 4 and goes back to 3.
            Assert.Equal(pages.childCount - 2, Page());

            // Closed, it opens again at that page (once the HUD's buttons can be used again).
            StartGame.Click(tutorial.closeUIButton);
            Assert.False(help.toggle.isOn);
            // The toggle must be usable again before it is clicked, or the click would not reopen
            // the tutorial.
            FramesUntil(() => !tutorial.gameObject.activeSelf && help.toggle.interactable, 300);
            StartGame.Click(help.toggle);
            // The same screen instance opens again, not a new one.
            Assert.Same(tutorial, StartGame.Open<UITutorialScreen>());
            Assert.Equal(pages.childCount - 2, Page());
            StartGame.Click(tutorial.closeUIButton);
            FramesUntil(() => !tutorial.gameObject.activeSelf && help.toggle.interactable, 300);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void RequestingAFamilyForFavorSpendsThePointsAndShowsTheFamilyOnItsWay()
        {
            RequestFamilyToggle request = Hud<RequestFamilyToggle>();
            StartGame.Click(request.toggle);
            UIRequestFamilyWithFavor screen = StartGame.Open<UIRequestFamilyWithFavor>();
            // A toggle per profession of peasants and artisans, and the king's families.
            Assert.Equal(NPCManager.instance.peasantProfessionGroup.GetProfessionList().Count, screen.peasantProfessionContent.GetComponentsInChildren<UIRequestFamilyWithFavorToggle>().Length);
            Assert.Equal(NPCManager.instance.artisanProfessionGroup.GetProfessionList().Count, screen.artisanProfessionContent.GetComponentsInChildren<UIRequestFamilyWithFavorToggle>().Length);
            Assert.Equal(RoyaltyManager.instance.familyOptions.Length, screen.favorPointOptionsListContent.GetComponentsInChildren<UIKingTaxFamilyChoiceItem>().Length);

            // The smallest family at the lowest level is requested.
            screen.familySizeSlider.value = 1;
            screen.professionLvlSlider.value = 1;
            int points = RoyaltyManager.instance.favorPoints;
            StartGame.Click(screen.requestFamilyButton);
            FamilyOption family = RoyaltyManager.instance.customFamilyOption;
            Assert.NotNull(family.worldOrganization);
            Assert.True(family.isWaitingForSpawn);
            // The price is taken off exactly once: 50 points and a price of 20 leave 30.
            Assert.Equal(points - family.price, RoyaltyManager.instance.favorPoints);
            Assert.True(screen.familyOptionWrapper.activeSelf);
            Assert.Equal(family.worldOrganization.GetHeadOfOrganization().GetInventoryOwnerName(), screen.familyHeadName.text);
            // After a request the button can no longer be used.
            Assert.False(screen.requestFamilyButton.interactable);

            StartGame.Click(screen.closeButton);
            Assert.False(request.toggle.isOn);
            // Unity's overloaded equality makes the screen equal null once it is destroyed.
            FramesUntil(() => screen == null && request.toggle.interactable, 300);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void HidingTheInterfaceHidesTheHUDUntilCancelShowsItAgain()
        {
            GameMenuPanel panel = UIManager.instance.GetMenuPanel();
            StartGame.Click(Hud<HideUIButton>().hideUIButton);
            Assert.False(panel.gameObject.activeInHierarchy);
            Assert.False(Hud<UIPlayerResources>().gameObject.activeInHierarchy);
            // Cancel shows the HUD again and leaves no dialogue queued or open.
            Cancel();
            Assert.True(panel.gameObject.activeInHierarchy);
            Assert.False(UIManager.instance.HasUIDialogueQueuedOrOpened());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ClearingTheNotificationsClosesEveryOne()
        {
            Transform list = NotificationManager.instance.notificationUIContent;
            int shown = list.GetComponentsInChildren<UINotificationScrollItem>().Length;
            // The same notification triggered twice adds two rows; repeats are not merged.
            NotificationManager.instance.TriggerNotification(NotificationName.CaravanArrived);
            NotificationManager.instance.TriggerNotification(NotificationName.CaravanArrived);
            Assert.Equal(shown + 2, list.GetComponentsInChildren<UINotificationScrollItem>().Length);
            StartGame.Click(Hud<ClearAllNotificationsButton>().button);
            // Waits up to 300 frames until every row, including those present before, is gone.
            FramesUntil(() => list.GetComponentsInChildren<UINotificationScrollItem>().Length == 0, 300);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheRemovalToolMarksWhatItsLayerFiltersLetThrough()
        {
            GameMenuPanel panel = UIManager.instance.GetMenuPanel();
            ToolButton removal = panel.GetComponentsInChildren<ToolButton>().Single(tool => tool.toolAsset.toolName == ToolName.RemovalTool);
            StartGame.Click(removal.button);
            Assert.Equal(PlayerManagerState.EraseTool, PlayerManager.instance.stateMachine.currentStateName);
            Assert.True(panel.eraseToolModeWrapper.activeSelf);
            // No layer, then the trees only: a drag over a tree and a wall marks the tree alone.
            StartGame.Click(panel.eraseFilterNoLayer);
            StartGame.Click(panel.eraseFilterTrees);
            Assert.Equal(RemovalLayer.Trees, PlayerManager.instance.removalToolMask);
            Vector3Int ruler = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetHeadOfOrganization().GetNotificationPosition();
            // The nearest tree spot not yet marked whose right neighbour has no structure or wall,
            // and neither the water nor the mountain flag in its terrain type.
            Vector3Int tree = OnScreen(ruler).First(cell => Cell(cell).structure is Structure structure && structure.GetStructureAsset().structureName == StructureName.TreeSpot
                && !structure.IsMarkedForRemoval() && Cell(cell + Vector3Int.right) is var right && right.structure == null && right.wall == null
                && (right.terrainType & (TerrainTypeName.Water | TerrainTypeName.Mountain)) == 0);
            // A bush fence is put on that neighbour through the wall asset library, with no
            // blueprint.
            BuildManager.instance.wallAssetLibrary[WallName.BushFence].ConstructObject(tree + Vector3Int.right, 0, 0, false);
            // The drag covers the tree and the fence, and only the tree is marked.
            Drag(tree, tree + Vector3Int.right);
            Assert.True(Cell(tree).structure.IsMarkedForRemoval());
            Assert.False(Cell(tree + Vector3Int.right).wall.IsMarkedForRemoval());
            // Cancel leaves the tool with no build selection.
            Cancel();
            Assert.Null(PlayerManager.instance.GetBuildSelection());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ThePlayersResourcesShowWhatTheSettlementHoldsByCategory()
        {
            UIPlayerResources resources = Hud<UIPlayerResources>();
            IInventoryView held = PlayerManager.instance.playerInventory.GetInventory();
            // Money held, split into gold, silver and copper.
            MoneyDistribution coins = Utils.GetMoneyDistribution(held.GetResourceAmount(ResourceName.Money));
            // A row for each resource held, money as coins; the categories of nothing are hidden.
            var rows = resources.GetComponentsInChildren<ResourceListItem>().ToDictionary(row => row.onHoverTooltip.resourceName, row => row.GetResourceAmount());
            Assert.Equal(held.GetResourceAmount(ResourceName.Wood), rows[ResourceName.Wood]);
            // GetValueOrDefault gives 0 when no silver row is shown, which matches a money split
            // with no silver.
            Assert.Equal(coins.silver, rows.GetValueOrDefault(ResourceName.SilverCoins));
            Assert.DoesNotContain(ResourceName.Money, rows.Keys);
            // Categories holding an amount above zero, distinct and in enum order, must equal the
            // category items in hierarchy order.
            Assert.Equal(held.GetExistingResourceContentAmounts().Where(resource => resource.Value > 0).Select(resource => EconomyManager.instance.GetResourceDefinition(resource.Key).resourceType).Distinct().OrderBy(type => type),
                resources.GetComponentsInChildren<ResourceTypeListItem>().Select(category => category.GetResourceType()));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheUserReportToggleOpensAReportAndIsOffWhenItIsDone()
        {
            CustomUserReportToggle report = Hud<CustomUserReportToggle>();
            StartGame.Click(report.toggle);
            // The toggle opens the report form.
            Assert.Equal(UserReportState.ShowingForm, report.userReportingScript.State);
            // Cancel closes it first of all.
            Cancel();
            // Cancel closes the form and switches the toggle off.
            Assert.Equal(UserReportState.None, report.userReportingScript.State);
            Assert.False(report.toggle.isOn);
            game.AssertNoExceptionsLogged();
        }
    }
}
