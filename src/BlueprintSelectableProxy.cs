/*
 * Passes highlight toggling, highlight queries and UI detail text straight to the assigned
 * blueprint, so that field must be set first.
 */
using UnityEngine;

public class BlueprintSelectableProxy : MonoBehaviour, ISelectable
{
    public Blueprint blueprint;

    public void ToggleHighlight(bool val)
    {
        blueprint.ToggleHighlight(val);
    }

    public string GetUIDetailText()
    {
        return blueprint.GetUIDetailText();
    }

    public bool IsHighlighted()
    {
        return blueprint.IsHighlighted();
    }
}
