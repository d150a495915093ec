/*
 * Anchors a menu canvas at a world position and rescales it every frame so it keeps a constant
 * on-screen size under the main orthographic camera.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIContextMenu : MonoBehaviour
{
	public RectTransform contextMenuRectTransform;
    public GameObject zoneDetailContextMenu;
    public Canvas canvas;

	public void Initialize(Vector3 worldPosition)
    {
        canvas.sortingLayerName = "UI";
        canvas.sortingOrder = 3;
        contextMenuRectTransform.position = worldPosition;
        UpdateScale();
    }

    void Update()
    {
        UpdateScale();
    }

    void UpdateScale()
    {
        float pixelsPerUnit = Screen.height / (Camera.main.orthographicSize * 2.0f);
        // The height terms cancel, leaving 1 / pixels-per-unit: with a 1080-pixel screen and
        // orthographic size 5, that is 1/108.
        float scaleX = (contextMenuRectTransform.sizeDelta.y / pixelsPerUnit) / contextMenuRectTransform.sizeDelta.y;
        contextMenuRectTransform.localScale = new Vector3(scaleX, scaleX, scaleX);
    }
}
