/*
 * Tracks how many people the player has added to one work group category beyond a starting
 * baseline. The goal completes at the target and undoes completion when the count falls back. The
 * constructor picks tutorial data per category. ActivateGoal subscribes to the membership added
 * and removed events and evaluates once, and each later event re-runs the same evaluation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Goal that gets completed when the player achives having N amount of characters enlisted 
/// in a work group category (servants, military or clergy).
/// </summary>
public class PGEnlistDemesneCategory : PlayerGoal
{
    // Serialized data
    private WorkGroupCategory category;
    
    /// <summary>
    /// During the gameplay of the player, they may have hired N amount of servants already...
    /// so this amount must not be taken into account for the Goal measurement.
    /// </summary>
    private int expectedStartingAmount;

    /// <summary>
    /// The category is shown in genitive form after the enlist label.
    /// </summary>
    public PGEnlistDemesneCategory(int amount, int expectedStartingAmount, WorkGroupCategory category) : base(null, LocalizationManager.GetUIText("PGEnlist") + " " + LocalizationManager.GetDisplayNameGenitive(category)) {
        // The three blocks below choose tutorial data by category. Any other category leaves
        // tutorialSequenceLinkedData as the base constructor set it.
        if (category == WorkGroupCategory.Servant) {
            this.tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.EnlistServant, 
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
                SocialClassType.Peasant);
        }
        // Military and clergy use the same argument list as servants and differ only in the glow
        // sequence.
        if (category == WorkGroupCategory.Military) {
            this.tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.EnlistMilitary,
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
                SocialClassType.Peasant);
        }
        if (category == WorkGroupCategory.Clergy) {
            this.tutorialSequenceLinkedData = new TutorialSequenceLinkedData(GlowSequenceID.EnlistClergy,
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
                SocialClassType.Peasant);
        }

        // expectedStartingAmount is the baseline subtracted from the live count. counter is not
        // set here and is recomputed on each evaluation.
        this.expectedStartingAmount = expectedStartingAmount;
        this.category = category;
        this.target = amount;
        this.isCounterType = true;
        UpdateUIText();
    }


    /// <summary>
    /// Both events go to one handler. The handler ignores which organization or NPC changed and
    /// recounts from scratch, so any membership change can move the count up or down.
    /// </summary>
    override public void ActivateGoal() {
        NPCManager.instance.OnActiveOrganizationMemberAdded.AddListener(OnActiveOrganizationMembrshipChanged);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.AddListener(OnActiveOrganizationMembrshipChanged);

        // Evaluating at once weighs people enlisted before activation against the baseline without
        // waiting for an event.
        EvaluateServantAmounts();
    }

    override public void DeactivateGoal() {
        NPCManager.instance.OnActiveOrganizationMemberAdded.RemoveListener(OnActiveOrganizationMembrshipChanged);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.RemoveListener(OnActiveOrganizationMembrshipChanged);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    /// <summary>
    /// The arguments are unused, because the evaluation always reads the current totals.
    /// </summary>
    public void OnActiveOrganizationMembrshipChanged(ActiveOrganization organization, ActiveNPC activeNpc) {
        EvaluateServantAmounts();
    }

    /// <summary>
    /// Recomputes counter as the current count minus the baseline. Example with baseline 3 and
    /// target 2: a count of 1 lowers the baseline to 1 and gives counter 0. A later count of 3
    /// gives counter 2 and completes the goal. Dropping to 2 gives counter 1 and undoes completion.
    /// </summary>
    private void EvaluateServantAmounts() {
        int amountOfServants = 0;
        // Clergy are counted as the active members of the active clergy family. Every other
        // category uses the player's work group category count.
        if(category == WorkGroupCategory.Clergy) {
            amountOfServants = ClergyManager.instance.GetActiveClergyFamily().GetActiveMembers().Count;
        }else {
            amountOfServants = PlayerManager.instance.GetAmountOfPeopleInWorkGroupCategory(category);
        }
        // Lowering the baseline when the count drops below it means a drop below the baseline does
        // not have to be made up before progress starts.
        if (amountOfServants < expectedStartingAmount) {
            expectedStartingAmount = amountOfServants;
        }
        counter = amountOfServants - expectedStartingAmount;
        if(counter < 0) {
            counter = 0;
        }

        UpdateUIText();

        // Both directions are checked, so this goal can complete, lose completion and complete
        // again as membership changes.
        if (!IsCompleted() && counter >= target) {
            CompleteGoal();
        }else if (IsCompleted() && counter < target) {
            UndoCompletion();
        }
    }
}
