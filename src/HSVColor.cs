/*
 * Holds a colour as hue, saturation and value floats, with no range checks.
 */
using UnityEngine;
using UnityEngine.UI;



public struct HSVColor
{
    public float h;
    public float s;
    public float v;

    public HSVColor(float h, float s, float v)
    {
        this.h = h;
        this.s = s;
        this.v = v;
    }
}
