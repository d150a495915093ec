/*
 * Builds a color legend from LegendTuple pairs of label and color. TurnOn destroys any previous
 * entries, clones the legendItem template under rectTransform once per tuple, sets each clone up
 * and shows the legend. TurnOff destroys the entries and hides it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LegendTuple {
    public string itemLabel;
    public Color legendColor;
    public LegendTuple(string itemLabel, Color legendColor) {
        this.itemLabel = itemLabel;
        this.legendColor = legendColor;
    }
}

public class UIOverlayLegend : MonoBehaviour {
    public RectTransform rectTransform;
    public UIOverlayLegendItem legendItem;

    List<GameObject> legendItems;

    public void TurnOn(List<LegendTuple> items) {
        if(legendItems == null) {
            legendItems = new List<GameObject>();
        }
        RemoveItems();
        foreach (LegendTuple legendItem in items) {
            // Each clone is activated explicitly, so the template itself can stay inactive.
            GameObject item = Instantiate(this.legendItem.gameObject, rectTransform);
            item.GetComponent<UIOverlayLegendItem>().Setup(legendItem);
            item.SetActive(true);
            legendItems.Add(item);
        }
        this.gameObject.SetActive(true);
    }
    public void TurnOff() {
        RemoveItems();
        this.gameObject.SetActive(false);
    }
    public void RemoveItems() {
        if (legendItems != null) {
            foreach (GameObject go in legendItems) {
                Destroy(go);
            }
        }
    }
}
