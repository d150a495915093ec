using UnityEngine;
using UnityEngine.EventSystems;


/// <summary>
/// This class should be added on a canvas which contains buttons, toggles or other objects which should have clicksounds.
/// </summary>
public class PlaySFXOnPointerDown : MonoBehaviour, IPointerDownHandler{
	/// <summary>
	/// Sounds on press, so a press dragged off before release still plays.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData) {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
    }
}
