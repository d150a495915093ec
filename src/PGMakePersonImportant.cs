/*
 * Completes while an important person of the desired type exists and undoes completion when none
 * does. It checks once at activation and again on every work group change. The constructor builds
 * tutorial data that highlights the work group to recruit from, choosing a clergy or demesne
 * sequence by type.
 */
using System;


/// <summary>
/// Player goal that indicates the player must make some person from a given workGroup into a particular important person (i.e reeve, knight, forester, etc). 
/// </summary>
public class PGMakePersonImportant : PlayerGoal
{
    // Serialized data
    private ImportantPersonType desiredType;

    /// <summary>
    /// Bishop and minister use the clergy glow sequence with the clergy organization type, and
    /// every other type uses the general sequence with the demesne. highlightGroupToRecruitFrom is
    /// used only in this tutorial data.
    /// </summary>
    public PGMakePersonImportant(WorkGroupName highlightGroupToRecruitFrom, ImportantPersonType type) : base(null, 
        LocalizationManager.GetUIText("PGMakeImportantPerson") + " " + LocalizationManager.GetDisplayName(type),
        (type==ImportantPersonType.Bishop || type== ImportantPersonType.Minister) ?
            new TutorialSequenceLinkedData(GlowSequenceID.MakeImportantPersonClergy, 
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
                highlightGroupToRecruitFrom,
                SocialClassType.Undefined,
                OrganizationType.Clergy,
                EquipmentSlot.Undefined,
                EquipmentName.None,
                type) :
            new TutorialSequenceLinkedData(GlowSequenceID.MakeImportantPerson,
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
                highlightGroupToRecruitFrom,
                SocialClassType.Undefined,
                OrganizationType.Demesne,
                EquipmentSlot.Undefined,
                EquipmentName.None,
                type )) {
        this.desiredType = type;
        this.isCounterType = false;
        UpdateUIText();
    }

    override public void ActivateGoal() {
        NPCManager.instance.onWorkGroupChanged.AddListener(OnWorkGroupChanged);
        // The first check completes the goal at once if such a person already exists.
        EvaluateHasImportantPerson();
    }

    override public void DeactivateGoal() {
        NPCManager.instance.onWorkGroupChanged.RemoveListener(OnWorkGroupChanged);

        if (uiItem != null) {
            UnityEngine.Object.Destroy(uiItem.gameObject);
            uiItem = null;
        }
    }

    public void OnWorkGroupChanged(WorkGroup group) {
        EvaluateHasImportantPerson();
    }

    /// <summary>
    /// Existence is asked by type alone, so a person of that type counts whichever work group they
    /// came from.
    /// </summary>
    void EvaluateHasImportantPerson() {
        bool exists = ImportantPersonManager.instance.ImportantPersonExists(desiredType);

        if (exists) {
            if (!IsCompleted()) {
                CompleteGoal();
            }
        } else {
            if (IsCompleted()) {
                UndoCompletion();
            }
        }

        // The UI text is refreshed on every evaluation, whether or not the state changed.
        UpdateUIText();
    }

}
