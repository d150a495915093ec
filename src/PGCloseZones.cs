using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when the player closes the zone view.
/// </summary>
public class PGCloseZones : PlayerGoal
{

    // Public Constructors
    public PGCloseZones() : base(null, null) {

    }


    /// <summary>
    /// The goal completes on the display-off event, so closing the zone view is what counts,
    /// whatever the handler name says.
    /// </summary>
    override public void ActivateGoal() {
        UIManager.instance.onZoneviewDisplayOff.AddListener(OnZoneViewDisplayed);
    }

    override public void DeactivateGoal() {
        UIManager.instance.onZoneviewDisplayOff.RemoveListener(OnZoneViewDisplayed);
    }

    public void OnZoneViewDisplayed() {
        CompleteGoal();
    }
}
