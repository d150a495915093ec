// Stand-in for TextMeshPro's TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro and FontStyles (the package
// is not on this machine): a text element. Nothing is drawn; the string, font and size settings are
// kept.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public TMP_FontAsset font { get; set; }

        public FontStyles fontStyle { get; set; }

        /// <summary>Whether the font size is chosen between fontSizeMin and fontSizeMax to fit the text.</summary>
        public bool enableAutoSizing { get; set; }

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; }
    }

    /// <summary>The text of a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A text placed in the world.</summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
