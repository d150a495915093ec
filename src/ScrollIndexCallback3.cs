using UnityEngine;
using UnityEngine.UI;

// similar Scrollers to ScrollIndexCallback. callback called when item's enable or disable to update prefab .
public class ScrollIndexCallback3 : MonoBehaviour
{

	public Text text;

	/// <summary>
	/// Only the label is updated here; the object's name and size stay as they were.
	/// </summary>
	private void ScrollCellIndex (int idx) {
		var itemName = "Cell " + idx;
		if (text != null) {
			text.text = itemName;
		}
	}
}
