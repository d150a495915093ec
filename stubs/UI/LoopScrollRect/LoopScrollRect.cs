// Stand-in for LoopScrollRect of the loop scroll rect package (the package is not on this machine): a
// scroll view that shows totalCount items through only as many cells as fill its view. Refilling
// hands the old cells back to the prefab source, then takes a cell from it for each item from the
// start item on, puts it in the content and has the data source fill it, until the cells cover the
// view (or the items run out).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LoopScrollRect : UIBehaviour
    {
        [System.NonSerialized]
        readonly List<Transform> cells = new List<Transform>();

        /// <summary>The number of items to show.</summary>
        public int totalCount { get; set; }

        public LoopScrollPrefabSource prefabSource { get; set; }

        public LoopScrollDataSource dataSource { get; set; }

        /// <summary>When set, gives the cells' sizes instead of their RectTransforms.</summary>
        public LoopScrollSizeHelper sizeHelper { get; set; }

        /// <summary>The parent of the cells.</summary>
        public RectTransform content { get; set; }

        /// <summary>The visible area; the scroll rect's own RectTransform when not set.</summary>
        public RectTransform viewport { get; set; }

        /// <summary>Whether the cells run across (true) or down (false).</summary>
        public bool horizontal { get; set; }

        RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        /// <summary>
        /// Rebuilds the cells from item startItem on. contentOffset widens the length to cover; when
        /// fillViewRect and the items after startItem leave part of the view empty, cells for the
        /// items before startItem fill it.
        /// </summary>
        public void RefillCells(int startItem = 0, bool fillViewRect = false, float contentOffset = 0)
        {
            foreach (Transform cell in cells)
                prefabSource.ReturnObject(cell);
            cells.Clear();
            if (content != null)
                content.anchoredPosition = Vector2.zero;

            int first = System.Math.Max(0, System.Math.Min(startItem, totalCount));
            float toFill = ViewLength() + contentOffset;
            float filled = 0f;
            for (int item = first; item < totalCount && filled < toFill; item++)
            {
                float size = AddCell(item, cells.Count);
                if (size <= 0f)
                    break;
                filled += size;
            }
            if (fillViewRect)
            {
                for (int item = first - 1; item >= 0 && filled < toFill; item--)
                {
                    float size = AddCell(item, 0);
                    if (size <= 0f)
                        break;
                    filled += size;
                }
            }
        }

        float ViewLength()
        {
            RectTransform view = viewRect;
            if (view == null)
                return 0f;
            return horizontal ? view.rect.width : view.rect.height;
        }

        /// <summary>Makes the cell of item at position index among the cells; returns its length.</summary>
        float AddCell(int item, int index)
        {
            GameObject cell = prefabSource.GetObject(item);
            Transform parent = content != null ? (Transform)content : transform;
            cell.transform.SetParent(parent, false);
            cell.transform.SetSiblingIndex(index);
            cell.SetActive(true);
            cells.Insert(index, cell.transform);
            dataSource.ProvideData(cell.transform, item);
            return CellLength(cell.transform, item);
        }

        float CellLength(Transform cell, int item)
        {
            if (sizeHelper != null)
            {
                Vector2 size = sizeHelper.GetItemsSize(item + 1) - sizeHelper.GetItemsSize(item);
                return horizontal ? size.x : size.y;
            }
            if (!(cell is RectTransform rect))
                return 0f;
            LayoutElement element = cell.GetComponent<LayoutElement>();
            float preferred = element == null ? -1f : horizontal ? element.preferredWidth : element.preferredHeight;
            return preferred >= 0f ? preferred : horizontal ? rect.rect.width : rect.rect.height;
        }
    }
}
