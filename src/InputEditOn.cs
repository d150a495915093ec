/*
 * Turns off camera movement and the global and options input maps while its input field is being
 * edited, and turns them back on when editing ends. The selected flag records an edit in progress,
 * so destroying the object mid-edit still re-enables camera movement and the global map. Each
 * manager is checked for null first, so the component also works in scenes without them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class InputEditOn : MonoBehaviour, ISelectHandler
{
    public TMP_InputField inputField;
    private bool selected;

    private void Awake() 
    {
        // Awake needs inputField assigned; the end of editing, not deselection of this object, is
        // what restores the controls.
        inputField.onEndEdit.AddListener(FinishedEditing);
    }

    public void OnSelect(BaseEventData data) 
    {
        selected = true;
        if (CameraManager.instance != null) 
        {
            CameraManager.instance.ToggleMovement(false);
        }
        if (PlayerManager.instance != null)
        {
            PlayerManager.instance.ToggleGlobalMap(false);
        }
        if (PlayerManager.instance != null)
        {
            PlayerManager.instance.ToggleOptionsMap(false);
        }
    }

    public void FinishedEditing(string val) 
    {
        selected = false;
        if (CameraManager.instance != null) 
        {
            CameraManager.instance.ToggleMovement(true);
        }
        if (PlayerManager.instance != null)
        {
            PlayerManager.instance.ToggleGlobalMap(true);
        }
        if (PlayerManager.instance != null)
        {
            PlayerManager.instance.ToggleOptionsMap(true);
        }
    }

    public void OnDestroy()
    {
        if (selected)
        {
            if (CameraManager.instance != null)
            {
                CameraManager.instance.ToggleMovement(true);
            }
            if (PlayerManager.instance != null)
            {
                PlayerManager.instance.ToggleGlobalMap(true);
            }
        }
    }
}
