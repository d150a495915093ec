/*
 * Map overlay in use, or None: temperature, beauty, soil quality or underground mining richness.
 */
using UnityEngine;

public enum OverlayState
{
    None, Temperature, Beauty, SoilQuality, UndergroundMiningRichness
}
