/*
 * Each frame, enables the scroll rect just while the content is bigger than its parent along the
 * locked axes, so short content cannot be scrolled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewAutoDisabler : MonoBehaviour
{
    public RectTransform parentObject;
    public RectTransform scrollviewContent;
    public bool lockHorizontal;
    public bool lockVertical;

    public ScrollRect controlScrollRect;

    private void Update()
    {
        if(lockHorizontal && !lockVertical)
        {
            controlScrollRect.enabled = scrollviewContent.sizeDelta.x > parentObject.sizeDelta.x;
        }
        else if(lockVertical && !lockHorizontal)
        {
            // Compares sizeDelta values; for example a content height of 500 against a parent of
            // 400 enables scrolling.
            controlScrollRect.enabled = scrollviewContent.sizeDelta.y > parentObject.sizeDelta.y;
        }
        else if(lockHorizontal && lockVertical)
        {
            // With both flags set, overflow on either axis enables scrolling; with neither set,
            // the enabled state is left unchanged.
            controlScrollRect.enabled = scrollviewContent.sizeDelta.x > parentObject.sizeDelta.x || scrollviewContent.sizeDelta.y > parentObject.sizeDelta.y;
        }
    }
}
