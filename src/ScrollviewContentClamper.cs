/*
 * Each frame, clamps the content's local y between 0 and the content height minus the visible
 * height, where the visible height is the scroll view's height less the viewport's bottom offset.
 */
using UnityEngine;

public class ScrollviewContentClamper : MonoBehaviour
{
    public RectTransform rectTransform;
    public RectTransform scrollviewTransform;
    public RectTransform viewPortTransform;

    private void Update()
    {
        var sizeDownScale = 0f;
        if (viewPortTransform != null)
            sizeDownScale = viewPortTransform.offsetMin.y;

        // Values under 0.005, negatives included, snap to 0; for example content 1000, scroll view
        // 400 and offset 50 give an upper bound of 1000 - 350 = 650.
        if(rectTransform.localPosition.y < 0.005f)
        {
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, 0, rectTransform.localPosition.z);
        }
        else if(rectTransform.localPosition.y > rectTransform.sizeDelta.y - (scrollviewTransform.sizeDelta.y - sizeDownScale) - 0.005f)
        {
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.sizeDelta.y - (scrollviewTransform.sizeDelta.y - sizeDownScale), rectTransform.localPosition.z);
        }
    }
}
