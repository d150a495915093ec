/*
 * Keeps a text field drawn in the font that its own text names, so each entry of a font dropdown
 * previews that font. Start turns on auto sizing and applies the font once, and Update applies it
 * again whenever the text changes.
 */
using TMPro;
using UnityEngine;

public class FontDropdownItem : MonoBehaviour {
    private TMP_Text textField;

    private float baseMaxFontSize;

    private string lastValue;

    void Start() {
        this.textField = this.GetComponent<TMP_Text>();
        this.textField.enableAutoSizing = true;
        this.textField.fontSizeMin = 6f;
        this.baseMaxFontSize = 16;
        this.UpdateFont();
    }

    /// <summary>
    /// Main options are searched before secondary ones, so a name in both lists resolves to the
    /// main option. Text that matches no option leaves the font as it is, but lastValue is still
    /// recorded so the search is not repeated every frame.
    /// </summary>
    private void UpdateFont() {
        this.lastValue = this.textField.text;
        //set font and size
        FontOption newFont = null;
        foreach (FontOption fontOption in FontManger.instance.mainFontOptions) {
            if (fontOption.displayName == this.textField.text) {
                newFont = fontOption;
                break;
            }
        }
        if (newFont == null) {
            foreach (FontOption fontOption in FontManger.instance.secondaryFontOptions) {
                if (fontOption.displayName == this.textField.text) {
                    newFont = fontOption;
                    break;
                }
            }
        }

        if (newFont == null) {
            return;
        }

        if (newFont.fontAsset != textField.font) {
            textField.font = newFont.fontAsset;
            // The maximum size scales per font; for example, a scaling of 0.75 gives 16 × 0.75 =
            // 12.
            textField.fontSizeMax = this.baseMaxFontSize * newFont.fontScaling;
        }
    }

    public void Update() {
        if (this.lastValue != this.textField.text) {
            this.UpdateFont();
        }
    }
}
