/*
 * Shows one player goal as a text label with an optional help button and a completed state. A
 * caller picks one Init overload first: the text-only one hides the button, while the other two
 * point the button either at a tutorial chapter page or at a linked tutorial sequence. Those two
 * also subscribe to UIManager's first-opened and last-closed events, which disable the button and
 * later re-enable it. Complete and UndoCompletion switch the tick image and the label colour, and
 * OnDestroy removes the two event subscriptions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerGoalsListItem : MonoBehaviour
{
    public GameObject completedImage;
    public TMP_Text label;

    public Button howToButton;

    TutorialSequenceLinkedData tutorialSequenceLinkedData;

    /// <summary>
    /// The text-only overload sets the label, hides the help button and never subscribes to UI
    /// events.
    /// </summary>
    public void Init(string text)
    {
        SetLabel(text);
        howToButton.gameObject.SetActive(false);
    }

    public void Init(string text, TutorialChapters chapterName, int page = 0)
    {
        SetLabel(text);
        // The lambda captures chapterName and page, so every click opens the tutorial at the
        // values passed to this call.
        howToButton.onClick.AddListener(() => UIManager.instance.OpenTutorialUI(chapterName, page));
        howToButton.gameObject.SetActive(true);

        UIManager.instance.onFirstUIOpened.AddListener(OnFirstUIOpened);
        UIManager.instance.onLastUIClosed.AddListener(OnLastUIClosed);
    }

    public void Init(string text, TutorialSequenceLinkedData tutorialSequenceLinkedData)
    {
        SetLabel(text);
        // Kept in a field because TriggerSequence reads it later, when the button is clicked.
        this.tutorialSequenceLinkedData = tutorialSequenceLinkedData;
        howToButton.onClick.AddListener(TriggerSequence);
        howToButton.gameObject.SetActive(true);

        UIManager.instance.onFirstUIOpened.AddListener(OnFirstUIOpened);
        UIManager.instance.onLastUIClosed.AddListener(OnLastUIClosed);
    }

    public void OnFirstUIOpened()
    {
        ToggleInteractivity(false);
    }

    public void OnLastUIClosed()
    {
        ToggleInteractivity(true);
    }

    public void ToggleInteractivity(bool val)
    {
        howToButton.interactable = val;
    }

    public void TriggerSequence()
    {
        TutorialSequenceManager.instance.ResetLinkedSequence();

        TutorialSequenceManager.instance.StartSequence(tutorialSequenceLinkedData, false);
    }

    public void SetLabel(string text)
    {
        label.text = text;
    }

    public void Complete()
    {
        completedImage.SetActive(true);
        // A completed goal's label is opaque green (R90, G200, B0); UndoCompletion puts it back to
        // white.
        label.color = new Color32(90, 200, 0, 255);
    }

    public void UndoCompletion()
    {
        completedImage.SetActive(false);
        label.color = Color.white;
    }

    public void OnDestroy()
    {
        UIManager.instance.onFirstUIOpened.RemoveListener(OnFirstUIOpened);
        UIManager.instance.onLastUIClosed.RemoveListener(OnLastUIClosed);
    }
}
