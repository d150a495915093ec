/*
 * Pairs a TextMeshPro font asset with its display name, supported languages and a size scaling
 * factor.
 */
using UnityEngine;
using TMPro;

[CreateAssetMenu(fileName = "FontOption", menuName = "Objects/FontOption")]
public class FontOption : ScriptableObject
{
    public TMP_FontAsset fontAsset;
    public string displayName;
    public bool previewDefault;
    public LanguageID supportsLanguages;
    public float fontScaling = 1f;
}
