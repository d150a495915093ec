/*
 * Binds one new-game toggle to a map type. Turning the toggle on stores that map type in the last
 * game config and fires onMapTypeToggleIsOn; turning it off does nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMapTypeToggle : MonoBehaviour {
    public UIMainMenuNewGame newGameScript;
    public Toggle toggle;
    public MapTypeName mapTypeName;
    public TMP_Text label;

    public UnityEvent onMapTypeToggleIsOn;

    public void SetMapType(MapTypeName mapType) {
        mapTypeName = mapType;
        label.text = LocalizationManager.GetDisplayName(mapType);
        toggle.onValueChanged.AddListener(OnToggleClicked);
        // The event is replaced here, so any listener added before SetMapType is dropped and
        // subscribers must add theirs after this call.
        onMapTypeToggleIsOn = new UnityEvent();
    }

    public void OnToggleClicked(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.SetMapTypeName(mapTypeName);
            onMapTypeToggleIsOn.Invoke();
        }
    }
}
