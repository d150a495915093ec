/*
 * Links one menu control, a toggle or a button, to its GameMenuPanel. Grouped toggles report
 * turning on or off to the panel. Callers can hide the control in tutorials and switch its
 * interactivity, and re-enabling is blocked after game over unless allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class GameMenuPanelToggle : MonoBehaviour {
    public GameMenuPanel gameMenuPanel;
    public Toggle gameMenuPanelToggle;
    public Button gameMenuPanelButton;
    public bool inToggleGroup;
    public bool interactiveOnGameOver;
    public bool activeInTutorial = true; 

    private void Awake() {
        // The listener is attached only for grouped toggles, so an ungrouped toggle never notifies
        // the panel.
        if (inToggleGroup) {
            gameMenuPanelToggle.onValueChanged.AddListener(OnValueChanged);
        }
    }
    
    public void Init() {
        //if tutorial
        if (GameManager.instance.gameMode == GameMode.Tutorial && !activeInTutorial) {
            // Hides the whole object, so the control stays gone for the tutorial session unless
            // something reactivates it.
            this.gameObject.SetActive(false);

        }
    }

    public void DisableInteractivity() {
        if(gameMenuPanelToggle != null)
            gameMenuPanelToggle.interactable = false;
        if(gameMenuPanelButton != null)
            gameMenuPanelButton.interactable = false;
    }

    public void EnableInteractivity() {
        // Re-enabling is skipped while the game is over unless interactiveOnGameOver is set. Each
        // control is null-checked because either one may be unassigned.
        if (!GameManager.instance.IsGameOver() || interactiveOnGameOver) {
            if (gameMenuPanelToggle != null) {
                gameMenuPanelToggle.interactable = true;
            }
            if (gameMenuPanelButton != null) {
                gameMenuPanelButton.interactable = true;
            }
        }
    }

    private void OnValueChanged(bool value) {
        if (value) {
            gameMenuPanel.ToggleActivated(gameMenuPanelToggle);
        } else {
            gameMenuPanel.ToggleDeactivated(gameMenuPanelToggle);
        }
    }
}
