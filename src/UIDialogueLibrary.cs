/*
 * Pairs dialogue names with dialogue prefabs in an editable asset, and turns that list into a
 * lookup from name to the IUIDialogue component on each prefab.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct UIDialogueLibraryItem {
    public UIDialogueName dialogueName;
    public GameObject dialoguePrefab;

    public UIDialogueLibraryItem(UIDialogueName name, GameObject prefab) {
        this.dialogueName = name;
        this.dialoguePrefab = prefab;
    }
}

[CreateAssetMenu(fileName = "UIDialogueLibrary", menuName = "Objects/UIDialogueLibrary")]
public class UIDialogueLibrary : ScriptableObject {
    public List<UIDialogueLibraryItem> library;
    public Dictionary<UIDialogueName, IUIDialogue> GetDialogueLibraryDict() {
        Dictionary<UIDialogueName, IUIDialogue> dict = new Dictionary<UIDialogueName, IUIDialogue>();

        foreach (UIDialogueLibraryItem l in library) {
            // Dictionary.Add throws on a repeated key, so each dialogueName may appear only once
            // in library. A prefab with no IUIDialogue component gives a null entry.
            dict.Add(l.dialogueName, l.dialoguePrefab.GetComponent<IUIDialogue>());
        }

        return dict;
    }
}
