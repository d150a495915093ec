/*
 * Fills the member list panel of the population book, either from a work group or from a filtered
 * agent list. Both modes first return the previous rows to their object pool and then take fresh
 * rows from the pool passed in. Important persons are always left out. Work-group mode can also
 * show a max-member panel with plus and minus buttons, and, for military groups, blessing and
 * training toggles. Filtered mode hides both and has no work group, so the toggle handlers do
 * nothing there.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIWorkGroupMembersContent : MonoBehaviour
{

    #region Public
    public Button increaseWorkGroupMembers;
    public Button decreaseWorkGroupMembers;
    public TMP_Text workGroupMemberLimitationNumber;
    /// <summary>
    /// Local copy of the group's member limit, kept between 0 and 99 by the plus and minus buttons
    /// and pushed to the group after each click.
    /// </summary>
    private int currentWorkGroupLimitationNumber;
    public TMP_Text noMembersInWorkGroup;
    public RectTransform workGroupMembersParent;
    public RectTransform workGroupMembersContent;
    public RectTransform limitationsRectTransform;
    public Toggle beBlessedToggle;
    public Toggle wellTrainedToggle;
    #endregion

    /// <summary>
    /// Null in filtered mode; the toggle handlers check for it, and the limit buttons are only
    /// shown when it is set.
    /// </summary>
    WorkGroup workGroup;

    public List<NPCTreeItem> NPCTreeItems;
    /// <summary>
    /// The pool the current rows came from; Clear returns rows here before the next Set call
    /// replaces it.
    /// </summary>
    ObjectPoolTyped<NPCTreeItem> objectPool;

    public void Awake()
    {
        increaseWorkGroupMembers.onClick.AddListener(OnIncreaseWorkGroupMembersClick);
        decreaseWorkGroupMembers.onClick.AddListener(OnDecreaseWorkGroupMembersClick);
        beBlessedToggle.onValueChanged.AddListener(OnBeBlessedToggleValueChanged);
        wellTrainedToggle.onValueChanged.AddListener(OnWellTrainedToggleValueChanged);
    }


    public void OnBeBlessedToggleValueChanged(bool val)
    {
        if(workGroup != null)
        {
            workGroup.MarkToBeBlessed(val);
        }
    }
    public void OnWellTrainedToggleValueChanged(bool val)
    {
        if (workGroup != null)
        {
            workGroup.MarkToBeWellTrained(val);
        }
    }

    /// <summary>
    /// Returns every current row to the stored pool and starts an empty list. Both Set methods call
    /// this before assigning the new pool, so rows go back to the pool they came from.
    /// </summary>
    public void Clear()
    {
        if (NPCTreeItems != null)
        {
            for (int i = 0; i < NPCTreeItems.Count; i++)
            {
                objectPool.StorePooledObject(NPCTreeItems[i], NPCTreeItems[i].gameObject);
            }
        }
        NPCTreeItems = new List<NPCTreeItem>();
    }

    /// <summary>
    /// Filtered mode: the limit panel and toggles are hidden, and the list fills the full height.
    /// An empty or null list shows the localized message for noMembersErrorKey.
    /// </summary>
    public void SetFilteredGroup(List<ActiveNPC> filteredAgents, string noMembersErrorKey, ObjectPoolTyped<NPCTreeItem> objectPool,
                            WorkGroupMembersContentColoringMode coloringMode)
    {
        Clear();

        this.workGroup = null;
        this.objectPool = objectPool;

        limitationsRectTransform.gameObject.SetActive(false);

        // Zero offsets undo the downward shift that SetWorkGroup applies when the limit panel is
        // shown.
        workGroupMembersParent.offsetMax = new Vector2(0f, 0f);
        noMembersInWorkGroup.gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);

        beBlessedToggle.gameObject.SetActive(false);
        wellTrainedToggle.gameObject.SetActive(false);

        if (filteredAgents == null || filteredAgents.Count == 0)
        {
            noMembersInWorkGroup.gameObject.SetActive(true);
            noMembersInWorkGroup.text = LocalizationManager.GetUIText(noMembersErrorKey);
        }else
        {
            noMembersInWorkGroup.gameObject.SetActive(false);
            for (int i = 0; i < filteredAgents.Count; i++)
            {
                if (filteredAgents[i].baseNPC.IsImportantPerson() == false)
                {
                    NPCTreeItem npcItem = objectPool.GetPooledObject();
                    npcItem.SetNPC(filteredAgents[i].worldNPC, false, coloringMode);
                    npcItem.gameObject.transform.SetParent(workGroupMembersContent, false);
                    NPCTreeItems.Add(npcItem);
                }
            }
        }
    }

    /// <summary>
    /// Work-group mode. The limit panel is shown only when the group's maximum can be adjusted and
    /// it can be modified from the UI. The blessing and training toggles are shown only for
    /// military groups. A null group shows the generic "NoMembersOfOrganization" message.
    /// </summary>
    public void SetWorkGroup(WorkGroup selectedWorkGroup, ObjectPoolTyped<NPCTreeItem> objectPool)
    {
        Clear();

        this.workGroup = selectedWorkGroup;
        this.objectPool = objectPool;

        List<WorldNPC> members = null;
        if (selectedWorkGroup != null)
        {
            if (selectedWorkGroup.MemberMaxCountCanBeAdjusted() && selectedWorkGroup.CanBeUIModified() == true)
            {
                limitationsRectTransform.gameObject.SetActive(true);

                // Moves the list's top edge below the limit panel plus an 8-unit gap; for a panel
                // 40 high, offsetMax.y becomes -48.
                workGroupMembersParent.offsetMax = new Vector2(0f, -1f * (limitationsRectTransform.sizeDelta.y + 8f));
                noMembersInWorkGroup.gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(0f, -1f * (limitationsRectTransform.sizeDelta.y + 8f));

                increaseWorkGroupMembers.interactable = selectedWorkGroup.CanBeUIModified();
                decreaseWorkGroupMembers.interactable = selectedWorkGroup.CanBeUIModified();
                currentWorkGroupLimitationNumber = selectedWorkGroup.GetMaxMemberCount();
                UpdateWorkGroupMemberLimitText();
            }
            else
            {
                limitationsRectTransform.gameObject.SetActive(false);

                workGroupMembersParent.offsetMax = new Vector2(0f, 0f);
                noMembersInWorkGroup.gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
            }

            // The expression compares the category with Military; the extra "== true" does not
            // change the result.
            beBlessedToggle.gameObject.SetActive(selectedWorkGroup.GetWorkGroupCategory() == WorkGroupCategory.Military == true);
            wellTrainedToggle.gameObject.SetActive(selectedWorkGroup.GetWorkGroupCategory() == WorkGroupCategory.Military == true);
            // Setting the toggles without notification keeps loading a group from calling
            // MarkToBeBlessed or MarkToBeWellTrained back on it.
            beBlessedToggle.SetIsOnWithoutNotify(selectedWorkGroup.GetIsMarkedToBeBlessed());
            wellTrainedToggle.SetIsOnWithoutNotify(selectedWorkGroup.GetIsMarkedToBeWellTrained());
            // The members are copied into a new list before the loop walks them.
            members = new List<WorldNPC>(selectedWorkGroup.GetMembers());
        }

        if (members == null || members.Count == 0)
        {
            noMembersInWorkGroup.gameObject.SetActive(true);
            if(selectedWorkGroup != null)
            {
                noMembersInWorkGroup.text = LocalizationManager.GetUIText(selectedWorkGroup.GetNoMembersErrorKey());
            }else
            {
                noMembersInWorkGroup.text = LocalizationManager.GetUIText("NoMembersOfOrganization");
            }
        }
        else
        {
            noMembersInWorkGroup.gameObject.SetActive(false);
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].baseNPC.IsImportantPerson() == false)
                {
                    NPCTreeItem npcItem = objectPool.GetPooledObject();
                    npcItem.SetNPC(members[i], false, WorkGroupMembersContentColoringMode.None);
                    npcItem.gameObject.transform.SetParent(workGroupMembersContent, false);
                    NPCTreeItems.Add(npcItem);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first shown row, or null when no members are listed.
    /// </summary>
    public NPCTreeItem GetFirstItem()
    {
        if (NPCTreeItems.Count > 0)
        {
            return NPCTreeItems[0];
        }
        return null;
    }

    /// <summary>
    /// Matches rows by reference on their npc field; returns null for a null NPC or an NPC that was
    /// skipped, such as an important person.
    /// </summary>
    public NPCTreeItem GetMatchingItem(WorldNPC selectedNPC)
    {
        if(selectedNPC == null)
        {
            return null;
        }

        foreach(NPCTreeItem npcItem in NPCTreeItems)
        {
            if(npcItem.npc == selectedNPC)
            {
                return npcItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Raises the limit by one, capped at 99, updates the label, then asks the group to apply it
    /// with redistribution; at 99 the group still receives 99.
    /// </summary>
    public void OnIncreaseWorkGroupMembersClick()
    {
        currentWorkGroupLimitationNumber = Mathf.Min(currentWorkGroupLimitationNumber + 1, 99);
        UpdateWorkGroupMemberLimitText();
        workGroup.SetMaxMembersWithRedistribution(currentWorkGroupLimitationNumber);
    }
    /// <summary>
    /// Lowers the limit by one, floored at 0; at 0 the value stays 0 and is still sent to the
    /// group.
    /// </summary>
    public void OnDecreaseWorkGroupMembersClick()
    {
        currentWorkGroupLimitationNumber = Mathf.Max(currentWorkGroupLimitationNumber - 1, 0);
        UpdateWorkGroupMemberLimitText();
        workGroup.SetMaxMembersWithRedistribution(currentWorkGroupLimitationNumber);
    }

    /// <summary>
    /// The label reads counted members over the local limit, for example "3/5"; workGroup must be
    /// set.
    /// </summary>
    public void UpdateWorkGroupMemberLimitText()
    {
        workGroupMemberLimitationNumber.text = workGroup.GetMemberCountForMaxLimitations().ToString() + "/" + currentWorkGroupLimitationNumber.ToString();
    }


}
