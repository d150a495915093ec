/*
 * A dropdown entry that shows a text label and, when selectable, can be marked highlighted by
 * swapping its button's whole color set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DropdownItemLabel : MonoBehaviour, IDropdownItem {

    public TMP_Text myText;

    public bool selectable;

    private bool selected;

    private Button button;
    
    private ColorBlock normalButtonColors;
    private ColorBlock highlightedButtonColors;

    void Awake() {
        if (this.button == null && this.selectable) {
            this.Setup();
        }
    }

    /// <summary>
    /// Caches the button's colors and builds a copy whose normal color is the highlighted color, so
    /// a marked item looks hovered even when it is not; a selectable item needs this before either
    /// highlight method is called.
    /// </summary>
    public void Setup() {
        this.button = this.GetComponent<Button>();
        this.normalButtonColors = this.button.colors;
        this.highlightedButtonColors = this.normalButtonColors;
        this.highlightedButtonColors.normalColor = highlightedButtonColors.highlightedColor;
    }

    public void SetLabel(string val) {
        this.myText.text = val;
    }

    public void HighlightItemOn() {
        if (!this.selectable) {
            return;
        }
        // The selected flag stops repeated calls from reassigning the same colors.
        if (!this.selected) {
            this.selected = true;
            this.button.colors = this.highlightedButtonColors;
        }
    }

    public void HighlightItemOff() {
        if (!this.selectable) {
            return;
        }
        if (this.selected) {
            this.selected = false;
            this.button.colors = this.normalButtonColors;
        }
    }
}
