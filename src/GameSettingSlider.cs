/*
 * Binds a 0-to-1 UI slider to one game setting: day length, season length, NPC maximum age or a
 * difficulty option. Each mode maps the slider value linearly onto its own range, shows it in the
 * value label, and writes it either to the running game or, outside an active game, to the
 * configuration for the next game. RefreshValueWithoutNotify maps the stored value back to a
 * slider position without firing OnValueChanged. ResetDefaultValue moves the slider to a default,
 * which then writes through OnValueChanged.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameSettingSlider : MonoBehaviour
{
    public Slider slider;
    public TMP_Text label;
    public TMP_Text valueLabel;
    public UIOnHoverTooltip onHoverTooltip;
    public DifficultyOptionType type;
    public Image sliderGradient;
    public Sprite gradient;
    public Sprite gradientInverted;

    /// <summary>
    /// Ranges and defaults for the three non-difficulty modes; days and ages are whole numbers, and
    /// the time multiplier is a factor shown as a percentage.
    /// </summary>
    private int minDaysInSeason = 7;
    private int defaultDaysInSeason = 15;
    private int maxDaysInSeason = 30;
    private int minMaxAge = 5;
    private int defaultMaxAge = 20;
    private int maxMaxAge = 50;
    private float minTimeMultiplier = 0.5f;
    private float defaultTimeMultiplier = 1f;
    private float maxTimeMultiplier = 2.5f;

    private GameSettingSliderMode mode;
    /// <summary>
    /// True when the slider edits the running game; false when it edits LoadingManager's config for
    /// a new game.
    /// </summary>
    private bool activeGameMode;
    public void Init(GameSettingSliderMode mode, bool activeGameMode)
    {
        this.activeGameMode = activeGameMode;
        this.mode = mode;

        // The slider works in 0..1 and each mode converts that value to its real range.
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.onValueChanged.AddListener(delegate { OnValueChanged(slider.value); });
        // In a running game the slider is disabled while difficulty is locked; otherwise its
        // interactable state is left unchanged.
        if(activeGameMode)
        {
            slider.interactable = !GameManager.instance.lockedDifficulty;
        }

        if (mode == GameSettingSliderMode.DayLength)
        {
            onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.TextByKey;
            onHoverTooltip.variants = new List<UIOnHoverTooltipVariant>()
            { new UIOnHoverTooltipVariant(true, "mainMenu_dayLength", "")};
            label.text = LocalizationManager.GetUIText("MainMenu_gameSpeed");
        }
        else if (mode == GameSettingSliderMode.SeasonLength)
        {
            onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.TextByKey;
            onHoverTooltip.variants = new List<UIOnHoverTooltipVariant>()
            { new UIOnHoverTooltipVariant(true, "mainMenu_seasonLength_info", "")};
            label.text = LocalizationManager.GetUIText("MainMenu_seasonLength");
        }
        else if (mode == GameSettingSliderMode.LengthOfLife)
        {
            // The tooltip reads the current age from amountValue, which OnValueChanged and
            // RefreshValueWithoutNotify keep up to date.
            onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.MaximumAgeInfo;
            onHoverTooltip.refreshWithUpdate = true;
            label.text = LocalizationManager.GetUIText("MainMenu_aging");
        }

        // The listener is already added, but the refresh sets the slider without notify, so
        // loading the stored value writes nothing back.
        RefreshValueWithoutNotify();
    }

    public void Init(DifficultyOption option, bool activeGameMode)
    {
        this.activeGameMode = activeGameMode;
        this.mode = GameSettingSliderMode.DifficultyOption;
        // Replaces the inspector-set type with the game's definition for this option.
        type = GameManager.instance.difficultyOptions[option];
        sliderGradient.sprite = type.highValueMeansEasier ? gradientInverted : gradient;
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.onValueChanged.AddListener(delegate { OnValueChanged(slider.value); });
        if(activeGameMode)
        {
            slider.interactable = !GameManager.instance.lockedDifficulty;
        }

        label.text = LocalizationManager.GetDisplayName(option);
        onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.DifficultyOptionDescription;
        onHoverTooltip.difficultyOptionName = option;

        RefreshValueWithoutNotify();
    }

    public void OnValueChanged(float val)
    {
        if (mode == GameSettingSliderMode.DifficultyOption)
        {
            // The label shows the option's multiplier for this slider value as a percentage, not
            // the raw slider value.
            int percentage = Mathf.RoundToInt(type.GetMultiplier(val) * 100f);
            valueLabel.text = percentage.ToString() + "%";
            if(activeGameMode)
            {
                GameManager.instance.activeDifficulty[type.difficultyOption] = val;
            }
            else
            {
                LoadingManager.instance.lastGameConfig.SetDifficultyOptionValue(type.difficultyOption, val);
            }
            
        }
        else if (mode == GameSettingSliderMode.DayLength)
        {
            float divider = minTimeMultiplier + val * (maxTimeMultiplier - minTimeMultiplier); // val is between 0 and 1
            // Example: val 0.25 gives 0.5 + 0.25 * 2.0 = 1.0, shown as 100%.
            int percentage = Mathf.RoundToInt(divider * 100f);
            valueLabel.text = percentage.ToString() + "%";
            if(activeGameMode)
            {
                GameManager.instance.UpdateGameSpeedMultiplierBySetting(divider);
            }
            else
            {
                LoadingManager.instance.lastGameConfig.realTimeDivider = divider;
            }
        }
        else if (mode == GameSettingSliderMode.SeasonLength)
        {
            // Example: val 0.3 gives 7 + 0.3 * 23 = 13.9, rounded to 14 days.
            uint daysInSeason = (uint)Mathf.RoundToInt(minDaysInSeason + val * (maxDaysInSeason - minDaysInSeason));
            valueLabel.text = daysInSeason.ToString() + " " + LocalizationManager.GetUIText("UI_Days");
            if(activeGameMode)
            {
                WorldTime.UpdateDaysInSeason(daysInSeason);
            }
            else
            {
                LoadingManager.instance.lastGameConfig.daysInSeason = daysInSeason;
            }
        }
        else if (mode == GameSettingSliderMode.LengthOfLife)
        {
            // Example: val 0.5 gives 5 + 0.5 * 45 = 27.5; Mathf.RoundToInt rounds a .5 to the even
            // number, so the result is 28 years.
            uint maxAge = (uint)Mathf.RoundToInt(minMaxAge + val * (maxMaxAge - minMaxAge));
            onHoverTooltip.amountValue = (int)maxAge;
            valueLabel.text = maxAge.ToString() + " " + LocalizationManager.GetUIText("UI_Years");
            if(activeGameMode)
            {
                NPCManager.instance.NPCMaxAge = maxAge;
            }
            else
            {
                LoadingManager.instance.lastGameConfig.NPCMaxAge = maxAge;
            }
        }
    }

    /// <summary>
    /// Reverses OnValueChanged's mapping: reads the current value from the running game or the
    /// new-game config, places the slider with SetValueWithoutNotify so nothing is written back,
    /// and updates the label.
    /// </summary>
    public void RefreshValueWithoutNotify()
    {
        if (mode == GameSettingSliderMode.DifficultyOption)
        {
            float value = 0f;
            if(activeGameMode)
            {
                value = GameManager.instance.activeDifficulty[type.difficultyOption];
            }
            else
            {
                value = LoadingManager.instance.lastGameConfig.GetDifficultyOptionValue(type.difficultyOption);
            }
            slider.SetValueWithoutNotify(value);
            int percentage = Mathf.RoundToInt(type.GetMultiplier(value) * 100f);
            valueLabel.text = percentage.ToString() + "%";
        }
        else if (mode == GameSettingSliderMode.DayLength)
        {
            float divider = 1f;
            if(activeGameMode)
            {
                divider = GameManager.instance.GetGameSpeedDividerBySetting();
            }
            else
            {
                divider = LoadingManager.instance.lastGameConfig.realTimeDivider;
            }
            // Example: a divider of 1.0 gives (1.0 - 0.5) / 2.0 = 0.25.
            float val = (divider - minTimeMultiplier) / (maxTimeMultiplier - minTimeMultiplier);
            slider.SetValueWithoutNotify(val);
            // The label reads the local divider chosen above.
            int percentage = Mathf.RoundToInt(divider * 100f);
            valueLabel.text = percentage.ToString() + "%";
        }
        else if (mode == GameSettingSliderMode.SeasonLength)
        {
            uint length = 15;
            if(activeGameMode)
            {
                length = WorldTime.daysInSeason;
            }
            else
            {
                length = LoadingManager.instance.lastGameConfig.daysInSeason;
            }
            // Example: 14 days gives 7 / 23 ≈ 0.304; without the float cast the integer division
            // would truncate this to 0.
            float val = (length - minDaysInSeason) / (float)(maxDaysInSeason - minDaysInSeason);
            slider.SetValueWithoutNotify(val);
            valueLabel.text = length.ToString() + " " + LocalizationManager.GetUIText("UI_Days");
        }
        else if (mode == GameSettingSliderMode.LengthOfLife)
        {
            uint length = 20;
            if(activeGameMode)
            {
                length = NPCManager.instance.NPCMaxAge;
            }
            else
            {
                length = LoadingManager.instance.lastGameConfig.NPCMaxAge;
            }
            // Example: an age of 20 gives 15 / 45 ≈ 0.333.
            float val = (length - minMaxAge) / (float)(maxMaxAge - minMaxAge);
            onHoverTooltip.amountValue = (int)length;
            slider.SetValueWithoutNotify(val);
            valueLabel.text = length.ToString() + " " + LocalizationManager.GetUIText("UI_Years");
        }
    }

    /// <summary>
    /// Assigning slider.value fires onValueChanged, so the default is written through
    /// OnValueChanged to the game or config. Difficulty option sliders have no branch here and are
    /// left unchanged.
    /// </summary>
    public void ResetDefaultValue()
    {
        if (mode == GameSettingSliderMode.DayLength)
        {
            // The default multiplier 1.0 sits at (1.0 - 0.5) / 2.0 = 0.25 on the slider.
            float defaultVal = (defaultTimeMultiplier - minTimeMultiplier) / (maxTimeMultiplier - minTimeMultiplier);
            slider.value = defaultVal;
        }
        else if (mode == GameSettingSliderMode.SeasonLength)
        {
            // The default of 15 days sits at 8 / 23 ≈ 0.348.
            float defaultVal = (defaultDaysInSeason - minDaysInSeason) / (float)(maxDaysInSeason - minDaysInSeason);
            slider.value = defaultVal;
        }
        else if (mode == GameSettingSliderMode.LengthOfLife)
        {
            // The default age of 20 sits at 15 / 45 ≈ 0.333.
            float defaultVal = (defaultMaxAge - minMaxAge) / (float)(maxMaxAge - minMaxAge);
            slider.value = defaultVal;
        }
    }
}
