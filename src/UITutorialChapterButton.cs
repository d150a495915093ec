/*
 * Chapter entry in the tutorial's chapter list. Its label is localized from the chapter enum at
 * start, and turning the toggle on opens that chapter at its first page.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITutorialChapterButton : MonoBehaviour
{
    public TutorialChapters chapterName;
    public RectTransform itemRectTransform;
    public UITutorialScreen tutorial;
    public Toggle chapterToggle;
    public TMP_Text chapterLabel;
    public UITutorialChapter chapterScript;

    // Start is called before the first frame update
    void Start()
    {
        chapterToggle.onValueChanged.AddListener(OnChapterClick);
        chapterLabel.text = LocalizationManager.GetDisplayName(chapterName);
    }

    /// <summary>
    /// Toggle groups also report false when another toggle takes over; only the switch to on opens
    /// the chapter.
    /// </summary>
    public void OnChapterClick(bool val)
    {
        if (val)
        {
            tutorial.SetChapterByName(chapterName, 0, true);
        }
    }
}
