/*
 * A goal that holds while some work group of the given name has a maximum member count at least
 * equal to the desired amount. The groups come from the ruling organization for Demesne or from
 * the clergy family for Clergy. The tutorial link is built with named arguments. Work group
 * changes trigger a full re-evaluation that completes or undoes the goal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PGSetLimitationsOnUniqueWorkGroup : PlayerGoal
{
    private int desiredAmount;
    private WorkGroupName workGroup;
    private OrganizationType organizationType;

    public PGSetLimitationsOnUniqueWorkGroup(int amountToSet, OrganizationType organizationType, WorkGroupName workGroup) : base(null,
        LocalizationManager.GetUIText("PGSetLimitationsOnUniqueWorkGroup") + " " + LocalizationManager.GetDisplayName(workGroup) + " " + LocalizationManager.GetUIText("PGTo") + " " + amountToSet.ToString(),
        new TutorialSequenceLinkedData(GlowSequenceID.UpdateSingularWorkGroupLimitations, linkedWorkGroup: workGroup, linkedOrganizationType: organizationType))
    {
        this.desiredAmount = amountToSet;
        this.organizationType = organizationType;
        this.workGroup = workGroup;
        this.isCounterType = false;
        UpdateUIText();
    }

    public override void ActivateGoal()
    {
        NPCManager.instance.onWorkGroupChanged.AddListener(OnWorkGroupChanged);
        EvaluateLimitations();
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
    public void OnWorkGroupChanged(WorkGroup group)
    {
        EvaluateLimitations();
    }


    private void EvaluateLimitations()
    {
        bool equipped = false;

        // For organization types other than Demesne and Clergy this stays null and the evaluation
        // does nothing.
        Dictionary<WorkGroupName, List<WorkGroup>> workGroups = null;
        if (organizationType == OrganizationType.Demesne)
        {
            workGroups = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetWorkGroups();
        }
        else if (organizationType == OrganizationType.Clergy)
        {
            workGroups = ClergyManager.instance.GetWorldClergyFamily().GetWorkGroups();
        }

        // When the groups can't be found, the completion state and the UI text are left as they
        // were, because the undo step and the refresh are inside this block.
        if (workGroups != null && workGroups.ContainsKey(workGroup) && workGroups[workGroup] != null)
        {
            foreach (WorkGroup group in workGroups[workGroup])
            {
                // For example, with desiredAmount 10, a group whose maximum is 12 completes the
                // goal and one with 8 doesn't.
                if (group.GetMaxMemberCount() >= desiredAmount)
                {
                    equipped = true;
                    if (IsCompleted()) break;
                    CompleteGoal();
                    break;
                }
            }
            if (!equipped && IsCompleted())
            {
                UndoCompletion();
            }
            UpdateUIText();
        }


    }
}
