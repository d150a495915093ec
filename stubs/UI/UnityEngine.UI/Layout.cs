// Stand-in for Unity's UnityEngine.UI layout components (Unity is not on this machine):
// LayoutElement, LayoutGroup, VerticalLayoutGroup, GridLayoutGroup and LayoutRebuilder. Nothing is
// measured (text has no size here): a rebuild places the active children of each layout group from
// its top-left corner, by their own size (or a LayoutElement's preferred size), the group's padding
// and spacing, and for a grid its cell size and constraint.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        /// <summary>Preferred width; negative when not set.</summary>
        public virtual float preferredWidth { get; set; } = -1f;

        /// <summary>Preferred height; negative when not set.</summary>
        public virtual float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The active RectTransform children that the group places, in sibling order.</summary>
        protected List<RectTransform> LaidOutChildren()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy)
                    children.Add(child);
            return children;
        }

        protected static float PreferredSize(RectTransform child, int axis)
        {
            LayoutElement element = child.GetComponent<LayoutElement>();
            if (element != null && element.enabled)
            {
                float preferred = axis == 0 ? element.preferredWidth : element.preferredHeight;
                if (preferred >= 0f)
                    return preferred;
            }
            return axis == 0 ? child.rect.width : child.rect.height;
        }

        /// <summary>Puts child with its top-left corner at (left, top) below the group's top-left corner.</summary>
        protected static void Place(RectTransform child, float left, float top, float width, float height)
        {
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.anchoredPosition = new Vector2(left + child.pivot.x * width, -(top + (1f - child.pivot.y) * height));
        }

        internal abstract void SetLayout();
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        /// <summary>Space between two children.</summary>
        public float spacing { get; set; }

        internal override void SetLayout()
        {
            float top = padding.top;
            foreach (RectTransform child in LaidOutChildren())
            {
                float width = PreferredSize(child, 0), height = PreferredSize(child, 1);
                Place(child, padding.left, top, width, height);
                top += height + spacing;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        /// <summary>Space between two cells, across (x) and down (y).</summary>
        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        /// <summary>The number of columns or rows that the constraint fixes.</summary>
        public int constraintCount { get; set; } = 2;

        internal override void SetLayout()
        {
            List<RectTransform> children = LaidOutChildren();
            if (children.Count == 0)
                return;
            int columns;
            if (constraint == Constraint.FixedColumnCount)
                columns = System.Math.Max(1, constraintCount);
            else if (constraint == Constraint.FixedRowCount)
                columns = (children.Count + System.Math.Max(1, constraintCount) - 1) / System.Math.Max(1, constraintCount);
            else
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                columns = System.Math.Max(1, (int)System.Math.Floor((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            }
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                child.sizeDelta = cellSize;
                float left = padding.left + (i % columns) * (cellSize.x + spacing.x);
                float top = padding.top + (i / columns) * (cellSize.y + spacing.y);
                Place(child, left, top, cellSize.x, cellSize.y);
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out every enabled layout group in layoutRoot and below it, at once.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            foreach (LayoutGroup group in layoutRoot.GetComponentsInChildren<LayoutGroup>().Where(g => g.isActiveAndEnabled))
                group.SetLayout();
        }
    }
}
