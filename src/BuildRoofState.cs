/*
 * Drives the roof-building tool while the player state machine is in the BuildRoof state, turning
 * Building-map input into cursor modes and into roof blueprint placement or removal. Invoke runs
 * on entry: it caches the selected roof tiles and subscribes the cancel handlers. Run is polled
 * every frame and picks the build mode (place or remove) and the draw mode (single cell, centered
 * brush or dragged rectangle) from the held actions. Stop and OnDestroy disable the map and
 * unsubscribe. Blueprints are placed at the cell list held by the shared Cursor, either when the
 * Place action is released or, during brush painting, each time the cursor enters a new cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

public class BuildRoofState : StateMachineState<PlayerManagerState, PlayerManager>
{
    /// <summary>
    /// Decides whether committed cells spawn roof blueprints or remove them; Run sets it every
    /// frame from the DeleteMode action.
    /// </summary>
    enum BuildMode
    {
        Place = 0,
        Remove = 1,
    }

    /// <summary>
    /// Shape the cursor selects: Standard is one cell, Brush is a rectangle centered on the cursor
    /// whose size scrolling changes, and DragAndDrop is a filled rectangle dragged out while Place
    /// is held.
    /// </summary>
    enum DrawMode
    {
        Standard = 0,
        Brush = 1,
        DragAndDrop = 2,
    }

    #region Variables
    /// <summary>
    /// Refreshed from the build selection in Invoke and Reset, and handed back to the cursor
    /// whenever place mode is re-entered, because remove mode swaps in the erase tile.
    /// </summary>
    private Tile roofTile;
    private Tile roofFailedTile;

    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;

    private DrawMode drawMode;
    private BuildMode buildMode;
    /// <summary>
    /// True from the start of a brush stroke until Paint or Place is canceled; while it is set, Run
    /// forces Brush mode and does not start another stroke.
    /// </summary>
    private bool paintWasTriggered = false;
    private Cursor cursorScript { get => PlayerManager.instance.cursorScript; }
    #endregion

    #region Setup

    public BuildRoofState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildRoof;

        buildingActionMap = playerInput.Building;
        brushModeAction = playerInput.Building.BrushMode;
        deleteModeAction = playerInput.Building.DeleteMode;
        // The Place action drives drag-and-drop: its release commits the selected cells, and
        // holding it together with Paint starts brush painting.
        dragAndDropModeAction = playerInput.Building.Place;
        paintAction = playerInput.Building.Paint;
        changeBrushSizeAction = playerInput.Building.ChangeBrushSize;
    }

    /// <summary>
    /// Re-reads the selected roof and returns the tool to place mode with a single-cell cursor,
    /// without subscribing events again. The two switch calls act only on a change, so when the
    /// state is already Place and Standard they leave the cursor as set above.
    /// </summary>
    public override void Reset()
    {
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);

        roofTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        roofFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();

        // show failed tile
        cursorScript.UpdateCursorTile(roofTile, roofFailedTile, PlayerManager.instance.GetBuildSelection(), false);

        buildingActionMap.Enable();
        // Enabling the map also enables ChangeBrushSize, so it is turned off again; SwitchDrawMode
        // turns it on only while in Brush mode.
        changeBrushSizeAction.Disable();

        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);
    }

    public override void Invoke()
    {
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);

        roofTile = PlayerManager.instance.GetBuildSelection().GetBuildTile();
        roofFailedTile = PlayerManager.instance.GetBuildSelection().GetErrorTile();

        // show failed tile
        cursorScript.UpdateCursorTile(roofTile, roofFailedTile, PlayerManager.instance.GetBuildSelection(), false);

        UIManager.instance.ToggleRoofVisibilityTemporary(RoofVisibilityState.All);
        UIManager.instance.CloseUIContextMenu(true);

        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();

        // Set directly instead of through the switch methods, so the cursor setup above is not
        // overwritten.
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;

        // Either cancel ends a stroke, since a stroke only starts while both Paint and Place are
        // held.
        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;

    }

    #endregion

    #region Loop

    /// <summary>
    /// Handles at most one input per frame, in priority order: Place release, stroke start, brush
    /// resize. It then updates the tooltip, the build mode and the draw mode. Example: holding
    /// Place and pressing Paint sets paintWasTriggered, so later frames stay in Brush even though
    /// Place alone would select DragAndDrop.
    /// </summary>
    public override void Run()
    {
        // DragAndDrop place structures
        if (dragAndDropModeAction.WasReleasedThisFrame())
        {
            OnPlaceActionPerformed();
        }
        // Paint single objects / Bursh
        else if (paintAction.IsPressed() && dragAndDropModeAction.IsPressed() && !paintWasTriggered)
        {
            OnPaintActionPerformed();
        }
        else if (changeBrushSizeAction.WasPerformedThisFrame())
        {
            OnChangeBrushSizeActionPerformed();
        }

        // Tooltip
        if (buildMode == BuildMode.Place)
        {
            PlayerManager.instance.SetTooltipForBuildSelection(); // enables and hides the tooltip
        }
        else if (buildMode == BuildMode.Remove)
        {
            UIManager.instance.ToggleCursorTooltip(false);
        }

        // Switch between place and destroy construction
        if (deleteModeAction.phase == InputActionPhase.Performed)
        {
            SwitchBuildMode(BuildMode.Remove);
        }
        else
        {
            SwitchBuildMode(BuildMode.Place);
        }


        // check brush mode
        if (brushModeAction.phase == InputActionPhase.Performed || paintWasTriggered)
        {
            // paintWasTriggered keeps Brush active after BrushMode is no longer performed, and it
            // also blocks the drag-and-drop branch.
            SwitchDrawMode(DrawMode.Brush);
        }
        // check drag and drop mode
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
    /// The per-cell listener is removed first so that an unfinished stroke stops placing; the
    /// cursor is then idled, cleared and its rectangle set to size 0.
    /// </summary>
    public override void Stop()
    {
        if (cursorScript != null)
        {
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);

            // hide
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

    private void UnsubscribeActions()
    {
        buildingActionMap.Disable();
        paintAction.canceled -= OnPaintActionCanceled;
        dragAndDropModeAction.canceled -= OnPaintActionCanceled;
    }

    /// <summary>
    /// Does nothing when the mode is unchanged, so Run can call it every frame. Entering Place
    /// restores the roof preview tile, and entering Remove shows the erase tile.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode == newMode) return;

        if (newMode == BuildMode.Place)
        {
            cursorScript.UpdateCursorTile(roofTile, roofFailedTile, PlayerManager.instance.GetBuildSelection(), false);
        }

        if (newMode == BuildMode.Remove)
        {
            cursorScript.SetCursorEraseTile();
        }

        buildMode = newMode;
    }

    /// <summary>
    /// Leaving Brush disables brush resizing and entering Brush enables it, so ChangeBrushSize is
    /// live only in Brush mode.
    /// </summary>
    private void SwitchDrawMode(DrawMode newMode)
    {
        if (drawMode == newMode) return;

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
            cursorScript.SetCursorMode(CursorModes.DrawFilledRectangle);
        }
        else if (newMode == DrawMode.Brush)
        {
            changeBrushSizeAction.Enable();
            cursorScript.SetCursorMode(CursorModes.DrawFilledRectangleCentered);
        }

        drawMode = newMode;
    }
    #endregion

    #region Events

    /// <summary>
    /// Subscribes to the cursor's cell-entered event so that each new cell is painted, then also
    /// commits the current cells at once.
    /// </summary>
    public void OnPaintActionPerformed()
    {
        paintWasTriggered = true;

        cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);

        SwitchDrawMode(DrawMode.Brush);
        OnPlaceActionPerformed();
    }

    /// <summary>
    /// The flag check means only an active stroke is torn down.
    /// </summary>
    public void OnPaintActionCanceled(InputAction.CallbackContext context)
    {
        if (paintWasTriggered == true)
        {
            paintWasTriggered = false;
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        }
    }

    /// <summary>
    /// Unlike OnPlaceActionPerformed, this does not check whether the pointer is over UI; roofs
    /// always spawn with rotation 0 and variation 0.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        //Place Blueprint
        if (buildMode == BuildMode.Place)
        {
            if (cursorScript.GetCursorPosList().Count > 0)
            {
                IBuildableObjectAsset buildableObject = PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset;
                bool hasSpawnedSome = BlueprintManager.instance.TrySpawnBlueprints(PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset, cursorScript.GetCursorPosList(), 0, 0);
                BlueprintManager.instance.HandleBlueprintPlaceEffect(hasSpawnedSome, buildableObject.GetResourceCost(), buildableObject);
            }
        }
        else if (buildMode == BuildMode.Remove)
        {
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Roof, 0, false);
        }
    }

    /// <summary>
    /// Skipped while the pointer is over a UI element of the current EventSystem. Placing needs at
    /// least one cell, but removal is passed the list as it is.
    /// </summary>
    public void OnPlaceActionPerformed()
    {
        if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            //Place Blueprint
            if (buildMode == BuildMode.Place)
            {
                if (cursorScript.GetCursorPosList().Count > 0)
                {
                    IBuildableObjectAsset buildableObject = PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset;
                    bool hasSpawnedSome = BlueprintManager.instance.TrySpawnBlueprints(PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset, cursorScript.GetCursorPosList(), 0, 0);
                    BlueprintManager.instance.HandleBlueprintPlaceEffect(hasSpawnedSome, buildableObject.GetResourceCost(), buildableObject);
                }
            }
            else if (buildMode == BuildMode.Remove)
            {
                BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Roof, 0, false);
            }
        }
    }

    /// <summary>
    /// A positive scroll value grows the brush one step and a negative one shrinks it; zero does
    /// nothing.
    /// </summary>
    public void OnChangeBrushSizeActionPerformed()
    {
        if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            float scroll = changeBrushSizeAction.ReadValue<float>();

            if (scroll > 0f)
            {
                cursorScript.IncreaseRectangleSize();
            }
            else if (scroll < 0f)
            {
                cursorScript.DecreaseRectangleSize();
            }
        }
    }
    #endregion
}
