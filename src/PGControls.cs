using UnityEngine.Events;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// Abstract class that wraps the list of input events / controls that make the player complete a goal.
/// </summary>
public abstract class PGControls : PlayerGoal
{
    // Serialized Data
    private List<InputActionPerformedData> actionsToPerform;

    /// <summary>
    /// The list is kept as given; each entry tracks its own finished state.
    /// </summary>
    public PGControls(List<InputActionPerformedData> actionsToPerform) : base(null, null) {
        this.actionsToPerform = actionsToPerform;
    }

    /// <summary>
    /// Each action gets both a completion listener and active input listening; DeactivateGoal must
    /// undo both for every entry.
    /// </summary>
    override public void ActivateGoal() {
        // For each action that we need to perform, we need
        // a listener to be informed when it has been performed
        foreach (InputActionPerformedData iapd in actionsToPerform) {
            iapd.actionPerformedInAllDirections.AddListener(OnListenerCompleted);
            PlayerManager.instance.StartListeningToAction(iapd);
        }
    }

    override public void DeactivateGoal() {
        foreach (InputActionPerformedData iapd in actionsToPerform) {
            iapd.actionPerformedInAllDirections.RemoveListener(OnListenerCompleted);
            PlayerManager.instance.StopListeningToAction(iapd);
        }
    }

    /// <summary>
    /// This is called when one action of the actionsToPerform list is completed.
    /// It checks if all of them are completed and f so, the goal is completed.
    /// </summary>
    public void OnListenerCompleted(InputActionPerformedData actionCompleted) {
        // Completion needs every action finished at least once; one unfinished entry returns
        // early. An empty list would complete on the first call.
        if (!IsCompleted()) {
            foreach (InputActionPerformedData iapd in actionsToPerform) {
                if (!iapd.IsFinished()) {
                    return;
                }
            }

            // Since all actions have been performed at least once, we 
            // consider this goal completed
            CompleteGoal();
        }
    }

    private delegate void OnActionPerformedDelegate(InputAction actionPerformed);
}
