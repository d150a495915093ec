/*
 * A button that opens the tutorial UI at a chosen chapter and page. The values come from the
 * inspector or from Init, and a click forwards them to the UI manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIOpenTutorialChapterButton : MonoBehaviour
{
    public Button button;
    public TutorialChapters chapterName;
    public int page;

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClick);
    }

    /// <summary>
    /// Replaces the inspector values; page defaults to 0, the chapter's first page.
    /// </summary>
    public void Init(TutorialChapters chapterName, int page = 0)
    {
        this.chapterName = chapterName;
        this.page = page;
    }

    public void OnButtonClick()
    {
        // If no UI manager exists, the click does nothing.
        if (UIManager.instance != null)
        {
            UIManager.instance.OpenTutorialUI(chapterName, page);
        }
    }
}
