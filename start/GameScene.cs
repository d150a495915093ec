// The scene builder: scenes are not files here, so this builds in plain code the objects of the game's
// one scene, "Main_Game" (the scene LoadingManager loads; it is also the first scene: its
// LoadingManager starts in the menu mode and streams the main-menu save). It builds the GameObjects
// that the game looks up by name, tag or singleton, each with its component, and wires the inspector
// references that their Awake/Start and the boot path read to plain placeholders. Asset references
// (materials, data assets, art) get placeholders through WithAssets.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        public const string FirstScene = "Main_Game";

        public static void Build(string sceneName)
        {
            if (sceneName != FirstScene)
            {
                Debug.LogError("Unknown scene: " + sceneName);
                return;
            }

            // Cameras, the world grid and the event system.
            Camera mainCamera = Add<Camera>("Main Camera", "MainCamera");
            Camera worldUICamera = Add<Camera>("World UI Camera");
            Camera uiCamera = Add<Camera>("UI Camera");
            Camera screenshotCamera = Add<Camera>("Screenshot Camera");
            screenshotCamera.enabled = false;
            Grid worldGrid = Add<Grid>("Grid");
            Add<EventSystem>("EventSystem");

            // Managers whose Awake others read come first: Economy (inventories of PlayerManager),
            // Debuff, Criminality, Demesne and NPC (WorldManager).
            EconomyManager economyManager = Add<EconomyManager>("Economy Manager");
            Set(economyManager, "draggedResourcePrefab", Prefab("Dragged Resource"));
            Set(economyManager, "cartPrefab", Prefab<Cart>("Cart").gameObject);
            Trashpile trashpilePrefab = Prefab<Trashpile>("Trashpile");
            // A click finds a pile of goods by its collider, on the layer the game casts at.
            trashpilePrefab.gameObject.AddComponent<BoxCollider2D>();
            trashpilePrefab.gameObject.layer = LayerMask.NameToLayer("ISelectable");
            Set(economyManager, "trashpilePrefab", trashpilePrefab.gameObject);

            SoundManager soundManager = Add<SoundManager>("Sound Manager");
            soundManager.audioMixer = new AudioMixer(
                "Master",
                "Master/BaseAllSFX", "Master/BaseAllSFX/ControlAllSFX", "Master/BaseAllSFX/ControlAllSFX/UserAllSFX",
                "Master/BaseAllSFX/ControlAllSFX/UserAllSFX/BaseGlobalSFX", "Master/BaseAllSFX/ControlAllSFX/UserAllSFX/BaseGlobalSFX/GlobalSFX",
                "Master/BaseAllSFX/ControlAllSFX/UserAllSFX/BaseSpatialSFX", "Master/BaseAllSFX/ControlAllSFX/UserAllSFX/BaseSpatialSFX/SpatialSFX",
                "Master/BaseAmbient", "Master/BaseAmbient/ControlAmbient", "Master/BaseAmbient/ControlAmbient/DynamicAmbient",
                "Master/BaseMusic", "Master/BaseMusic/ControlMusic", "Master/BaseMusic/ControlMusic/UserMusic");

            // Before the UI: its texts take the font chosen in the settings when they are enabled.
            Add<FontManger>("Font Manager");

            CameraManager cameraManager = Add<CameraManager>("Camera Manager");
            cameraManager.worldUICamera = worldUICamera;
            cameraManager.UICamera = uiCamera;
            cameraManager.ScreenshotCamera = screenshotCamera;
            Volume volume = Child<Volume>(cameraManager, "Global Volume");
            volume.profile = Data<VolumeProfile>();
            volume.profile.components.Add(Data<DepthOfField>());
            Set(cameraManager, "volume", volume);

            PlayerManager playerManager = Add<PlayerManager>("Player Manager").WithAssets();
            Set(playerManager, "cursorScript", BuildCursor(worldGrid));

            GameManager gameManager = Add<GameManager>("Game Manager").WithAssets();
            PlayerGoalsListItem goalsListItem = Prefab<PlayerGoalsListItem>("Goals List Item");
            // The tick shows once the goal is completed.
            goalsListItem.completedImage.SetActive(false);
            gameManager.goalsListItemPrefab = goalsListItem.gameObject;
            gameManager.nightShader = Child<Transform>(gameManager, "Night Shader").gameObject;

            Add<Debuffs.DebuffManager>("Debuff Manager").WithAssets();
            Add<CriminalityManager>("Criminality Manager").WithAssets();
            Add<DemesneManager>("Demesne Manager").WithAssets();
            NPCManager npcManager = Add<NPCManager>("NPC Manager").WithAssets();
            VisualNPC npcPrefab = Prefab<VisualNPC>("NPC");
            // The progress bar and the debug panel draw on world-space canvases of their own.
            npcPrefab.progressBar.gameObject.AddComponent<Canvas>();
            npcPrefab.debugGUI.gameObject.AddComponent<Canvas>();
            DebugPanelItems(npcPrefab.debugGUI);
            // A click finds a villager by its collider, on its own object, on the layer the game casts at.
            npcPrefab.boxCollider = npcPrefab.gameObject.AddComponent<BoxCollider2D>();
            npcPrefab.gameObject.layer = LayerMask.NameToLayer("ISelectable");
            npcManager.NPCprefab = npcPrefab.gameObject;
            npcManager.arrowPrefab = Prefab<Arrow>("Arrow").gameObject;

            BuildManager buildManager = Add<BuildManager>("Build Manager").WithAssets();
            Structure structurePrefab = Prefab<Structure>("Structure");
            // A click finds a structure by its collider: on the structure's own object, on the layer the game casts at.
            Set(structurePrefab, "structureCollider", structurePrefab.gameObject.AddComponent<BoxCollider2D>());
            structurePrefab.gameObject.layer = LayerMask.NameToLayer("ISelectable");
            buildManager.structurePrefab = structurePrefab.gameObject;
            buildManager.decorationPrefab = Prefab<Decoration>("Decoration").gameObject;
            ZoneIconOverlay zoneIcon = Prefab<ZoneIconOverlay>("Zone UI Icon");
            // The campaign's tutorial makes the icon of a zone it points at glow.
            UITutorialElementGlow zoneGlow = zoneIcon.gameObject.AddComponent<UITutorialElementGlow>();
            zoneGlow.glowID = GlowElementID.ZoneHighlight;
            zoneGlow.glowImage = UIChild<Image>(zoneIcon, "Glow");
            zoneGlow.glowImage.gameObject.SetActive(false);
            buildManager.zoneUIIconPrefab = zoneIcon.gameObject;
            // One crack tile for each damage level above None: Low, Medium and High.
            buildManager.wallCrackTiles = new[] { Data<Tile>(), Data<Tile>(), Data<Tile>() };
            buildManager.wallCrackTilesFence = new[] { Data<Tile>(), Data<Tile>(), Data<Tile>() };
            ProductionPrefabs(buildManager);

            WorldManager worldManager = Add<WorldManager>("World Manager");
            worldManager.pathingData = Resources.Load<PathingData>("Scene/PathingData");
            worldManager.WithAssets();
            worldManager.worldGrid = worldGrid;
            WorldGenerator worldGenerator = Child<WorldGenerator>(worldManager, "World Generator").WithAssets();
            worldGenerator.allowedMapSizes = new List<Vector2Int> { new Vector2Int(128, 128), new Vector2Int(160, 160), new Vector2Int(192, 192), new Vector2Int(256, 256) };
            worldGenerator.defaultMapSizeIndex = 0;
            worldGenerator.minMaxMapScale = new Vector2(0.25f, 2f);
            // What the generator spawns over the land, and what each kind of new game starts with.
            worldGenerator.treeAsset = Resources.Load<StructureAsset>("ScriptableObjects/Structures/Production/Peasants/TreeSpot");
            worldGenerator.wildPlant = Resources.Load<StructureAsset>("ScriptableObjects/Structures/Natural/WildPlant");
            worldGenerator.clayRock = Resources.Load<StructureAsset>("ScriptableObjects/Structures/Natural/ClayRock");
            worldGenerator.normalStartingConditions = Resources.Load<StartingConditionsData>("Scene/NormalStartingConditions");
            worldGenerator.tutorialStartingConditions = Resources.Load<StartingConditionsData>("Scene/TutorialStartingConditions");
            worldManager.worldGenerator = worldGenerator;
            worldManager.pathFinderScript = Child<PathFinderFast>(worldManager, "Path Finder");

            UIManager uiManager = BuildUI(buildManager);

            CorpseManager corpseManager = Add<CorpseManager>("Corpse Manager").WithAssets();
            corpseManager.worldObjectBasePrefab = Prefab<Corpse>("Corpse").gameObject;
            AnimalManager animalManager = Add<AnimalManager>("Animal Manager").WithAssets();
            VisualAnimal animalPrefab = Prefab<VisualAnimal>("Animal");
            animalPrefab.debugGUI.gameObject.AddComponent<Canvas>();
            DebugPanelItems(animalPrefab.debugGUI);
            animalManager.animalPrefab = animalPrefab.gameObject;
            animalManager.animalData.animalLowResGridScaleFactor = 16;
            BlueprintManager blueprintManager = Add<BlueprintManager>("Blueprint Manager").WithAssets();
            blueprintManager.worldGrid = worldGrid;
            NotificationManager notificationManager = Add<NotificationManager>("Notification Manager").WithAssets();
            // The list of notifications in the HUD, its toggle group on the manager, and the prefab of an item.
            notificationManager.notificationUIToggleGroup = notificationManager.gameObject.AddComponent<ToggleGroup>();
            notificationManager.notificationUIContent = UIChild(notificationManager, "Notifications");
            Set(notificationManager, "notificationUIPrefab", Prefab<UINotificationScrollItem>("Notification Item").gameObject);
            Add<TutorialSequenceManager>("TutorialSequence Manager").WithAssets();
            Add<MarketManager>("Market Manager").WithAssets();
            Add<AIManager>("AI Manager").WithAssets();
            // The king's report opens through its HUD toggle when the year's taxes are asked and judged.
            Add<RoyaltyManager>("Royalty Manager").WithAssets().kingsReportToggle = uiManager.GetComponentInChildren<KingsTaxesToggle>(true);
            Add<VisitorManager>("Visitor Manager").WithAssets();
            Add<CaravanManager>("Caravan Manager").WithAssets();
            Add<WeatherManager>("Weather Manager").WithAssets();
            Add<BeautyManager>("Beauty Manager").WithAssets();
            Add<ClergyManager>("Clergy Manager").WithAssets();
            Add<TheatreManager>("Theatre Manager").WithAssets();
            Add<VegetationManager>("Vegetation Manager").WithAssets();
            Add<MilitaryManager>("Military Manager").WithAssets();
            Add<ImportantPersonManager>("ImportantPerson Manager").WithAssets();
            Add<PublicHearingManager>("Public Hearing Manager").WithAssets();
            Add<PublicCelebrationManager>("Public Celebration Manager").WithAssets();
            Add<OppositionManager>("Opposition Manager").WithAssets();
            Add<Achievements.AchievementTrackerManager>("Achievement Tracker Manager");
            Add<Achievements.AchievementConnectionManager>("Achievement Connection Manager");
            Add<BuildingTemplatesManager>("Building Templates Manager");
            HudOverlays(uiManager);
            TutorialScene(uiManager, notificationManager);
            SceneEffects(gameManager, worldManager, uiManager);
            Hovers(uiManager, playerManager);

            BuildLoadingManager();
        }

        /// <summary>The debug panel's row of a goal: the template it copies into its queue and history.</summary>
        static void DebugPanelItems(DebugGUI debugGUI) => Set(debugGUI, "debugGUIItem", Part<DebugGUIItem>(debugGUI, null, true).gameObject);

        /// <summary>The player's cursor with the tilemap prefab it copies for each kind of buildable.</summary>
        static Cursor BuildCursor(Grid worldGrid)
        {
            Cursor cursor = Add<Cursor>("Cursor").WithAssets();
            Tilemap cursorTilemap = Child<Tilemap>(worldGrid, "Cursor Tilemap");
            cursorTilemap.gameObject.AddComponent<TilemapRenderer>();
            cursorTilemap.gameObject.SetActive(false);
            Set(cursor, "cursorTilemapPrefab", cursorTilemap);
            // The tilemap that shows a structure's access points while it is placed.
            Set(cursor, "accessPointTilemap", Child<Tilemap>(worldGrid, "Access Point Tilemap"));
            return cursor;
        }

        /// <summary>The splash screen and the LoadingManager, tagged so that a second one sees the first.</summary>
        static void BuildLoadingManager()
        {
            LoadingManager loadingManager = Add<LoadingManager>("Loading Manager", "LoadingManager").WithAssets();
            Canvas splashCanvas = UIChild<Canvas>(loadingManager, "Splash Screen Canvas");
            Set(loadingManager, "splashScreenCanvas", splashCanvas);
            Set(loadingManager, "splashScreenScaler", splashCanvas.gameObject.AddComponent<CanvasScaler>());
            RectTransform splash = UIChild(splashCanvas, "Loading Splash Screen");
            Set(loadingManager, "loadingSplashScreenGO", splash.gameObject);
            SplashEffects(splash);
            Set(loadingManager, "splashScreenDim", UIChild<Image>(splash, "Dim"));
            LoadingProgressBar progressBar = UIChild<LoadingProgressBar>(splash, "Progress Bar");
            progressBar.loadingText = UIChild<TextMeshProUGUI>(progressBar, "Loading Text");
            progressBar.progressLabel = UIChild<TextMeshProUGUI>(progressBar, "Progress Label");
            progressBar.loadingBarImage = UIChild<Image>(progressBar, "Bar");
            progressBar.loadingBar = (RectTransform)progressBar.loadingBarImage.transform;
            loadingManager.loadingProgressBar = progressBar;
            // The texts of each language, a file Localization/<LanguageID>.json.
            var languages = new List<LanguageData>();
            foreach (LanguageID id in System.Enum.GetValues(typeof(LanguageID)))
                if (id != LanguageID.Undefined)
                    languages.Add(new LanguageData { languageID = id, textAsset = Resources.Load<TextAsset>("Localization/" + id) });
            Set(loadingManager, "languageData", languages);
        }

        /// <summary>The dialogues the boot, save and load paths open: the confirm message (errors of saving
        /// and loading, version mismatch of a save) and the intro screen of a new game.</summary>
        static UIDialogueLibrary DialogueLibrary()
        {
            UIDialogueLibrary library = Data<UIDialogueLibrary>();
            GameObject confirm = Prefab("Confirm Message Dialogue", typeof(RectTransform), typeof(Canvas), typeof(UIDeskScreen), typeof(UIConfirmMessageDialogue));
            UIConfirmMessageDialogue confirmDialogue = confirm.GetComponent<UIConfirmMessageDialogue>();
            confirmDialogue.UIDeskScreenScript = confirm.GetComponent<UIDeskScreen>().WithParts();
            confirmDialogue.WithParts();
            TutorialKit.Glow(confirmDialogue.okButton, GlowElementID.ConfirmMessageOKButton);
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.ConfirmMessageDialogue, confirm));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.IntroScreen, Dialogue<UIIntroScreen>("Intro Screen").gameObject));
            // The screens of each part of the interface, in a file of its own.
            MainMenuDialogues(library);
            HudDialogues(library);
            BookDialogues(library);
            ReportDialogues(library);
            WorldDialogues(library);
            TutorialDialogues(library);
            return library;
        }

        /// <summary>The UIManager with the canvases, parents and HUD pieces its lifecycle and the boot path use.</summary>
        static UIManager BuildUI(BuildManager buildManager)
        {
            UIManager uiManager = Add<UIManager>("UI Manager");
            Set(uiManager, "dialogueLibrary", DialogueLibrary());
            uiManager.WithAssets();
            Canvas cameraCanvas = UIChild<Canvas>(uiManager, "Camera UI Canvas");
            Set(uiManager, "cameraUICanvas", cameraCanvas);
            Set(uiManager, "cameraUICanvasScaler", cameraCanvas.gameObject.AddComponent<CanvasScaler>());
            Canvas overlayCanvas = UIChild<Canvas>(uiManager, "Overlay UI Canvas");
            Set(uiManager, "overlayUICanvas", overlayCanvas);
            Set(uiManager, "overlayUICanvasScaler", overlayCanvas.gameObject.AddComponent<CanvasScaler>());
            Set(uiManager, "openedDialoguesTransform", UIChild(cameraCanvas, "Opened Dialogues"));
            Set(uiManager, "uiOverlayTransform", UIChild(overlayCanvas, "Overlay Dialogues"));
            Set(uiManager, "uiWorldSpaceTransform", UIChild(uiManager, "World Space UI"));
            Set(uiManager, "goalsListTransform", UIChild(cameraCanvas, "Goals List"));
            Set(uiManager, "delayedEncounterParent", UIChild(cameraCanvas, "Delayed Encounters"));
            Set(uiManager, "userReportingScript", Child<UserReportingScript>(uiManager, "User Reporting"));
            Set(uiManager, "showcaseLabelObject", UIChild(cameraCanvas, "Showcase Label").gameObject);
            Set(uiManager, "cancelGuidingSequenceButton", UIChild<Button>(cameraCanvas, "Cancel Guiding Sequence"));
            Set(uiManager, "underlayHUD", UIChild(cameraCanvas, "Underlay HUD").gameObject);
            Set(uiManager, "overlayHUD", UIChild(overlayCanvas, "Overlay HUD").gameObject);

            // The main menu (the same menu serves as the pause menu in a game) and its button.
            UIMainMenu mainMenu = UIChild<UIMainMenu>(overlayCanvas, "Main Menu").WithControls();
            UIMainMenuMainButtons mainButtons = UIChild<UIMainMenuMainButtons>(mainMenu, "Main Buttons").WithControls();
            mainButtons.mainMenu = mainMenu;
            mainMenu.mainButtons = mainButtons;
            mainMenu.gameObject.SetActive(false);
            Set(uiManager, "mainMenuScript", mainMenu);
            MainMenuToggle mainMenuButton = UIChild<MainMenuToggle>(cameraCanvas, "Main Menu Button").WithControls();
            mainMenuButton.mainMenuScript = mainMenu;
            Set(uiManager, "mainMenuButton", mainMenuButton);

            // The HUD pieces that the managers' lifecycle and the boot path call.
            GameMenuPanel gameMenuPanel = UIChild<GameMenuPanel>(cameraCanvas, "Game Menu Panel").WithControls();
            gameMenuPanel.rectTransform = (RectTransform)gameMenuPanel.transform;
            gameMenuPanel.canvasScaler = cameraCanvas.GetComponent<CanvasScaler>();
            Set(uiManager, "gameMenuPanel", gameMenuPanel);
            UIClock clock = UIChild<UIClock>(cameraCanvas, "Clock").WithControls();
            // The speed toggles are one group: turning one on turns the others off.
            ToggleGroup speeds = clock.gameObject.AddComponent<ToggleGroup>();
            foreach (Toggle speed in new[] { clock.speedS, clock.speedI, clock.speedII, clock.speedIII, clock.speedIV, clock.speedNight })
                speed.group = speeds;
            Set(uiManager, "uiClock", clock);
            // Shown when something is selected; its Awake reads the texts, which exist once LoadingManager started.
            RectTransform selectedItem = UIChild(cameraCanvas, "Selected Item");
            selectedItem.gameObject.SetActive(false);
            Set(uiManager, "selectedItemDetailText", UIChild<SelectedItemText>(selectedItem, "Selected Item Text").WithControls().WithAssets());
            uiManager.statusMonitorParentTop = UIChild(cameraCanvas, "Status Monitor Top");
            uiManager.statusMonitorContentTop = UIChild(uiManager.statusMonitorParentTop, "Content");
            uiManager.statusMonitorParent = UIChild(cameraCanvas, "Status Monitor");
            uiManager.statusMonitorContent = UIChild(uiManager.statusMonitorParent, "Content");

            // The tooltip at the cursor, shown while building; its Awake reads the input actions that
            // LoadingManager hands on in its Start.
            RectTransform cursorTooltipParent = UIChild(overlayCanvas, "Cursor Tooltip");
            CursorTooltip cursorTooltip = UIChild<CursorTooltip>(cursorTooltipParent, "Tooltip").WithControls();
            cursorTooltip.gameObject.SetActive(false);
            cursorTooltip.parentTransform = cursorTooltipParent;
            cursorTooltip.resourceListItem = Prefab<UIResourceTupleItem>("Resource Tuple Item").WithControls();
            Set(uiManager, "cursorTooltip", cursorTooltip);

            // The roof visibility button, shared with BuildManager.
            RoofVisibleToggleButton roofButton = UIChild<RoofVisibleToggleButton>(cameraCanvas, "Roof Visibility").WithControls().WithAssets();
            Set(uiManager, "roofVisibleToggle", roofButton);
            buildManager.roofVisibleToggleButton = roofButton;

            // The label that rises over a place where resources are taken or added.
            Set(uiManager, "fadeoutUIItem", Prefab<UISpendingLabel>("Fadeout Item").gameObject);

            // The HUD pieces of each part of the interface, in a file of its own.
            MainMenuHud(uiManager, cameraCanvas, overlayCanvas);
            Hud(uiManager, cameraCanvas, overlayCanvas);
            BookHud(uiManager, cameraCanvas, overlayCanvas);
            ReportHud(uiManager, cameraCanvas, overlayCanvas);
            WorldHud(uiManager, cameraCanvas, overlayCanvas);
            Controls(uiManager, buildManager);
            TutorialHud(uiManager);

            // The HUD's other parents, backgrounds and toggles: empty placeholders.
            uiManager.WithControls();
            return uiManager;
        }
    }
}
