using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays the button click sound when a button is cliked
/// </summary>
public class PlaySFXOnButtonClick : MonoBehaviour{
    public Button button;

	/// <summary>
	/// An unassigned field falls back to a Button on this object, and without one AddListener
	/// throws.
	/// </summary>
	private void Start() {
        if (button == null) {
            button = GetComponent<Button>();
        }
        button.onClick.AddListener(ButtonClicked);
    }

    public void ButtonClicked() {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
    }
}
