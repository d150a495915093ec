/*
 * Toggle for one work-group definition: SetRegiment shows its icon and localized name, and stores
 * a callback that receives the definition whenever the toggle turns on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Callback that receives the definition of the toggle that was switched on.
/// </summary>
public delegate void RegimentItemToggleOnValueChangedTrueDelegate(WorkGroupDefinition definition);
public class RegimentItemToggle : MonoBehaviour
{
    public Toggle toggle;
    public Image icon;
    public TMP_Text label;
    RegimentItemToggleOnValueChangedTrueDelegate onValueChangedTrueDelegate;
    public WorkGroupDefinition definition;
    public UITutorialElementGlow elementGlow;

    public void SetRegiment(WorkGroupDefinition definition, RegimentItemToggleOnValueChangedTrueDelegate onValueChangedTrueDelegate)
    {
        icon.sprite = definition.icon;
        label.text = LocalizationManager.GetDisplayName(definition.workGroupName);
        toggle.onValueChanged.AddListener(OnValueChanged);
        this.onValueChangedTrueDelegate = onValueChangedTrueDelegate;
        this.definition = definition;
    }

    public void OnValueChanged(bool val)
    {
        // Turning the toggle off does not call back.
        if (val)
        {
            onValueChangedTrueDelegate(definition);
        }
    }
}
