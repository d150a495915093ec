/*
 * Context menu for a machinima structure with two toggles, active and visible, and a dropdown that
 * assigns one active NPC or none. Init reads the current state into the controls before adding
 * listeners, so filling the controls does not write back to the behavior. Later changes by the
 * user are forwarded straight to the behavior. Close can refuse to close while the dropdown is
 * open or being dragged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIMachinimaContextMenu : MonoBehaviour, IUIDialogue {

    public UIContextMenu
        UIContextMenuScript;

    public Toggle
        activeToggle,
        visibleToggle;

    public TMP_Dropdown
        dropdown;

    public UIDropdownOpenMonitor
        dropdownMonitor;

    private List<ActiveNPC>
        npcOptions;

    private StructureBehavior.MachinimaBehavior
        machinimaBehavior;

    public GameObject GetParentGameObject() {
        return this.gameObject;
    }

    public bool IsCached() {
        return false;
    }

    public void InitForCache() {
        return;
    }

    public UIDialogueName GetName() {
        return UIDialogueName.MachinimaContextMenu;
    }

    public void Init(Vector3 worldPosition, StructureBehavior.MachinimaBehavior machinimaBehavior) {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
        this.machinimaBehavior = machinimaBehavior;
        UIContextMenuScript.Initialize(worldPosition);

        visibleToggle.isOn = machinimaBehavior.IsVisible();
        activeToggle.isOn = machinimaBehavior.IsActive();

        activeToggle.onValueChanged.AddListener(OnActivated);
        visibleToggle.onValueChanged.AddListener(OnVisible);

        // Dropdown
        npcOptions = new List<ActiveNPC>();

        // Option 0 is "None" and option i refers to npcOptions[i - 1]. For example, with NPCs A
        // and B and B assigned, count is 2 when B is reached, so value is 2.
        List<TMP_Dropdown.OptionData> dropdownItems = new List<TMP_Dropdown.OptionData>();
        dropdownItems.Add(new TMP_Dropdown.OptionData("None"));
        int value = 0;
        int count = 1;
        foreach (ActiveNPC npc in NPCManager.instance.activeNPC) {
            dropdownItems.Add(new TMP_Dropdown.OptionData(npc.baseNPC.GetFullName()));
            npcOptions.Add(npc);
            if (npc == machinimaBehavior.GetAssignedAgent()) {
                value = count;
            }
            count++;
        }
        dropdown.options = dropdownItems;
        dropdown.value = value;

        dropdown.onValueChanged.AddListener(OnDropdownSelected);
    }

    private void OnDropdownSelected(int value) {
        if (value == 0) {
            machinimaBehavior.SetAgent(null);
        }
        // The bounds check ignores indexes that do not map to an NPC in npcOptions.
        if (value > 0 && value <= npcOptions.Count) {
            machinimaBehavior.SetAgent(npcOptions[value - 1]);
        }
    }

    public void OnActivated(bool val) {
        machinimaBehavior.ToggleActive(val);
    }

    public void OnVisible(bool val) {
        machinimaBehavior.ToggleVisible(val);
    }

    public void Open() { }

    /// <summary>
    /// When forceClose is false, a dragged dropdown blocks closing, and an open dropdown is hidden
    /// and blocks closing once. When forceClose is true, an open dropdown is hidden and the menu is
    /// destroyed anyway.
    /// </summary>
    public bool Close(bool forceClose) {
        if (dropdownMonitor.isDragged && !forceClose) {
            return false;
        }
        if (dropdownMonitor.isOpen) {
            dropdown.Hide();
            if (!forceClose) {
                return false;
            }
        }
        Destroy(this.gameObject);
        return true;
    }
}
