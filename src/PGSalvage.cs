/*
 * Counts structures of one type removed by an agent, as reported by BuildManager's
 * structure-removed event, and completes at the target. Only removals after activation count, one
 * per event, and completion is never undone here.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when a given amount of structures of a certain type have been salvaged.
/// </summary>
public class PGSalvage : PlayerGoal
{
    // Serialized data
    private NPCProfessionName toProfession;
    private StructureName structureName;

    /// <summary>
    /// The tutorial data points at marking structures of this type for removal.
    /// </summary>
    public PGSalvage(int amount, StructureName structureName) : base(null, 
        LocalizationManager.GetUIText("PGSalvage") + " " + LocalizationManager.GetDisplayName(structureName),
        new TutorialSequenceLinkedData(GlowSequenceID.MarkStructureForRemoval,
            GlowSequenceID.Undefined,
            ZoneName.Undefined,
            structureName)) {
        this.structureName = structureName;
        this.counter = 0;
        this.target = amount;
        this.isCounterType = true;
        this.UpdateUIText();
    }


    override public void ActivateGoal() {
        BuildManager.instance.structureRemovedByAgentEvent.AddListener(OnStructureRemoved);
    }

    override public void DeactivateGoal() {
        BuildManager.instance.structureRemovedByAgentEvent.RemoveListener(OnStructureRemoved);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    /// <summary>
    /// Each matching removal adds exactly one; for example, a target of 3 completes on the third
    /// matching event.
    /// </summary>
    public void OnStructureRemoved(Structure structure) {
        if (structure.GetStructureAsset().structureName == structureName) {
            counter++;
            UpdateUIText();

            if (!IsCompleted() && counter >= target) {
                CompleteGoal();
            }
        }
    }
}
