/*
 * Runs the erase tool. It uses the same Building input map and per-frame mode polling as zone
 * building, but sends edits to the selected ToolAsset. Run chooses Remove while the delete
 * modifier is held and Place otherwise, picks Standard, DragAndDrop or Brush drawing, and updates
 * the cursor on each change. Edits happen once when the place action is released, or per cell
 * during a paint stroke that starts when paint and place are held together and ends when either is
 * canceled. The build selection is cast to ToolAsset throughout. When it is the zone eraser, zones
 * are shown and the overlay is switched to zone editing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

public class EraseToolState : StateMachineState<PlayerManagerState, PlayerManager>
{
    
    private Cursor cursorScript => PlayerManager.instance.cursorScript;

    /// <summary>
    /// Build and error tiles of the current selection, passed together to the cursor so it can show
    /// either preview. Both are reloaded in Reset and Invoke.
    /// </summary>
    private Tile floorTile;
    private Tile floorFailedTile;
    
    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;

    /// <summary>
    /// Tracked so the Switch methods skip cursor updates when Run asks for the mode that is already
    /// active.
    /// </summary>
    private BuildMode buildMode;
    private DrawMode drawMode;

    /// <summary>
    /// Both modes call into the selected ToolAsset; there is no highlight mode here.
    /// </summary>
    private enum BuildMode
    {
        Place,
        Remove,
    }

    private enum DrawMode
    {
        Standard,
        Brush,
        DragAndDrop,
    }

    /// <summary>
    /// True from the start of a paint stroke until the paint or place action is canceled. It blocks
    /// a second stroke start and the DragAndDrop switch while the place action is held.
    /// </summary>
    private bool paintWasTriggered = false;

    /// <summary>
    /// Only caches the actions; enabling and subscribing happen in Invoke.
    /// </summary>
    public EraseToolState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.EraseTool;

        buildingActionMap = playerInput.Building;
        brushModeAction = playerInput.Building.BrushMode;
        deleteModeAction = playerInput.Building.DeleteMode;
        dragAndDropModeAction = playerInput.Building.Place;
        paintAction = playerInput.Building.Paint;
        changeBrushSizeAction = playerInput.Building.ChangeBrushSize;
    }

    /// <summary>
    /// Reapplies the selection's tiles and resets modes through the Switch methods. It neither
    /// enables the action map nor subscribes the cancel handlers; Invoke does that.
    /// </summary>
    public override void Reset()
    {
        cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        floorTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        floorFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();
        cursorScript.UpdateCursorTile(floorTile, floorFailedTile, PlayerManager.instance.GetBuildSelection());
        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);
        // Only the zone-erasing tool turns on zone display and the zone-editing overlay. Stop puts
        // the overlay back to default in every case.
        if ((PlayerManager.instance.GetBuildSelection() as ToolAsset).toolName == ToolName.EraseZonesTool)
        {
            UIManager.instance.ToggleZoneVisibility(true);
            BuildManager.instance.SetOverlayTilemapForZoneEditing();
        }
        // Both indicators stay hidden for this tool in every lifecycle method.
        UIManager.instance.ToggleZonePlacementIndicator(false);
        UIManager.instance.ToggleDeleteIndicator(false);
    }

    public override void Invoke()
    {
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        floorTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        floorFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();
        if ((PlayerManager.instance.GetBuildSelection() as ToolAsset).toolName == ToolName.EraseZonesTool)
        {
            UIManager.instance.ToggleZoneVisibility(true);
            BuildManager.instance.SetOverlayTilemapForZoneEditing();
        }
        cursorScript.UpdateCursorTile(floorTile, floorFailedTile, PlayerManager.instance.GetBuildSelection());
        UIManager.instance.CloseUIContextMenu(true);
        buildingActionMap.Enable();
        // Assigned directly because the cursor was already set to DrawSingleObject with the place
        // tiles, which matches Standard and Place.
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;
        // Canceling either button a stroke needs ends the stroke and removes the per-cell
        // listener.
        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
        UIManager.instance.ToggleZonePlacementIndicator(false);
        UIManager.instance.ToggleDeleteIndicator(false);
    }

    /// <summary>
    /// Only one action check runs per frame: a place release wins over starting a stroke, and a
    /// stroke start wins over a brush-size change.
    /// </summary>
    public override void Run()
    {
        if (dragAndDropModeAction.WasReleasedThisFrame())
        {
            OnPlaceActionPerformed();
        }
        else if (
            paintAction.IsPressed() && 
            dragAndDropModeAction.IsPressed() && 
            !paintWasTriggered)
        {
            OnPaintActionPerformed();
        }
        else if (changeBrushSizeAction.WasPerformedThisFrame())
        {
            OnChangeBrushSizeActionPerformed();
        }

        // Re-evaluated every frame, so the mode follows the delete modifier while it is held.
        if (deleteModeAction.phase == InputActionPhase.Performed)
        {
            SwitchBuildMode(BuildMode.Remove);
        }
        else
        {
            SwitchBuildMode(BuildMode.Place);
        }

        // The cursor tooltip is hidden every frame in both modes.
        UIManager.instance.ToggleCursorTooltip(false);

        // Brush comes first. While a stroke holds the place action, the flag blocks DragAndDrop,
        // so the mode falls to Standard unless the brush modifier is held.
        if (brushModeAction.phase == InputActionPhase.Performed)
        {
            SwitchDrawMode(DrawMode.Brush);
        }
        else if (dragAndDropModeAction.phase == InputActionPhase.Performed && !paintWasTriggered)
        {
            SwitchDrawMode(DrawMode.DragAndDrop);
        }
        else
        {
            SwitchDrawMode(DrawMode.Standard);
        }
    }

    public override void Stop()
    {
        // The overlay is reset even when the tool was not the zone eraser and never changed it.
        if (BuildManager.instance != null) BuildManager.instance.SetOverlayTilemapForDefault();
        if (cursorScript != null)
        {
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
            cursorScript.SetCursorMode(CursorModes.Idle);
            cursorScript.UpdateCursorTile();
            // Size 0 clears any brush size set during this state.
            cursorScript.SetRectangleSize(0);
        }
        UnsubscribeActions();
        UIManager.instance.ToggleZonePlacementIndicator(false);
        UIManager.instance.ToggleDeleteIndicator(false);
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    /// <summary>
    /// Disabling the map stops the actions Run polls. Removing handlers that were never added has
    /// no effect, so both Stop and OnDestroy call this.
    /// </summary>
    private void UnsubscribeActions()
    {
        buildingActionMap.Disable();
        paintAction.canceled -= OnPaintActionCanceled;
        dragAndDropModeAction.canceled -= OnPaintActionCanceled;
    }

    /// <summary>
    /// Early return keeps Run's per-frame calls from reapplying tiles. Place restores both
    /// selection tiles and Remove shows the erase tile.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode == newMode) return;
        if (newMode == BuildMode.Place)
        {
            cursorScript.UpdateCursorTile(floorTile, floorFailedTile, PlayerManager.instance.GetBuildSelection());
        }
        if (newMode == BuildMode.Remove) cursorScript.SetCursorEraseTile();
        buildMode = newMode;
        return;
    }

    /// <summary>
    /// The brush-size action is enabled only while in Brush and disabled when leaving it. For
    /// example, Standard to Brush enables it and sets the centred rectangle cursor.
    /// </summary>
    private void SwitchDrawMode(DrawMode newMode)
    {
        if (drawMode == newMode) return; 

        if (drawMode == DrawMode.Brush) changeBrushSizeAction.Disable();
        
        if (newMode == DrawMode.Standard)
        {
            cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        }

        else if (newMode == DrawMode.DragAndDrop)
        {
            cursorScript.SetCursorMode(CursorModes.DrawFilledRectangle);
        }

        else if (newMode == DrawMode.Brush)
        {
            changeBrushSizeAction.Enable();
            cursorScript.SetCursorMode(CursorModes.DrawFilledRectangleCentered);
        }

        drawMode = newMode;
    }

    //-------------------------
    // OnActions

    public void OnPaintActionPerformed()
    {
        // The listener applies the build mode to each cell the cursor enters. The immediate
        // OnPlaceActionPerformed call covers the starting cell.
        paintWasTriggered = true;
        cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);
        SwitchDrawMode(DrawMode.Brush);
        OnPlaceActionPerformed();
    }

    public void OnPaintActionCanceled(InputAction.CallbackContext context)
    {
        // Place releases after ordinary clicks also arrive here, so only an active stroke is
        // ended.
        if (paintWasTriggered)
        {
            paintWasTriggered = false;
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        }
    }

    /// <summary>
    /// Per-cell stroke handler that, unlike a click, does not check for UI under the pointer.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        ToolAsset floorSelection = PlayerManager.instance.GetBuildSelection() as ToolAsset;
        switch (buildMode)
        {
            case BuildMode.Remove:
                floorSelection.RemoveFromList(cursorScript.GetCursorPosList());
                break;
            
            case BuildMode.Place:
                // Skips the call when the cursor covers no positions; Remove passes the list on
                // without this check.
                if (cursorScript.GetCursorPosList().Count > 0)
                {
                    floorSelection.InstantiateFromList(cursorScript.GetCursorPosList());
                }
                break;
        }
    }

    public void OnPlaceActionPerformed()
    {
        // Clicks over interface elements leave the map unchanged.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            ToolAsset floorSelection = PlayerManager.instance.GetBuildSelection() as ToolAsset;
            switch (buildMode)
            {
                case BuildMode.Remove:
                    floorSelection.RemoveFromList(cursorScript.GetCursorPosList());
                    break;
                
                case BuildMode.Place:
                    if (cursorScript.GetCursorPosList().Count > 0)
                    {
                        floorSelection.InstantiateFromList(cursorScript.GetCursorPosList());
                    }
                    break;
            }
        }

    }
    
    public void OnChangeBrushSizeActionPerformed()
    {
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            // A positive reading grows the rectangle by one call and a negative one shrinks it;
            // zero leaves it unchanged.
            float readValue = changeBrushSizeAction.ReadValue<float>();
            if (readValue > 0) cursorScript.IncreaseRectangleSize();
            else if (readValue < 0) cursorScript.DecreaseRectangleSize();
        }
    }
}
