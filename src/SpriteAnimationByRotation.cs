/*
 * Holds up to four spritesheet animations, one per quarter-turn rotation, and a list of such sets,
 * one per visual variation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class SpriteAnimationByRotation
{
    public SpritesheetAnimation animationR0;
    public SpritesheetAnimation animationR90;
    public SpritesheetAnimation animationR180;
    public SpritesheetAnimation animationR270;

    public bool HasAnyAnimation() { return animationR0 != null || animationR90 != null || animationR180 != null || animationR270 != null; }
}

[System.Serializable]
public class SpriteAnimationByVariationRotation
{
    /// <summary>
    /// Lets data saved under the old field name load into this renamed list.
    /// </summary>
    [FormerlySerializedAs("spriteAnimationByRotations")]
    public List<SpriteAnimationByRotation> spriteAnimationByVariationRotations = new List<SpriteAnimationByRotation>();

    public bool OnValidateConversion()
    {
        return false;
    }
}
