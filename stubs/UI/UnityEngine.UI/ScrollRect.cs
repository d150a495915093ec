// Stand-in for Unity's UnityEngine.UI.ScrollRect (Unity is not on this machine): scrolls its content
// inside its viewport. The content is taken as anchored at the top of the viewport, so scrolling
// moves content.anchoredPosition.y from 0 (top) to the content height less the viewport height
// (bottom).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        /// <summary>The visible area; the ScrollRect's own RectTransform when not set.</summary>
        public RectTransform viewport { get; set; }

        RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        /// <summary>1 at the top of the content, 0 at the bottom.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null || viewRect == null)
                    return 0f;
                float contentHeight = content.rect.height, viewHeight = viewRect.rect.height;
                float offset = content.anchoredPosition.y;
                // A content that fits the view cannot scroll: 1 when it sticks out below, else 0.
                if (contentHeight <= viewHeight)
                    return offset - contentHeight < -viewHeight ? 1f : 0f;
                return 1f - offset / (contentHeight - viewHeight);
            }
            set
            {
                if (content == null || viewRect == null)
                    return;
                float hidden = content.rect.height - viewRect.rect.height;
                Vector2 position = content.anchoredPosition;
                content.anchoredPosition = new Vector2(position.x, (1f - value) * hidden);
            }
        }
    }
}
