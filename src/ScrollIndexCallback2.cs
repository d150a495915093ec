/*
 * Labels a cell and sets its preferred width by cycling randomWidths with the index.
 */
using UnityEngine;
using UnityEngine.UI;

// Scroll rect callback to update the cell items
public class ScrollIndexCallback2 : MonoBehaviour
{

	public Text text;
	public LayoutElement element;
	public static float[] randomWidths = new float[]{100, 150, 50};

	private void ScrollCellIndex (int idx) {
		var itemName = "Cell " + idx;
		if (text != null) {
			text.text = itemName;
		}
		// Abs keeps the modulo result in 0 to 2 for negative indices.
		element.preferredWidth = randomWidths[Mathf.Abs(idx) % 3];
		gameObject.name = itemName;
	}
}
