/*
 * Shows a yes/no message box with up to three text lines and runs one of two optional callbacks
 * when it closes. A caller fills it with InitWithText, or with InitWithID, which first resolves
 * localization keys, and then opens it. OK and Cancel record the choice in confirmed and ask
 * UIManager to close the dialogue. Close clears the button listeners, reads and resets confirmed,
 * invokes the matching callback and starts the desk screen's closing animation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIConfirmMessageDialogue : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;
    public Button okButton;
    public Button cancelButton;
    public TMP_Text messageLabel;
    public TMP_Text noteLabel;
    public TMP_Text tinyNoteLabel;
    private UnityAction cancelAction;
    private UnityAction confirmAction;
    /// <summary>
    /// True only between an OK click and the following Close; every other close path, including a
    /// forced one, counts as cancel.
    /// </summary>
    private bool confirmed;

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

    /// <summary>
    /// Always returns true. A null note or tinyNote hides that label, while an empty string still
    /// shows it blank. The listeners added here are removed in Close, so each init is meant to be
    /// followed by one Close.
    /// </summary>
    public bool InitWithText(string message, string note = null, string tinyNote = null, UnityAction messageConfirmed = null, UnityAction messageCanceled = null, bool disableCancelButton = false)
    {
        messageLabel.text = message;

        if(note != null)
        {
            noteLabel.text = note;
            noteLabel.gameObject.SetActive(true);
        }
        else
        {
            noteLabel.gameObject.SetActive(false);
        }

        if (tinyNote != null)
        {
            tinyNoteLabel.text = tinyNote;
            tinyNoteLabel.gameObject.SetActive(true);
        }
        else
        {
            tinyNoteLabel.gameObject.SetActive(false);
        }

        confirmAction = messageConfirmed;
        cancelAction = messageCanceled;
        // Cancel visibility is set on every init, so a reused instance follows the latest call.
        cancelButton.gameObject.SetActive(!disableCancelButton);

        okButton.onClick.AddListener(OnConfirm);
        cancelButton.onClick.AddListener(OnCancel);
        return true;
    }

    /// <summary>
    /// Each non-null key is resolved through LocalizationManager; a null key stays null, so
    /// InitWithText hides the matching label.
    /// </summary>
    public bool InitWithID(string messageID, string noteID = null, string tinyNoteID = null, UnityAction messageConfirmed = null, UnityAction messageCanceled = null, bool disableCancelButton = false)
    {
        var message = LocalizationManager.GetUIText(messageID);
        var note = noteID != null ? LocalizationManager.GetUIText(noteID) : null;
        var tinyNote = tinyNoteID != null ? LocalizationManager.GetUIText(tinyNoteID) : null;
        if (disableCancelButton)
        {
            cancelButton.gameObject.SetActive(false);
        }
        // disableCancelButton is passed on so InitWithText sets the cancel button's visibility.
        return InitWithText(message, note, tinyNote, messageConfirmed, messageCanceled, disableCancelButton);
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// The flag is set before the close request, so Close treats this close as a confirmation.
    /// </summary>
    public void OnConfirm()
    {
        confirmed = true;
        UIManager.instance.CloseUIDialogue(this);
    }

    public void OnCancel()
    {
        confirmed = false;
        UIManager.instance.CloseUIDialogue(this);
    }

    /// <summary>
    /// Listeners are cleared first so the next init starts with exactly one listener per button.
    /// confirmed is copied and reset before the callback runs, so a callback that reopens this
    /// dialogue starts in the unconfirmed state.
    /// </summary>
    public bool Close(bool forceClose)
    {
        okButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        bool wasConfirmed = confirmed;
        confirmed = false;
        if (wasConfirmed)
        {
            confirmAction?.Invoke();
        }
        else
        {
            cancelAction?.Invoke();
        }
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.ConfirmMessageDialogue;
    }

}
