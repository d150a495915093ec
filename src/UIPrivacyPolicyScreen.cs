/*
 * Desk-screen dialogue for the privacy policy. Init wires the close button to the UI manager, Open
 * renders the screen, and Close sets the closed animation state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrivacyPolicyScreen : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;
    public Button closeButton;

    public GameObject GetParentGameObject()
    {
        return base.gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {
    }

    /// <summary>
    /// Adds another close listener on each call.
    /// </summary>
    public void Init()
    {
        closeButton.onClick.AddListener(delegate
        {
            UIManager.instance.CloseUIDialogue(this, false);
        });
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Always returns true, whatever forceClose is.
    /// </summary>
    public bool Close(bool forceClose)
    {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    /// <summary>
    /// Returns the privacy policy's own name, the one it is opened and registered by.
    /// </summary>
    public UIDialogueName GetName()
    {
        return UIDialogueName.PrivacyPolicy;
    }
}
