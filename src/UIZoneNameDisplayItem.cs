/*
 * A zone icon entry: SetZoneIcon picks the menu sprite by the zone asset's name and stores the
 * zone, and a button click pans the camera to that zone's pivot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZoneNameDisplayItem : MonoBehaviour
{
    public Image zoneIcon;
    public Zone zone;

    public Button button;

    private void Awake()
    {
        if (button != null)
        {
            button.onClick.AddListener(OnButtonClick);
        }
    }

    public void SetZoneIcon(Zone zone)
    {
        zoneIcon.sprite = BuildManager.instance.GetZoneMenuSprite(zone.GetZoneAsset().zoneName);
        this.zone = zone;
    }

    public void OnButtonClick()
    {
        // Nothing happens on a click before SetZoneIcon has stored a zone.
        if (zone != null)
        {
            CameraManager.instance.PanToPosition(zone.zonePivot);
        }
    }
}
