/*
 * Button that moves an existing tutorial screen to a fixed chapter and page chosen in the
 * inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISetChapterButton : MonoBehaviour
{
    public UITutorialScreen tutorialScreen;
    public Button button;
    public TutorialChapters chapter;
    public int page;

    private void Awake()
    {
        button.onClick.AddListener(OnClickAction);
    }

    public void OnClickAction()
    {
        // The same call is used by the chapter toggles, with the trailing true.
        tutorialScreen.SetChapterByName(chapter, page, true);
    }
}
