/*
 * Fills a controls-help page with one row per input action at start-up. Start reads the shared
 * action set from the player manager and picks a fixed list of actions according to pageType. Each
 * action is passed to InstantiateDisplay, which clones a template row under the parent. The call
 * order sets the row order, since each clone is appended as the parent's last child. If pageType
 * matches none of the four handled pages, no rows are created.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class UIControlsList : MonoBehaviour
{

    public UITutorialControlsDisplay controlsDisplay;
    public RectTransform controlsParent;
    public ControlsListPage pageType;

    public void Start()
    {
        // PlayerManager.instance must already hold its action set when Start runs; every row below
        // reads its binding from this one shared object.
        MainInputActions mainActions = PlayerManager.instance.mainInputActions;
        
        // Standard page: camera movement and zoom, zone overlays, quicksave and quickload, plus
        // mute, which comes from the Options map rather than Global.
        if (pageType == ControlsListPage.StandardControls)
        {
            InstantiateDisplay(mainActions.Global.MoveCamera);
            InstantiateDisplay(mainActions.Global.MoveCameraSlow);
            InstantiateDisplay(mainActions.Global.MoveCameraBoost);
            InstantiateDisplay(mainActions.Global.Zoom);
            InstantiateDisplay(mainActions.Global.ToggleZoneOverlay);
            InstantiateDisplay(mainActions.Global.DisplayZones);
            InstantiateDisplay(mainActions.Global.Quicksave);
            InstantiateDisplay(mainActions.Global.Quickload);
            InstantiateDisplay(mainActions.Options.Mute);
        }
        else if (pageType == ControlsListPage.OverlayControls)
        {
            InstantiateDisplay(mainActions.Global.DisplayRoofs);
            InstantiateDisplay(mainActions.Global.ToggleRoof);
            InstantiateDisplay(mainActions.Global.DisplayTemperature);
            InstantiateDisplay(mainActions.Global.DisplayBeauty);
            InstantiateDisplay(mainActions.Global.DisplaySoilQuality);
            InstantiateDisplay(mainActions.Global.DisplayUndergroundResources);
        }
        else if (pageType == ControlsListPage.BuildingControls)
        {
            // The building page mixes Building-map actions with the Global CancelSelection and
            // HighlightMode actions.
            InstantiateDisplay(mainActions.Building.Place);
            InstantiateDisplay(mainActions.Global.CancelSelection);
            InstantiateDisplay(mainActions.Building.RotateRight);
            InstantiateDisplay(mainActions.Building.RotateLeft);
            InstantiateDisplay(mainActions.Building.ChangeVisual);
            InstantiateDisplay(mainActions.Building.BrushMode);
            InstantiateDisplay(mainActions.Building.ChangeBrushSize);
            InstantiateDisplay(mainActions.Building.DeleteMode);
            InstantiateDisplay(mainActions.Global.HighlightMode);
        }
        else if (pageType == ControlsListPage.TimeControls)
        {
            InstantiateDisplay(mainActions.Global.SpeedI);
            InstantiateDisplay(mainActions.Global.SpeedII);
            InstantiateDisplay(mainActions.Global.SpeedIII);
            InstantiateDisplay(mainActions.Global.Pause);

        }
    }

    /// <summary>
    /// Makes one row: it clones the template, turns it on and binds it to the given action.
    /// </summary>
    void InstantiateDisplay(InputAction action)
    {
        // The template row is cloned rather than used directly, so it can stay in the scene as a
        // prefab-like source.
        GameObject item = GameObject.Instantiate(controlsDisplay.gameObject, controlsParent);
        // The clone keeps the template's active state, so it is switched on explicitly here.
        item.SetActive(true);
        item.GetComponent<UITutorialControlsDisplay>().SetInput(action, false);
    }

}
