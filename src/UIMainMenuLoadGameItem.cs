/*
 * Builds one save-file row: Init fills the texts, wires load and delete to the full file name, and
 * shows the save's screenshot or a fallback sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMainMenuLoadGameItem : MonoBehaviour {
    public TMP_Text fileText;
    public TMP_Text dateTimeText;
    public Button loadButton;
    public Button deleteButton;
    public Image screenshotPreview;
    public Sprite noImageSprite;
    public UIMainMenuLoadGame loadGameScreen;

    public void Init(string fileNameWithoutExtension, string filenameFull, string dateTime) {
        fileText.text = fileNameWithoutExtension;
        dateTimeText.text = dateTime;

        deleteButton.onClick.AddListener(() => OnDeleteClick(filenameFull));
        loadButton.onClick.AddListener(() => LoadingManager.instance.LoadGame(filenameFull));

        Texture2D t = LoadingManager.instance.LoadSaveFileScreenshot(fileNameWithoutExtension);
        if (t != null) {
            // Uses the whole texture with a centred pivot and 32 pixels per unit.
            screenshotPreview.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(.5f, .5f), 32);
        } else {
            screenshotPreview.sprite = noImageSprite;
        }
    }

    public void OnDeleteClick(string saveFileName) {
        UIConfirmMessageDialogue confirmMessageDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, false) as UIConfirmMessageDialogue;
        // Deletion runs only after the confirm dialogue's callback fires.
        confirmMessageDialogue.InitWithID("ConfirmFileDelete", null, null, () => OnDeleteConfirmationClick(saveFileName));
        confirmMessageDialogue.Open();
    }

    public void OnDeleteConfirmationClick(string saveFileName) {
        // The row is destroyed and the placeholder check run only if the delete succeeded; the
        // check counts files, not rows, so the pending Destroy does not affect it.
        if (LoadingManager.instance.DeleteSaveFile(saveFileName)) {
            Destroy(gameObject);
            loadGameScreen.UpdateScrollviewState();
        }
    }
}
