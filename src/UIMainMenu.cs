/*
 * Shows and hides the menu either as the title-screen main menu or as an in-game menu, chosen by
 * the flag passed to Open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMainMenu : MonoBehaviour {
    UnityEngine.GameObject currentPageGO;
    public UIMainMenuMainButtons mainButtons;
    public UnityEvent onMenuClosed;
    public GameObject mainMenuScreen; // For "Start Game", "Load Game", "Options", "Credits" and "Exit" buttons
    public Image mainMenuOverlay; // For the logo screens

    public UIKingOrQueen kingOrQueen;

    bool isInMainMenu;

    GameMode nextGameMode;
    MapTypeName nextMapType;

    public void Close() {
        // The title-screen version cannot be closed; only the in-game menu hides itself and fires
        // onMenuClosed.
        if(!isInMainMenu) {
            gameObject.SetActive(false);
            onMenuClosed.Invoke();
        }
    }

    public bool IsOpen() {
        return gameObject.activeSelf;
    }

    public void Open(bool isInMainMenu) {
        currentPageGO = null;
        this.isInMainMenu = isInMainMenu;
        // The main screen and the two named buttons are shown only in the title-screen version.
        mainMenuScreen.SetActive(isInMainMenu);
        mainButtons.zalbedor.gameObject.SetActive(isInMainMenu);
        mainButtons.galriBex.gameObject.SetActive(isInMainMenu);
        mainButtons.Init(isInMainMenu);
        gameObject.SetActive(true);
    }

    private void Start() {
        currentPageGO = null;
    }


}
