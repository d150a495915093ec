/*
 * Offers two choices: keep playing, which closes the dialogue, or exit to the main menu through
 * LoadingManager. Init wires both buttons, Open renders the dialogue and force-closes the king
 * speech bubble, and Close switches the game mode to Standard before the closing animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICongratulationDialogue : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;
    public Button keepPlayingButton;
    public Button exitToMenuButton;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {
        return;
    }


    public void Init()
    {
        keepPlayingButton.onClick.AddListener(() =>
        {
            UIManager.instance.CloseUIDialogue(this);
        });

        exitToMenuButton.onClick.AddListener(() =>
        {
            LoadingManager.instance.ExitToMainMenu();
        });
    }
    

    public void Open()
    {
        UIDeskScreenScript.Render();
        UIManager.instance.ForceCloseKingSpeechBubble();
    }

    /// <summary>
    /// Runs on the keep-playing path too, so closing this dialogue always leaves gameMode at
    /// Standard.
    /// </summary>
    public bool Close(bool forceClose)
    {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        GameManager.instance.gameMode = GameMode.Standard;
        return true;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.CongratulationDialogue;
    }
}
