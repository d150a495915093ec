using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when the player bulds a certain Zone. This to get the player learn/work on the Zone System.
/// </summary>
public class PGBuildZone : PlayerGoal
{
    // Serialized data
    private ZoneName zoneType;

    /// <summary>
    /// The goal text names the zone in the accusative; the glow sequence is tied to the same zone
    /// so the tutorial highlights building it.
    /// </summary>
    public PGBuildZone(ZoneName zone) : base(null, 
        LocalizationManager.GetUIText("PGCreate") + " " + LocalizationManager.GetDisplayNameAkuzativ(zone),
        new TutorialSequenceLinkedData(GlowSequenceID.BuildZone, 
            GlowSequenceID.Undefined,
            zone)) {
        this.zoneType = zone;
        UpdateUIText();
    }


    /// <summary>
    /// Listeners are added before the existing-zone check, so a zone built right after activation
    /// is not missed.
    /// </summary>
    override public void ActivateGoal() {
        BuildManager.instance.zoneDB.OnElementAdded.AddListener(OnZoneAddedAction);
        BuildManager.instance.zoneDB.OnElementRemoved.AddListener(OnZoneRemoveAction);

        // Since the player may already have built one of these previously
        if (BuildManager.instance.zoneDB.GetZonesByType(zoneType).Count > 0) {
            CompleteGoal();
        }
    }

    override public void DeactivateGoal() {
        BuildManager.instance.zoneDB.OnElementAdded.RemoveListener(OnZoneAddedAction);
        BuildManager.instance.zoneDB.OnElementRemoved.RemoveListener(OnZoneRemoveAction);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    /// <summary>
    /// Any zone of the wanted type completes the goal; other zone types are ignored.
    /// </summary>
    public void OnZoneAddedAction(Zone zone) {
        if(zone.GetZoneAsset().zoneName == zoneType) {
            CompleteGoal();
        }
    }

    /// <summary>
    /// Completion is undone only when no zone of the type remains, so removing one of two zones
    /// keeps the goal done.
    /// </summary>
    public void OnZoneRemoveAction(Zone zone) {
        if (BuildManager.instance.zoneDB.GetZonesByType(zoneType).Count == 0) {
            UndoCompletion();
        }
    }
}
