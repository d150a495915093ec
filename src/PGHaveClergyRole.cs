/*
 * Completes while the player has a bishop or a minister, depending on the chosen type, and undoes
 * completion when that person is gone. Activation subscribes to work group changes and evaluates
 * once. Each change re-runs EvaluateHasGeneral, which checks the clergy family's active bishop or
 * the active minister.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal of having the player own a certain Clergy character (including minister and bishop).
/// </summary>
public class PGHaveClergyRole : PlayerGoal
{
    // Serialized data
    private ImportantPersonType importantPersonType;

    /// <summary>
    /// The tutorial data always points at the clergy enlisting sequence, whichever type is asked
    /// for.
    /// </summary>
    public PGHaveClergyRole(ImportantPersonType importantPersonType) : base(null, 
        LocalizationManager.GetUIText("PGHave") + " " + LocalizationManager.GetDisplayNameAkuzativ(importantPersonType),
        new TutorialSequenceLinkedData(GlowSequenceID.EnlistClergy,
            GlowSequenceID.Undefined,
            ZoneName.Undefined,
            StructureName.Undefined,
            ResourceName.Undefined,
            ResourceType.Undefined,
            AnimalName.Undefined,
            WallName.Undefined,
            CropName.Undefined,
            RoofName.Undefined,
            ToolName.Undefined,
            NPCProfessionName.Undefined,
            WorkGroupName.Undefined,
            SocialClassType.Peasant)) {
        this.importantPersonType = importantPersonType;
        // isCounterType is false, and counter and target are never set for this goal.
        this.isCounterType = false;
        UpdateUIText();
    }


    override public void ActivateGoal() {
        NPCManager.instance.onWorkGroupChanged.AddListener(OnWorkGroupChanged);
        EvaluateHasGeneral();
    }

    override public void DeactivateGoal() {
        NPCManager.instance.onWorkGroupChanged.RemoveListener(OnWorkGroupChanged);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    public void OnWorkGroupChanged(WorkGroup group) {
        EvaluateHasGeneral();
    }

    /// <summary>
    /// Both presences are looked up on each call, though only one matters for the chosen type. A
    /// type other than bishop or minister matches neither branch and leaves completion as it is.
    /// </summary>
    void EvaluateHasGeneral() {
        bool hasBishop = ClergyManager.instance.GetActiveClergyFamily().GetActiveBishop() != null;
        bool hasMinsiter = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister) != null;
        if (( (importantPersonType == ImportantPersonType.Bishop) && hasBishop) ||
            (importantPersonType == ImportantPersonType.Minister && hasMinsiter)) {
            // The guards keep CompleteGoal and UndoCompletion from running again when the state
            // already matches.
            if (!IsCompleted()) {
                CompleteGoal();
            }
        } else if ((importantPersonType == ImportantPersonType.Bishop && !hasBishop) ||
            (importantPersonType == ImportantPersonType.Minister && !hasMinsiter)) {
            if (IsCompleted()) {
                UndoCompletion();
            }
        }

        UpdateUIText();
    }
}
