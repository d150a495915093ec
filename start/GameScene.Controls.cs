// The scene builder's part for the controls that the screens of the other parts lack: the input fields' hold
// on the game's keys, the dropdowns' lists, the sigil colour picker, the zone menu's edit and erase buttons,
// the main menu's version and links, the rebind overlay's conflict message, and the population book's parts
// in the sections that show and hide them.
using System;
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
        /// <summary>The addresses the main menu's link buttons open (placeholders: the pages are not known here).</summary>
        const string CommunityUrl = "https://community.example/", MailingListUrl = "https://mailinglist.example/";

        /// <summary>The controls of this part, on the screens and HUD pieces the other parts built.</summary>
        static void Controls(UIManager uiManager, BuildManager buildManager)
        {
            Dictionary<UIDialogueName, GameObject> screens = Get<UIDialogueLibrary>(uiManager, "dialogueLibrary").library
                .ToDictionary(item => item.dialogueName, item => item.dialoguePrefab);
            foreach (GameObject screen in screens.Values.Append(uiManager.gameObject))
                foreach (TMP_Dropdown dropdown in screen.GetComponentsInChildren<TMP_Dropdown>(true))
                    if (dropdown.template == null)
                        ControlKit.List(dropdown);
            ControlKit.ListParts(screens);
            ControlKit.SearchFields(screens[UIDialogueName.CheatScreen].GetComponent<UICheatDialogue>());

            // The sigil's colour picker, copied beside the colour button that opens it (the screen wires those
            // buttons only with the GreatHouses expansion active, which LoadingManager.IsDLCActive never reports).
            GameObject colorPicker = ControlKit.ColorPicker();
            screens[UIDialogueName.CharacterSelection].GetComponent<UICharacterSelectionScreen>().colorPickerPrefab = colorPicker;

            // While a field of a new game's screens has the focus the options keys do nothing; while one of
            // the game's own fields has it (the save's name among them), the camera, speed and save keys neither.
            foreach (var (name, screen) in screens)
                ControlKit.LockKeys(screen, name == UIDialogueName.StartNewGame || name == UIDialogueName.CharacterSelection);
            ControlKit.LockKeys(colorPicker, true);

            // The zone menu's buttons to repaint and to erase its zone, and the zone icon's edit button.
            UIZoneContextMenu zoneMenu = uiManager.UIZoneContextMenuPrefab.GetComponent<UIZoneContextMenu>();
            EditZoneButton edit = ControlKit.MenuButton<EditZoneButton>(zoneMenu, "Edit Zone Button");
            edit.button = edit.GetComponent<Button>();
            edit.zoneContextMenu = zoneMenu;
            EraseZoneButton erase = ControlKit.MenuButton<EraseZoneButton>(zoneMenu, "Erase Zone Button");
            erase.button = erase.GetComponent<Button>();
            erase.zoneContextMenu = zoneMenu;
            ZoneIconOverlay zoneIcon = buildManager.zoneUIIconPrefab.GetComponent<ZoneIconOverlay>();
            EditZoneButton iconEdit = zoneIcon.zoneEditButton.gameObject.AddComponent<EditZoneButton>();
            iconEdit.button = zoneIcon.zoneEditButton;
            iconEdit.zoneIconOverlay = zoneIcon;

            // The main menu's version, and its links to the community and the mailing list.
            UIMainMenu mainMenu = Get<UIMainMenu>(uiManager, "mainMenuScript");
            UIChild<TextMeshProUGUI>(mainMenu, "Build Version").gameObject.AddComponent<UIBuildVersion>();
            foreach (var (button, url) in new[] { (mainMenu.mainButtons.discordButton, CommunityUrl), (mainMenu.mainButtons.mailingListButton, MailingListUrl) })
            {
                UIOpenToWebpage link = button.gameObject.AddComponent<UIOpenToWebpage>();
                link.button = button;
                link.url = url;
            }

            // The rebind overlay's conflict panel: its message and its two answers.
            UIRebindOverlay rebindOverlay = uiManager.rebindOverlay;
            UIChild<TextMeshProUGUI>(rebindOverlay.conflicting.transform, "Message").gameObject.AddComponent<UILabel>().labelKey = "MainMenu_bindingConflict";
            rebindOverlay.confirmConflictingButton.transform.SetParent(rebindOverlay.conflicting.transform, false);
            rebindOverlay.cancelConflictingButton.transform.SetParent(rebindOverlay.conflicting.transform, false);

            ControlKit.InSections(screens[UIDialogueName.FamilyDetail].GetComponent<UIPopulationBook>());
        }

        /// <summary>The finances book's row: the label of what it spent, that rises from its confirm button.</summary>
        static GameObject SpentLabel(UIWarehouseResourceListItem row) => Part<UISpendingLabel>(row, label =>
        {
            label.screenSpace = true;
            label.parent = (RectTransform)label.transform;
        }, true).gameObject;

        static class ControlKit
        {
            /// <summary>A dropdown's list as Unity makes it: a hidden template whose content holds the item
            /// (a toggle with its label) that the dropdown copies for each option.</summary>
            public static void List(TMP_Dropdown dropdown)
            {
                RectTransform template = UIChild(dropdown, "Template");
                Toggle item = UIChild<Toggle>(UIChild(UIChild(template, "Viewport"), "Content"), "Item");
                UIChild<TextMeshProUGUI>(item, "Item Label");
                template.gameObject.SetActive(false);
                dropdown.template = template;
            }

            /// <summary>The scripts of the lists and their items: the tenure scroll's family list previews the
            /// family under the pointer and keeps its menu open while it is; the feeder's and the
            /// machinima's lists keep their menu open; the settings' font lists show each font in itself,
            /// the language list each language in a font that has it.</summary>
            public static void ListParts(Dictionary<UIDialogueName, GameObject> screens)
            {
                UIZoneTenure tenure = screens[UIDialogueName.ZoneTenure].GetComponent<UIZoneTenure>();
                Monitor(tenure.familyDropdown, tenure.familyDropdownMonitor).AddComponent<UIFamilyPreviewDropdownCancel>().zoneTenure = tenure;
                FamilyDropdownPreviewUpdater preview = Item(tenure.familyDropdown).AddComponent<FamilyDropdownPreviewUpdater>();
                preview.tenureScript = tenure;
                preview.itemLabel = Label(tenure.familyDropdown);
                UIFeederDetailContextMenu feeder = screens[UIDialogueName.FeederContextMenu].GetComponent<UIFeederDetailContextMenu>();
                Monitor(feeder.dropdown, feeder.dropdownMonitor);
                UIMachinimaContextMenu machinima = screens[UIDialogueName.MachinimaContextMenu].GetComponent<UIMachinimaContextMenu>();
                Monitor(machinima.dropdown, machinima.dropdownMonitor);

                UIMainMenuSettings settings = screens[UIDialogueName.Settings].GetComponent<UIMainMenuSettings>();
                foreach (TMP_Dropdown fonts in new[] { settings.fontMainDropdown, settings.fontSecondaryDropdown })
                    Label(fonts).gameObject.AddComponent<FontDropdownItem>();
                TMP_Text language = Label(settings.languageDropdown);
                ForceFontForLanguages languageFont = language.gameObject.AddComponent<ForceFontForLanguages>();
                languageFont.text = language;
                languageFont.controller = language.GetComponent<TextFontController>() ?? language.gameObject.AddComponent<TextFontController>();
                FontOption[] fontOptions = Resources.LoadAll<FontOption>("ScriptableObjects/FontOptions/Main/");
                languageFont.detectedID = Enum.GetValues(typeof(LanguageID)).Cast<LanguageID>().Where(id => id != LanguageID.Undefined)
                    .Select(id => new global::Tuple<LanguageID, FontOption>(id, fontOptions.FirstOrDefault(font => (font.supportsLanguages & id) != 0)))
                    .Where(pair => pair.second != null).ToList();
            }

            /// <summary>The template's monitor of the list's life, whose menu stays open while it is.</summary>
            static GameObject Monitor(TMP_Dropdown dropdown, UIDropdownOpenMonitor monitor)
            {
                GameObject template = dropdown.template.gameObject;
                template.AddComponent<UIDropdownOpenMonitorContent>().monitor = monitor;
                return template;
            }

            static GameObject Item(TMP_Dropdown dropdown) => dropdown.template.GetComponentInChildren<Toggle>(true).gameObject;

            static TMP_Text Label(TMP_Dropdown dropdown) => Item(dropdown).GetComponentInChildren<TMP_Text>(true);

            /// <summary>A field beside each of the cheat screen's long lists (the resources and the
            /// professions), whose typed text filters the list.</summary>
            public static void SearchFields(UICheatDialogue cheats)
            {
                foreach (TMP_Dropdown list in new[] { cheats.resourceDropdown, cheats.professionDropdown })
                {
                    UISearchDropdown search = UIChild<UISearchDropdown>(list.transform.parent, list.name + " Search");
                    Set(search, "dropdown", list);
                    Set(search, "inputField", UIChild<TMP_InputField>(search, "Input Field"));
                }
            }

            /// <summary>The sigil's colour picker: the hue slider and strip, the square of saturation and
            /// value with its marker, the hex field, the preset colours (copied from their button) and the
            /// confirm button.</summary>
            public static GameObject ColorPicker()
            {
                ColorPickerControl picker = Prefab("Color Picker", typeof(RectTransform)).AddComponent<ColorPickerControl>();
                SVImageControl square = picker.svImageControl = UIChild<SVImageControl>(picker, "Saturation Value");
                square.rectTransform = (RectTransform)square.transform;
                square.rectTransform.sizeDelta = new Vector2(160, 160);
                square.cc = picker;
                picker.saturationValueImage = square.gameObject.AddComponent<RawImage>();
                square.pickerImage = UIChild<Image>(square, "Picker");
                square.pickerTransform = (RectTransform)square.pickerImage.transform;
                picker.presetColorsParent = UIChild(picker, "Preset Colors");
                picker.presetColorPrefab = UIChild<Button>(picker.presetColorsParent, "Preset Color");
                picker.presetColorPrefab.gameObject.AddComponent<Image>();
                picker.presetColorPrefab.gameObject.SetActive(false);
                return picker.WithControls().gameObject;
            }

            /// <summary>Each input field of the screen keeps the keys from the game while it has the focus:
            /// the options keys only, or the camera, the global keys (speed, saves) and the options keys.</summary>
            public static void LockKeys(GameObject screen, bool optionsOnly)
            {
                foreach (TMP_InputField field in screen.GetComponentsInChildren<TMP_InputField>(true))
                {
                    if (optionsOnly)
                        field.gameObject.AddComponent<UIInputFieldInputLock>();
                    else
                        field.gameObject.AddComponent<InputEditOn>().inputField = field;
                }
            }

            /// <summary>A button of the menu with the script T, that holds the button.</summary>
            public static T MenuButton<T>(Component menu, string name) where T : Component
            {
                Button button = UIChild<Button>(menu, name);
                button.gameObject.AddComponent<Image>();
                return button.gameObject.AddComponent<T>();
            }

            /// <summary>The population book's parts in the sections that the book shows and hides with them:
            /// the High Council's seats in its content, and the ruling actions, with the promotions in
            /// theirs, in the selected person's name and actions (shown only while someone is selected).</summary>
            public static void InSections(UIPopulationBook book)
            {
                foreach (NPCTreeItem seat in new[] { book.highCouncilRuler, book.highCouncilRulerPartner, book.masterOfCoin, book.masterOfLaw, book.marshal,
                    book.masterOfAffairs, book.highCouncilBishop, book.highCouncilMinister, book.highCouncilExecutioner, book.highCouncilIntelligenceOfficer })
                    seat.transform.SetParent(book.highCouncilContent, false);
                book.rulingActionsTransform.SetParent(book.NPCNameAndActions, false);
                foreach (Component action in new Component[] { book.proposeMarriageAction, book.sendToClergyButton, book.forceToServantButton, book.enlistToMilitaryButton,
                    book.sendToPrisonButton, book.sendBackToFamilyButton, book.assassinateButton, book.cancelAssassinationButton, book.promoteActionsParent })
                    action.transform.SetParent(book.rulingActionsTransform, false);
                foreach (Component promotion in new Component[] { book.promoteToGeneral, book.promoteToExecutioner, book.promoteToIntelligenceOfficer, book.promoteToMasterOfCoin,
                    book.promoteToMasterOfLaw, book.promoteToMarshal, book.promoteToMasterOfAffairs, book.promoteToBishop, book.promoteToMinister, book.removeImportantRole })
                    promotion.transform.SetParent(book.promoteActionsParent, false);
                book.assignedRoleWrapper.transform.SetParent(book.promoteActionsParent, false);
            }
        }
    }
}
