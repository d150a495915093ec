/*
 * Holds inspector references to a new-game menu component and a text label for one dropdown entry.
 */
using TMPro;
using UnityEngine;

public class UIMapSizeDropdownItem : MonoBehaviour
{
    
    public UIMainMenuNewGame mainMenuNewGame;

    public TMP_Text text;

    private void Start()
    {
        var toggle = GetComponent<UnityEngine.UI.Toggle>();
    }
}
