/*
 * Runs the multi-page new-game dialogue, keeping its settings in LoadingManager's shared last game
 * config, which is serialized on quick start and on close. Init maps each page type to its tab
 * item, wires the footer buttons and opens the requested page. Each tab's Open then reports back
 * through SetActiveTab, so this class always knows the current page. Back and Next walk the fixed
 * order StandardSettings, CreateMap, GameModuleSettings, DifficultySettings, StartingFamilies by
 * clicking the target tab's button, so the tab controller performs the switch. In single-page mode
 * the tab strip and the navigation and start buttons are hidden, and Close does not step back.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMainMenuNewGame : MonoBehaviour, IUIDialogue {
    public UIDeskScreen UIDeskScreenScript;
    public Button previousButton;
    public Button nextButton;
    public Button startGameButton;
    public Button closeButton;
    public VerticalLayoutGroup innerLayoutGroup;
    public UITabController tabController;
    private IUITab              activeTabScript;
    private Dictionary<NewGamePageType, UINewGameTabItem> newGameTabs;
    [SerializeField]
    private UINewGameDefaultTab defaultTab;
    [SerializeField]
    private UINewGameModulesTab modulesTab;
    [SerializeField]
    private UINewGameDifficultyTab difficultiesTab;
    [SerializeField]
    private UINewGameStartingFamiliesTab startingFamiliesTab;
    [SerializeField]
    private UINewGameWorldEditorTab worldEditorTab;
    private NewGamePageType currentNewGamePage;
    public bool singlePageMode;

    /// <summary>
    /// Called from a tab's Open. Previous is hidden on the first page and Next on the last. In
    /// Tutorial mode Next is clickable only on StandardSettings, so a tutorial game cannot move
    /// past the first page with Next.
    /// </summary>
    public void SetActiveTab(IUITab newTab, NewGamePageType tabName) {
        activeTabScript     = newTab;
        currentNewGamePage  = tabName;
        previousButton.gameObject.SetActive(!singlePageMode && currentNewGamePage != NewGamePageType.StandardSettings);
        nextButton.gameObject.SetActive(!singlePageMode && currentNewGamePage != NewGamePageType.StartingFamilies);
        nextButton.interactable = LoadingManager.instance.lastGameConfig.gameMode != GameMode.Tutorial ||
                                  currentNewGamePage == NewGamePageType.StandardSettings;
    }

    /// <summary>
    /// Navigates by invoking the target tab button's click rather than opening the tab directly, so
    /// the tab controller runs its normal switch and the target's Open then calls SetActiveTab. It
    /// needs newGameTabs filled by Init; a page missing from the map throws KeyNotFoundException.
    /// </summary>
    private void SwitchPage(NewGamePageType toNewGamePage) {
        if (currentNewGamePage != toNewGamePage) {
            newGameTabs[toNewGamePage].button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Steps one page back in the fixed order. On StandardSettings no case matches, so nothing
    /// happens.
    /// </summary>
    public void OnBackClick() {
        switch (currentNewGamePage) {
            case NewGamePageType.CreateMap:
                SwitchPage(NewGamePageType.StandardSettings);
                break;
            case NewGamePageType.GameModuleSettings:
                SwitchPage(NewGamePageType.CreateMap);
                break;
            case NewGamePageType.DifficultySettings:
                SwitchPage(NewGamePageType.GameModuleSettings);
                break;
            case NewGamePageType.StartingFamilies:
                SwitchPage(NewGamePageType.DifficultySettings);
                break;
        }
    }

    public void OnCloseClick() {
        UIManager.instance.CloseUIDialogue(this, true);   
    }

    /// <summary>
    /// Tutorial mode flags the module, difficulty and starting-family pages as unsupported, and any
    /// other mode clears the flag. CreateMap and StandardSettings are left untouched.
    /// </summary>
    public void OnGameModeSelected(GameMode mode) {
        newGameTabs[NewGamePageType.GameModuleSettings].MarkUnsupported(mode == GameMode.Tutorial);
        newGameTabs[NewGamePageType.DifficultySettings].MarkUnsupported(mode == GameMode.Tutorial);
        newGameTabs[NewGamePageType.StartingFamilies].MarkUnsupported(mode == GameMode.Tutorial);
    }

    /// <summary>
    /// Starts the game from whatever page is open. The settlement name is validated only when the
    /// current page is StandardSettings; on other pages the field text is taken as it stands.
    /// </summary>
    public void OnQuickStartClick() {
        if (currentNewGamePage == NewGamePageType.StandardSettings && !defaultTab.ValidateConfirmDefaultSettings()) {
            return;
        }
        
        // For a tutorial game, the difficulty and module tabs are reset to their tutorial presets
        // before the config is saved, overriding what the player chose there.
        if (LoadingManager.instance.lastGameConfig.gameMode == GameMode.Tutorial) {
            difficultiesTab.SetTutorialGameMode();
            modulesTab.SetTutorialGameModules();
        }
        // The name is copied from the field before SerializeConfigData, so the saved config and
        // the new game both get the current text.
        LoadingManager.instance.lastGameConfig.settlementName = defaultTab.settlementNameField.text;
        LoadingManager.instance.SerializeConfigData();
        LoadingManager.instance.InitiateNewGame();
    }

    /// <summary>
    /// Leaving StandardSettings requires a non-empty settlement name; if validation fails, the page
    /// stays and the error is shown. StartingFamilies has no case, so Next does nothing there, and
    /// SetActiveTab hides the button on that page anyway.
    /// </summary>
    public void OnNextClick() {
        switch (currentNewGamePage) {
            case NewGamePageType.StandardSettings:
                if (!defaultTab.ValidateConfirmDefaultSettings()) {
                    return;
                }
                LoadingManager.instance.lastGameConfig.settlementName = defaultTab.settlementNameField.text;
                SwitchPage(NewGamePageType.CreateMap);
                break;
            case NewGamePageType.CreateMap:
                SwitchPage(NewGamePageType.GameModuleSettings);
                break;
            case NewGamePageType.GameModuleSettings:
                SwitchPage(NewGamePageType.DifficultySettings);
                break;
            case NewGamePageType.DifficultySettings:
                SwitchPage(NewGamePageType.StartingFamilies);
                break;
        }
    }
    
    public GameObject GetParentGameObject() {
        return gameObject;
    }

    /// <summary>
    /// Cache state belongs to the desk screen, not to this dialogue.
    /// </summary>
    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }
    
    public void InitForCache() {
    }

    public UIDialogueName GetName() {
        return UIDialogueName.StartNewGame;
    }

    /// <summary>
    /// Runs when the desk screen reports that it opened; Init registers it. Removing all listeners
    /// afterwards makes it fire once, so each later Init must register it again.
    /// </summary>
    public void DeskScreenOpened() {
        tabController.Open();
        UIDeskScreenScript.onDialogueOpen.RemoveAllListeners();
    }

    /// <summary>
    /// Menu interaction stays off while the dialogue is up; Close turns it back on.
    /// </summary>
    public void Open() {
        UIManager.instance.ToggleMainMenuInteractivity(false);
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Unless forced or in single-page mode, closing from any page after the first acts as Back and
    /// returns false, so the dialogue stays open. For example, on DifficultySettings it moves to
    /// GameModuleSettings. Only from StandardSettings, or when forced, does it save the config,
    /// clear the king/queen animation, restore menu interaction and animate the desk screen closed.
    /// </summary>
    public bool Close(bool forceClose) {
        if (!singlePageMode && !forceClose && currentNewGamePage != NewGamePageType.StandardSettings) {
            OnBackClick();
            return false;
        }
        LoadingManager.instance.SerializeConfigData();
        UIManager.instance.SetKingOrQueenAnimation(UIKingOrQueenAnimationState.Nobody);
        UIManager.instance.ToggleMainMenuInteractivity(true);
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    /// <summary>
    /// Must run before the dialogue is used, because it builds newGameTabs, which SwitchPage and
    /// OnGameModeSelected index into. Every tab item is cast to UINewGameTabItem, and any other
    /// type yields null and fails on tabName. A duplicate tabName makes Add throw.
    /// </summary>
    public void Init(bool singlePageMode = false, NewGamePageType openInNewGamePage = NewGamePageType.StandardSettings) {
        this.singlePageMode = singlePageMode;
        startGameButton.gameObject.SetActive(!singlePageMode);
        tabController.Init();
        // Bottom padding drops from 80 to 40 in single-page mode, where the navigation and start
        // buttons are hidden.
        innerLayoutGroup.padding.bottom = singlePageMode ? 40 : 80;
        newGameTabs = new Dictionary<NewGamePageType, UINewGameTabItem>();
        foreach (var item in tabController.tabItems) {
            UINewGameTabItem uiNewGameTabItem = item as UINewGameTabItem;
            newGameTabs.Add(uiNewGameTabItem.tabName, uiNewGameTabItem);
        }
        // Each handler is removed before it is added, so repeated Init calls don't stack duplicate
        // handlers on the buttons.
        closeButton.onClick.RemoveListener(OnCloseClick);
        closeButton.onClick.AddListener(OnCloseClick);
        previousButton.onClick.RemoveListener(OnBackClick);
        previousButton.onClick.AddListener(OnBackClick);
        nextButton.onClick.RemoveListener(OnNextClick);
        nextButton.onClick.AddListener(OnNextClick);
        startGameButton.onClick.RemoveListener(OnQuickStartClick);
        startGameButton.onClick.AddListener(OnQuickStartClick);
        // Previous starts hidden. SetActiveTab sets both navigation buttons again once the opening
        // tab reports in.
        previousButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(!singlePageMode);
        startGameButton.gameObject.SetActive(!singlePageMode);
        tabController.gameObject.SetActive(!singlePageMode);
        // The preview follows the stored royalty type, and any value other than King shows Queen.
        UIManager.instance.SetKingOrQueenAnimation(LoadingManager.instance.lastGameConfig.royaltyType == RoyaltyType.King 
            ? UIKingOrQueenAnimationState.King : UIKingOrQueenAnimationState.Queen);
        // Dependencies are validated and unsupported pages flagged before the first tab opens, so
        // the initial page reflects the stored game mode.
        ValidateGameModuleDependencies();
        OnGameModeSelected(LoadingManager.instance.lastGameConfig.gameMode);

        // Opens the requested page through the controller. If no tab item matches, no switch
        // happens here.
        foreach (var iuiTabItem in tabController.tabItems) {
            UINewGameTabItem uiNewGameTabItem = iuiTabItem as UINewGameTabItem;
            if (uiNewGameTabItem.tabName == openInNewGamePage) {
                tabController.SwitchTab(iuiTabItem);
                break;
            }
        }
        // DeskScreenOpened removes this listener again after it fires.
        UIDeskScreenScript.onDialogueOpen.AddListener(DeskScreenOpened);
    }
    
    /// <summary>
    /// Called from Init and again whenever the default tab changes the game mode.
    /// </summary>
    public void ValidateGameModuleDependencies() {
        modulesTab.ValidateGameModuleDependencies();
        difficultiesTab.ValidateGameModuleDependencies();
        startingFamiliesTab.ValidateGameModuleDependencies();
    }
}
