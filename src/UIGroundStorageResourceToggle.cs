/*
 * Drives a ground storage's mode from one toggle, set up either as the auto option through
 * InitAuto or as a single resource option through Init.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIGroundStorageResourceToggle : MonoBehaviour
{
    public UIOnHoverTooltip onHoverTooltip;
    public Image icon;
    public Toggle toggle;
    public Sprite autoSprite;
    StructureBehavior.GroundStorageBehavior storageBehavior;

    public void InitAuto(StructureBehavior.GroundStorageBehavior storageBehavior)
    {
        icon.sprite = autoSprite;
        onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.TextByKey;
        this.storageBehavior = storageBehavior;
        toggle.onValueChanged.AddListener(OnAutoToggled);
    }

    /// <summary>
    /// Set only by Init; auto toggles leave it unset.
    /// </summary>
    ResourceName res;
    public void Init(ResourceName res, Sprite sprite, StructureBehavior.GroundStorageBehavior storageBehavior)
    {
        this.res = res;
        icon.sprite = sprite;
        onHoverTooltip.SetResourceName(res);
        onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.ResourceName;
        toggle.onValueChanged.AddListener(OnResourceToggled);
        this.storageBehavior = storageBehavior;
    }

    /// <summary>
    /// Only switching on has an effect; switching off does nothing, so leaving a mode depends on
    /// another toggle being switched on.
    /// </summary>
    public void OnAutoToggled(bool val)
    {
        if(val)
        {
            storageBehavior.SetAutoMode();
        }
    }

    /// <summary>
    /// Same rule as the auto toggle: switching on restricts the storage to res, and switching off
    /// is ignored.
    /// </summary>
    void OnResourceToggled(bool val)
    {
        if (val)
        {
            storageBehavior.SetRestrictedMode(res);
        }
    }
}
