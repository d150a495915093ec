/*
 * Drives wall building: wall blueprints are placed or removed one cell at a time, with a dragged
 * rectangle, or with a brush centred on the cursor. Invoke loads the selected wall's tiles into
 * the cursor and attaches the stroke-ending handlers. Run then polls input each frame to place,
 * start paint strokes or resize the brush, and to select the build and draw modes. The cursor
 * shape depends on both modes together, so SwitchBuildMode and SwitchDrawMode each read the
 * other's current value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

public class BuildWallState : StateMachineState<PlayerManagerState, PlayerManager>
{
    private enum DrawMode
    {
        Standard,
        Brush,
        DragAndDrop,
    }

    private enum BuildMode
    {
        Place,
        Remove,
    }

    private Cursor cursorScript => PlayerManager.instance.cursorScript;

    /// <summary>
    /// Preview tiles for the current wall selection, in normal and failed-placement versions; they
    /// are reapplied to the cursor whenever the state returns to Place.
    /// </summary>
    private Tile wallTile, wallFailedTile;

    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;

    private DrawMode drawMode;
    private BuildMode buildMode;
    /// <summary>
    /// True during a paint stroke. It keeps Run from restarting the stroke every frame and is
    /// cleared when paint or place is released.
    /// </summary>
    private bool paintWasTriggered;

    public BuildWallState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildWall;
        buildingActionMap = playerInput.Building;
        brushModeAction = playerInput.Building.BrushMode;
        deleteModeAction = playerInput.Building.DeleteMode;
        dragAndDropModeAction = playerInput.Building.Place;
        paintAction = playerInput.Building.Paint;
        changeBrushSizeAction = playerInput.Building.ChangeBrushSize;
    }

    /// <summary>
    /// Reloads the tiles for a changed wall selection while the state stays active. The handlers
    /// from Invoke stay attached, and a paint listener left over from a stroke is removed first.
    /// </summary>
    public override void Reset()
    {
        cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        wallTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        wallFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();
        cursorScript.UpdateCursorTile(wallTile, wallFailedTile, PlayerManager.instance.GetBuildSelection() as WallAsset, false);

        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();

        // Change-only switches: an already Place and Standard state keeps the cursor set above.
        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);
    }

    /// <summary>
    /// The handlers added here are removed in Stop, so each Invoke needs a matching Stop to avoid
    /// attaching them twice.
    /// </summary>
    public override void Invoke()
    {
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        wallTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        wallFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();
        cursorScript.UpdateCursorTile(wallTile, wallFailedTile, PlayerManager.instance.GetBuildSelection(), false);
        UIManager.instance.CloseUIContextMenu(true);
        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();

        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;
        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
    }

    /// <summary>
    /// Same input order as the template state, but here the brush and drag shapes apply in both
    /// Place and Remove modes.
    /// </summary>
    public override void Run()
    {
        if (dragAndDropModeAction.WasReleasedThisFrame())
        {
            OnPlaceActionPerformed();
        }
        else if (paintAction.IsPressed() && dragAndDropModeAction.IsPressed() && !paintWasTriggered)
        {
            OnPaintActionPerformed();
        }
        else if (changeBrushSizeAction.WasPerformedThisFrame())
        {
            OnChangeBrushSizeActionPerformed();
        }

        if (buildMode == BuildMode.Place)
        {
            PlayerManager.instance.SetTooltipForBuildSelection();
        }
        else if (buildMode == BuildMode.Remove)
        {
            UIManager.instance.ToggleCursorTooltip(false);
        }

        // Remove mode
        if (deleteModeAction.phase == InputActionPhase.Performed)
        {
            // The build mode is recomputed every frame from whether delete is held.
            SwitchBuildMode(BuildMode.Remove);
        }
        else
        {
            SwitchBuildMode(BuildMode.Place);
        }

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

    /// <summary>
    /// Clears the cursor's tiles and rectangle size when a cursor exists, then detaches the
    /// handlers and disables the Building map.
    /// </summary>
    public override void Stop()
    {
        if (cursorScript != null)
        {
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
            cursorScript.SetCursorMode(CursorModes.Idle);
            cursorScript.UpdateCursorTile(null, null, null, false);
            cursorScript.SetRectangleSize(0);
        }
        UnsubscribeActions();
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }

    /// <summary>
    /// Disables the shared Building map, then detaches the stroke handlers; a second call has no
    /// further effect on the handlers.
    /// </summary>
    private void UnsubscribeActions()
    {
        buildingActionMap.Disable();

        paintAction.canceled -= OnPaintActionCanceled;
        dragAndDropModeAction.canceled -= OnPaintActionCanceled;
    }

    /// <summary>
    /// Runs only on a change, since Run calls it every frame. Placing uses the DrawRectangle modes
    /// and removing uses the DrawFilled ones, so a build-mode switch also swaps the cursor mode
    /// when a drag or brush is active. For example, holding delete during a drag turns
    /// DrawRectangle into DrawFilledRectangle. Entering Place also restores the wall tiles that
    /// SetCursorEraseTile replaced.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode != newMode)
        {
            if (newMode == BuildMode.Place)
            {
                cursorScript.UpdateCursorTile(wallTile, wallFailedTile, PlayerManager.instance.GetBuildSelection(), false);
                if (drawMode == DrawMode.DragAndDrop)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawRectangle);
                }
                else if (drawMode == DrawMode.Brush)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawRectangleCentered);
                }
            }

            if (newMode == BuildMode.Remove)
            {
                cursorScript.SetCursorEraseTile();
                if (drawMode == DrawMode.DragAndDrop)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawFilledRectangle);
                }
                else if (drawMode == DrawMode.Brush)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawFilledRectangleCentered);
                }
            }
            buildMode = newMode;
        }
    }

    /// <summary>
    /// Change-only. Picks the cursor mode from the new draw mode and the current build mode, and
    /// enables the brush-size action only while in Brush.
    /// </summary>
    private void SwitchDrawMode(DrawMode newMode)
    {
        if (drawMode != newMode)
        {
            if (drawMode == DrawMode.Brush)
            {
                changeBrushSizeAction.Disable();
            }

            if (newMode == DrawMode.Standard)
            {
                cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
            }
            else if (newMode == DrawMode.DragAndDrop)
            {
                if (buildMode == BuildMode.Place)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawRectangle);
                }
                else if (buildMode == BuildMode.Remove)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawFilledRectangle);
                }
            }
            else if (newMode == DrawMode.Brush)
            {
                changeBrushSizeAction.Enable();
                if (buildMode == BuildMode.Place)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawRectangleCentered);
                }
                else if (buildMode == BuildMode.Remove)
                {
                    cursorScript.SetCursorMode(CursorModes.DrawFilledRectangleCentered);
                }
            }

            drawMode = newMode;
        }
    }

    /// <summary>
    /// Starts a stroke in either build mode. The flag stops Run from restarting it, the
    /// cursor-entered listener acts on every cell the cursor then enters, and
    /// OnPlaceActionPerformed handles the current cell at once.
    /// </summary>
    public void OnPaintActionPerformed()
    {
        paintWasTriggered = true;
        cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);
        SwitchDrawMode(DrawMode.Brush);
        OnPlaceActionPerformed();
    }

    public void OnPaintActionCanceled(InputAction.CallbackContext context)
    {
        if (paintWasTriggered)
        {
            paintWasTriggered = false;
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        }
    }

    /// <summary>
    /// Acts on each cell during a stroke and, unlike OnPlaceActionPerformed, has no pointer-over-UI
    /// check. In Place it spawns wall blueprints and hands the spawn result and the wall's resource
    /// cost to the place effect.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        if (buildMode == BuildMode.Remove)
        {
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Wall);
        }

        if (buildMode == BuildMode.Place)
        {
            if (cursorScript.GetCursorPosList().Count > 0)
            {
                var walll = PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset;
                bool success = BlueprintManager.instance.TrySpawnBlueprints(PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset, cursorScript.GetCursorPosList());
                BlueprintManager.instance.HandleBlueprintPlaceEffect(success, walll.GetResourceCost(), walll);
            }
        }
    }

    /// <summary>
    /// Ignores clicks over UI. Place spawns wall blueprints only if the cursor covers a position
    /// and reports success and cost to the place effect; Remove clears wall blueprints only.
    /// </summary>
    public void OnPlaceActionPerformed()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        if (buildMode == BuildMode.Place)
        {
            if (cursorScript.GetCursorPosList().Count > 0)
            {
                var walll = PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset;
                bool success = BlueprintManager.instance.TrySpawnBlueprints(PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset, cursorScript.GetCursorPosList());
                BlueprintManager.instance.HandleBlueprintPlaceEffect(success, walll.GetResourceCost(), walll);
            }
        }
        else if (buildMode == BuildMode.Remove)
        {
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Wall);
        }
    }

    /// <summary>
    /// Not limited to one build mode. Run reaches this only while the action is enabled, which
    /// happens only in Brush, and the sign of the value chooses growing or shrinking.
    /// </summary>
    public void OnChangeBrushSizeActionPerformed()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        float input = changeBrushSizeAction.ReadValue<float>();
        if (input > 0) { cursorScript.IncreaseRectangleSize(); }
        else if (input < 0) { cursorScript.DecreaseRectangleSize(); }
    }
}
