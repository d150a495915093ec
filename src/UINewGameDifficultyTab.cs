/*
 * Runs the difficulty page of the new-game menu. It builds one slider per difficulty option and
 * adds preset buttons, a randomize button, a lock toggle, and an import code that can be saved as
 * named templates. Each change is written to GameManager.instance when
 * newGameScript.singlePageMode is set, and to LoadingManager.instance.lastGameConfig otherwise.
 * After a change the sliders are refreshed without notification and the code text is rebuilt from
 * lastGameConfig. Init must run before the other methods, because it creates the slider dictionary
 * they iterate and fills the template dropdown, whose last entry always stands for "no template".
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Both IUITab close paths go through OnClose, which only hides the page and returns true, so
/// leaving this tab is never blocked.
/// </summary>
public class UINewGameDifficultyTab : MonoBehaviour, IUITab
{
    // Fields
    public UIMainMenuNewGame newGameScript;

    /// <summary>
    /// In single-page mode this toggle is read-only and mirrors GameManager's lock; otherwise
    /// changing it writes lastGameConfig.lockedDifficultyOptions.
    /// </summary>
    public Toggle lockDifficulty;

    public Button minDifficulty;

    public Button easyDifficulty;

    public Button normalDifficulty;

    public Button hardDifficulty;

    public Button maxDifficulty;

    /// <summary>
    /// Inactive template slider; Init clones it once per option and never registers the template
    /// itself.
    /// </summary>
    public GameSettingSlider gameSettingSlider;

    public RectTransform difficultyOptionsContent;

    [Header("Difficulty Import Settings")]
    public TMP_InputField difficultySettingsImportCodeInputField;

    public Button difficultySettingsImportConfirmCode;

    public Button difficultySettingsImportCopyCode;

    public Button difficultySettingsImportRandomize;

    /// <summary>
    /// Shown while either the code error label or the template-name error label is active; each
    /// method that hides one label recomputes it from the other.
    /// </summary>
    public GameObject difficultySettingsImportErrorWrapper;

    public GameObject difficultySettingsImportErrorLabel;

    /// <summary>
    /// Shown when a template name is confirmed while the name field is empty.
    /// </summary>
    public GameObject difficultySettingsImportTemplateErrorLabel;

    public Button difficultySettingsImportStoreTemplate;

    /// <summary>
    /// Holds the stored template names in the same order as
    /// importSettingsTemplates.difficultyTemplates, plus a trailing "none" entry at index Count -
    /// 1.
    /// </summary>
    public TMP_Dropdown difficultySettingsImportTemplatesDropdown;

    public Button difficultySettingsImportLoadTemplate;

    public Button difficultySettingsImportDeleteTemplate;

    public TMP_InputField difficultySettingsImportTemplateNameInputField;

    public Button difficultySettingsImportConfirmTemplateName;

    /// <summary>
    /// Maps each difficulty option to its cloned slider; it is null until Init runs, and every bulk
    /// update iterates it.
    /// </summary>
    private Dictionary<DifficultyOption, GameSettingSlider> difficultyOptionSliders;

    // Methods
    public void Init()
    {
        // The page starts hidden and only becomes visible through Open.
        this.gameObject.SetActive(false);
        // In single-page mode a locked difficulty disables every editing control, and the template
        // dropdown with its load and delete buttons is hidden outright.
        if (this.newGameScript.singlePageMode)
        {
            bool unlocked = !GameManager.instance.lockedDifficulty;
            this.difficultySettingsImportConfirmCode.interactable = unlocked;
            this.difficultySettingsImportRandomize.interactable = unlocked;
            this.difficultySettingsImportStoreTemplate.interactable = unlocked;
            this.minDifficulty.interactable = unlocked;
            this.easyDifficulty.interactable = unlocked;
            this.normalDifficulty.interactable = unlocked;
            this.hardDifficulty.interactable = unlocked;
            this.maxDifficulty.interactable = unlocked;
            this.difficultySettingsImportCodeInputField.interactable = unlocked;
            this.difficultySettingsImportTemplatesDropdown.gameObject.SetActive(unlocked);
            this.difficultySettingsImportLoadTemplate.gameObject.SetActive(unlocked);
            this.difficultySettingsImportDeleteTemplate.gameObject.SetActive(unlocked);
        }

        this.difficultySettingsImportCopyCode.onClick.AddListener(this.OnCopyDifficultyImportCode);
        this.difficultySettingsImportConfirmCode.onClick.AddListener(this.OnDifficultySettingsImportConfirmCodeClick);
        this.difficultySettingsImportErrorLabel.SetActive(false);
        this.difficultySettingsImportErrorWrapper.SetActive(false);
        this.difficultySettingsImportTemplateErrorLabel.SetActive(false);
        // Outside single-page mode this puts the controls into normal, non-naming mode, which also
        // enables the store and randomize buttons. It is skipped in single-page mode so the
        // lock-based settings above are not overwritten.
        if (!this.newGameScript.singlePageMode)
        {
            this.ToggleStoreDifficultySettingsImportMode(false);
        }

        this.difficultyOptionSliders = new Dictionary<DifficultyOption, GameSettingSlider>();
        // Only the options the config reports for the current version get a slider.
        foreach (DifficultyOption option in LoadingManager.instance.lastGameConfig.GetDifficultyOptionsForCurrentVersion())
        {
            GameObject sliderObject = UnityEngine.Object.Instantiate<GameObject>(this.gameSettingSlider.gameObject, this.difficultyOptionsContent);
            GameSettingSlider slider = sliderObject.GetComponent<GameSettingSlider>();
            slider.Init(option, this.newGameScript.singlePageMode);
            // The slider value is ignored here; any change simply rebuilds the whole import code
            // from the config.
            slider.slider.onValueChanged.AddListener((float sliderValue) => this.UpdateDifficultyOptionsImportCode());
            sliderObject.SetActive(true);
            this.difficultyOptionSliders.Add(option, slider);
        }

        this.difficultySettingsImportStoreTemplate.onClick.AddListener(this.OnDifficultySettingsImportStoreTemplateClick);
        this.difficultySettingsImportLoadTemplate.onClick.AddListener(this.OnDifficultySettingsImportLoadTemplateClick);
        this.difficultySettingsImportDeleteTemplate.onClick.AddListener(this.OnDifficultySettingsImportDeleteTemplateClick);
        this.difficultySettingsImportConfirmTemplateName.onClick.AddListener(this.OnDifficultySettingsImportConfirmTemplateNameClick);

        List<TMP_Dropdown.OptionData> templateOptions = new List<TMP_Dropdown.OptionData>();
        foreach (DifficultyImportSettingsTemplate template in LoadingManager.instance.importSettingsTemplates.difficultyTemplates)
        {
            templateOptions.Add(new TMP_Dropdown.OptionData(template.templateName));
        }
        // The "none" entry goes last, so the template indices line up with the dropdown indices.
        // For example, with 2 templates the dropdown has 3 entries and index 2 means none.
        templateOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText(key:  "NoneLabelFeminine")));
        this.difficultySettingsImportTemplatesDropdown.options = templateOptions;
        this.difficultySettingsImportTemplatesDropdown.onValueChanged.AddListener(this.OnDifficultySettingsImportTemplatesDropdownChanged);
        // Nothing is selected at first, so load and delete stay disabled. SetValueWithoutNotify on
        // the next line keeps the change handler from re-enabling them.
        this.difficultySettingsImportLoadTemplate.interactable = false;
        this.difficultySettingsImportDeleteTemplate.interactable = false;
        this.difficultySettingsImportTemplatesDropdown.SetValueWithoutNotify(input:  templateOptions.Count - 1);
        this.UpdateDifficultyOptionsImportCode();

        this.difficultySettingsImportRandomize.onClick.AddListener(this.OnRandomizeDifficulty);
        // The lock can only be edited when setting up a new game, not in single-page mode.
        this.lockDifficulty.interactable = !this.newGameScript.singlePageMode;
        this.lockDifficulty.onValueChanged.AddListener(this.OnLockDifficultyChanged);
        if (this.newGameScript.singlePageMode)
        {
            this.lockDifficulty.SetIsOnWithoutNotify(GameManager.instance.lockedDifficulty);
        }
        else
        {
            this.lockDifficulty.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.lockedDifficultyOptions);
        }

        this.minDifficulty.onClick.AddListener(() => this.SetAllDifficulty(DifficultyClass.Min));
        this.easyDifficulty.onClick.AddListener(() => this.SetAllDifficulty(DifficultyClass.Easy));
        this.normalDifficulty.onClick.AddListener(() => this.SetAllDifficulty(DifficultyClass.Normal));
        // The hard button maps to DifficultyClass.High.
        this.hardDifficulty.onClick.AddListener(() => this.SetAllDifficulty(DifficultyClass.High));
        this.maxDifficulty.onClick.AddListener(() => this.SetAllDifficulty(DifficultyClass.Max));
    }

    /// <summary>
    /// Shows or hides each slider that depends on game modules. Sliders with no dependent modules
    /// are skipped, so their visibility is left as it is.
    /// </summary>
    public void ValidateGameModuleDependencies()
    {
        foreach (KeyValuePair<DifficultyOption, GameSettingSlider> entry in this.difficultyOptionSliders)
        {
            if (entry.Value.type.dependentModulesAsList.Count == 0)
            {
                continue;
            }

            bool anyActive = false;
            bool allActive = true;
            foreach (GameModuleName module in entry.Value.type.dependentModulesAsList)
            {
                bool moduleActive;
                if (this.newGameScript.singlePageMode)
                {
                    // The module is tested as a flag bit against the live game's mask in
                    // single-page mode, or against the new-game config's mask otherwise.
                    moduleActive = (GameManager.instance.activeGameModules & module) != 0;
                }
                else
                {
                    moduleActive = (LoadingManager.instance.lastGameConfig.gameModules & module) != 0;
                }
                anyActive |= moduleActive;
                allActive &= moduleActive;
            }

            // & binds tighter than |, so the slider shows when all modules are active, or when any
            // one is active and tiedToModulesAny is set. Example: with modules A and B and only A
            // on, anyActive is true and allActive is false, so the slider is visible only if
            // tiedToModulesAny.
            entry.Value.gameObject.SetActive(entry.Value.type.tiedToModulesAny & anyActive | allActive);
        }
    }

    /// <summary>
    /// Nothing to refresh here; the value-changing methods refresh the sliders themselves.
    /// </summary>
    public void Refresh()
    {
    }

    public bool OnTabClose()
    {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab)
    {
        return OnClose();
    }

    private bool OnClose()
    {
        this.gameObject.SetActive(false);
        return true;
    }

    public void Open()
    {
        // The tab is registered with the new-game script before it is shown.
        this.newGameScript.SetActiveTab(newTab:  this, tabName:  NewGamePageType.DifficultySettings);
        this.gameObject.SetActive(value:  true);
    }

    public void UpdateDifficultyOptionsImportCode()
    {
        // The code is always rebuilt from lastGameConfig. Any earlier parse error is then cleared,
        // and the wrapper stays visible only if the template-name error still is.
        this.difficultySettingsImportCodeInputField.SetTextWithoutNotify(input:  LoadingManager.instance.lastGameConfig.GetDifficultyOptionsString());
        this.difficultySettingsImportErrorLabel.SetActive(value:  false);
        this.difficultySettingsImportErrorWrapper.SetActive(this.difficultySettingsImportTemplateErrorLabel.activeInHierarchy);
    }

    public void OnDifficultySettingsImportConfirmCodeClick()
    {
        string code = this.difficultySettingsImportCodeInputField.text;
        // Confirming a code leaves template-naming mode first, which also clears any template-name
        // error.
        this.ToggleStoreDifficultySettingsImportMode(false);
        // On failure the store button is disabled, so a code that did not parse cannot be saved as
        // a template. The sliders are refreshed either way to show whatever the config now holds.
        if (!LoadingManager.instance.lastGameConfig.ParseDifficultyOptionsString(code))
        {
            this.difficultySettingsImportErrorLabel.SetActive(true);
            this.difficultySettingsImportErrorWrapper.SetActive(true);
            this.difficultySettingsImportStoreTemplate.interactable = false;
        }
        else
        {
            this.difficultySettingsImportStoreTemplate.interactable = true;
            this.difficultySettingsImportErrorLabel.SetActive(false);
            this.difficultySettingsImportErrorWrapper.SetActive(this.difficultySettingsImportTemplateErrorLabel.activeInHierarchy);
        }

        foreach (KeyValuePair<DifficultyOption, GameSettingSlider> entry in this.difficultyOptionSliders)
        {
            entry.Value.RefreshValueWithoutNotify();
        }
    }

    public void OnLockDifficultyChanged(bool val)
    {
        LoadingManager.instance.lastGameConfig.lockedDifficultyOptions = val;
    }

    public void OnDifficultySettingsImportTemplatesDropdownChanged(int value)
    {
        // The last index is "none", so load and delete are enabled only for a real template. With
        // 3 entries, value 2 disables both and values 0 and 1 enable them.
        this.difficultySettingsImportDeleteTemplate.interactable = value < this.difficultySettingsImportTemplatesDropdown.options.Count - 1;
        this.difficultySettingsImportLoadTemplate.interactable = value < this.difficultySettingsImportTemplatesDropdown.options.Count - 1;
    }

    /// <summary>
    /// val true enters naming mode: the dropdown, load, delete, store and randomize are hidden or
    /// disabled, and the name field with its confirm button is shown. val false reverses this and
    /// clears the template-name error.
    /// </summary>
    public void ToggleStoreDifficultySettingsImportMode(bool val)
    {
        this.difficultySettingsImportStoreTemplate.interactable = !val;
        this.difficultySettingsImportRandomize.interactable = !val;
        this.difficultySettingsImportTemplatesDropdown.gameObject.SetActive(!val);
        this.difficultySettingsImportLoadTemplate.gameObject.SetActive(!val);
        this.difficultySettingsImportDeleteTemplate.gameObject.SetActive(!val);
        this.difficultySettingsImportTemplateNameInputField.gameObject.SetActive(val);
        this.difficultySettingsImportConfirmTemplateName.gameObject.SetActive(val);
        if (!val)
        {
            this.difficultySettingsImportTemplateErrorLabel.SetActive(false);
            this.difficultySettingsImportErrorWrapper.SetActive(this.difficultySettingsImportErrorLabel.activeInHierarchy);
        }
    }

    public void OnDifficultySettingsImportStoreTemplateClick()
    {
        this.ToggleStoreDifficultySettingsImportMode(val:  true);
    }

    public void OnDifficultySettingsImportLoadTemplateClick()
    {
        // This guards against loading the "none" entry. Any other index maps straight into
        // difficultyTemplates because both lists share one order.
        if (this.difficultySettingsImportTemplatesDropdown.value < this.difficultySettingsImportTemplatesDropdown.options.Count - 1)
        {
            DifficultyImportSettingsTemplate template = LoadingManager.instance.importSettingsTemplates.difficultyTemplates[this.difficultySettingsImportTemplatesDropdown.value];
            // The stored code is placed in the field and sent through the same parse path as a
            // typed code, including its error handling and slider refresh.
            this.difficultySettingsImportCodeInputField.text = template.importCode;
            this.OnDifficultySettingsImportConfirmCodeClick();
        }
    }

    public void OnDifficultySettingsImportDeleteTemplateClick()
    {
        if (this.difficultySettingsImportTemplatesDropdown.value < this.difficultySettingsImportTemplatesDropdown.options.Count - 1)
        {
            // The template is removed at the same index from both the store and the dropdown,
            // which keeps the two aligned. The selection then moves to "none", and the handler is
            // called directly to disable load and delete.
            LoadingManager.instance.importSettingsTemplates.RemoveDifficultyTemplate(index:  this.difficultySettingsImportTemplatesDropdown.value);
            this.difficultySettingsImportTemplatesDropdown.options.RemoveAt(this.difficultySettingsImportTemplatesDropdown.value);
            this.difficultySettingsImportTemplatesDropdown.SetValueWithoutNotify(input:  this.difficultySettingsImportTemplatesDropdown.options.Count - 1);
            this.difficultySettingsImportTemplatesDropdown.RefreshShownValue();
            this.OnDifficultySettingsImportTemplatesDropdownChanged(value:  this.difficultySettingsImportTemplatesDropdown.options.Count - 1);
        }
    }

    public void OnDifficultySettingsImportConfirmTemplateNameClick()
    {
        // An empty name stores nothing and shows the template-name error instead.
        if (this.difficultySettingsImportTemplateNameInputField.text != "")
        {
            // The template saves whatever text the code field currently holds.
            LoadingManager.instance.importSettingsTemplates.AddDifficultyTemplate(this.difficultySettingsImportTemplateNameInputField.text, this.difficultySettingsImportCodeInputField.text);
            // The "none" entry is removed and re-added after the new name so it stays last. For
            // example, with 2 templates the list becomes 4 entries, with the new template at index
            // 2 and none at index 3.
            this.difficultySettingsImportTemplatesDropdown.options.RemoveAt(this.difficultySettingsImportTemplatesDropdown.options.Count - 1);
            this.difficultySettingsImportTemplatesDropdown.options.Add(new TMP_Dropdown.OptionData(this.difficultySettingsImportTemplateNameInputField.text));
            this.difficultySettingsImportTemplatesDropdown.options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText(key:  "NoneLabelFeminine")));
            this.difficultySettingsImportTemplatesDropdown.value = this.difficultySettingsImportTemplatesDropdown.options.Count - 1;
            // The new template is selected without notification. The handler is then called
            // directly so load and delete become enabled for it.
            this.difficultySettingsImportTemplatesDropdown.SetValueWithoutNotify(input:  this.difficultySettingsImportTemplatesDropdown.options.Count - 2);
            this.difficultySettingsImportTemplatesDropdown.RefreshShownValue();
            this.OnDifficultySettingsImportTemplatesDropdownChanged(value:  this.difficultySettingsImportTemplatesDropdown.options.Count - 2);
            this.difficultySettingsImportTemplateNameInputField.text = "";
            // Leaving naming mode restores the dropdown and buttons and clears the template-name
            // error.
            this.ToggleStoreDifficultySettingsImportMode(val:  false);
            return;
        }

        this.difficultySettingsImportTemplateErrorLabel.SetActive(true);
        this.difficultySettingsImportErrorWrapper.SetActive(true);
    }

    public void OnRandomizeDifficulty()
    {
        foreach (KeyValuePair<DifficultyOption, GameSettingSlider> entry in this.difficultyOptionSliders)
        {
            // Each option gets a uniform value in 0..1. In single-page mode it goes to the live
            // game's values, otherwise to the new-game config, as the presets do.
            float randomValue = UnityEngine.Random.Range(0f, 1f);
            if (this.newGameScript.singlePageMode)
            {
                GameManager.instance.activeDifficulty[entry.Key] = randomValue;
            }
            else
            {
                LoadingManager.instance.lastGameConfig.SetDifficultyOptionValue(optionName:  entry.Key, value:  randomValue);
            }
            entry.Value.RefreshValueWithoutNotify();
        }
        // The code is rebuilt once, after every option has a new value.
        this.UpdateDifficultyOptionsImportCode();
    }

    public void SetTutorialGameMode()
    {
        this.SetAllDifficulty(difficultyClass:  DifficultyClass.Normal);
        // Unlike SetIsOnWithoutNotify, setting isOn notifies listeners when the value changes, so
        // OnLockDifficultyChanged stores the lock.
        this.lockDifficulty.isOn = true;
    }

    public void SetAllDifficulty(DifficultyClass difficultyClass)
    {
        foreach (KeyValuePair<DifficultyOption, GameSettingSlider> entry in this.difficultyOptionSliders)
        {
            // Each option gets a value for the chosen class, according to its own direction and
            // base value.
            float optionValue = this.GetDifficultyValueForClass(difficultyClass:  difficultyClass, higherValueMeansEasier:  entry.Value.type.highValueMeansEasier, baseValue:  entry.Value.type.baseValue);
            if (this.newGameScript.singlePageMode)
            {
                GameManager.instance.activeDifficulty[entry.Key] = optionValue;
            }
            else
            {
                LoadingManager.instance.lastGameConfig.SetDifficultyOptionValue(optionName:  entry.Key, value:  optionValue);
            }
            entry.Value.RefreshValueWithoutNotify();
        }
        this.UpdateDifficultyOptionsImportCode();
    }

    /// <summary>
    /// Maps a preset class to a value between 0 and 1. Easy and High move halfway from the base
    /// toward the nearer end. Example with baseValue 0.4 where higher is harder: Min 0, Easy 0.2,
    /// Normal 0.4, High 0.7, Max 1. When higher means easier the scale flips, giving Min 1, Easy
    /// 0.7, High 0.2, Max 0. Unknown classes give 0 in both cases.
    /// </summary>
    private float GetDifficultyValueForClass(DifficultyClass difficultyClass, bool higherValueMeansEasier, float baseValue)
    {
        if (higherValueMeansEasier)
        {
            switch (difficultyClass)
            {
                case DifficultyClass.Min:
                    return 1f;
                case DifficultyClass.Easy:
                    return baseValue + (1f - baseValue) * 0.5f;
                case DifficultyClass.Normal:
                    return baseValue;
                case DifficultyClass.High:
                    return baseValue * 0.5f;
                case DifficultyClass.Max:
                    return 0f;
                default:
                    return 0f;
            }
        }

        switch (difficultyClass)
        {
            case DifficultyClass.Min:
                return 0f;
            case DifficultyClass.Easy:
                return baseValue * 0.5f;
            case DifficultyClass.Normal:
                return baseValue;
            case DifficultyClass.High:
                return baseValue + (1f - baseValue) * 0.5f;
            case DifficultyClass.Max:
                return 1f;
            default:
                return 0f;
        }
    }

    private void OnCopyDifficultyImportCode()
    {
        // Puts the current code on the system clipboard.
        GUIUtility.systemCopyBuffer = this.difficultySettingsImportCodeInputField.text;
    }

}
