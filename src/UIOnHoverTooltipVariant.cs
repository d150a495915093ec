/*
 * Serializable tooltip text entry: a key, its value, a used flag, and per-language translation
 * texts edited in the Inspector as two-line text areas.
 */
using UnityEngine;

[System.Serializable]
public class UIOnHoverTooltipVariant {

    /// <summary>
    /// Sets only the flag, key and value. The translation fields keep their defaults.
    /// </summary>
    public UIOnHoverTooltipVariant(bool used, string key, string value) {
        this.used = used;
        this.key = key;
        this.value = value;
    }

    public bool used;
    public string key;
    public string value;
    [TextArea(2, 2)]
    public string englishTranslation;
    [TextArea(2, 2)]
    public string czechTranslation;
    [TextArea(2, 2)]
    public string germanTranslation;
    [TextArea(2, 2)]
    public string frenchTranslation;
    [TextArea(2, 2)]
    public string russianTranslation;
    [TextArea(2, 2)]
    public string chineseTranslation;
}
