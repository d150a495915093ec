/*
 * Fills one row of the save list with a file name and time, makes its button overwrite that file
 * through the save screen, and shows the save's screenshot when one loads, otherwise a placeholder
 * sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.IO;

public class UIMainMenuSaveGameItem : MonoBehaviour
{
    public TMP_Text fileText;
    public TMP_Text dateTimeText;
    public Button saveButton;
    public UIMainMenuSaveGame saveGameScreen;

    public Image screenshotPreview;
    public Sprite noImageSprite;

    public void Init(string fileName, string dateTime)
    {
        fileText.text = fileName;
        dateTimeText.text = dateTime;
        saveButton.onClick.AddListener(delegate { saveGameScreen.OnSaveGameFileButtonClick(fileName); });

        Texture2D screenshotTexture = LoadingManager.instance.LoadSaveFileScreenshot(fileName);
        if (screenshotTexture != null)
        {
            // The sprite covers the whole texture, pivots at its centre and uses 32 pixels per
            // unit.
            screenshotPreview.sprite = Sprite.Create(screenshotTexture, new Rect(0, 0, screenshotTexture.width, screenshotTexture.height), new Vector2(0.5f, 0.5f), 32);
        }
        else
        {
            screenshotPreview.sprite = noImageSprite;
        }
        
    }
}
