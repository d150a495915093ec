/*
 * Shows one legend entry: the tuple's label, looked up as a localization key, and its color.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIOverlayLegendItem : MonoBehaviour
{
    public Image colorImage;
    public TMP_Text label;

    public void Setup(LegendTuple legendItem) {
        label.text = LocalizationManager.GetUIText(legendItem.itemLabel);
        colorImage.color = legendItem.legendColor;
    }
}
