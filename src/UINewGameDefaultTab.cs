/*
 * Builds the first page of the new-game dialogue: settlement name, game mode, royalty choice, and
 * day, season and life length sliders. Init clones the option toggles from a template, preselects
 * them from LoadingManager's last game config and wires them so that each selection writes back
 * into that config. Game mode changes are forwarded to the dialogue, which revalidates module
 * dependencies and flags unsupported pages. ValidateConfirmDefaultSettings is the dialogue's check
 * for leaving this page or starting the game.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UINewGameDefaultTab : MonoBehaviour, IUITab {
    public UIMainMenuNewGame newGameScript;
    public TMP_InputField    settlementNameField;
    public ExtendedToggle    optionToggle;
    public RectTransform     gameModeParent;
    public RectTransform     royaltyParent;

    public GameSettingSlider dayLengthSlider;
    public GameSettingSlider seasonLengthSlider;
    public GameSettingSlider lifeLengthSlider;

    public GameObject settlementNameError;
    public Button     resetDayLengthSlider;
    public Button     resetSeasonLengthSlider;
    public Button     resetLifeLengthSlider;
    
    public void Init() {
        // Starts hidden; Open shows it when the tab controller selects it.
        gameObject.SetActive(false);

        settlementNameField.onValueChanged.AddListener(OnSettlementNameInputFieldChanged);
        settlementNameError.gameObject.SetActive(false);

        // An empty stored name leaves the field's existing text in place.
        if (LoadingManager.instance.lastGameConfig.settlementName != "") {
            settlementNameField.text = LoadingManager.instance.lastGameConfig.settlementName;
        }

        ToggleGroup gameModeGroup = gameModeParent.GetComponent<ToggleGroup>();
        var tutorial = InstantiateOptionToggle(gameModeParent, gameModeGroup, LocalizationManager.GetUIText("MainMenu_tutorial"), "MainMenu_tutorial_info");
        var standard = InstantiateOptionToggle(gameModeParent, gameModeGroup, LocalizationManager.GetUIText("MainMenu_standard"), "MainMenu_standard_info");
        
        // isOn is set before the listeners are added below, so the preselection does not run
        // OnGameModeSelected.
        tutorial.toggleToExtend.isOn = LoadingManager.instance.lastGameConfig.gameMode == GameMode.Tutorial;
        standard.toggleToExtend.isOn = LoadingManager.instance.lastGameConfig.gameMode == GameMode.Standard;

        tutorial.ExtendedToggleIsOn.AddListener(() => OnGameModeSelected(GameMode.Tutorial));
        standard.ExtendedToggleIsOn.AddListener(() => OnGameModeSelected(GameMode.Standard));

        resetDayLengthSlider.onClick.AddListener(() => dayLengthSlider.ResetDefaultValue());
        resetSeasonLengthSlider.onClick.AddListener(() => seasonLengthSlider.ResetDefaultValue());
        resetLifeLengthSlider.onClick.AddListener(() => lifeLengthSlider.ResetDefaultValue());
        
        ToggleGroup royaltyGroup = royaltyParent.GetComponent<ToggleGroup>();
        // Royalty options are built the same way as the game mode options, with an exclusive group
        // and preselection from the config.
        var royaltyKing = InstantiateOptionToggle(royaltyParent, royaltyGroup, LocalizationManager.GetDisplayName(RoyaltyType.King), "mainMenu_King_info");
        var royaltyQueen = InstantiateOptionToggle(royaltyParent, royaltyGroup, LocalizationManager.GetDisplayName(RoyaltyType.Queen), "mainMenu_Queen_info");
        royaltyKing.toggleToExtend.isOn  = LoadingManager.instance.lastGameConfig.royaltyType == RoyaltyType.King;
        royaltyQueen.toggleToExtend.isOn = LoadingManager.instance.lastGameConfig.royaltyType == RoyaltyType.Queen;
        royaltyKing.ExtendedToggleIsOn.AddListener(() => OnRoyaltySelected(RoyaltyType.King));
        royaltyQueen.ExtendedToggleIsOn.AddListener(() => OnRoyaltySelected(RoyaltyType.Queen));
        // singlePageMode is read at this moment, so it reflects whatever the dialogue set before
        // this Init ran.
        dayLengthSlider.Init(GameSettingSliderMode.DayLength, newGameScript.singlePageMode);
        seasonLengthSlider.Init(GameSettingSliderMode.SeasonLength, newGameScript.singlePageMode);
        lifeLengthSlider.Init(GameSettingSliderMode.LengthOfLife, newGameScript.singlePageMode);
    }

    /// <summary>
    /// Each edit writes the name straight into the config.
    /// </summary>
    public void OnSettlementNameInputFieldChanged(string s) {
        LoadingManager.instance.lastGameConfig.settlementName = s;
    }

    /// <summary>
    /// Clones the template toggle under the parent, joins it to the group, sets its label and first
    /// tooltip key, and activates the clone.
    /// </summary>
    private ExtendedToggle InstantiateOptionToggle(RectTransform parent, ToggleGroup toggleGroup, string label, string hoverKey) {
        GameObject instance = Instantiate(optionToggle.gameObject, parent);
        ExtendedToggle toggle = instance.GetComponent<ExtendedToggle>();
        toggle.SetToggleGroup(toggleGroup);
        toggle.SetLabel(label); 
        toggle.onHoverTooltip.variants[0].key = hoverKey;
        instance.gameObject.SetActive(true);
        return toggle;
    }

    /// <summary>
    /// Stores the choice and updates the king/queen preview immediately.
    /// </summary>
    public void OnRoyaltySelected(RoyaltyType royalty) {
        LoadingManager.instance.lastGameConfig.royaltyType = royalty;
        UIManager.instance.SetKingOrQueenAnimation(royalty == RoyaltyType.King
            ? UIKingOrQueenAnimationState.King : UIKingOrQueenAnimationState.Queen);
    }
    
    /// <summary>
    /// Writes the mode into the config, then has the dialogue revalidate module dependencies and
    /// mark or unmark the later pages as unsupported for Tutorial.
    /// </summary>
    public void OnGameModeSelected(GameMode mode) {
        LoadingManager.instance.lastGameConfig.gameMode = mode;
        newGameScript.ValidateGameModuleDependencies();
        newGameScript.OnGameModeSelected(mode);
    }

    /// <summary>
    /// Only an empty name fails. On failure the field gets focus and the error is shown, and
    /// nothing here hides the error again on success.
    /// </summary>
    public bool ValidateConfirmDefaultSettings() {
        if (settlementNameField.text == "") {
            settlementNameField.Select();
            settlementNameError.SetActive(true);
            return false;
        }

        return true;
    }
    
    public void Refresh() { }

    public bool OnTabClose() {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        return OnClose();
    }
    
    /// <summary>
    /// Removes every onValueChanged listener of the name field, including the one Init added.
    /// </summary>
    private bool OnClose() {
        settlementNameField.onValueChanged.RemoveAllListeners();
        gameObject.SetActive(false);
        return true;
    }

    /// <summary>
    /// Reports this page to the dialogue, which updates the navigation buttons for it.
    /// </summary>
    public void Open() {
        newGameScript.SetActiveTab(this, NewGamePageType.StandardSettings);
        gameObject.SetActive(true);
    }
}
