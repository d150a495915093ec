/*
 * Holds texture lists keyed by age group and gender pairs.
 */
using System.Collections.Generic;

public class AnimalTextures
{
    public Dictionary<(AnimalAgeGroup, Gender), List<UnityEngine.Texture2D>> texturesAtlas;
}
