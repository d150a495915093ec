/*
 * Drives the main menu's button panel, which serves both the front-end menu and the in-game pause
 * menu. Start wires each button to open a dialogue through UIManager or to call the loading,
 * camera or application layer. Init must then be told which context applies: it shows or hides
 * buttons to match and stores the flag that OnContinueAction reads later. Continue either loads a
 * save or closes the menu, depending on that flag, and ToggleButtonsInteractable locks or unlocks
 * most buttons at once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;
using System.Runtime.CompilerServices;
using UnityEngine.UI;

public class UIMainMenuMainButtons : MonoBehaviour
{
    public UIMainMenu mainMenu;
    public Button continueButton;
    public Button newGameButton;
    public Button saveGameButton;
    public Button loadGameButton;
    public Button gameModulesButton;
    public Button difficultyButton;
    public Button settingsButton;
    public Button creditsButton;
    public Button quitToMenuButton;
    public Button quitGameButton;
    public Button discordButton;
    public Button mailingListButton;
    public Image galriBex;
    public Image zalbedor;
    public Button takeScreenshot;
    public TMP_Text mapSeed;
    public GameObject newVersionParent;
    public Button openChangelog;
    /// <summary>
    /// Set only by Init and false until then, so OnContinueAction takes the in-game branch if Init
    /// has not run.
    /// </summary>
    bool isInMainMenu;
    // Start is called before the first frame update
    void Start()
    {
        continueButton.onClick.AddListener(delegate { OnContinueAction(); });
        newGameButton.onClick.AddListener(OnNewGamePressed);
        // Each dialogue button follows the same pattern: instantiate by name, cast to the concrete
        // screen type, call Init, then Open, so the screen is configured before it is shown.
        saveGameButton.onClick.AddListener(delegate { UIMainMenuSaveGame element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.SaveGame) as UIMainMenuSaveGame; element.Init(); element.Open(); });
        loadGameButton.onClick.AddListener(delegate { UIMainMenuLoadGame element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.LoadGame) as UIMainMenuLoadGame; element.Init(); element.Open(); });
        settingsButton.onClick.AddListener(delegate { UIMainMenuSettings element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.Settings) as UIMainMenuSettings; element.Init(); element.Open(); });
        creditsButton.onClick.AddListener(delegate { UICreditsScreen element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CreditsDialogue) as UICreditsScreen; element.Init(); element.Open(); });
        // Difficulty and game modules reuse the new-game dialogue but pass true and jump straight
        // to their own page, while OnNewGamePressed passes false and starts on the standard page.
        difficultyButton.onClick.AddListener(delegate { UIMainMenuNewGame element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.StartNewGame) as UIMainMenuNewGame; element.Init(true, NewGamePageType.DifficultySettings); element.Open(); });
        gameModulesButton.onClick.AddListener(delegate { UIMainMenuNewGame element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.StartNewGame) as UIMainMenuNewGame; element.Init(true, NewGamePageType.GameModuleSettings); element.Open(); });
        openChangelog.onClick.AddListener(delegate { UIChangelogScreen screen = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ChangelogDialogue) as UIChangelogScreen; screen.Init(); screen.Open(); });
        quitToMenuButton.onClick.AddListener(delegate { LoadingManager.instance.ExitToMainMenu(); });
        quitGameButton.onClick.AddListener(delegate { Application.Quit(); });
        takeScreenshot.onClick.AddListener(delegate { CameraManager.instance.OnTakeScreenshot(); });
    }

    public void OnNewGamePressed()
    {
        UIMainMenuNewGame element = UIManager.instance.InstantiateUIDialogue(UIDialogueName.StartNewGame) as UIMainMenuNewGame;
        element.Init(false, NewGamePageType.StandardSettings);
        element.Open();
    }

    /// <summary>
    /// Called with true for the front-end menu and false in-game. In the front-end menu, Continue
    /// appears only when LoadingManager reports at least one save file, and Save is hidden.
    /// In-game, Continue is always shown, Save is hidden once the game is over, and the seed label
    /// becomes the localized UI_Seed text, a colon and the world seed.
    /// </summary>
    public void Init(bool isInMainMenu)
    {
        this.isInMainMenu = isInMainMenu;
        newVersionParent.gameObject.SetActive(isInMainMenu);
        quitToMenuButton.gameObject.SetActive(!isInMainMenu);
        newGameButton.gameObject.SetActive(isInMainMenu);
        difficultyButton.gameObject.SetActive(!isInMainMenu);
        gameModulesButton.gameObject.SetActive(!isInMainMenu);
        takeScreenshot.gameObject.SetActive(!isInMainMenu);
        mapSeed.gameObject.SetActive(!isInMainMenu);
        newVersionParent.gameObject.SetActive(isInMainMenu);

        if (isInMainMenu)
        {
            List<System.IO.FileInfo> saveGameFiles = LoadingManager.instance.GetSaveGameFiles();
            if (saveGameFiles.Count == 0)
            { //hide continue button
                continueButton.gameObject.SetActive(false);
            }
            else
            {
                continueButton.gameObject.SetActive(true);
            }
            saveGameButton.gameObject.SetActive(false);
        }
        else
        {
            continueButton.gameObject.SetActive(true);
            saveGameButton.gameObject.SetActive(!GameManager.instance.IsGameOver());
            mapSeed.text = LocalizationManager.GetUIText("UI_Seed") + ": " + WorldManager.instance.seed;
        }
    }

    /// <summary>
    /// In the front-end menu the save list is fetched again rather than taken from Init. If no
    /// saves remain, the button is hidden instead of indexing an empty list; otherwise the first
    /// entry returned is loaded by file name. In-game, continuing just closes the menu.
    /// </summary>
    public void OnContinueAction()
    {
        if (isInMainMenu)
        {
            List<System.IO.FileInfo> saveGameFiles = LoadingManager.instance.GetSaveGameFiles();
            if (saveGameFiles.Count == 0)
            { //hide continue button
                continueButton.gameObject.SetActive(false);
            }
            else
            {
                LoadingManager.instance.LoadGame(saveGameFiles[0].Name);
            }
        }
        else
        {
            mainMenu.Close();
        }
    }

    /// <summary>
    /// Covers the twelve buttons listed below; the screenshot and changelog buttons are not
    /// touched.
    /// </summary>
    public void ToggleButtonsInteractable(bool val)
    {
        continueButton.interactable = val;
        newGameButton.interactable = val;
        saveGameButton.interactable = val;
        loadGameButton.interactable = val;
        settingsButton.interactable = val;
        creditsButton.interactable = val;
        difficultyButton.interactable = val;
        gameModulesButton.interactable = val;
        quitToMenuButton.interactable = val;
        quitGameButton.interactable = val;
        discordButton.interactable = val;
        mailingListButton.interactable = val;
    }
}
