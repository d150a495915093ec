using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when the player opens the zone view.
/// </summary>
public class PGOpenZones : PlayerGoal
{

    // Public Constructors
    public PGOpenZones() : base(null, null) {

    }


    override public void ActivateGoal() {
        UIManager.instance.onZoneviewDisplayOn.AddListener(OnZoneViewDisplayed);
    }

    override public void DeactivateGoal() {
        UIManager.instance.onZoneviewDisplayOn.RemoveListener(OnZoneViewDisplayed);
    }

    /// <summary>
    /// Any opening of the zone view completes the goal; there is no further condition.
    /// </summary>
    public void OnZoneViewDisplayed() {
        CompleteGoal();
    }
}
