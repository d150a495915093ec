using System;

/// <summary>
/// Edits a Vector2 field in the inspector as a range slider: x is the lower end, y the upper end,
/// both kept between min and max (0 to 1 unless given).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MinMaxSlider : Attribute
{
    public readonly float min;
    public readonly float max;

    public MinMaxSlider() : this(0f, 1f)
    {
    }

    public MinMaxSlider(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
