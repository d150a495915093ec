using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when the player opens the tutorial screen and closes it again.
/// </summary>
public class PGOpenTutorial : PlayerGoal
{

    // Public Constructors
    public PGOpenTutorial() : base(null, null) {

    }


    override public void ActivateGoal() {
        UIManager.instance.onUIInstantiated.AddListener(OnUIOpened);
    }

    override public void DeactivateGoal() {
        UIManager.instance.onUIInstantiated.RemoveListener(OnUIOpened);
    }

    /// <summary>
    /// The cast to UnityEngine.Object lets the type test reach the MonoBehaviour screen behind the
    /// interface.
    /// </summary>
    public void OnUIOpened(IUIDialogue uiScreen) {
        if ((uiScreen as Object) is UITutorialScreen) {
            // The speech bubble is force-closed so it does not overlap the tutorial screen.
            UIManager.instance.ForceCloseKingSpeechBubble();
            (uiScreen as UITutorialScreen).tutorialClosed.AddListener(OnTutorialClosed);
        }
    }

    /// <summary>
    /// Completion waits for the screen to close, not for it to open. The handler added in
    /// OnUIOpened is never removed here.
    /// </summary>
    public void OnTutorialClosed(TutorialChapters chapter, int page) {
        CompleteGoal();
    }
}
