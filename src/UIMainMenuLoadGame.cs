/*
 * Shows the save files as a scrolling list of load items. The list is rebuilt each time the object
 * is enabled: old rows are destroyed, the save files are fetched, and one row is created per file,
 * or a placeholder is shown when there are none. Open disables the main menu's interactivity and
 * Close restores it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UIMainMenuLoadGame : MonoBehaviour, IUIDialogue {
    public UIDeskScreen UIDeskScreenScript;
    public Button goBackButton;
    public GameObject noSavedGamesText;
    public GameObject scrollview;
    public Transform scrollviewContent;
    public ScrollRect scrollRect;
    public GameObject loadGameItem;

    private List<GameObject> loadGameItems;

    public GameObject GetParentGameObject() {
        return gameObject;
    }
    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache() {
    }

    public UIDialogueName GetName() {
        return UIDialogueName.LoadGame;
    }

    public void Open() {
        // Just hide the interactivity of the menu, to not show it visually
        UIManager.instance.ToggleMainMenuInteractivity(false);
        UIDeskScreenScript.onDialogueOpen.AddListener(OnDialogueOpen);
        UIDeskScreenScript.Render();
    }

    public void OnDialogueOpen() {
        scrollRect.verticalNormalizedPosition = 1f;
    }

    public bool Close(bool forceClose) {
        UIManager.instance.ToggleMainMenuInteractivity(true);
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    private void Awake() {
        loadGameItems = new List<GameObject>();
        // Overrides any inspector value with the ScrollRect on scrollview; Awake runs before the
        // first OnEnable, so the list exists when OnEnable uses it.
        scrollRect = scrollview.GetComponent<ScrollRect>();
    }

    public void Init() {
        goBackButton.onClick.AddListener(() => UIManager.instance.CloseUIDialogue(this, false));
    }

    public void OnEnable() {
        foreach (GameObject x in loadGameItems) {
            Destroy(x);
        }

        var files = LoadingManager.instance.GetSaveGameFiles();
        if (files.Count == 0) {
            noSavedGamesText.SetActive(true);
            scrollview.SetActive(false);
        } else {
            noSavedGamesText.SetActive(false);
            scrollview.SetActive(true);
        }


        foreach (FileInfo f in files) {
            GameObject go = Instantiate(loadGameItem, scrollviewContent);
            loadGameItems.Add(go);

            UIMainMenuLoadGameItem script = go.GetComponent<UIMainMenuLoadGameItem>();
            // Each row gets the display name without extension, the full file name for loading and
            // deleting, and the last write time as month-day hour:minute.
            script.Init(Path.GetFileNameWithoutExtension(f.Name), f.Name, f.LastWriteTime.ToString("MM-dd HH:mm"));
            script.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only switches to the placeholder when the last file is gone and never reveals the list; a
    /// row calls it after its file is deleted.
    /// </summary>
    public void UpdateScrollviewState() {
        if (LoadingManager.instance.GetSaveGameFiles().Count == 0) {
            noSavedGamesText.SetActive(true);
            scrollview.SetActive(false);
        }
    }
}
