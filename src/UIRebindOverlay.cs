/*
 * Overlay for key rebinding that can swap its rebind message for a conflict prompt.
 * TriggerConflict stores two callbacks and shows the prompt. Either button then hides the prompt,
 * restores the message and runs its own stored callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
public class UIRebindOverlay : MonoBehaviour
{
    public TMP_Text rebindText;
    public GameObject conflicting;
    public Button confirmConflictingButton;
    public Button cancelConflictingButton;

    private UnityAction onConfirmConflict;
    private UnityAction onCancelConflict;

    private void Start() {
        confirmConflictingButton.onClick.AddListener(OnConfirmConflict);
        cancelConflictingButton.onClick.AddListener(OnCancelConflict);
    }

    /// <summary>
    /// A later call replaces both stored callbacks, so the buttons run only the most recent pair.
    /// </summary>
    public void TriggerConflict(UnityAction messageConfirmed, UnityAction messageCanceled) {
        onConfirmConflict = messageConfirmed;
        onCancelConflict = messageCanceled;
        this.rebindText.gameObject.SetActive(false);
        this.conflicting.gameObject.SetActive(true);
    }

    public void OnConfirmConflict() {
        this.rebindText.gameObject.SetActive(true);
        this.conflicting.gameObject.SetActive(false);
        onConfirmConflict.Invoke();
    }
    public void OnCancelConflict() {
        this.rebindText.gameObject.SetActive(true);
        this.conflicting.gameObject.SetActive(false);
        onCancelConflict.Invoke();
    }
}
