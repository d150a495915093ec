using System;

/// <summary>
/// Shows a serialized field in the inspector only while another field of the same object holds one
/// of the given values (or, with inverse, none of them).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConditionalField : Attribute
{
    public readonly string fieldToCheck;
    public readonly bool inverse;
    public readonly object[] compareValues;

    public ConditionalField(string fieldToCheck, bool inverse, params object[] compareValues)
    {
        this.fieldToCheck = fieldToCheck;
        this.inverse = inverse;
        this.compareValues = compareValues;
    }
}
