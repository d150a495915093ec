/*
 * Drives decoration building while the player is in this state: Invoke sets up a preview from the
 * current build selection and subscribes the rotate, flip, variation and paint-release handlers;
 * Run then polls the Building input every frame; Stop or OnDestroy undo that setup. Each frame Run
 * sets Place or Remove from whether the delete action is held, and picks a draw mode (single tile,
 * rectangle or centred brush), touching the cursor only when a mode changes. Placement sends the
 * cursor cells to BlueprintManager.TrySpawnBlueprints with the preview's rotation and visual
 * variation. Painting listens to the cursor's position-entered event, so each newly entered cell
 * is built or erased while the stroke lasts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

public class BuildDecorationState : StateMachineState<PlayerManagerState, PlayerManager>
{
    /// <summary>
    /// Fetched through PlayerManager on every access, so it always follows whichever cursor the
    /// manager currently holds; Stop null-checks it for that reason.
    /// </summary>
    private Cursor cursorScript { get { return PlayerManager.instance.cursorScript; } }

    /// <summary>
    /// Decoration component on the BuildManager's decoration prefab, used to hold the preview's
    /// rotation, flip and visual variation; spawns read these values from it, and Stop resets its
    /// rotation to 0.
    /// </summary>
    private Decoration buildObjectPrefab;
    private DecorationAsset decorationAsset;
    /// <summary>
    /// Built by a separate GetInstanceOfTile call from decorationFailedTile and handed to the
    /// cursor together with it as the valid and failed preview pair.
    /// </summary>
    private Tile decorationTile;
    private Tile decorationFailedTile;


    //Define user input
    private InputActionMap buildingActionMap;
    private InputAction brushModeAction;
    /// <summary>
    /// Bound to the Building map's Place action: releasing it places in standard or drag mode, and
    /// holding it together with paint starts a brush stroke.
    /// </summary>
    private InputAction dragAndDropModeAction;
    private InputAction paintAction;
    private InputAction deleteModeAction;
    private InputAction changeBrushSizeAction;
    private InputAction rotateLeftAction;
    private InputAction rotateRightAction;
    private InputAction flipAction;
    private InputAction changeVisualAction;

    /// <summary>
    /// Mirrors the asset's canBeBuildWithDrag; when false, Brush and DragAndDrop are refused in
    /// Place mode, but Remove mode may still use them.
    /// </summary>
    private bool canHaveBonuseModes;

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
    /// True from the start of a paint stroke until paint or place is canceled; while set, Run keeps
    /// Brush mode and neither starts a second stroke nor enters DragAndDrop.
    /// </summary>
    private bool paintWasTriggered;

    /// <summary>
    /// Only caches the actions; no handlers are attached until Invoke.
    /// </summary>
    public BuildDecorationState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildDecoration;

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
    /// Called when the selection changes while this state is active; relies on Invoke having
    /// already set buildObjectPrefab. It keeps the input handlers subscribed by Invoke and removes
    /// the cursor listener so a running stroke stops building.
    /// </summary>
    public override void Reset()
    {
        cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        //setting up build selection
        decorationAsset = (DecorationAsset)PlayerManager.instance.GetBuildSelection();
        buildObjectPrefab.SetDecorationAssetForPreview(decorationAsset);
        // The preview keeps its current rotation across a selection change, so the offset is
        // recomputed for the new asset at that rotation.
        Vector3Int translataToWorldSpace = decorationAsset.TranslateOffset(buildObjectPrefab.GetRotation());


        decorationTile = decorationAsset.GetInstanceOfTile();
        decorationFailedTile = decorationAsset.GetInstanceOfTile();
        var build = (DecorationAsset)PlayerManager.instance.GetBuildSelection();
        if (build.canBeBuildWithDrag)
        {
            canHaveBonuseModes = true;
        }
        else
        {
            canHaveBonuseModes = false;
        }
        if (build.isRotatable)
            UIManager.instance.ToggleRotationIndicator(true);
        else
            UIManager.instance.ToggleRotationIndicator(false);

        UIManager.instance.ToggleDeleteIndicator(true);

        UIManager.instance.ToggleVisualVariationIndicator(build.HasVariations());

        // Enabling the whole map also enables the brush-size action, so it is disabled again until
        // Brush mode turns it on.
        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();
        // The Switch methods act only on a change, so if the state was already Place and Standard,
        // the explicit cursor calls below do the refresh.
        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        cursorScript.UpdateCursorTile(decorationTile, decorationFailedTile, PlayerManager.instance.GetBuildSelection(), decorationAsset.showAccessPointsInPreview);
        cursorScript.UpdateOffestAndAccessPoints(translataToWorldSpace, buildObjectPrefab.GetRelativeAccessPoints());
        cursorScript.RefreshCursor();


    }
    public override void Invoke()
    {
        // This is the only place buildObjectPrefab is assigned, so Invoke must run before Reset,
        // Run or any rotation handler.
        buildObjectPrefab = BuildManager.instance.decorationPrefab.GetComponent<Decoration>();
        decorationAsset = (DecorationAsset)PlayerManager.instance.GetBuildSelection();
        buildObjectPrefab.SetDecorationAssetForPreview(decorationAsset);
        Vector3Int translataToWorldSpace = decorationAsset.TranslateOffset(buildObjectPrefab.GetRotation());

        decorationTile = decorationAsset.GetInstanceOfTile();
        decorationFailedTile = decorationAsset.GetInstanceOfTile();
        var build = (DecorationAsset)PlayerManager.instance.GetBuildSelection();
        canHaveBonuseModes = build.canBeBuildWithDrag;
        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        cursorScript.UpdateCursorTile(decorationTile, decorationFailedTile, PlayerManager.instance.GetBuildSelection(), decorationAsset.showAccessPointsInPreview);
        cursorScript.UpdateOffestAndAccessPoints(translataToWorldSpace, buildObjectPrefab.GetRelativeAccessPoints());
        UIManager.instance.CloseUIContextMenu();

        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();
        // Set directly rather than through the Switch methods because the cursor has already been
        // configured above; this also gives the first Run a known starting point.
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;

        if (build.isRotatable)
            UIManager.instance.ToggleRotationIndicator(true);
        else
            UIManager.instance.ToggleRotationIndicator(false);

        UIManager.instance.ToggleVisualVariationIndicator(build.HasVariations());
        UIManager.instance.ToggleDeleteIndicator(true);
        // One handler serves both actions, because a paint stroke needs both held and should end
        // when either one is released.
        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
        rotateLeftAction.performed += OnRotateLeftActionPerformed;
        rotateRightAction.performed += OnRotateRightActionPerformed;
        flipAction.performed += OnFlipActionPerformed;
        changeVisualAction.performed += OnChangeVisualActionPerformed;

    }

    /// <summary>
    /// Handles at most one input event per frame, in this priority: place release, paint start,
    /// brush-size change. It then updates the tooltip, the build mode and finally the draw mode.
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

        // Build mode follows the delete action each frame: Performed means held, and any other
        // phase returns to Place, which restores the preview tile.
        if (deleteModeAction.phase == InputActionPhase.Performed) //remove is clicked and held
        {
            SwitchBuildMode(BuildMode.Remove);
        }
        else
        {
            SwitchBuildMode(BuildMode.Place);
        }

        // Brush is checked before drag. When the current mode forbids both (Place with
        // canHaveBonuseModes false), both checks fall through and Run settles on Standard.
        if (brushModeAction.phase == InputActionPhase.Performed || paintWasTriggered) //brushMode is clicked and held, or painting
        {
            if (buildMode == BuildMode.Remove || canHaveBonuseModes)
            {
                SwitchDrawMode(DrawMode.Brush);
                return;
            }
        }
        if (dragAndDropModeAction.phase == InputActionPhase.Performed && !paintWasTriggered) //drag&drop is clicked and held
        {
            if (buildMode == BuildMode.Remove || canHaveBonuseModes)
            {
                SwitchDrawMode(DrawMode.DragAndDrop);
                return;
            }
        }
        SwitchDrawMode(DrawMode.Standard);
        return;
    }

    /// <summary>
    /// Stop returns the cursor to Idle with no tiles and a rectangle size of 0, and resets the
    /// preview rotation so the next entry starts unrotated. The visual variation is left as it was.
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
        buildObjectPrefab.SetRotation(0);
        UnsubscribeActions();
        if (UIManager.instance != null)
        {
            UIManager.instance.ToggleRotationIndicator(false);
            UIManager.instance.ToggleDeleteIndicator(false);
            UIManager.instance.ToggleVisualVariationIndicator(false);
        }
    }

    public override void OnDestroy()
    {
        UnsubscribeActions();
    }
    /// <summary>
    /// Called from both Stop and OnDestroy; removing a C# event handler that is not attached does
    /// nothing, so calling it twice is harmless.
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
    /// Entering Place rebuilds the preview tile, offset and access points, because the erase tile
    /// replaced them; entering Remove swaps in the erase tile.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode != newMode)
        {
            if (newMode == BuildMode.Place)
            {
                cursorScript.UpdateCursorTile(decorationTile, decorationFailedTile, PlayerManager.instance.GetBuildSelection(), decorationAsset.showAccessPointsInPreview);
                Vector3Int translataToWorldSpace = decorationAsset.TranslateOffset(buildObjectPrefab.GetRotation());
                cursorScript.UpdateOffestAndAccessPoints(translataToWorldSpace, buildObjectPrefab.GetRelativeAccessPoints());
            }
            if (newMode == BuildMode.Remove)
            {
                cursorScript.SetCursorEraseTile();
            }

            buildMode = newMode;
        }
    }
    /// <summary>
    /// Leaving Brush disables the brush-size input and entering Brush enables it, so size changes
    /// only work while brushing.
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
    /// The flag is set even when brushing is not allowed. This stops Run from starting the stroke
    /// again or entering DragAndDrop until release. When brushing is allowed, it subscribes to
    /// cursor cell changes and acts at once on the current cell.
    /// </summary>
    public void OnPaintActionPerformed()
    {
        paintWasTriggered = true;
        if (buildMode == BuildMode.Remove || canHaveBonuseModes)
        {
            cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);
            SwitchDrawMode(DrawMode.Brush);
            OnPlaceActionPerformed();
        }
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
    /// Runs for each cell the cursor enters during a stroke. It uses the same build and remove
    /// logic as OnPlaceActionPerformed, but has no UI-hover check.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        if (buildMode == BuildMode.Place && cursorScript.GetCursorPosList().Count > 0)
        {
            var build = (IBuildableObjectAsset)PlayerManager.instance.GetBuildSelection();
            var blueprintBuildResult = BlueprintManager.instance.TrySpawnBlueprints(
                (IBuildableObjectAsset)PlayerManager.instance.GetBuildSelection(),
                cursorScript.GetCursorPosList(),
                buildObjectPrefab.GetRotation(), buildObjectPrefab.GetVisualVariationID());

            BlueprintManager.instance.HandleBlueprintPlaceEffect(blueprintBuildResult, build.GetResourceCost(), build);
        }
        if (buildMode == BuildMode.Remove)
        {
            // Calls TryRemoveBlueprints on the whole cursor list once for each id from 0 to 4.
            for (int id = 0; id < 5; id++)
            {
                BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Decoration, id);
            }
        }
    }

    /// <summary>
    /// Does nothing while the pointer is over a UI element, so clicks on menus do not build or
    /// erase beneath them.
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
                        cursorScript.GetCursorPosList(),
                        buildObjectPrefab.GetRotation(), buildObjectPrefab.GetVisualVariationID());

                    BlueprintManager.instance.HandleBlueprintPlaceEffect(blueprintBuildResult, build.GetResourceCost(), build);
                }
            }
            else if (buildMode == BuildMode.Remove)
            {
                for (int id = 0; id < 5; id++)
                {
                    BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Decoration, id);
                }
            }
        }
    }
    /// <summary>
    /// Only the sign of the value counts: 1 grows the rectangle, -1 shrinks it, 0 leaves it
    /// unchanged.
    /// </summary>
    public void OnChangeBrushSizeActionPerformed()
    {
        if (buildMode == BuildMode.Remove || canHaveBonuseModes)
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
    /// <summary>
    /// Rotates the preview first, then copies its rotation to the valid and failed cursor tiles and
    /// recomputes the offset and access points, which depend on rotation. Non-rotatable assets
    /// return before touching the cursor.
    /// </summary>
    private void RotateAsset(bool right)
    {
        if (buildObjectPrefab.IsRotatable() == false)
        {
            return;
        }
        var visualisation = (CursorTile)cursorScript.GetCursorTile();
        //rotate on buildable baseline
        if (right)
        {
            buildObjectPrefab.RotateRight();
        }
        else
        {
            buildObjectPrefab.RotateLeft();
        }
        //update cursor tile rotation
        visualisation.rotation = buildObjectPrefab.GetRotation();

        //translate offset according to singel decoration rotation                                                                          
        Vector3Int translataToWorldSpace = decorationAsset.TranslateOffset(buildObjectPrefab.GetRotation());
        //set same rotation for error cursor tile
        ((CursorTile)cursorScript.GetCursorFailedTile()).rotation = buildObjectPrefab.GetRotation();
        //update preview offset

        cursorScript.UpdateOffestAndAccessPoints(translataToWorldSpace, buildObjectPrefab.GetRelativeAccessPoints());
    }

    /// <summary>
    /// Also gated by IsRotatable. After Flip, the same rotation sync as RotateAsset keeps both
    /// cursor tiles and the offset matching the preview.
    /// </summary>
    public void OnFlipActionPerformed(InputAction.CallbackContext context)
    {
        // not to flip
        if (buildObjectPrefab.IsRotatable() == false)
        {
            return;
        }
        var visualisation = (CursorTile)cursorScript.GetCursorTile();

        buildObjectPrefab.Flip();

        //update cursor tile rotation
        visualisation.rotation = buildObjectPrefab.GetRotation();

        //translate offset according to singel decoration rotation                                                                          
        Vector3Int translataToWorldSpace = decorationAsset.TranslateOffset(buildObjectPrefab.GetRotation());
        //set same rotation for error cursor tile
        ((CursorTile)cursorScript.GetCursorFailedTile()).rotation = buildObjectPrefab.GetRotation();
        //update preview offset
        cursorScript.UpdateOffestAndAccessPoints(translataToWorldSpace, buildObjectPrefab.GetRelativeAccessPoints());
    }
    /// <summary>
    /// Ignored in Remove mode, where the cursor shows the erase tile. Only the valid cursor tile
    /// receives the new variation id.
    /// </summary>
    void OnChangeVisualActionPerformed(InputAction.CallbackContext context)
    {
        if (buildMode == BuildMode.Remove)
        {
            return;
        }
        if (buildObjectPrefab.HasVariations() == false)
        {
            return;
        }
        var visualisation = (CursorTile)cursorScript.GetCursorTile();
        buildObjectPrefab.ChangeToNextVariation();

        visualisation.visualVariation = buildObjectPrefab.GetVisualVariationID();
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
