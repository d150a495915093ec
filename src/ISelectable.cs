/// <summary>
/// Object that can switch its highlight on and off, report whether it is highlighted, and supply UI
/// detail text.
/// </summary>
public interface ISelectable
{
    void ToggleHighlight(bool val);
    string GetUIDetailText();
    bool IsHighlighted();
}
