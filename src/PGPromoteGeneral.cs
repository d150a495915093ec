/*
 * Completes when any work group of the player's active ruling organization holds a general, and
 * undoes completion when none does. Activation subscribes to work group changes and evaluates
 * once, and each change repeats the full search.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal of having the player promote a capo of the army as the general of the player.
/// </summary>
public class PGPromoteGeneral : PlayerGoal
{
    /// <summary>
    /// Unlike the other goals here, the first base argument is a string and the label is null. The
    /// tutorial data points at the soldiers work group of the demesne.
    /// </summary>
    public PGPromoteGeneral() : base("PGPromoteGeneral", null, new TutorialSequenceLinkedData(GlowSequenceID.PromoteGeneral, 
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
        WorkGroupName.Soldiers,
        SocialClassType.Undefined,
        OrganizationType.Demesne)) {

        isCounterType = false;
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

    void EvaluateHasGeneral() {
        bool hasGeneral = false;
        // Walks every list of work groups and skips groups that cannot hold a general. Once one is
        // found, the inner break leaves the list and the hasGeneral check leaves the outer loop.
        foreach (var kvp in PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups()) {
            foreach (WorkGroup wg in kvp.Value) {
                if (wg.CanHaveImportantPerson(ImportantPersonType.General)) {
                    if (wg.HasImportantPerson(ImportantPersonType.General)) {
                        hasGeneral = true;
                        if (!IsCompleted()) {
                            CompleteGoal();
                        }
                        break;
                    }
                }
            }
            if (hasGeneral) {
                break;
            }
        }

        // Completion is undone only when the whole search found no general.
        if (!hasGeneral) {
            if (IsCompleted()) {
                UndoCompletion();
            }
        }

        UpdateUIText();
    }
}
