/*
 * Serializable pairing of a color with the label shown for it in a legend.
 */
using UnityEngine;

[System.Serializable]
public struct LegendTuple
{
    public Color legendColor;
    public string itemLabel;
}
