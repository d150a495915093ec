/*
 * Picks the TextMeshPro font for the attached text, either a forced font or the font manager's
 * main or secondary option, and scales the maximum font size by that option's factor. Awake caches
 * the text and sets its minimum size, and OnEnable then applies the font. In the main menu the
 * component also follows the UI manager's font change event, subscribing in Start and
 * unsubscribing in OnDestroy under the same check. SetTypeByFont sets the type from a font asset's
 * name but does not reapply the font.
 */
using UnityEngine;
using TMPro;

public class TextFontController : MonoBehaviour
{
    public UIFontType UIFontType;

    public bool editorOverrideSize = true; // set to true if you need a constant sized font in the main menu, in all other cases set it to false

    TMP_Text textField;

    public float baseMaxFontSize;
    /// <summary>
    /// Once set, a forced font takes precedence over UIFontType in every later UpdateFont call, and
    /// nothing here clears it.
    /// </summary>
    FontOption forcedFont;

    private void Awake() {
        textField = GetComponent<TMP_Text>();
        textField.fontSizeMin = 6f;
    }

    private void OnEnable()
    {
        UpdateFont();
    }

    public void SetForcedFont(FontOption fontOption)
    {
        forcedFont = fontOption;
        // Applies right away, so a font forced after OnEnable shows without waiting for a font
        // change event.
        UpdateFont();
    }

    public void Start()
    {
        if (LoadingManager.instance.IsInMainMenu())
        {
            UIManager.instance.onFontOptionChanged.AddListener(UpdateFont);
        }
    }

    private void OnDestroy()
    {
        if (LoadingManager.instance.IsInMainMenu())
        {
            if (UIManager.instance != null)
            {
                UIManager.instance.onFontOptionChanged.RemoveListener(UpdateFont);
            }
        }
    }

    void UpdateFont()
    {
        if (forcedFont != null)
        {
            SetFont(forcedFont);
            return;
        }

        switch (UIFontType) {
            case UIFontType.Main:
                SetFont(FontManger.instance.GetMainFontOption());
                break;
            case UIFontType.Secondary:
                SetFont(FontManger.instance.GetSecondaryFontOption());
                break;
        }
    }

    void SetFont(FontOption fontOption)
    {
        // The size cap changes only together with the asset, for example base 30 and scaling 1.2
        // give a maximum of 36; reapplying the same asset keeps the earlier cap.
        if(fontOption.fontAsset != textField.font)
        {
            textField.font = fontOption.fontAsset;
            textField.fontSizeMax = baseMaxFontSize * fontOption.fontScaling;
        }
    }

    public void SetTypeByFont(TMPro.TMP_FontAsset font)
    {
        if (font == null)
            return;

        // The first matching substring wins, and names matching neither leave UIFontType
        // unchanged.
        if (font.name.Contains("Alkhemikal"))
        {
            UIFontType = UIFontType.Main;
            return;
        }

        if (font.name.Contains("PixelTiny"))
        {
            UIFontType = UIFontType.Secondary;
            return;
        }
    }
}
