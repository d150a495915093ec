/*
 * A goal that stays completed only while some work group of the given name under the ruling
 * organization prefers the requested equipment in the requested slot. Activation subscribes to
 * work group changes and evaluates at once. Each change rescans all groups of that name and
 * completes or undoes the goal to match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PGSetEquipmentOnRegiment : PlayerGoal
{
    private EquipmentDefinition desiredEquipment;
    private EquipmentSlot desiredSlot;
    private WorkGroupName workGroup;
    public PGSetEquipmentOnRegiment(WorkGroupName workGroup, EquipmentSlot desiredSlot, EquipmentName desiredEquipment) : base(null, LocalizationManager.GetUIText("PGSetEquipmentIn") + " " + LocalizationManager.GetDisplayName(desiredSlot) + " " + LocalizationManager.GetUIText("PGTo") + " " + LocalizationManager.GetDisplayName(desiredEquipment), new TutorialSequenceLinkedData(GlowSequenceID.ChangeEquipment, GlowSequenceID.Undefined, ZoneName.Undefined, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, workGroup, SocialClassType.Undefined, OrganizationType.Demesne, desiredSlot, desiredEquipment, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
        // The name is turned into a definition once here, and groups are later compared against
        // that definition rather than against the name.
        this.desiredEquipment = EconomyManager.instance.GetEquipmentDefinition(desiredEquipment);
        this.desiredSlot = desiredSlot;
        this.workGroup = workGroup;
        this.isCounterType = false;
        this.UpdateUIText();
    }
    public override void ActivateGoal()
    {
        NPCManager.instance.onWorkGroupChanged.AddListener(OnWorkGroupChanged);
        EvaluateSoldierLimitations();
    }
    public override void DeactivateGoal()
    {
        NPCManager.instance.onWorkGroupChanged.RemoveListener(OnWorkGroupChanged);
        if (this.uiItem != null)
        {
            GameObject.Destroy(uiItem.gameObject);
            this.uiItem = null;
        }
    }
    /// <summary>
    /// The changed group isn't inspected; any change triggers a full rescan.
    /// </summary>
    public void OnWorkGroupChanged(WorkGroup group)
    {
        EvaluateSoldierLimitations();
    }

    
    private void EvaluateSoldierLimitations()
    {
        bool equipped = false;
        Dictionary<WorkGroupName, List<WorkGroup>> workGroups = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups();
        if (workGroups.ContainsKey(workGroup))
        {
            foreach (WorkGroup group in workGroups[workGroup])
            {
                // Checking ContainsKey first skips groups with no preference in this slot instead
                // of indexing a missing key.
                if (group.GetPreferredEquipments().ContainsKey(desiredSlot) && group.GetPreferredEquipments()[desiredSlot] == this.desiredEquipment)
                {
                    equipped = true;
                    if (IsCompleted()) break;
                    CompleteGoal();
                    break;
                }
            }
        }
        // Undoes completion when no group prefers the equipment any more, for example after the
        // slot is changed to something else.
        if (!equipped && IsCompleted())
        {
            UndoCompletion();
        }
        UpdateUIText();
    }
}
