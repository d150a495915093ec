/*
 * Keeps a tooltip under the mouse cursor that callers fill with a size, a text line or a list of
 * resource costs. ResetTooltip destroys cost rows and hides both labels; afterwards each setter
 * shows only what it sets. Each frame, Update hides the content while the pointer is over UI and
 * moves the tooltip to the cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class CursorTooltip : MonoBehaviour
{
	private InputAction mousePositionAction;
	private Camera uiCamera;

	public RectTransform parentTransform;
	public RectTransform content;
	public TMP_Text textLabel;
	public TMP_Text sizeLabel;

	public UIResourceTupleItem resourceListItem;
	private List<UIResourceTupleItem> resourceListItems;

	/// <summary>
	/// Destroys the rows made by SetResourceCost and starts a fresh list; without this call before
	/// refilling, new cost rows are added beside the old ones.
	/// </summary>
	public void ResetTooltip()
	{
		if (resourceListItems != null)
		{
			for (int i = resourceListItems.Count - 1; i >= 0; i--)
			{
				Destroy(resourceListItems[i].gameObject);
			}
		}
		resourceListItems = new List<UIResourceTupleItem>();

		textLabel.text = LocalizationManager.GetUIText("UI_noCostLabel");
		sizeLabel.text = "1 x 1";

		textLabel.gameObject.SetActive(false);
		sizeLabel.gameObject.SetActive(false);
	}

	public void SetSizeLabel(Vector2Int size)
	{
		sizeLabel.text = size.x + " x " + size.y;
		sizeLabel.gameObject.SetActive(true);
	}

	public void SetTextLabel(string labelKey)
	{
		textLabel.text = LocalizationManager.GetUIText(labelKey);
		textLabel.gameObject.SetActive(true);
	}

	public void SetCustomValue(string text)
	{
		textLabel.text = text;
		textLabel.gameObject.SetActive(true);
	}

	public void SetResourceCost(List<ResourceCostTuple> cost)
	{
		// An empty cost list shows the no-cost text instead of rows; non-empty lists add one row
		// per cost after any rows already present.
		if (cost.Count == 0)
		{
			SetTextLabel("UI_noCostLabel");
		}
		foreach (ResourceCostTuple boughtResource in cost)
		{
			UIResourceTupleItem tupleItem = GameObject.Instantiate(resourceListItem.gameObject, content).GetComponent<UIResourceTupleItem>();
			tupleItem.SetResource(boughtResource);
			tupleItem.gameObject.SetActive(true);
			resourceListItems.Add(tupleItem);
		}
	}

	void Awake()
	{
		mousePositionAction = PlayerManager.instance.mainInputActions.Global.MousePosition;
		uiCamera = CameraManager.instance.UICamera;

		resourceListItems = new List<UIResourceTupleItem>();
	}

	private void OnEnable()
	{
		// Runs one update at once so visibility and position are set as soon as the tooltip is
		// enabled.
		Update();
	}

	// Update is called once per frame
	public void Update()
	{
		// Visibility is only toggled on a change, so SetActive is not called every frame.
		bool isOverUI = EventSystem.current.IsPointerOverGameObject();
		if (isOverUI && content.gameObject.activeSelf)
		{
			content.gameObject.SetActive(false);
		}
		else if (!isOverUI && !content.gameObject.activeSelf)
		{
			content.gameObject.SetActive(true);
		}

		SetPosition();
	}


	private void SetPosition()
	{
		// Moves only while the cursor is inside the UI camera's viewport (0 to 1 on both axes);
		// outside it the tooltip stays where it was. Screen pixels are divided by the UI scale to
		// give canvas units, e.g. x 800 at scale 2 becomes 400.
		Vector3 currentMousePosition = mousePositionAction.ReadValue<Vector2>();
		Vector3 mouseViewportPos = uiCamera.ScreenToViewportPoint(currentMousePosition);

		float uiScale = UIManager.instance.GetUIScale();

		if (mouseViewportPos.x >= 0f && mouseViewportPos.x <= 1f &&
			mouseViewportPos.y >= 0f && mouseViewportPos.y <= 1f)
		{
			parentTransform.anchoredPosition = new Vector3((currentMousePosition.x / uiScale), (currentMousePosition.y / uiScale), 0f);
		}
	}
}
