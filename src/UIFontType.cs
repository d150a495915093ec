/// <summary>
/// Font choices for UI text; Undefined is zero, followed by Main and Secondary.
/// </summary>
public enum UIFontType
{
    Undefined,
    Main,
    Secondary
}
