/*
 * Stores one skin tone's colors for three age stages (children, adult and old), each with a base
 * color, a multiply color, a normal overlay color and an overlay opacity limited to 0..1 in the
 * inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkinToneDefinition", menuName = "Agents/SkinToneDefinition")]
public class SkinToneDefinition : ScriptableObject
{
    [Header("Children")]
    public Color childSkinToneColor;
    public Color childSkinToneMultiply;
    public Color childOverlayToneNormal;
    [Range(0, 1)]
    public float childOverlayOpacity;


    [Header("Adult")]
    public Color adultSkinToneColor;
    public Color adultSkinToneMultiply;
    public Color adultOverlayToneNormal;
    [Range(0, 1)]
    public float adultOverlayOpacity;

    [Header("Old")]
    public Color oldSkinToneColor;
    public Color oldSkinToneMultiply;
    public Color oldOverlayToneNormal;
    [Range(0, 1)]
    public float oldOverlayOpacity;
}
