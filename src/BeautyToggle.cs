/*
 * Passes every change of the assigned toggle's value on to the player manager's beauty setting.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BeautyToggle : MonoBehaviour
{
    public Toggle toggle;

    private void Awake(){
        this.toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void OnClickAction(bool val) {
        PlayerManager.instance.OnToggleBeautySet(val);
    }
}
