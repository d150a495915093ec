/*
 * Drives the player's template-building mode. In Place mode it stamps a rotated multi-tile
 * template as blueprints, and in Remove mode it erases blueprints and zone cells. Invoke caches
 * the template's tiles for the four right-angle rotations, attaches the input and zone-visibility
 * handlers, and sets up the cursor. Run then polls input every frame to place, paint or resize the
 * brush, and to pick the build and draw modes. The rotation field is shared by the rotate, flip
 * and placement paths, and Stop undoes Invoke's handlers and cursor setup, so each Invoke needs a
 * matching Stop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class BuildTemplateState : StateMachineState<PlayerManagerState, PlayerManager>
{
    /// <summary>
    /// Cursor shape used while removing: Standard acts on one cell, Brush on a rectangle centred on
    /// the cursor whose size the brush-size input changes, and DragAndDrop on a filled rectangle
    /// spanned by a drag.
    /// </summary>
    private enum DrawMode
    {
        Standard,
        Brush,
        DragAndDrop,
    }

    /// <summary>
    /// Place spawns template blueprints at the cursor; Remove erases zone cells and blueprints of
    /// every listed asset type under the cursor.
    /// </summary>
    private enum BuildMode
    {
        Place,
        Remove,
    }

    /// <summary>
    /// Read through the PlayerManager singleton on every access, so the state always uses whichever
    /// cursor the manager holds at that moment.
    /// </summary>
    private Cursor cursorScript => PlayerManager.instance.cursorScript;
    private BuildableTemplateAsset buildableTemplateAsset;

    /// <summary>
    /// Per-rotation tile lists keyed by 0, 90, 180 and 270 degrees: the template's normal preview
    /// tiles, its failed-placement tiles and its zone tiles, all filled by CacheTilesForTemplate.
    /// </summary>
    private Dictionary<int, List<Cursor.TileWithOffset>> templateZoneTiles, templateTiles, templateFailedTile;

    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;
    private InputAction rotateLeftAction;
    private InputAction rotateRightAction;
    private InputAction flipAction;
    private InputAction changeVisualAction;

    private DrawMode drawMode;
    private BuildMode buildMode;
    /// <summary>
    /// Set while a Remove-mode paint stroke is active; it keeps Run from restarting the stroke
    /// every frame and is cleared when the paint or place button is released.
    /// </summary>
    private bool paintWasTriggered;

    /// <summary>
    /// Template rotation in degrees; Reset, Invoke, rotate and flip keep it in 0, 90, 180 or 270,
    /// so it is always a valid key into the cached tile dictionaries.
    /// </summary>
    private int rotation;

    /// <summary>
    /// Only stores references to the shared Building action map and its actions; no handlers are
    /// attached until Invoke.
    /// </summary>
    public BuildTemplateState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildTemplate;
        buildingActionMap = playerInput.Building;
        brushModeAction = playerInput.Building.BrushMode;
        deleteModeAction = playerInput.Building.DeleteMode;
        dragAndDropModeAction = playerInput.Building.Place;
        paintAction = playerInput.Building.Paint;
        changeBrushSizeAction = playerInput.Building.ChangeBrushSize;
        rotateLeftAction = playerInput.Building.RotateLeft;
        rotateRightAction = playerInput.Building.RotateRight;
        flipAction = playerInput.Building.Flip;
        changeVisualAction = playerInput.Building.ChangeVisual;
    }

    /// <summary>
    /// Builds all four rotations up front, so rotating or flipping only swaps lists. Each call
    /// replaces the dictionaries, so it must run again whenever the selected template changes, as
    /// Reset and Invoke do.
    /// </summary>
    private void CacheTilesForTemplate()
    {
        templateTiles = new Dictionary<int, List<Cursor.TileWithOffset>>();
        templateFailedTile = new Dictionary<int, List<Cursor.TileWithOffset>>();
        templateZoneTiles = new Dictionary<int, List<Cursor.TileWithOffset>>();
        List<int> cacheOrientation = new List<int>() { 0, 90, 180, 270 };
        foreach (var orientation in cacheOrientation)
        {
            templateTiles[orientation] = buildableTemplateAsset.GetInstanceOfTilesWithOffset(false, orientation);
            templateFailedTile[orientation] = buildableTemplateAsset.GetInstanceOfTilesWithOffset(true, orientation);
            templateZoneTiles[orientation] = buildableTemplateAsset.GetInstanceOfZoneTilesWithOffset(orientation);
        }
    }

    /// <summary>
    /// Re-initialises the state for a new template selection without re-adding the handlers Invoke
    /// attached. The paint listener is dropped first so a running stroke stops erasing. Rotation
    /// returns to 0 before the cursor tiles are rebuilt, so the rebuild reads the 0-degree lists.
    /// </summary>
    public override void Reset()
    {
        cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        buildableTemplateAsset = (BuildableTemplateAsset)PlayerManager.instance.GetBuildSelection();
        CacheTilesForTemplate();
        if (buildableTemplateAsset.GetZoneTilesPositions().Count > 0)
        {
            UIManager.instance.ToggleZoneVisibility(true);
        }
        UIManager.instance.ToggleRotationIndicator(true);
        UIManager.instance.ToggleVisualVariationIndicator(false);
        UIManager.instance.ToggleDeleteIndicator(true);

        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();

        // Both switches act only on a change, so if the state is already Place and Standard they
        // do nothing, and the cursor mode is set explicitly just below.
        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);

        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        rotation = 0;
        UpdateCursorTilesByZoneVisibility(UIManager.instance.IsZoneVisible());
        cursorScript.RefreshCursor();
    }

    /// <summary>
    /// Pushes the tiles for the current rotation to the cursor. With zones shown, the zone tiles go
    /// into both the normal and the failed list, so the zone footprint stays visible either way;
    /// for example, 6 template tiles and 4 zone tiles give two lists of 10. Also serves as the
    /// zone-visibility listener, which passes in the new visibility.
    /// </summary>
    void UpdateCursorTilesByZoneVisibility(bool displayWithZoneTiles)
    {
        if (displayWithZoneTiles)
        {
            List<Cursor.TileWithOffset> tileNListForStandardPlacement = new List<Cursor.TileWithOffset>(templateTiles[rotation].Count + templateZoneTiles[rotation].Count);
            List<Cursor.TileWithOffset> failedTileNListForStandardPlacement = new List<Cursor.TileWithOffset>(templateFailedTile[rotation].Count + templateZoneTiles[rotation].Count);
            tileNListForStandardPlacement.AddRange(templateTiles[rotation]);
            tileNListForStandardPlacement.AddRange(templateZoneTiles[rotation]);
            failedTileNListForStandardPlacement.AddRange(templateFailedTile[rotation]);
            failedTileNListForStandardPlacement.AddRange(templateZoneTiles[rotation]);
            cursorScript.UpdateCursorTileWithOffset(tileNListForStandardPlacement, failedTileNListForStandardPlacement,
                PlayerManager.instance.GetBuildSelection(), true);
        }
        else
        {
            cursorScript.UpdateCursorTileWithOffset(templateTiles[rotation], templateFailedTile[rotation],
                PlayerManager.instance.GetBuildSelection(), true);
        }
        // The offset for the current rotation aligns the template with the cursor, and
        // OnPlaceActionPerformed passes the same offset when spawning, so preview and placement
        // match; templates show no access points.
        Vector3Int buildOffset = buildableTemplateAsset.GetBuildOffset(rotation);
        cursorScript.UpdateOffestAndAccessPoints(buildOffset, new AccessPointPosition[0]);
    }

    /// <summary>
    /// Entry point when the state becomes active. The zone-visibility listener and the input
    /// handlers added here are removed only in Stop and UnsubscribeActions, so calling Invoke twice
    /// without a Stop would attach them twice.
    /// </summary>
    public override void Invoke()
    {
        BuildManager.instance.SetOverlayTilemapForZoneEditing();
        buildableTemplateAsset = (BuildableTemplateAsset)PlayerManager.instance.GetBuildSelection();
        CacheTilesForTemplate();
        if (buildableTemplateAsset.GetZoneTilesPositions().Count > 0)
        {
            UIManager.instance.ToggleZoneVisibility(true);
        }
        UIManager.instance.GetOnZoneVisibilityChanged().AddListener(UpdateCursorTilesByZoneVisibility);
        rotation = 0;
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        UpdateCursorTilesByZoneVisibility(UIManager.instance.IsZoneVisible());
        UIManager.instance.CloseUIContextMenu(true);
        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();
        // Set directly rather than through the switch methods, because the cursor mode and tiles
        // were already set above.
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;
        UIManager.instance.ToggleRotationIndicator(true);
        UIManager.instance.ToggleVisualVariationIndicator(false);
        UIManager.instance.ToggleDeleteIndicator(true);

        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
        rotateLeftAction.performed += OnRotateLeftActionPerformed;
        rotateRightAction.performed += OnRotateRightActionPerformed;
        flipAction.performed += OnFlipActionPerformed;
        changeVisualAction.performed += OnChangeVisualActionPerformed;
    }

    /// <summary>
    /// Per-frame polling, with exclusive branches. Releasing the place button places or erases
    /// once. Holding paint together with place starts a stroke once per press. Otherwise a
    /// brush-size input resizes the brush.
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

        // The tooltip follows the build mode from the previous frame, because the mode is updated
        // just below.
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
            // Delete acts as a hold: the build mode is recomputed every frame from its phase, so
            // releasing it drops back to Place.
            SwitchBuildMode(BuildMode.Remove);
        }
        else
        {
            SwitchBuildMode(BuildMode.Place);
        }

        // Brush and drag shapes apply only while removing; in Place mode the template is always
        // previewed and stamped as a single object.
        if (brushModeAction.phase == InputActionPhase.Performed && buildMode == BuildMode.Remove)
        {
            SwitchDrawMode(DrawMode.Brush);
        }
        else if (dragAndDropModeAction.phase == InputActionPhase.Performed && !paintWasTriggered && buildMode == BuildMode.Remove)
        {
            SwitchDrawMode(DrawMode.DragAndDrop);
        }
        else
        {
            SwitchDrawMode(DrawMode.Standard);
        }
    }


    /// <summary>
    /// Tears down what Invoke and any paint stroke set up. Each manager is null-checked before use,
    /// and the cursor is cleared of tiles and has its rectangle size reset to 0.
    /// </summary>
    public override void Stop()
    {
        if (BuildManager.instance != null) { BuildManager.instance.SetOverlayTilemapForDefault(); }
        if (cursorScript != null)
        {
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
            cursorScript.SetCursorMode(CursorModes.Idle);
            cursorScript.UpdateCursorTile(null, null, null, false);
            cursorScript.SetRectangleSize(0);
        }
        UnsubscribeActions();
        rotation = 0;
        if (UIManager.instance != null)
        {
            UIManager.instance.GetOnZoneVisibilityChanged().RemoveListener(UpdateCursorTilesByZoneVisibility);
            UIManager.instance.ToggleRotationIndicator(false);
            UIManager.instance.ToggleDeleteIndicator(false);
            UIManager.instance.ToggleVisualVariationIndicator(false);
        }
    }


    /// <summary>
    /// Detaches the input handlers and disables the action map when the state is destroyed, even if
    /// Stop was never called.
    /// </summary>
    public override void OnDestroy()
    {
        UnsubscribeActions();
    }


    /// <summary>
    /// Disables the whole shared Building map, then detaches the handlers. Removing a C# event
    /// handler that is not attached does nothing, so a second call from Stop and OnDestroy changes
    /// nothing more.
    /// </summary>
    private void UnsubscribeActions()
    {
        buildingActionMap.Disable();

        paintAction.canceled -= OnPaintActionCanceled;
        dragAndDropModeAction.canceled -= OnPaintActionCanceled;
        rotateLeftAction.performed -= OnRotateLeftActionPerformed;
        rotateRightAction.performed -= OnRotateRightActionPerformed;
        flipAction.performed -= OnFlipActionPerformed;
        changeVisualAction.performed -= OnChangeVisualActionPerformed;
    }


    /// <summary>
    /// Acts only on a real change, since Run calls it every frame. Entering Place restores the
    /// template preview that SetCursorEraseTile replaced on entering Remove.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode != newMode)
        {
            if (newMode == BuildMode.Place)
            {
                UpdateCursorTilesByZoneVisibility(UIManager.instance.IsZoneVisible());
            }
            if (newMode == BuildMode.Remove)
            {
                cursorScript.SetCursorEraseTile();
            }
            buildMode = newMode;
        }
    }

    /// <summary>
    /// Also change-only. The brush-size action is enabled only while in Brush and disabled on
    /// leaving it, so its input does nothing in the other modes.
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
    /// Starts a stroke, in Remove mode only. The flag blocks Run from restarting it, the
    /// cursor-entered listener erases at each new cell, and OnPlaceActionPerformed erases the
    /// current cell at once.
    /// </summary>
    public void OnPaintActionPerformed()
    {
        if (buildMode == BuildMode.Remove)
        {
            paintWasTriggered = true;
            cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);
            SwitchDrawMode(DrawMode.Brush);
            OnPlaceActionPerformed();
        }
    }

    /// <summary>
    /// Attached to both the paint and the place actions, so releasing either button ends the
    /// stroke.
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
    /// Erases on each cursor move during a stroke. It removes the same things as the Remove branch
    /// of OnPlaceActionPerformed, but without the pointer-over-UI check.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        if (buildMode == BuildMode.Remove)
        {
            ZoneAsset.RemoveFromList(cursorScript.GetCursorPosList());
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Wall);
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Floor);
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Roof);
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Structure);
            for (int decorationLayer = 0; decorationLayer < 5; decorationLayer++)
            {
                BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Decoration, decorationLayer);
            }
        }
    }

    /// <summary>
    /// Returns early when the pointer is over a UI element, so clicks on menus neither build nor
    /// erase. Place spawns the template only when the cursor covers at least one position, passing
    /// the rotation and its matching build offset. Remove clears zone cells and blueprints of every
    /// listed type, decorations on layers 0 to 4 included.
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
                BlueprintManager.instance.TrySpawnTemplateBlueprints(
                    PlayerManager.instance.GetBuildSelection() as BuildableTemplateAsset,
                    cursorScript.GetCursorPosList(),
                    buildableTemplateAsset.GetBuildOffset(rotation), rotation);
            }
        }
        else if (buildMode == BuildMode.Remove)
        {
            ZoneAsset.RemoveFromList(cursorScript.GetCursorPosList());
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Wall);
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Floor);
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Roof);
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Structure);
            for (int decorationLayer = 0; decorationLayer < 5; decorationLayer++)
            {
                BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Decoration, decorationLayer);
            }
        }
    }

    /// <summary>
    /// Resizes only in Remove mode and not over UI. The sign of the axis value picks the direction,
    /// and a value of 0 changes nothing.
    /// </summary>
    public void OnChangeBrushSizeActionPerformed()
    {
        if (buildMode == BuildMode.Remove)
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                float input = changeBrushSizeAction.ReadValue<float>();
                if (input > 0) { cursorScript.IncreaseRectangleSize(); }
                else if (input < 0) { cursorScript.DecreaseRectangleSize(); }
            }
        }
    }

    /// <summary>
    /// Right subtracts 90 and left adds 90, wrapped into 0..270. For example, 0 turned right gives
    /// -90, which becomes 270, and 270 turned left gives 360, which becomes 0. Ignored in Remove
    /// mode.
    /// </summary>
    void RotateAsset(bool right)
    {
        if (buildMode == BuildMode.Remove)
        {
            return;
        }

        rotation += right ? -90 : 90;

        if (rotation == 360)
            rotation = 0;
        if (rotation < 0)
            rotation = 270;
        UpdateCursorTilesByZoneVisibility(UIManager.instance.IsZoneVisible());
    }

    /// <summary>
    /// Adds a half turn, wrapped: 90 gives 270, and 270 gives 450, which becomes 90, so the result
    /// is still a cached key.
    /// </summary>
    public void OnFlipActionPerformed(InputAction.CallbackContext context)
    {
        rotation += 180;
        if (rotation >= 360)
            rotation -= 360;
        UpdateCursorTilesByZoneVisibility(UIManager.instance.IsZoneVisible());
    }

    void OnChangeVisualActionPerformed(InputAction.CallbackContext context)
    {
    }

    public void OnRotateLeftActionPerformed(InputAction.CallbackContext context)
    {
        RotateAsset(false);
    }

    public void OnRotateRightActionPerformed(InputAction.CallbackContext context)
    {
        RotateAsset(true);
    }
}
