using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Maps a pointer inside the square to saturation on x and value on y, each in 0..1.
/// </summary>
public class SVImageControl:MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerClickHandler
{
    public Image pickerImage; //the image that shows the saturation/value of the Image that it is dragged around in;
    public ColorPickerControl cc;

    public RectTransform rectTransform; 
    public RectTransform pickerTransform;

	/// <summary>
	/// The position is computed around the rect's centre, the same way pointer input
	/// works.
	/// </summary>
	public void MovePickerToMatchColor(float saturation, float value) 
	{
		float newX = rectTransform.sizeDelta.x * (saturation - 0.5f);
		float newY = rectTransform.sizeDelta.y * (value - 0.5f);
		pickerTransform.localPosition = new Vector3(newX,newY,pickerTransform.localPosition.z);

        //change texture style based on value
        pickerImage.color = Color.HSVToRGB(0f, 0f, 1f-value);
	}

    public void OnPointerEventChanged(PointerEventData eventdata) {
        Vector2 localcursor;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventdata.position, CameraManager.instance.UICamera, out localcursor);

        float xSizeDivide = (rectTransform.sizeDelta.x * 0.5f);
        float ySizeDivide = (rectTransform.sizeDelta.y * 0.5f);
        // Clamping keeps the marker inside the square and s and v within 0..1 when the pointer is
        // dragged outside.
        localcursor.x = Mathf.Clamp(localcursor.x, -xSizeDivide, xSizeDivide);
        localcursor.y = Mathf.Clamp(localcursor.y, -ySizeDivide, ySizeDivide);

        // Shifts from centre-based to corner-based coordinates, e.g. width 200 and x -100 gives 0.
        float newRight = localcursor.x + xSizeDivide;
        float newTop = localcursor.y + ySizeDivide;

        float s = newRight/rectTransform.sizeDelta.x;
        float v = newTop/rectTransform.sizeDelta.y;

        pickerTransform.localPosition = localcursor;
        //change texture style based on value
        pickerImage.color = Color.HSVToRGB(0f, 0f, 1f-v);
        cc.OnPickerMovedPosition(s, v);
    }

    public void OnBeginDrag(PointerEventData eventData){
        OnPointerEventChanged(eventData);
    }

    public void OnDrag(PointerEventData eventData){
        OnPointerEventChanged(eventData);
    }

    public void OnPointerClick(PointerEventData eventData){
        OnPointerEventChanged(eventData);
    }
}
