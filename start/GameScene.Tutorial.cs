// The scene builder's part for the tutorial's guidance and pages: the glow of the controls a guided sequence
// points at (each glow image pulses with its animator) and the button that cancels the sequence, the lists of
// the tutorial book's pages and the links between its chapters, the button of a screen that opens its chapter,
// the key hints of the ruler's speech bubble, and the status monitor's counter of a monitored debuff.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The screens whose tutorial button opens a chapter, at the page that the game's tips open for it.</summary>
        static readonly (UIDialogueName screen, TutorialChapters chapter, int page)[] TutorialChaptersOfScreens =
        {
            (UIDialogueName.FamilyDetail, TutorialChapters.People, 0), (UIDialogueName.ZoneContextMenu, TutorialChapters.Zones, 0),
            (UIDialogueName.ZoneTenure, TutorialChapters.Fealty, 0), (UIDialogueName.FinancesBook, TutorialChapters.Resources, 3),
            (UIDialogueName.KingsReport, TutorialChapters.Taxes, 0), (UIDialogueName.MarketPriceList, TutorialChapters.Market, 0),
            (UIDialogueName.FeederContextMenu, TutorialChapters.Animals, 0), (UIDialogueName.RequestFamilyWithFavor, TutorialChapters.Families, 0),
        };

        /// <summary>The key hints of the ruler's speech bubble: the input actions that the goal of each page asks
        /// for (page 2, zooming, shows the mouse wheel).</summary>
        static readonly (int page, string[] actions)[] SpeechBubbleControls =
        {
            (1, new[] { "Move Camera" }), (3, new[] { "Pause" }), (4, new[] { "Speed I", "Speed II", "Speed III" }),
            (5, new[] { "Display Zones" }), (6, new[] { "Display Zones" }),
        };

        /// <summary>The dialogues of this part: the tutorial book's pages filled, a tutorial button on the screens
        /// that have a chapter, and the tenure scroll's glow reset.</summary>
        static void TutorialDialogues(UIDialogueLibrary library)
        {
            GameObject Screen(UIDialogueName name) => library.library.Single(item => item.dialogueName == name).dialoguePrefab;
            TutorialKit.Pages(Screen(UIDialogueName.TutorialScreen).GetComponent<UITutorialScreen>());
            foreach (var (screen, chapter, page) in TutorialChaptersOfScreens)
            {
                UIOpenTutorialChapterButton button = UIChild<UIOpenTutorialChapterButton>(Screen(screen).transform, "Tutorial Button");
                button.button = UIChild<Button>(button, "Button");
                button.Init(chapter, page);
            }
            // Closed before the fealty is granted, the scroll sends the guided sequence back to the zone.
            UITutorialGlowElementResetor resetor = Screen(UIDialogueName.ZoneTenure).AddComponent<UITutorialGlowElementResetor>();
            resetor.resetIfActive = new List<GlowElementID> { GlowElementID.FeafFamilyDropdown, GlowElementID.FeafFamilyDropdownContent,
                GlowElementID.FeafFealtyTypeDropdown, GlowElementID.FeafFealtySocage, GlowElementID.FeafSocageSlider, GlowElementID.FeafConfirm };
            resetor.resetToElement = GlowElementID.ZoneHighlight;
            resetor.resetToSequence = GlowSequenceID.AssignFeaf;
        }

        /// <summary>The HUD pieces of this part: the glows of the HUD's controls that guided sequences start on
        /// or step through, the cancel button of a sequence, the zone toggle's key, the speech bubble's key
        /// hints and the status monitor's counter.</summary>
        static void TutorialHud(UIManager uiManager)
        {
            uiManager.cancelGuidingSequenceButton.gameObject.AddComponent<CancelHowToButton>().button = uiManager.cancelGuidingSequenceButton;

            Toggle zones = Get<Toggle>(uiManager, "zoneVisibleToggle");
            TutorialKit.Glow(zones, GlowElementID.ZoneVisibility);
            UIChild<TextMeshProUGUI>(zones.transform.parent, "Key").gameObject.AddComponent<UIDIsplayKeyForZoneToggle>();
            TutorialKit.Glow(Get<HelpMenuToggle>(uiManager, "helpMenuToggle").toggle, GlowElementID.TutorialBook);
            GameMenuPanel panel = uiManager.GetMenuPanel();
            var categories = new Dictionary<string, GlowElementID>
            {
                ["Zones"] = GlowElementID.ZoneBuildMenu, ["Production"] = GlowElementID.ProductionBuildMenu, ["Storage"] = GlowElementID.StoragesBuildMenu,
                ["Furniture"] = GlowElementID.FurnitureBuildMenu, ["Walls"] = GlowElementID.WallBuildMenu, ["Roofs"] = GlowElementID.RoofBuildMenu,
                ["Decorations"] = GlowElementID.DecorationBuildMenu,
            };
            foreach (BuildMenuToggle category in panel.GetComponentsInChildren<BuildMenuToggle>(true))
                if (categories.TryGetValue(category.name, out GlowElementID id))
                    TutorialKit.Glow(category.buildMenuToggle, id);
            foreach (var (tab, id) in new[] { (uiManager.essentialsToggle, GlowElementID.ZoneCategoryTabEssentials), (uiManager.peasantsToggle, GlowElementID.ZoneCategoryTabPeasants),
                (uiManager.manorToggle, GlowElementID.ZoneCategoryTabNobles), (uiManager.clergyToggle, GlowElementID.ZoneCategoryTabClergy),
                (uiManager.productionEssentialsToggle, GlowElementID.ProductionCategoryTabEssentials), (uiManager.productionPeasantsToggle, GlowElementID.ProductionCategoryTabPeasants),
                (uiManager.productionManorToggle, GlowElementID.ProductionCategoryTabNobles), (uiManager.productionClergyToggle, GlowElementID.ProductionCategoryTabClergy) })
                TutorialKit.Glow(tab, id);
            // A buildable's button glows as the zone or the buildable that the sequence asks for, and a click on it is the step.
            foreach (BuildMenuScrollview list in panel.scrollviewsList)
            {
                BuildMenuItemButton item = list.buttonPrefab.GetComponent<BuildMenuItemButton>();
                item.glow.glowID = list.contentPath.StartsWith("Zones") ? GlowElementID.BuildMenuAssetZone : GlowElementID.BuildMenuAsset;
                item.glow.button = item.GetComponent<Button>();
            }

            KingSpeechBubble speechBubble = Get<KingSpeechBubble>(uiManager, "kingSpeechBubble");
            UITutorialControlsDisplay display = Prefab<UITutorialControlsDisplay>("Speech Bubble Controls Display");
            display.isDisabledOnInteraction = true;
            // Copies are set up before they are enabled.
            display.gameObject.SetActive(false);
            foreach (var (page, actions) in SpeechBubbleControls)
            {
                UISpeachBubbleControlCreator creator = speechBubble.kingspeechPages[page].AddComponent<UISpeachBubbleControlCreator>();
                creator.displayPrefab = display.gameObject;
                creator.contextTransform = UIChild(creator, "Controls");
                creator.controlsToSpawn = actions.Select(action => new UISpeachBubbleControlCreator.ControlSpecification { actionName = action }).ToList();
            }
            for (int direction = 0; direction < 2; direction++)
            {
                UIButtonDisableOnActionPerformed wheel = UIChild<UIButtonDisableOnActionPerformed>(speechBubble.kingspeechPages[2].transform, direction == 0 ? "Wheel Up" : "Wheel Down");
                wheel.image = wheel.gameObject.AddComponent<Image>();
                wheel.disabledSprite = BlankSprite();
                wheel.actionName = "Zoom";
                wheel.actionType = InputActionValueType.FloatAction;
                wheel.direction = direction;
            }

            uiManager.statusMonitorPrefab = Prefab<UIDebuffCounterDiplay>("Status Monitor Item").WithTooltips().gameObject;
        }

        /// <summary>What the scene's other objects and prefabs get once built: the glow image of each glow, hidden
        /// until it glows, with the animator that pulses it, and the scroll view of a tutorial tip's text.</summary>
        static void TutorialScene(UIManager uiManager, NotificationManager notificationManager)
        {
            // The dropdowns whose list a guided sequence steps into, and the items it asks for: the family of the
            // linked profession (by its icon), any family when none is linked, the socage tenure (by its text), any regiment.
            GameObject Screen(UIDialogueName name) => Get<UIDialogueLibrary>(uiManager, "dialogueLibrary").library.Single(item => item.dialogueName == name).dialoguePrefab;
            UIZoneTenure tenure = Screen(UIDialogueName.ZoneTenure).GetComponent<UIZoneTenure>();
            TutorialKit.DropdownGlow(Screen(UIDialogueName.FinancesBook).GetComponentInChildren<UIWarehouseGenericTab>(true).organizationSelectionDropdown,
                GlowElementID.WarehouseFamilyDropdown, GlowElementID.WarehouseFamilyDropdownItem, DropdownGlowActivatorType.GlowingProfession);
            TutorialKit.DropdownGlow(tenure.familyDropdown, GlowElementID.FeafFamilyDropdown, GlowElementID.FeafFamilyDropdownContent,
                DropdownGlowActivatorType.GlowingProfession, DropdownGlowActivatorType.UndefinedProfession);
            TutorialKit.DropdownGlow(tenure.tenureTypeDropdown, GlowElementID.FeafFealtyTypeDropdown, GlowElementID.FeafFealtySocage, DropdownGlowActivatorType.ItemText)[0].optionKeyToActivate = "Tenancy_SC";
            TutorialKit.Glow(tenure.socageSlider, GlowElementID.FeafSocageSlider);
            TutorialKit.Glow(tenure.approveButton, GlowElementID.FeafConfirm);
            TutorialKit.Glow(Screen(UIDialogueName.PromoteGeneral).GetComponent<UIPromoteImportantPersonDialogue>().okButton, GlowElementID.ConfirmPromoteGeneral);
            TutorialKit.DropdownGlow(Screen(UIDialogueName.PromoteGeneral).GetComponent<UIPromoteImportantPersonDialogue>().dropdown,
                GlowElementID.SelectGeneralRegimentDropdown, GlowElementID.SelectGeneralRegimentDropdownItem, DropdownGlowActivatorType.Auto);
            foreach (UITutorialElementGlow glow in uiManager.GetComponentsInChildren<UITutorialElementGlow>(true).Concat(InPrefabs<UITutorialElementGlow>()))
            {
                if (glow.glowImage == null)
                    glow.glowImage = UIChild<Image>(glow, "Glow");
                if (glow.glowImage.GetComponent<ElementGlowAnimator>() != null)
                    continue;
                glow.glowImage.gameObject.AddComponent<ElementGlowAnimator>().image = glow.glowImage;
                glow.glowImage.gameObject.SetActive(false);
            }
            GameObject notification = Get<GameObject>(notificationManager, "notificationUIPrefab");
            Get<RectTransform>(notification.GetComponent<UINotificationScrollItem>(), "contextTransform").gameObject.AddComponent<TutorialTipScrollView>();
        }

        static class TutorialKit
        {
            /// <summary>The glow of a toggle, button, slider or input field that a guided sequence points at: it registers
            /// when shown, and the toggle turned on, the button clicked, the slider moved or the input changed is the
            /// step. A list item's glow (given), its screen turns on for the item that the sequence asks for.</summary>
            public static void Glow(Selectable control, GlowElementID id, UITutorialElementGlow itemGlow = null)
            {
                UITutorialElementGlow glow = itemGlow ?? control.gameObject.AddComponent<UITutorialElementGlow>();
                glow.glowID = id;
                glow.toggle = control as Toggle;
                glow.button = control as Button;
                glow.slider = control as Slider;
                glow.input = control as TMP_InputField;
                glow.invokeToggleOnTrue = true;
                glow.activeOnStart = itemGlow == null;
            }

            /// <summary>The glow of a dropdown that a guided sequence points at (the click that opens its list is the
            /// step), and the glow of its list's item, that the item's activators turn on when the item is one the
            /// sequence asks for (a click on it is the next step). A profession's item is known by its icon, the
            /// option's sprite on the item's image (each profession's placeholder is named after it).</summary>
            public static UIDropdownItemGlowActivator[] DropdownGlow(TMP_Dropdown dropdown, GlowElementID id, GlowElementID itemID, params DropdownGlowActivatorType[] types)
            {
                UITutorialElementGlow glow = dropdown.gameObject.AddComponent<UITutorialElementGlow>();
                glow.glowID = id;
                glow.triggerOnPointerClick = true;
                glow.activeOnStart = true;
                Toggle item = dropdown.template.GetComponentInChildren<Toggle>(true);
                UITutorialElementGlow itemGlow = item.gameObject.AddComponent<UITutorialElementGlow>();
                itemGlow.glowID = itemID;
                itemGlow.triggerOnPointerClick = true;
                Image icon = null;
                if (types.Contains(DropdownGlowActivatorType.GlowingProfession))
                    dropdown.itemImage = icon = UIChild<Image>(item, "Item Image");
                return types.Select(type =>
                {
                    UIDropdownItemGlowActivator activator = item.gameObject.AddComponent<UIDropdownItemGlowActivator>();
                    activator.glowElement = itemGlow;
                    activator.glowingType = type;
                    activator.label = item.GetComponentInChildren<TMP_Text>(true);
                    activator.icon = icon;
                    return activator;
                }).ToArray();
            }

            /// <summary>The contents of the tutorial book's pages: the bindings of the controls chapter, a page for
            /// each kind (the key each action has when the page is first shown), the resources of the resources
            /// chapter's pages 1 and 2, the health conditions of the people's page 1, and on each chapter's last page
            /// a link to the next chapter.</summary>
            public static void Pages(UITutorialScreen screen)
            {
                UITutorialChapter[] chapters = screen.UIBookScreenScript.UIBookDialogueContent.GetComponentsInChildren<UITutorialChapter>(true);
                Transform Page(TutorialChapters chapter, int page) => chapters.Single(pages => pages.chapter == chapter).transform.GetChild(page);
                foreach (ControlsListPage kind in System.Enum.GetValues(typeof(ControlsListPage)))
                    Part<UIControlsList>(Page(TutorialChapters.Controls, (int)kind), list =>
                    {
                        list.pageType = kind;
                        list.controlsParent = UIChild(list, "Content");
                        list.controlsDisplay = Part<UITutorialControlsDisplay>(list, null, true);
                    });
                foreach (var (page, types) in new[] { (1, ResourceType.Material | ResourceType.Commodity), (2, ResourceType.Food | ResourceType.Drink) })
                    Part<UIResourceList>(Page(TutorialChapters.Resources, page), list =>
                    {
                        list.resourceTypeFilter = types;
                        // A page lists all of its goods (more than the class's default of 32 ship of each).
                        list.maxItems = System.Enum.GetValues(typeof(ResourceName)).Length;
                        list.resourceItem = Part<UIIconWithLabelItem>(list, null, true);
                    });
                foreach (Debuffs.HealthConditionType type in new[] { Debuffs.HealthConditionType.Injury, Debuffs.HealthConditionType.Sickness })
                    Part<UIHealthConditionList>(Page(TutorialChapters.People, 1), list =>
                    {
                        list.healthTypeFilter = type;
                        list.healthConditionItem = Part<UIIconWithLabelItem>(list, null, true);
                    });
                for (int chapter = 0; chapter < chapters.Length - 1; chapter++)
                {
                    Transform pages = chapters[chapter].transform;
                    UISetChapterButton link = UIChild<UISetChapterButton>(pages.GetChild(pages.childCount - 1), "Next Chapter");
                    link.tutorialScreen = screen;
                    link.button = UIChild<Button>(link, "Button");
                    link.chapter = chapters[chapter + 1].chapter;
                }
            }
        }
    }
}
