/*
 * A goal that stays completed only while some work group of the given name under the ruling
 * organization is marked to have horses. Activation subscribes to work group changes and evaluates
 * at once. Each change rescans all groups of that name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PGSetCavalryFlagOnRegiment : PlayerGoal
{
    private WorkGroupName workGroup;
    public PGSetCavalryFlagOnRegiment(WorkGroupName workGroup) : base("PGSetCavalryFlagOnRegiment", null, new TutorialSequenceLinkedData(GlowSequenceID.MarkRegimentAsCavalry, GlowSequenceID.Undefined, ZoneName.Undefined, StructureName.Undefined, ResourceName.Undefined, ResourceType.Undefined, AnimalName.Undefined, WallName.Undefined, CropName.Undefined, RoofName.Undefined, ToolName.Undefined, NPCProfessionName.Undefined, workGroup, SocialClassType.Undefined, OrganizationType.Demesne, EquipmentSlot.Undefined, EquipmentName.None, ImportantPersonType.Undefined), TutorialChapters.Undefined)
    {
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

    
    /// <summary>
    /// The first marked group completes the goal unless it is already complete. If none is marked,
    /// or the name is absent, a completed goal is undone. The UI text is refreshed on every pass.
    /// </summary>
    private void EvaluateSoldierLimitations()
    {
        bool markedAsCavalry = false;
        Dictionary<WorkGroupName, List<WorkGroup>> workGroups = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups();
        if (workGroups.ContainsKey(workGroup))
        {
            foreach (WorkGroup group in workGroups[workGroup])
            {
                if (group.GetIsMarkedToHaveHorses())
                {
                    markedAsCavalry = true;
                    if (IsCompleted()) break;
                    CompleteGoal();
                    break;
                }
            }
        }
        if (!markedAsCavalry && IsCompleted())
        {
            UndoCompletion();
        }
        UpdateUIText();
    }
}
