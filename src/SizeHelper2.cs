using UnityEngine.UI;
using UnityEngine;

public class SizeHelper2 : MonoBehaviour, LoopScrollSizeHelper {
	void Start() {
		// This registers the helper, so the scroll rect can measure content using the width cycle
		// instead of the laid-out cells.
		GetComponent<LoopScrollRect>().sizeHelper = this;
	}
	/// <summary>
	/// Sums the widths of the first itemsCount cells by counting how many of them land on each
	/// position of the width cycle.
	/// </summary>
	public Vector2 GetItemsSize(int itemsCount) {
		if (itemsCount <= 0) return Vector2.zero;
		int len = ScrollIndexCallback2.randomWidths.Length;
		Vector2 total = new Vector2();
		for (int i = 0; i < len; i++) {
			// if searched enough items. just break
			if (itemsCount <= i) break;
			// i, i + len, i + len*2, ... item's width is randomWidths[i].(i=[0,len))
			int cnt = ((itemsCount - 1 - i) / len) + 1;
			// these items' total size is randomWidths[i] * cnt
			total.x += cnt * ScrollIndexCallback2.randomWidths[i];
		}
		return total;
	}
}
