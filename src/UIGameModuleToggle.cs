/*
 * Sets up one game-module toggle row: SetModule stores the module and fills the label and hover
 * tooltip with its localized name and description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGameModuleToggle : MonoBehaviour {
    public TMP_Text label;
    public TMP_Text hoverTooltip;
    public GameModuleName module;

    public Toggle toggle;

    public void SetModule(GameModuleName module) {
        this.module = module;

        label.text = $"{LocalizationManager.GetDisplayName(module)}";
        hoverTooltip.text = LocalizationManager.GetGameModuleDescription(module);
    }
}
