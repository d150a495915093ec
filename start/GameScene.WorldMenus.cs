// The scene builder's part for the world's context menus and the game's event dialogues: the menus a click on a
// zone, a structure or a blueprint opens (the UI manager instantiates them from its prefab fields, on the
// world-space UI), the tenure scroll, and the dialogues the game opens on its own events (a family asking to
// settle, a marriage request, a hearing's encounter and its delayed items, the campaign's congratulation).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void WorldDialogues(UIDialogueLibrary library)
        {
            WorldMenuKit.Build();
            foreach (var (name, prefab) in WorldMenuKit.ContextMenus())
                library.library.Add(new UIDialogueLibraryItem(name, prefab));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.ZoneTenure, WorldMenuKit.ZoneTenure()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.AcceptNewFamily, Dialogue<UIAcceptNewFamily>("Accept New Family", dialogue =>
            {
                // The icon of each zone the family is useful for.
                dialogue.zoneIcon = UIChild<Image>(dialogue, "Zone Icon").gameObject;
                dialogue.zoneIcon.AddComponent<UITutorialZoneHoverImage>();
                HoverKit.Tooltip(dialogue.zoneIcon.transform, HoverKit.BuildItemZone);
                dialogue.ownsAnimalsGO = HoverKit.Tooltip(UIChild(dialogue, "ownsAnimalsGO"), HoverKit.AnimalInfo, dialogue.gameObject).gameObject;
                dialogue.zoneIcon.SetActive(false);
            }).gameObject));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.MarriageRequest, Dialogue<UIMarriageRequest>("Marriage Request").gameObject));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.CityHallEncounter, Dialogue<UICityHallEncounterDialogue>("City Hall Encounter").gameObject));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.CongratulationDialogue, Dialogue<UICongratulationDialogue>("Congratulation Dialogue").gameObject));
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void WorldHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
            uiManager.UIZoneContextMenuPrefab = WorldMenuKit.zoneMenu;
            uiManager.UIFeederContextMenuPrefab = WorldMenuKit.feederMenu;
            uiManager.UIGroundStorageContextMenuPrefab = WorldMenuKit.groundStorageMenu;
            uiManager.UIStructureContextMenuPrefab = WorldMenuKit.structureMenu;
            uiManager.UIBlueprintContextMenuPrefab = WorldMenuKit.blueprintMenu;
            uiManager.UILoadingSiteContextMenuPrefab = WorldMenuKit.loadingSiteMenu;
            uiManager.UIMachinimaContextMenuPrefab = WorldMenuKit.machinimaMenu;

            // What a blueprint is clicked by and shows when selected: a collider on the layer the game casts at,
            // standing for the blueprint, with its highlight.
            GameObject highlightCollider = Prefab("Selection Highlight Collider", typeof(BoxCollider2D), typeof(BlueprintSelectableProxy));
            highlightCollider.layer = LayerMask.NameToLayer("ISelectable");
            Child<SelectionHighlight>(highlightCollider.transform, "Selection Highlight").WithParts();
            Set(uiManager, "selectionHighlightColliderPrefab", highlightCollider);
            Set(uiManager, "selectionHighlightPrefab", Prefab<SelectionHighlight>("Selection Highlight").gameObject);

            // The bar of delayed encounters (families waiting for an answer, hearing requests put off): its
            // items go in its content.
            uiManager.delayedEncounterContent = UIChild(uiManager.delayedEncounterParent, "Content");
            uiManager.delayedEncounterPrefab = Prefab<UIDelayedEncounter>("Delayed Encounter Item").gameObject;

            // The ruler's speech bubble of the campaign's goals (a page of pictures for each goal group that
            // has one, and the button that calls a family the group brings), closed when the campaign ends.
            KingSpeechBubble speechBubble = UIChild<KingSpeechBubble>(cameraCanvas, "King Speech Bubble").WithAssets().WithControls();
            speechBubble.kingspeechPages = new List<GameObject>();
            for (int page = 0; page < 8; page++)
            {
                speechBubble.kingspeechPages.Add(UIChild(speechBubble.speechBubble, "Page " + page).gameObject);
                speechBubble.kingspeechPages[page].SetActive(false);
            }
            Set(uiManager, "kingSpeechBubble", speechBubble);

            // The selected item's text: its help tooltip (the selected buildable's help) and the button to the
            // selected villager's family, on a row of its own that the text shows for a villager only.
            SelectedItemText selectedItemText = Get<SelectedItemText>(uiManager, "selectedItemDetailText");
            selectedItemText.helpHover = UIChild<UIOnHoverTooltip>(selectedItemText, "Help Hover").WithAssets().WithParts();
            selectedItemText.showAllInfoButton.transform.SetParent(UIChild(selectedItemText, "Show All Info Row"), false);
            // It is part of the HUD, shown with it once a game is in (its Awake reads the texts, loaded by then).
            Transform selectedItem = selectedItemText.transform.parent;
            selectedItem.SetParent(Get<GameObject>(uiManager, "underlayHUD").transform, false);
            selectedItem.gameObject.SetActive(true);
        }

        /// <summary>The prefabs of the world's context menus and the tenure scroll.</summary>
        static class WorldMenuKit
        {
            public static GameObject zoneMenu, feederMenu, groundStorageMenu, structureMenu, blueprintMenu, loadingSiteMenu, machinimaMenu;

            public static void Build()
            {
                zoneMenu = ContextMenu<UIZoneContextMenu>("Zone Context Menu", menu =>
                    // A row of the zone's buildables: picking one selects it to build.
                    menu.tableListItemStructure = Part<BuildItemHoverTableStructure>(menu, row => row.buildItemhover = HoverKit.Tooltip(row, HoverKit.BuildItem), true).gameObject);
                // What a guided sequence steps to from a zone: its tenure, its accounting tabs and the row of the buildable asked for.
                UIZoneContextMenu zone = zoneMenu.GetComponent<UIZoneContextMenu>();
                foreach (var (button, id) in new[] { (zone.zoneDetailButton, GlowElementID.FeafButton), (zone.zonePrioritiesButton, GlowElementID.ZonePriorityManagementButton),
                    (zone.zoneFarmingButton, GlowElementID.ZoneSoilManagementButton), (zone.zoneAnimalsButton, GlowElementID.ZoneAnimalManagementButton) })
                    TutorialKit.Glow(button, id);
                BuildItemHoverTableStructure row = zone.tableListItemStructure.GetComponent<BuildItemHoverTableStructure>();
                TutorialKit.Glow(row.buildButton, GlowElementID.QuickBuildItem, row.gameObject.AddComponent<UITutorialElementGlow>());
                structureMenu = ContextMenu<UIInventoryContextMenu>("Structure Context Menu", menu =>
                {
                    // The rows of resources, equipment and animals, and the labels between them.
                    menu.resourcesItem = Part<ResourceListItem>(menu, null, true).gameObject;
                    menu.equipmentItem = Part<EquipmentListItem>(menu, null, true).gameObject;
                    menu.animalItem = Part<AnimalListItem>(menu, null, true).gameObject;
                    menu.soldGroundResourceLabel = Label(menu, "Sold Ground Resource Label");
                    menu.noSoldGroundResourceLabel = Label(menu, "No Sold Ground Resource Label");
                    menu.soldAnimalsLabel = Label(menu, "Sold Animals Label");
                    menu.sellingCorpsesLabel = Label(menu, "Selling Corpses Label");
                });
                blueprintMenu = ContextMenu<UIBlueprintContextMenu>("Blueprint Context Menu", menu =>
                    menu.missingResourcesList = Part<UIResourceTupleItem>(menu, null, true));
                HoverKit.Each<UIBlueprintContextMenu>(blueprintMenu.transform, menu => (menu.constructionFeeTip.hoverItem, menu.requiredFundsTip.hoverItem, menu.blueprintDetailHover.hoverItem) = (HoverKit.BlueprintCost, HoverKit.BlueprintFunds, HoverKit.BuildItem));
                feederMenu = ContextMenu<UIFeederDetailContextMenu>("Feeder Context Menu");
                groundStorageMenu = ContextMenu<UIGroundStorageDetailContextMenu>("Ground Storage Context Menu", menu =>
                {
                    // The auto toggle and a toggle per resource: one of them is on.
                    menu.togglesParent = UIChild(menu, "Toggles");
                    ToggleGroup group = menu.togglesParent.gameObject.AddComponent<ToggleGroup>();
                    menu.resourceToggle = Part<UIGroundStorageResourceToggle>(menu, null, true);
                    menu.resourceToggle.toggle.group = group;
                    menu.resourceItem = Part<ResourceListItem>(menu, null, true);
                });
                loadingSiteMenu = ContextMenu<UILoadingSiteContextMenu>("Loading Site Context Menu", menu =>
                {
                    menu.deliveryResourceItem = Part<QuestDeliveryResourceItem>(menu, null, true);
                    menu.excessContentItem = Part<ResourceListItem>(menu, null, true);
                });
                machinimaMenu = ContextMenu<UIMachinimaContextMenu>("Machinima Context Menu");
            }

            public static (UIDialogueName, GameObject)[] ContextMenus() => new[]
            {
                (UIDialogueName.ZoneContextMenu, zoneMenu), (UIDialogueName.StructureContextMenu, structureMenu),
                (UIDialogueName.BlueprintContextMenu, blueprintMenu), (UIDialogueName.FeederContextMenu, feederMenu),
                (UIDialogueName.GroundStorageContextMenu, groundStorageMenu), (UIDialogueName.LoadingSiteContextMenu, loadingSiteMenu),
                (UIDialogueName.MachinimaContextMenu, machinimaMenu),
            };

            /// <summary>The tenure scroll: the scroll that unrolls it is the dialogue's own object (rolled up,
            /// the scroll destroys its object), and the family preview lists the zones the family holds.</summary>
            public static GameObject ZoneTenure() => Dialogue<UIZoneTenure>("Zone Tenure", tenure =>
            {
                tenure.UIScrollDialogueScript = tenure.gameObject.AddComponent<UIScrollDialogue>().WithParts();
                tenure.familyPreview = Part<UIZoneTenureFamilyPreview>(tenure, preview =>
                    preview.ownershpiItemPrefab = Part<UIZoneNameDisplayItem>(preview, null, true).gameObject);
            }).gameObject;

            /// <summary>A context menu on a world-space canvas of its own, placed and scaled by its UIContextMenu.</summary>
            static GameObject ContextMenu<T>(string name, System.Action<T> setup = null) where T : Component => Dialogue<T>(name, menu =>
            {
                UIContextMenu contextMenu = menu.gameObject.AddComponent<UIContextMenu>();
                contextMenu.contextMenuRectTransform = (RectTransform)menu.transform;
                contextMenu.contextMenuRectTransform.sizeDelta = new Vector2(320, 240);
                contextMenu.canvas = menu.GetComponent<Canvas>();
                Set(menu, "UIContextMenuScript", contextMenu.WithParts());
                setup?.Invoke(menu);
            }).gameObject;

            /// <summary>A label that a menu copies into its list.</summary>
            static GameObject Label(Component menu, string name)
            {
                GameObject label = UIChild<TextMeshProUGUI>(menu, name).gameObject;
                label.SetActive(false);
                return label;
            }
        }
    }
}
