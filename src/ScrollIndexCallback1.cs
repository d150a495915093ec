/*
 * Labels a scroll cell with its index and tints its image along a rainbow spread over the first
 * fifty indices.
 */
using UnityEngine;
using UnityEngine.UI;

// Scroll rect callback to update the cell items
public class ScrollIndexCallback1 : MonoBehaviour
{

	public Image image;
	public Text text;

	private void ScrollCellIndex (int idx) {
		var itemName = "Cell " + idx;
		if (text != null) {
			text.text = itemName;
		}

		if (image != null) {
			image.color = ScrollIndexCallback1.Rainbow(idx / 50f);
		}

		gameObject.name = itemName;
	}

	// Calculate rainbow color
	public static Color Rainbow(float progress) {
		progress = Mathf.Clamp01(progress);
		float r = 0.0f;
		float g = 0.0f;
		float b = 0.0f;
		// Progress is split into six hue segments, and f is the position inside one. Example: 0.25
		// gives 1.5, so segment 1 with f 0.5, which is (0.5, 1, 0).
		int i = (int)(progress * 6);
		float f = progress * 6.0f - i;
		float q = 1.0f - f;

		switch (i % 6) {
		case 0:
			r = 1;
			g = f;
			b = 0;
			break;
		case 1:
			r = q;
			g = 1;
			b = 0;
			break;
		case 2:
			r = 0;
			g = 1;
			b = f;
			break;
		case 3:
			r = 0;
			g = q;
			b = 1;
			break;
		case 4:
			r = f;
			g = 0;
			b = 1;
			break;
		case 5:
			r = 1;
			g = 0;
			b = q;
			break;
		}
		
		return new Color (r, g, b);
	}
}
