/*
 * A goal that stays completed only while at least one Soldiers work group of the ruling
 * organization is at war, and reverts when none is. The base class gets a localization key instead
 * of ready text. Activation subscribes to work group changes and evaluates at once; each change
 * triggers a full rescan.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PGSendRegimentToWar : PlayerGoal
{
    public PGSendRegimentToWar() : base("PGSendRegimentToWar", null, new TutorialSequenceLinkedData(GlowSequenceID.SendRegimentToWar, GlowSequenceID.Undefined, ZoneName.Undefined, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, WorkGroupName.Soldiers, SocialClassType.Undefined, OrganizationType.Demesne, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
        this.isCounterType = false;
        this.UpdateUIText();
    }
    public override void ActivateGoal()
    {
        NPCManager.instance.onWorkGroupChanged.AddListener(OnWorkGroupChanged);
        EvaluateHasGeneral();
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
    /// The changed group isn't inspected; any change rescans all of the ruling organization's
    /// Soldiers groups.
    /// </summary>
    public void OnWorkGroupChanged(WorkGroup group)
    {
        EvaluateHasGeneral();
    }

    /// <summary>
    /// The first group found at war completes the goal unless it is already complete. If no such
    /// group exists, including when there is no Soldiers entry, a completed goal is undone so that
    /// completion follows the live state. The UI text is refreshed on every pass.
    /// </summary>
    private void EvaluateHasGeneral()
    {
        bool hasGeneral = false;
        Dictionary<WorkGroupName, List<WorkGroup>> workGroups = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups();
        if (workGroups.ContainsKey(WorkGroupName.Soldiers))
        {
            foreach (WorkGroup group in workGroups[WorkGroupName.Soldiers])
            {
                if (group.IsInWar())
                {
                    hasGeneral = true;
                    if (IsCompleted()) break;
                    CompleteGoal();
                    break;
                }
            }
        }
        if (!hasGeneral && IsCompleted())
        {
            UndoCompletion();
        }
        UpdateUIText();
    }
}
