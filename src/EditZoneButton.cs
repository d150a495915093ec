/*
 * Puts a zone into edit mode. On click it takes the zone from a context menu, closing that menu,
 * or else from an icon overlay; it then selects the zone for editing and sets its zone asset as
 * the build selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class EditZoneButton : MonoBehaviour
{
    public Button button;
    public UIZoneContextMenu zoneContextMenu;
    public ZoneIconOverlay zoneIconOverlay;

    void Awake()
    {
        button.onClick.AddListener(OnClickAction);

        // A Canvas on this object, when present, is moved to the UI sorting layer.
        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.sortingLayerName = "UI";
        }
    }


    public void OnClickAction()
    {
        Zone zone = null;
        if(zoneContextMenu != null)
        {
            zone = zoneContextMenu.GetContentZone();
            UIManager.instance.CloseUIContextMenu(true);
        }
        else if(zoneIconOverlay != null)
        {
            zone = zoneIconOverlay.zone;
        }

        PlayerManager.instance.SetZoneSelection(zone, true);
        PlayerManager.instance.SetBuildSelection(zone.GetZoneAsset());
    }
}
