/*
 * Drives floor building while the player is in this state, using the same Invoke, Run and Stop
 * flow as the decoration state but with no rotation or variation. Run sets Place or Remove from
 * the delete action and picks a single-tile, rectangle or centred brush draw mode; brush and drag
 * are always available here. Placement spawns blueprints on the cursor cells with rotation and
 * variation 0. Removal clears Floor blueprints. Paint strokes listen to the cursor's
 * position-entered event until paint or place is released.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

public class BuildFloorState : StateMachineState<PlayerManagerState, PlayerManager>
{
    /// <summary>
    /// Fetched through PlayerManager on every access; Stop null-checks it.
    /// </summary>
    private Cursor cursorScript { get { return PlayerManager.instance.cursorScript; } }

    /// <summary>
    /// The selection's build and error tiles, given to the cursor again whenever Place mode returns
    /// after Remove.
    /// </summary>
    private Tile floorTile;
    private Tile floorFailedTile;

    //Define user input
    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;


    private enum DrawMode
    {
        Standard,
        Brush,
        DragAndDrop,
    }
    private DrawMode drawMode;

    private enum BuildMode
    {
        Place,
        Remove
    }
    private BuildMode buildMode;
    /// <summary>
    /// True from the start of a paint stroke until paint or place is canceled; it holds Run in
    /// Brush mode and blocks a repeated stroke start.
    /// </summary>
    private bool paintWasTriggered;

    public BuildFloorState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildFloor;

        buildingActionMap = playerInput.Building;
        brushModeAction = playerInput.Building.BrushMode;
        deleteModeAction = playerInput.Building.DeleteMode;
        dragAndDropModeAction = playerInput.Building.Place;
        paintAction = playerInput.Building.Paint;
        changeBrushSizeAction = playerInput.Building.ChangeBrushSize;
    }

    /// <summary>
    /// Refreshes the preview tiles for a new selection while the state is active. Handlers
    /// subscribed in Invoke stay attached, and the Switch calls act only if a mode differs.
    /// </summary>
    public override void Reset()
    {
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        floorTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        floorFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();
        cursorScript.UpdateCursorTile(floorTile, floorFailedTile, PlayerManager.instance.GetBuildSelection());
        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();
        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);
    }
    /// <summary>
    /// Subscribes only the paint-cancel handler, on both paint and place, because a stroke needs
    /// both held.
    /// </summary>
    public override void Invoke()
    {
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        floorTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        floorFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();
        cursorScript.UpdateCursorTile(floorTile, floorFailedTile, PlayerManager.instance.GetBuildSelection());
        UIManager.instance.CloseUIContextMenu();

        // Enabling the map also enables the brush-size action, so it is disabled until Brush mode
        // needs it.
        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;

        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
    }

    /// <summary>
    /// Handles at most one input event per frame: place release first, then paint start, then
    /// brush-size change. After that it sets the tooltip, build mode and draw mode.
    /// </summary>
    public override void Run()
    {
        if (dragAndDropModeAction.WasReleasedThisFrame())
        {
            OnPlaceActionPerformed();
        }
        else if (paintAction.IsPressed() && dragAndDropModeAction.IsPressed() && ! paintWasTriggered)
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

        // Performed means the delete action is held; any other phase returns to Place.
        if(deleteModeAction.phase == InputActionPhase.Performed) //remove is clicked and held
        {
            SwitchBuildMode(BuildMode.Remove);
        }
        else
        {
            SwitchBuildMode(BuildMode.Place);
        }

        // Brush wins over drag, and both are allowed in either build mode.
        if (brushModeAction.phase == InputActionPhase.Performed || paintWasTriggered) //brushMode is clicked and held, or painting
        {
            SwitchDrawMode(DrawMode.Brush);
            return;
        }
        if (dragAndDropModeAction.phase == InputActionPhase.Performed && !paintWasTriggered) //drag&drop is clicked and held
        {
            SwitchDrawMode(DrawMode.DragAndDrop);
            return;
        }
        SwitchDrawMode(DrawMode.Standard);
        return;
    }

    /// <summary>
    /// Returns the cursor to Idle with no tiles and a rectangle size of 0, then disables the
    /// building input.
    /// </summary>
    public override void Stop()
    {
        if (cursorScript != null)
        {
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
            cursorScript.SetCursorMode(CursorModes.Idle);
            cursorScript.UpdateCursorTile(null, null, null);
            cursorScript.SetRectangleSize(0);
        }
        UnsubscribeActions();
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }
    /// <summary>
    /// Shared by Stop and OnDestroy; detaching a handler that is not attached does nothing.
    /// </summary>
    private void UnsubscribeActions()
    {
        buildingActionMap.Disable();
        paintAction.canceled -= OnPaintActionCanceled;
        dragAndDropModeAction.canceled -= OnPaintActionCanceled;
    }
    /// <summary>
    /// Acts only on a change: Place restores the floor preview tiles, and Remove shows the erase
    /// tile.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if(buildMode != newMode)
        {
            if(newMode == BuildMode.Place)
            {
                cursorScript.UpdateCursorTile(floorTile, floorFailedTile, PlayerManager.instance.GetBuildSelection());
            }
            if (newMode == BuildMode.Remove)
            {
                cursorScript.SetCursorEraseTile();
            }

            buildMode = newMode;
        }
    }
    /// <summary>
    /// The brush-size input is enabled only while in Brush mode.
    /// </summary>
    private void SwitchDrawMode(DrawMode newMode)
    {
        if (drawMode != newMode)
        {
            if(drawMode == DrawMode.Brush)
            {
                changeBrushSizeAction.Disable();
            }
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
    }

    /// <summary>
    /// Starts a stroke unconditionally: it listens for cursor cell changes and acts on the current
    /// cell at once.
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
    /// Unlike OnPlaceActionPerformed, this does not check for an empty cursor list or for UI hover
    /// before spawning.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        if(buildMode == BuildMode.Place)
        {
            var build = (IBuildableObjectAsset)PlayerManager.instance.GetBuildSelection();
            var blueprintBuildResult = BlueprintManager.instance.TrySpawnBlueprints(
                (IBuildableObjectAsset)PlayerManager.instance.GetBuildSelection(),
                cursorScript.GetCursorPosList(), 0, 0);
            BlueprintManager.instance.HandleBlueprintPlaceEffect(blueprintBuildResult, build.GetResourceCost(), build);
        }
        else if(buildMode == BuildMode.Remove)
        {
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Floor);                
        }
    }

    /// <summary>
    /// Skipped while the pointer is over UI. Placing needs at least one cursor cell; removal passes
    /// the whole list with the Floor type.
    /// </summary>
    public void OnPlaceActionPerformed()
    {
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            if (buildMode == BuildMode.Place)
            {
                if (cursorScript.GetCursorPosList().Count > 0)
                {

                    var build = (IBuildableObjectAsset)PlayerManager.instance.GetBuildSelection();
                    var blueprintBuildResult = BlueprintManager.instance.TrySpawnBlueprints(
                        (IBuildableObjectAsset)PlayerManager.instance.GetBuildSelection(),
                        cursorScript.GetCursorPosList(), 0, 0);

                    BlueprintManager.instance.HandleBlueprintPlaceEffect(blueprintBuildResult, build.GetResourceCost(), build);
                }
            }
            else if (buildMode == BuildMode.Remove)
            {
                BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Floor);
            }
        }
    }
    /// <summary>
    /// Not gated by build mode. A value above 0 grows the rectangle, below 0 shrinks it, and 0 does
    /// nothing.
    /// </summary>
    public void OnChangeBrushSizeActionPerformed()
    {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return; //skip on UI element hover
            }

            float value = changeBrushSizeAction.ReadValue<float>();
            if (value > 0)
            {
                cursorScript.IncreaseRectangleSize();
            }
            else if (value < 0)
            {
                cursorScript.DecreaseRectangleSize();
            }
    }
}
