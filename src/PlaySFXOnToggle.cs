using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays the button click sound when a toggle is switched on
/// </summary>
public class PlaySFXOnToggle : MonoBehaviour{
    public Toggle toggle;

	private void Awake() {
        if (toggle == null) {
            toggle = GetComponent<Toggle>();
        }
        toggle.onValueChanged.AddListener(ToggleClicked);
    }

    /// <summary>
    /// Only switching on plays. onValueChanged also fires when isOn is set from code, so those
    /// changes sound too.
    /// </summary>
    public void ToggleClicked(bool val)
    {
        if (val)
        {
            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
        }
    }
}
