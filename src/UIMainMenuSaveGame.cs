/*
 * Runs the save-game dialogue: the player types a name or picks an existing save row, the screen
 * asks GameManager to save at the end of the frame, and it reacts in a callback. Awake prepares
 * the row list and scroll view, Init wires the buttons and prefills the settlement name, and
 * OnEnable resets the prompt and rebuilds the list. SetState alone decides which prompt and which
 * of the Save or Overwrite buttons are visible. Each save callback picks a state and refreshes the
 * list so new or overwritten files appear. Open and Close lock and unlock the main menu around the
 * dialogue.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMainMenuSaveGame : MonoBehaviour, IUIDialogue {

    public UIDeskScreen UIDeskScreenScript;
    public TMP_InputField input;
    public UILabel placeholderText;
    public Button saveGameButton;
    public Button overwriteButton;
    public Button goBackButton;
    public GameObject fileExistsOutput;
    public GameObject successOutput;
    public GameObject validNameOutput;
    public GameObject noSavedGamesText;
    public GameObject saveGamesScrollview;
    public Transform saveGamesScrollviewContent;
    public GameObject saveGameItem;
    public ScrollRect scrollRect;

    /// <summary>
    /// Rows instantiated by RefreshSaveGameList, kept so they can be destroyed before the next
    /// rebuild.
    /// </summary>
    List<GameObject> saveGameItems;
    
    public void InitForCache() {

    }

    public GameObject GetParentGameObject() {
        return this.gameObject;
    }

    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }

    public UIDialogueName GetName() {
        return UIDialogueName.SaveGame;
    }

    /// <summary>
    /// Main-menu input stays locked while the dialogue is open, and Close is what unlocks it. The
    /// scroll reset is hooked to the desk screen's open event rather than done here.
    /// </summary>
    public void Open() {
        UIManager.instance.ToggleMainMenuInteractivity(false);
        UIDeskScreenScript.onDialogueOpen.AddListener(OnDialogueOpen);
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Always reports success, whatever forceClose is, after restoring menu interactivity and
    /// setting the closed animation state.
    /// </summary>
    public bool Close(bool forceClose) {
        UIManager.instance.ToggleMainMenuInteractivity(true);
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);

        return true;
    }

    void Awake()
    {
        saveGameItems = new List<GameObject>();
        // Replaces any assigned scrollRect with the one on the scroll view object.
        scrollRect = saveGamesScrollview.GetComponent<ScrollRect>();
        
    }

    public void OnDialogueOpen() {
        // A normalized vertical position of 1 is the top of a ScrollRect, so the list opens at its
        // first row.
        scrollRect.verticalNormalizedPosition = 1;
    }

    public void Init()
    {
        goBackButton.onClick.AddListener(delegate { UIManager.instance.CloseUIDialogue(this); });
        overwriteButton.onClick.AddListener(OnOverwriteClick);
        saveGameButton.onClick.AddListener(OnSaveGameClick);
        // Any edit to the name drops the prompt back to Basic, so a file-exists or success message
        // never outlives the name it referred to.
        input.onValueChanged.AddListener(delegate { SetState(UIMainMenuSaveGameState.Basic); });
        if (GameManager.instance.settlementName != null)
        {
            input.text = GameManager.instance.settlementName;
        }
    }

    /// <summary>
    /// A failed save without overwrite is treated as the name already being taken, so the Overwrite
    /// prompt is offered. A successful save scrolls the list to the top and shows the success
    /// prompt.
    /// </summary>
    void OnSavedGameFinishedNoOverwrite(bool success)
    {
        if (success)
        {
            scrollRect.verticalNormalizedPosition = 1;
            SetState(UIMainMenuSaveGameState.SuccessPrompt);
        }
        else
        {
            SetState(UIMainMenuSaveGameState.OverwritePrompt);
        }
        RefreshSaveGameList();
    }
    public void OnSaveGameClick()
    {
        // An empty name never reaches GameManager: focus returns to the field and the valid-name
        // prompt is shown.
        if (input.text.Length == 0)
        {
            input.Select();
            SetState(UIMainMenuSaveGameState.ValidNamePrompt);
            return;
        }

        // The save is queued for the end of the frame with overwrite false, and the result arrives
        // later through OnSavedGameFinishedNoOverwrite.
        GameManager.instance.MarkShouldSaveEndOfFrame(input.text, false, OnSavedGameFinishedNoOverwrite);
    }
   
    /// <summary>
    /// A failed overwrite leaves the current prompt as it is; the list is refreshed either way.
    /// </summary>
    void OnSavedGameFinishedOverwrite(bool success)
    {
        if (success)
        {
            SetState(UIMainMenuSaveGameState.SuccessPrompt);
        }
        RefreshSaveGameList();
    }
    /// <summary>
    /// Called by a save row, this overwrites that file by name without looking at the input field.
    /// </summary>
    public void OnSaveGameFileButtonClick(string filename)
    {
        GameManager.instance.MarkShouldSaveEndOfFrame(filename, true, OnSavedGameFinishedOverwrite);
    }
    public void OnOverwriteClick()
    {
        if (input.text.Length == 0)
        {
            input.Select();
            SetState(UIMainMenuSaveGameState.ValidNamePrompt);
            return;
        }

        GameManager.instance.MarkShouldSaveEndOfFrame(input.text, true, OnSavedGameFinishedOverwrite);
    }

    /// <summary>
    /// Each state sets all five widgets explicitly, so the result never depends on the previous
    /// state. Only OverwritePrompt hides Save and shows Overwrite.
    /// </summary>
    public void SetState(UIMainMenuSaveGameState state)
    {
        switch (state)
        {
            case UIMainMenuSaveGameState.Basic:
                successOutput.SetActive(false);
                fileExistsOutput.SetActive(false);
                validNameOutput.SetActive(false);
                overwriteButton.gameObject.SetActive(false);
                saveGameButton.gameObject.SetActive(true);
                break;
            case UIMainMenuSaveGameState.OverwritePrompt:
                successOutput.SetActive(false);
                fileExistsOutput.SetActive(true);
                validNameOutput.SetActive(false);
                overwriteButton.gameObject.SetActive(true);
                saveGameButton.gameObject.SetActive(false);
                break;
            case UIMainMenuSaveGameState.SuccessPrompt:
                successOutput.SetActive(true);
                fileExistsOutput.SetActive(false);
                validNameOutput.SetActive(false);
                overwriteButton.gameObject.SetActive(false);
                saveGameButton.gameObject.SetActive(true);
                break;
            case UIMainMenuSaveGameState.ValidNamePrompt:
                successOutput.SetActive(false);
                fileExistsOutput.SetActive(false);
                validNameOutput.SetActive(true);
                overwriteButton.gameObject.SetActive(false);
                saveGameButton.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }


    public void OnEnable()
    {
        placeholderText.UpdateText();
        input.text = "";

        SetState(UIMainMenuSaveGameState.Basic);
        RefreshSaveGameList();
    }
    /// <summary>
    /// Destroys the rows made last time, then builds one row per file returned by LoadingManager.
    /// With no files, the scroll view is swapped for the empty message. Each row shows the file
    /// name without its extension and the last write time as month-day and 24-hour hour:minute,
    /// with no year.
    /// </summary>
    void RefreshSaveGameList()
    {
        foreach (var item in saveGameItems)
        {
            Destroy(item);
        }
        List<System.IO.FileInfo> list = LoadingManager.instance.GetSaveGameFiles();
       
        if (list.Count == 0)
        {
            noSavedGamesText.SetActive(true);
            saveGamesScrollview.SetActive(false);
        }
        else
        {
            noSavedGamesText.SetActive(false);
            saveGamesScrollview.SetActive(true);
            foreach (System.IO.FileInfo file in list)
            {
                GameObject newItem = Instantiate(saveGameItem, saveGamesScrollviewContent);
                saveGameItems.Add(newItem);
                UIMainMenuSaveGameItem script = newItem.GetComponent<UIMainMenuSaveGameItem>();
                script.Init(System.IO.Path.GetFileNameWithoutExtension(file.Name), file.LastWriteTime.ToString("MM-dd HH:mm"));
                script.gameObject.SetActive(true);
            }
        }
    }
}
