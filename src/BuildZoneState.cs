/*
 * Drives zone painting while the player is in the zone-building state. Each frame, Run polls the
 * Building input actions and picks a build mode (place, remove or highlight) and a draw mode
 * (single tile, dragged rectangle or centred brush), then pushes the matching cursor mode and tile
 * to the shared cursor. Placing and removing go through ZoneAsset with the cursor's list of
 * covered positions. This happens either once when the place action is released, or on every new
 * cell during a paint stroke, through a listener on the cursor's position-entered event. Invoke
 * has to run before Run, because it enables the action map and subscribes the cancel handlers that
 * end a stroke; Stop and OnDestroy remove them again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

public class BuildZoneState : StateMachineState<PlayerManagerState, PlayerManager>
{

    /// <summary>
    /// Read from the PlayerManager singleton on each access, so this state never holds its own
    /// reference to the cursor.
    /// </summary>
    private Cursor cursorScript => PlayerManager.instance.cursorScript;

    /// <summary>
    /// Preview tile for the current build selection. It is reloaded in Reset and Invoke and
    /// reapplied each time the build mode returns to Place.
    /// </summary>
    private Tile roomTile;
    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;
    /// <summary>
    /// Comes from the Global map rather than Building, so enabling or disabling buildingActionMap
    /// does not affect it.
    /// </summary>
    private InputAction highlightModeAction;

    /// <summary>
    /// The Switch methods compare against these to skip repeat cursor updates, so the values must
    /// match what the cursor is showing.
    /// </summary>
    private DrawMode drawMode;
    private BuildMode buildMode;

    /// <summary>
    /// Place and Remove edit zones. Highlight edits nothing and instead picks an existing zone
    /// under the cursor.
    /// </summary>
    private enum BuildMode
    {
        Place,
        Remove,
        Highlight
    }

    private enum DrawMode
    {
        Standard,
        Brush,
        DragAndDrop,
        Highlight
    }

    /// <summary>
    /// True from the start of a paint stroke until the paint or place action is canceled. It keeps
    /// Run from restarting the stroke and adding the cell listener again each frame, and it keeps a
    /// held place action from switching to DragAndDrop.
    /// </summary>
    private bool paintWasTriggered = false;

    /// <summary>
    /// Only caches the actions; nothing is enabled or subscribed until Invoke.
    /// </summary>
    public BuildZoneState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildZone;

        buildingActionMap = playerInput.Building;
        brushModeAction = playerInput.Building.BrushMode;
        deleteModeAction = playerInput.Building.DeleteMode;
        dragAndDropModeAction = playerInput.Building.Place;
        paintAction = playerInput.Building.Paint;
        changeBrushSizeAction = playerInput.Building.ChangeBrushSize;
        highlightModeAction = playerInput.Global.HighlightMode;
        
    }

    /// <summary>
    /// Re-entry path. It drops any stroke listener, reloads the tile from the current selection and
    /// returns both modes through the Switch methods, so the cursor gets updated when a mode
    /// actually changes.
    /// </summary>
    public override void Reset()
    {
        cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        roomTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        cursorScript.UpdateCursorTile(roomTile, null, PlayerManager.instance.GetBuildSelection());
        buildingActionMap.Enable();
        // The brush-size action lives in the enabled map but should only respond in Brush draw
        // mode, which enables it again.
        changeBrushSizeAction.Disable();
        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);
        UIManager.instance.ToggleZonePlacementIndicator(true);
        UIManager.instance.ToggleDeleteIndicator(true);
    }

    public override void Invoke()
    {
        BuildManager.instance.SetOverlayTilemapForZoneEditing();
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        roomTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        cursorScript.UpdateCursorTile(roomTile, null, PlayerManager.instance.GetBuildSelection());
        UIManager.instance.ToggleZoneVisibility(true);
        UIManager.instance.CloseUIContextMenu(true);
        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();
        // Set by plain assignment because the cursor was already put into DrawSingleObject with
        // the place tile above, which matches Standard and Place.
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;
        // Both canceled events end a stroke, so releasing either of the two buttons Run requires
        // for painting stops the per-cell edits.
        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
        UIManager.instance.ToggleZonePlacementIndicator(true);
        UIManager.instance.ToggleDeleteIndicator(true);
    }

    /// <summary>
    /// Only one of the three action checks runs per frame. A release of the place action therefore
    /// wins over starting a stroke, and starting a stroke wins over a brush-size change.
    /// </summary>
    public override void Run()
    {
        // Commits the area the cursor covers at release, such as the rectangle dragged out in
        // DragAndDrop mode.
        if (dragAndDropModeAction.WasReleasedThisFrame())
        {
            OnPlaceActionPerformed();
        }
        else if (
            paintAction.IsPressed() && 
            dragAndDropModeAction.IsPressed() && 
            !paintWasTriggered)
        {
            // Holding paint and place together starts a stroke once; the flag stops it from
            // starting again on following frames.
            OnPaintActionPerformed();
        }
        else if (changeBrushSizeAction.WasPerformedThisFrame())
        {
            OnChangeBrushSizeActionPerformed();
        }

        // Lifts the freeze that a failed placement sets, on the first frame with no dialogue
        // queued or open.
        if (!UIManager.instance.HasUIDialogueQueuedOrOpened()) cursorScript.ToggleFreeze(false);
        

        // The highlight modifier overrides both the delete and brush modifiers.
        if (highlightModeAction.phase == InputActionPhase.Performed)
        {
            // enter highlight mode
            SwitchBuildMode(BuildMode.Highlight);
            SwitchDrawMode(DrawMode.Highlight);
        }
        else
        {
            // Re-evaluated every frame, so releasing the delete modifier returns to Place straight
            // away.
            if (deleteModeAction.phase == InputActionPhase.Performed)
            {
                SwitchBuildMode(BuildMode.Remove);
            }
            else
            {
                SwitchBuildMode(BuildMode.Place);
            }

            // Brush comes before drag-and-drop. During a stroke the place action stays held, but
            // the flag blocks DragAndDrop, so without the brush modifier the mode falls to
            // Standard.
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

        // Place refreshes the selection tooltip every frame and Remove hides it. Highlight leaves
        // the tooltip as it is.
        if (buildMode == BuildMode.Place)
        {
            PlayerManager.instance.SetTooltipForBuildSelection();
        }
        else if (buildMode == BuildMode.Remove)
        {
            UIManager.instance.ToggleCursorTooltip(false);
        }


    }

    /// <summary>
    /// The singleton null checks let Stop run even after the build manager, player manager or UI
    /// manager has gone.
    /// </summary>
    public override void Stop()
    {
        if (BuildManager.instance != null) BuildManager.instance.SetOverlayTilemapForDefault();
        if (cursorScript != null)
        {
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
            cursorScript.SetCursorMode(CursorModes.Idle);
            cursorScript.UpdateCursorTile();
            // Size 0 clears any brush size that was set with the change-brush-size action.
            cursorScript.SetRectangleSize(0);
        }
        UnsubscribeActions();
        if (UIManager.instance != null)
        {
            UIManager.instance.ToggleZonePlacementIndicator(false);
            UIManager.instance.ToggleDeleteIndicator(false);
        }
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    /// <summary>
    /// Disabling the map also stops the Building actions that Run polls. Removing a handler that
    /// was never added does nothing in C#, so both Stop and OnDestroy can call this.
    /// </summary>
    private void UnsubscribeActions()
    {
        buildingActionMap.Disable();
        paintAction.canceled -= OnPaintActionCanceled;
        dragAndDropModeAction.canceled -= OnPaintActionCanceled;
    }

    /// <summary>
    /// Returns early on an unchanged mode, so Run's per-frame calls cost nothing. Place restores
    /// the selection tile, Remove shows the erase tile and Highlight clears the cursor tile.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode == newMode) return;
        if (newMode == BuildMode.Place)
        {
            cursorScript.UpdateCursorTile(roomTile, null, PlayerManager.instance.GetBuildSelection());
        }
        if (newMode == BuildMode.Remove) cursorScript.SetCursorEraseTile();
        if (newMode == BuildMode.Highlight) cursorScript.UpdateCursorTile();
        buildMode = newMode;
        return;
    }

    /// <summary>
    /// Leaving Brush disables the brush-size action and entering Brush enables it, so resizing only
    /// works while the centred rectangle is shown. For example, Brush to Standard disables the
    /// action, then sets DrawSingleObject.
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

        else if (newMode == DrawMode.Highlight)
        {
            cursorScript.SetCursorMode(CursorModes.IdleHighlightRoom);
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
        // Starting a stroke subscribes the listener so each cell the cursor enters applies the
        // build mode. The direct OnPlaceActionPerformed call covers the cell where the stroke
        // begins.
        paintWasTriggered = true;
        cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);
        SwitchDrawMode(DrawMode.Brush);
        OnPlaceActionPerformed();
    }

    /// <summary>
    /// Acts only during a stroke, because the place action's ordinary release after every click
    /// also ends up here.
    /// </summary>
    public void OnPaintActionCanceled(InputAction.CallbackContext context)
    {
        if (paintWasTriggered)
        {
            paintWasTriggered = false;
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        }
    }

    /// <summary>
    /// Per-cell stroke handler. Unlike a click, it does not check for UI under the pointer or
    /// freeze the cursor on failure, and in Highlight mode it does nothing.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        if (buildMode == BuildMode.Remove)
        {
            ZoneAsset.RemoveFromList(cursorScript.GetCursorPosList());
        }

        if (buildMode == BuildMode.Place)
        {
            var zoneAsset = PlayerManager.instance.GetBuildSelection() as ZoneAsset;
            zoneAsset.InstantiateFromList(cursorScript.GetCursorPosList());
        }
    }

    public void OnPlaceActionPerformed()
    {
        // Clicks over interface elements are ignored so they do not edit the map.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            if (buildMode == BuildMode.Highlight)
            {
                // Bounds are checked before mapData is indexed. A hit selects that zone and makes
                // its ZoneAsset the build selection.
                if (WorldManager.IsWithinMapBoundaries(cursorScript.GetCursorPos()) && WorldManager.instance.mapData[cursorScript.GetCursorPos().x, cursorScript.GetCursorPos().y].zone != null)
                {
                    Vector3Int cursorPos = cursorScript.GetCursorPos();
                    PlayerManager.instance.SetZoneSelection(WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone, true);
                    PlayerManager.instance.SetBuildSelection(WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone.GetZoneAsset());
                }
            }
            else if (buildMode == BuildMode.Place)
            {
                // A false result freezes the cursor. Run lifts the freeze on the next frame unless
                // a dialogue is queued or open.
                bool success = (PlayerManager.instance.GetBuildSelection() as ZoneAsset).InstantiateFromList(cursorScript.GetCursorPosList());

                if (!success)
                {
                    cursorScript.ToggleFreeze(true);
                }
            }
            else if (buildMode == BuildMode.Remove)
            {
                ZoneAsset.RemoveFromList(cursorScript.GetCursorPosList());
            }
        }

    }
    
    public void OnChangeBrushSizeActionPerformed()
    {
        // The sign of the axis value picks the direction and zero does nothing. For example, a
        // reading of 120 calls IncreaseRectangleSize once, and -120 calls DecreaseRectangleSize
        // once.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            float readValue = changeBrushSizeAction.ReadValue<float>();
            if (readValue > 0) cursorScript.IncreaseRectangleSize();
            else if (readValue < 0) cursorScript.DecreaseRectangleSize();
        }
    }
}
