using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A new game (the campaign) started as the program starts it, its intro letter confirmed; the tests of a class
    /// play in it one after another, each in a part of the map of its own. The player clicks the world as a device
    /// does: the pointer's position and the select button through the input actions, in a frame's input update.
    /// </summary>
    public class WorldMenuGame : IDisposable
    {
        internal readonly StartGame game;

        public WorldMenuGame() : this(false) { }

        protected WorldMenuGame(bool standard)
        {
            game = StartGame.NewGame(standard);
            game.Frames(2);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIIntroScreen>().confirmName);
            // Paused with the clock's button: the villagers stand still while the world is clicked.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            game.Frames(2);
        }

        public void Dispose() => game.Dispose();

        static MainInputActions Input => PlayerManager.instance.mainInputActions;

        /// <summary>A frame of the program whose input update brings the given input, as a device's input comes.</summary>
        public static void Frame(Action input = null)
        {
            InputSystem.Update();
            input?.Invoke();
            PlayerLoopDriver.RunFrame(Start.Program.FrameSeconds);
        }

        /// <summary>Moves the pointer over a point of the world.</summary>
        public static void PointAt(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Frame(() => Input.Global.MousePosition.Trigger(new Vector2(screen.x, screen.y)));
        }

        public static void PointAt(Vector3Int cell) => PointAt(WorldManager.instance.worldGrid.GetCellCenterLocal(cell));

        /// <summary>A left click there: the select button pressed and let go.</summary>
        public static void ClickAt(Vector3Int cell) => ClickAt(WorldManager.instance.worldGrid.GetCellCenterLocal(cell));

        public static void ClickAt(Vector3 world)
        {
            PointAt(world);
            Frame(() => Input.Global.Select.Trigger(1f));
            Frame(() => Input.Global.Select.Trigger(0f));
            Frame();
        }

        /// <summary>A right click, which drops what is selected to build.</summary>
        public static void CancelSelection()
        {
            Frame(() => Input.Global.CancelSelection.Trigger(1f));
            Frame(() => Input.Global.CancelSelection.Trigger(0f));
        }

        /// <summary>Picks a buildable as a build menu button does, drags it from one cell to another and lets go,
        /// then drops it with a right click. Built at once when instant, as the cheat screen's instant building does.</summary>
        public static void Build(IBuildMenuAsset asset, Vector3Int from, Vector3Int to, bool instant = true)
        {
            GameManager.instance.instantBuildingMode = instant;
            PlayerManager.instance.SetBuildSelection(asset);
            PointAt(from);
            Frame(() => Input.Building.Place.Trigger(1f));
            PointAt(to);
            Frame(() => Input.Building.Place.Trigger(0f));
            CancelSelection();
            GameManager.instance.instantBuildingMode = false;
        }

        public static Structure Build(string structure, Vector3Int cell)
        {
            Build(Resources.Load<StructureAsset>("ScriptableObjects/Structures/" + structure), cell, cell);
            return WorldManager.instance.mapData[cell.x, cell.y].structure;
        }

        /// <summary>The lower left cell of a free stretch of grass on screen, with nothing on it or about it (but
        /// plants and trees, unless bare).</summary>
        public static Vector3Int FreeGround(int width, int height, bool bare = true)
        {
            Camera camera = Camera.main;
            Vector2Int size = WorldManager.instance.GetWorldSize();
            Vector3Int low = WorldManager.instance.WorldToCell(camera.ScreenToWorldPoint(Vector3.zero));
            Vector3Int high = WorldManager.instance.WorldToCell(camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, 0)));
            low = new Vector3Int(Math.Max(low.x, 0) + 2, Math.Max(low.y, 0) + 2, 0);
            high = new Vector3Int(Math.Min(high.x, size.x - 1) - 2 - width, Math.Min(high.y, size.y - 1) - 2 - height, 0);
            var agents = new HashSet<Vector3Int>(NPCManager.instance.activeNPC.Select(npc => npc.GetPosInGrid()));
            for (int y = high.y; y >= low.y; y--)
                for (int x = low.x; x <= high.x; x++)
                {
                    bool free = true;
                    for (int dx = -1; dx <= width && free; dx++)
                        for (int dy = -1; dy <= height && free; dy++)
                        {
                            var cell = new Vector3Int(x + dx, y + dy, 0);
                            WorldManager.MapData data = WorldManager.instance.mapData[cell.x, cell.y];
                            free = data.terrainType == TerrainTypeName.Grass && (data.structure == null || !bare) && data.wall == null && data.zone == null
                                && data.structureBlueprint == null && data.trashpile == null && !agents.Contains(cell);
                        }
                    if (free)
                        return new Vector3Int(x, y, 0);
                }
            throw new Xunit.Sdk.XunitException("No free ground on screen");
        }

        /// <summary>The open context menu of the type (on the world-space interface), or null.</summary>
        public static T Menu<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>Fails with the first exception the game logged since the given length of its log.</summary>
        public void AssertNoExceptionsLoggedSince(int from)
        {
            int at = game.Log.IndexOf("Exception: ", from, StringComparison.Ordinal);
            if (at >= 0)
                throw new Xunit.Sdk.XunitException("Logged: " + game.Log.Substring(at, Math.Min(1500, game.Log.Length - at)));
        }
    }

    /// <summary>The menus a click on the world opens in the idle game, and what their controls do.</summary>
    [Collection("Game singletons")]
    public class UIWorldMenuTests : IClassFixture<WorldMenuGame>
    {
        readonly WorldMenuGame world;
        readonly int logFrom;

        public UIWorldMenuTests(WorldMenuGame world)
        {
            this.world = world;
            logFrom = world.game.Log.Length;
            Assert.Equal(PlayerManagerState.GameIdle, PlayerManager.instance.stateMachine.currentStateName);
        }

        static void AddTo(Structure structure, ResourceName resource, int amount) =>
            ((Inventory)structure.GetInventory()).AddResources(new List<ResourceCostTuple> { new ResourceCostTuple(resource, amount) });

        [Fact]
        public void AClickOnAChestOpensItsMenuWithWhatItHoldsAndAClickOnEmptyGroundClosesIt()
        {
            Vector3Int at = WorldMenuGame.FreeGround(3, 1);
            Structure chest = WorldMenuGame.Build("Storage/Chest", at);
            AddTo(chest, ResourceName.Wood, 12);

            WorldMenuGame.ClickAt(at);
            var menu = WorldMenuGame.Menu<UIInventoryContextMenu>();
            Assert.Equal(chest.GetInventoryOwnerName(), menu.structureNameLabel.text);
            // The wood is listed with its amount; nothing else is.
            var rows = menu.resourcesItemsContent.GetComponentsInChildren<ResourceListItem>();
            Assert.Equal(12, Assert.Single(rows).GetResourceAmount());
            Assert.False(menu.inventoryEmptyLabel.activeSelf);

            // A click on empty ground selects nothing and opens nothing.
            WorldMenuGame.ClickAt(at + new Vector3Int(2, 0, 0));
            Assert.Null(WorldMenuGame.Menu<UIInventoryContextMenu>());
            Assert.False(UIManager.instance.HasUIContextMenuOpen());
            Assert.Null(PlayerManager.instance.GetHighlightedObject());
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void AClickOnAPileOfGoodsOpensItsMenuWithWhatItHolds()
        {
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            Trashpile pile = EconomyManager.instance.DropTrashpile(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.Wood, 7) }, null, at, PlayerManager.instance.GetActiveRulingOrganization(), false).Single();

            WorldMenuGame.ClickAt(pile.GetPosInGrid());
            var menu = WorldMenuGame.Menu<UIInventoryContextMenu>();
            Assert.Equal(7, Assert.Single(menu.resourcesItemsContent.GetComponentsInChildren<ResourceListItem>()).GetResourceAmount());
            WorldMenuGame.ClickAt(pile.GetPosInGrid() + new Vector3Int(2, 0, 0));
            Assert.Null(WorldMenuGame.Menu<UIInventoryContextMenu>());
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void TheSelectedItemTextLinksAStructureToItsHelpAndAVillagerToItsFamily()
        {
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            Structure chest = WorldMenuGame.Build("Storage/Chest", at);
            SelectedItemText text = UnityEngine.Object.FindObjectOfType<SelectedItemText>();

            WorldMenuGame.ClickAt(at);
            Assert.Equal(chest.GetUIDetailText(), text.textItem.text);
            Assert.Same(chest.GetStructureAsset(), text.helpHover.buildMenuAsset);
            Assert.True(text.helpHover.gameObject.activeSelf);
            Assert.False(text.showAllInfoButton.gameObject.activeInHierarchy);

            // A villager of one of the player's families offers the way to its family's book.
            ActiveNPC villager = NPCManager.instance.activeNPC.First(npc => npc.GetActiveOrganization() != null && npc.GetActiveOrganization().IsControlledOrOwnedByPlayer()
                && new Rect(0, 0, Camera.main.pixelWidth, Camera.main.pixelHeight).Contains(Camera.main.WorldToScreenPoint(npc.transform.position)));
            WorldMenuGame.ClickAt(villager.transform.position);
            Assert.Same(villager.visualNPC, PlayerManager.instance.GetHighlightedObject());
            Assert.True(text.showAllInfoButton.gameObject.activeInHierarchy);
            Assert.False(text.helpHover.gameObject.activeSelf);
            WorldMenuGame.CancelSelection();
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void AFeedersMenuAssignsItTheAnimalChosen()
        {
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            var feeder = (StructureBehavior.FeederBehavior)WorldMenuGame.Build("Production/Essentials/OutdoorFeeder", at).GetStructureBehavior();

            WorldMenuGame.ClickAt(at);
            var menu = WorldMenuGame.Menu<UIFeederDetailContextMenu>();
            // Automatic, then each animal that eats from a domestic feeder.
            var animals = Enum.GetValues(typeof(AnimalName)).Cast<AnimalName>()
                .Where(animal => AnimalManager.instance.AnimalEatsFromDomesticFeeder(animal) && AnimalManager.instance.IsAnimalObtainable(animal)).ToList();
            Assert.NotEmpty(animals);
            Assert.Equal(animals.Count + 1, menu.dropdown.options.Count);
            Assert.Equal(0, menu.dropdown.value);

            menu.dropdown.value = 1;
            Assert.False(feeder.autoAssigning);
            Assert.Equal(animals[0], feeder.assignedAnimalName);
            menu.dropdown.value = 0;
            Assert.True(feeder.autoAssigning);
            WorldMenuGame.CancelSelection();
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void AGroundStoragesToggledResourceIsTheOneItStoresAndTheOneToggledOffNoLongerBelongsThere()
        {
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            Structure storage = WorldMenuGame.Build("Storage/GroundStorage", at);
            var behavior = (StructureBehavior.GroundStorageBehavior)storage.GetStructureBehavior();

            WorldMenuGame.ClickAt(at);
            var menu = WorldMenuGame.Menu<UIGroundStorageDetailContextMenu>();
            var toggles = menu.togglesParent.GetComponentsInChildren<UIGroundStorageResourceToggle>();
            // The automatic toggle, on, then one for each resource it can store.
            Assert.True(toggles[0].toggle.isOn);
            Assert.True(behavior.IsAuto());
            UIGroundStorageResourceToggle Toggle(ResourceName resource) =>
                toggles[1 + behavior.GetViableResources().Where(r => GameManager.instance.gameSettings.IsResourceObtainable(r)).ToList().IndexOf(resource)];

            StartGame.Click(Toggle(ResourceName.Wood).toggle);
            Assert.False(behavior.IsAuto());
            Assert.Equal(ResourceName.Wood, behavior.GetRestrictedResource());
            Assert.False(toggles[0].toggle.isOn);
            AddTo(storage, ResourceName.Wood, 5);
            Assert.False(behavior.HasWrongResources());

            // Stone toggled on, wood goes off: the wood there is to be taken away.
            StartGame.Click(Toggle(ResourceName.Stone).toggle);
            Assert.False(Toggle(ResourceName.Wood).toggle.isOn);
            Assert.Equal(ResourceName.Stone, behavior.GetRestrictedResource());
            Assert.True(behavior.HasWrongResources());
            WorldMenuGame.CancelSelection();
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void ALoadingSitesMenuListsTheGoodsThatDoNotBelongThere()
        {
            Vector3Int at = WorldMenuGame.FreeGround(2, 2);
            Structure site = WorldMenuGame.Build("Production/Essentials/LoadingSite", at);
            AddTo(site, ResourceName.Stone, 7);

            WorldMenuGame.ClickAt(at);
            var menu = WorldMenuGame.Menu<UILoadingSiteContextMenu>();
            Assert.Equal(site.GetInventoryOwnerName(), menu.structureNameLabel.text);
            // No delivery is assigned to it, so the stone there is in excess.
            Assert.True(menu.noAssignedDelivery.activeSelf);
            Assert.False(menu.cancelDeliveryButton.gameObject.activeSelf);
            Assert.Equal(7, Assert.Single(menu.excessItemsContent.GetComponentsInChildren<ResourceListItem>()).GetResourceAmount());
            Assert.False(menu.noExcessContent.activeSelf);
            WorldMenuGame.CancelSelection();
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void ABlueprintsMenuShowsItsConstructionAndCancellingItRemovesIt()
        {
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            var chest = Resources.Load<StructureAsset>("ScriptableObjects/Structures/Storage/Chest");
            WorldMenuGame.Build(chest, at, at, instant: false);
            Blueprint blueprint = WorldManager.instance.mapData[at.x, at.y].structureBlueprint;
            Assert.NotNull(blueprint);

            WorldMenuGame.ClickAt(at);
            var menu = WorldMenuGame.Menu<UIBlueprintContextMenu>();
            Assert.Equal(blueprint.GetBuildableObjectAssetName(), menu.title.text);
            Assert.Contains(LocalizationManager.GetUIText("UI_Priority"), menu.positionInQueue.text);

            StartGame.Click(menu.cancelBP);
            WorldMenuGame.Frame();
            Assert.Null(WorldManager.instance.mapData[at.x, at.y].structureBlueprint);
            Assert.DoesNotContain(blueprint, BlueprintManager.instance.blueprintDB.GetAllItems());
            Assert.False(UIManager.instance.HasUIContextMenuOpen());
            world.AssertNoExceptionsLoggedSince(logFrom);
        }
    }

    /// <summary>The zone menu and its tenure scroll, and the dialogues the game opens on its own events.</summary>
    [Collection("Game singletons")]
    public class UIWorldEventDialogueTests : IClassFixture<WorldMenuGame>
    {
        readonly WorldMenuGame world;
        readonly int logFrom;

        public UIWorldEventDialogueTests(WorldMenuGame world)
        {
            this.world = world;
            logFrom = world.game.Log.Length;
        }

        /// <summary>Whether a dialogue with the script T is among the UI manager's open dialogues.</summary>
        internal static bool IsOpen<T>() where T : Component =>
            SocietyTestScene.Get<List<IUIDialogue>>(UIManager.instance, "openUIDialogues").OfType<T>().Any();

        /// <summary>Runs the clock (its fastest speed clicked) until the condition holds, at most the given frames, then pauses it.</summary>
        static void RunUntil(Func<bool> condition, int most = 1000)
        {
            UIClock clock = UnityEngine.Object.FindObjectOfType<UIClock>();
            StartGame.Click(clock.speedIV);
            for (int i = 0; i < most && !condition(); i++)
                WorldMenuGame.Frame();
            StartGame.Click(clock.speedS);
            Assert.True(condition());
        }

        [Fact]
        public void AClickOnAZoneOpensItsMenuWhoseSwitchesActAndItsTenureScrollGivesTheZoneToAFamily()
        {
            Vector3Int at = WorldMenuGame.FreeGround(3, 3, bare: false);
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/Peasantry/Inn"), at, at + new Vector3Int(2, 2, 0));
            Zone zone = WorldManager.instance.mapData[at.x, at.y].zone;
            var inn = (ZoneBehaviors.InnBehavior)zone.GetZoneBehaviour();
            Assert.Equal(PlayerManagerState.RoomVisibleIdle, PlayerManager.instance.stateMachine.currentStateName);

            WorldMenuGame.ClickAt(at + Vector3Int.one);
            var menu = WorldMenuGame.Menu<UIZoneContextMenu>();
            Assert.Same(zone, menu.GetContentZone());
            Assert.Equal(zone.GetZoneName(), menu.zoneTitleInput.text);
            Assert.False(menu.ownerDetailButton.gameObject.activeSelf);
            // An inn's switch lets it sell beds to the villagers.
            Assert.True(menu.innTogglesParent.activeSelf);
            bool beds = inn.canServeBedsToLocals;
            StartGame.Click(beds ? menu.sellBedsToLocals.buttonLeft : menu.sellBedsToLocals.buttonRight);
            Assert.Equal(!beds, inn.canServeBedsToLocals);

            StartGame.Click(menu.zoneDetailButton);
            WorldMenuGame.Frame();
            Assert.False(UIManager.instance.HasUIContextMenuOpen());
            var tenure = StartGame.Open<UIZoneTenure>();
            // The inn is offered to the player's peasant families.
            ActiveOrganization family = NPCManager.instance.activeOrganizationDB.GetAllItems()
                .First(organization => organization.IsControlledByPlayer() && organization.worldOrganization.IsPeasantFamilyBusiness());
            int option = tenure.familyDropdown.options.FindIndex(o => o.text == family.GetOrganizationName());
            Assert.True(option >= 0);
            tenure.familyDropdown.value = option;
            Assert.Equal(family.worldOrganization.GetFamilyHeadFullName(), tenure.familyPreview.nameLabel.text);

            StartGame.Click(tenure.approveButton);
            Assert.Same(family, zone.GetZoneTenure().GetOwner());
            Assert.Contains(zone, family.GetOwnedZones());
            Assert.True(tenure.sealImage.activeSelf);

            StartGame.Click(tenure.closeScrollButton);
            for (int i = 0; i < 120 && tenure; i++)
                WorldMenuGame.Frame();
            Assert.False(tenure);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        /// <summary>A villa's menu, while each of the player's noble houses is a guest, opens with no one to invite.</summary>
        [Fact]
        public void AVillasMenuWithEveryNobleHouseAGuestOpensWithNoOneToInvite()
        {
            Vector3Int at = WorldMenuGame.FreeGround(3, 3, bare: false);
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/Manor/Villa"), at, at + new Vector3Int(2, 2, 0));
            var houses = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse);
            houses.ForEach(house => house.hostedInVilla = (ZoneBehaviors.VillaBehavior)WorldManager.instance.mapData[at.x, at.y].zone.GetZoneBehaviour());
            WorldMenuGame.ClickAt(at + Vector3Int.one);
            houses.ForEach(house => house.hostedInVilla = null);
            var menu = WorldMenuGame.Menu<UIZoneContextMenu>();
            Assert.Empty(menu.nobleFamiliesDropdown.options);
            Assert.True(menu.hostVisitParent.activeSelf);
            Assert.False(menu.inviteButton.interactable);
            StartGame.Click(menu.contextMenuCloseButton);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void AFamilyAskingToSettleIsShownAndAcceptedComesInAndRefusedLeaves()
        {
            NPCData data = NPCManager.instance.npcData;
            Vector2 chanceToStay = data.peasantMinMaxChanceToStay;
            // Visitors that always ask.
            data.peasantMinMaxChanceToStay = Vector2.one;
            try
            {
                ActiveOrganization Visitors()
                {
                    var before = NPCManager.instance.activeOrganizationDB.GetAllItems().ToList();
                    VisitorManager.instance.SpawnVisitingFamily(false);
                    ActiveOrganization visitors = NPCManager.instance.activeOrganizationDB.GetAllItems().Except(before).Single();
                    // Once they have come, their stay is almost over: a minute later they ask to settle.
                    RunUntil(() => visitors.GetActiveHeadOfOrganization() != null);
                    visitors.leaveVillageTimer = 1;
                    return visitors;
                }

                ActiveOrganization first = Visitors();
                RunUntil(IsOpen<UIAcceptNewFamily>);
                var dialogue = StartGame.Open<UIAcceptNewFamily>();
                Assert.Same(first.worldOrganization, dialogue.worldOrganization);
                Assert.EndsWith(first.GetOrganizationName(), dialogue.familyName.text);

                // Put off, the family waits in the bar of delayed encounters; its item opens the dialogue again.
                StartGame.Click(dialogue.delayButton);
                Assert.False(IsOpen<UIAcceptNewFamily>());
                var item = UIManager.instance.delayedEncounterContent.GetComponentInChildren<UIDelayedEncounter>();
                Assert.Same(first.worldOrganization, item.worldOrganization);
                Assert.True(UIManager.instance.delayedEncounterParent.gameObject.activeSelf);
                WorldMenuGame.Frame();
                StartGame.Click(item.button);
                dialogue = StartGame.Open<UIAcceptNewFamily>();
                StartGame.Click(dialogue.okButton);
                Assert.False(IsOpen<UIAcceptNewFamily>());
                Assert.Equal(OrganizationOwner.Settlement, first.GetOrganizationOwner());
                Assert.Empty(UIManager.instance.delayedEncounterItems);

                ActiveOrganization second = Visitors();
                RunUntil(IsOpen<UIAcceptNewFamily>);
                StartGame.Click(StartGame.Open<UIAcceptNewFamily>().cancelButton);
                Assert.False(IsOpen<UIAcceptNewFamily>());
                Assert.True(second.decidedToLeaveVillage);
                Assert.Equal(OrganizationOwner.Self, second.GetOrganizationOwner());
            }
            finally
            {
                data.peasantMinMaxChanceToStay = chanceToStay;
            }
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void AHearingsRequestPutOffWaitsInTheBarAndIsAnsweredFromThere()
        {
            PublicHearingManager hearings = PublicHearingManager.instance;
            ActiveNPC presenter = NPCManager.instance.activeOrganizationDB.GetAllItems()
                .Where(organization => organization.IsControlledByPlayer() && organization.worldOrganization.IsFamilyBusiness())
                .SelectMany(organization => organization.GetActiveMembers()).First();

            hearings.PresentPublicHearingIssue(presenter, PublicHearingEncounterName.HungryPeople);
            var dialogue = StartGame.Open<UICityHallEncounterDialogue>();
            Assert.Equal(presenter.baseNPC.GetFullName(), dialogue.presenterNameLabel.text);
            Assert.True(hearings.HasUnresolvedEncounter(presenter));

            // Put off, it waits in the bar; its item presents it again.
            StartGame.Click(dialogue.delayButton);
            Assert.False(IsOpen<UICityHallEncounterDialogue>());
            var item = UIManager.instance.delayedEncounterContent.GetComponentInChildren<UIDelayedEncounter>();
            Assert.Same(presenter, item.presenter);
            WorldMenuGame.Frame();
            StartGame.Click(item.button);
            dialogue = StartGame.Open<UICityHallEncounterDialogue>();
            Assert.Equal(presenter.baseNPC.GetFullName(), dialogue.presenterNameLabel.text);

            // Turned down, it is answered: no longer waiting, and the game that presenting paused runs on.
            StartGame.Click(dialogue.neglectButton);
            Assert.False(IsOpen<UICityHallEncounterDialogue>());
            Assert.False(hearings.HasUnresolvedEncounter(presenter));
            Assert.False(hearings.RemainingEncountersExist());
            Assert.Empty(UIManager.instance.delayedEncounterItems);
            Assert.True(PlayerManager.instance.mainInputActions.Global.enabled);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void TheCampaignsLastGoalCompletedShowsTheCongratulationAndPlayGoesOn()
        {
            GameManager game = GameManager.instance;
            // The cheat screen's button completes the active goals, one group after another.
            for (int i = 0; i < 100 && game.activeGoalGroup != null; i++)
            {
                Assert.False(IsOpen<UICongratulationDialogue>());
                game.CompleteCurrentGoalGroup();
                WorldMenuGame.Frame();
            }
            Assert.Null(game.activeGoalGroup);

            StartGame.Click(StartGame.Open<UICongratulationDialogue>().keepPlayingButton);
            Assert.False(IsOpen<UICongratulationDialogue>());
            Assert.Equal(GameMode.Standard, game.gameMode);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }
    }

    /// <summary>A standard game (the tutorial's first families are couples and children), as the new game screen starts it.</summary>
    public sealed class StandardWorldMenuGame : WorldMenuGame
    {
        public StandardWorldMenuGame() : base(true) { }
    }

    /// <summary>A marriage request, that the game opens for a couple in love, in a standard game with single adults.</summary>
    [Collection("Game singletons")]
    public class UIWorldMarriageTests : IClassFixture<StandardWorldMenuGame>
    {
        readonly WorldMenuGame world;
        readonly int logFrom;

        public UIWorldMarriageTests(StandardWorldMenuGame world)
        {
            this.world = world;
            logFrom = world.game.Log.Length;
        }

        [Fact]
        public void AMarriageRequestRefusedLeavesThemUnmarriedAndApprovedMarriesThem()
        {
            var singles = NPCManager.instance.activeNPC.Where(npc => npc.worldNPC.GetPartner() == null && npc.baseNPC.ageGroup != NPCAgeGroup.Young).Take(2).ToArray();
            ActiveNPC a = singles[0], b = singles[1];
            // A couple in love asks (refused, they may break up, as chance decides).
            if (!a.PersonalRelationships.GetDictionary().ContainsKey(b.baseNPC))
                NPCManager.instance.CreatePersonalRelationship(a.worldNPC, b.worldNPC);
            a.worldNPC.SetRomance(b.worldNPC);
            b.worldNPC.SetRomance(a.worldNPC);

            a.RequestMarriage(b);
            var request = StartGame.Open<UIMarriageRequest>();
            Assert.Equal(a.GetAgentName(), request.partnerAName.text);
            Assert.Equal(b.GetAgentName(), request.partnerBName.text);
            StartGame.Click(request.cancelButton);
            Assert.False(UIWorldEventDialogueTests.IsOpen<UIMarriageRequest>());
            Assert.Null(a.worldNPC.GetPartner());
            Assert.False(a.marrigeRequestActive);

            a.RequestMarriage(b);
            StartGame.Click(StartGame.Open<UIMarriageRequest>().okButton);
            Assert.False(UIWorldEventDialogueTests.IsOpen<UIMarriageRequest>());
            Assert.Same(b.worldNPC, a.worldNPC.GetPartner());
            Assert.Same(a.worldNPC, b.worldNPC.GetPartner());
            world.AssertNoExceptionsLoggedSince(logFrom);
        }
    }
}
