/*
 * Makes a button act as a toggle: each click flips isOn, refreshes the sprite and localized label,
 * and raises onToggleChanged. SetWithoutNotify changes the state without raising the event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class UICloseAllToggle : MonoBehaviour
{
    public Button button;
    public Sprite closeSprite;
    public Sprite openSprite;
    public Image spriteImage;
    public TMP_Text label;

    public bool isOn;

    public UnityEvent<bool> onToggleChanged;

    public void Awake()
    {
        button.onClick.AddListener(Toggle);
    }

    public void Start(){
        // Draws the initial isOn state, since nothing else refreshes the visuals before the first
        // toggle.
        Refresh();
    }

    private void Refresh() {
        if(isOn){
            spriteImage.sprite = openSprite;
            label.text = LocalizationManager.GetUIText("UI_CloseAll_Open");
        } else {
            spriteImage.sprite = closeSprite;
            label.text = LocalizationManager.GetUIText("UI_CloseAll_Closed");
        }
    }

    public void SetWithoutNotify(bool val){
        isOn = val;
        Refresh();
    }

    public void Toggle(){
        isOn = !isOn;
        Refresh();
        onToggleChanged.Invoke(isOn);
    }
}
