/*
 * Drives structure placement while the player state machine is in the BuildStructure state. It
 * follows the same input flow as the roof tool, with place or remove chosen from DeleteMode,
 * Standard, Brush or DragAndDrop draw modes, and commits on Place release or per cell while
 * painting, but it adds rotate, flip and visual-variation actions. A Structure component taken
 * from BuildManager's structurePrefab acts as the preview: it holds the current rotation and
 * variation, supplies the cursor offset and access points, and passes its values to every spawned
 * blueprint. In place mode, Brush and DragAndDrop are allowed only when the selected asset can be
 * built with drag; remove mode always allows them. Invoke must run before Reset, because only
 * Invoke assigns the preview component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.InputSystem;

public class BuildStructureState : StateMachineState<PlayerManagerState, PlayerManager>
{
    enum BuildMode
    {
        Place = 0,
        Remove = 1,
    }
    enum DrawMode
    {
        Standard = 0,
        Brush = 1,
        DragAndDrop = 2,
    }

    #region Variables
    /// <summary>
    /// Assigned only in Invoke and set back to rotation 0 in Stop; every rotate, flip, variation
    /// and placement call reads it.
    /// </summary>
    private Structure buildObjectPrefab;
    /// <summary>
    /// The build selection cast to StructureAsset; the explicit cast throws if the selection is
    /// another asset type.
    /// </summary>
    private StructureAsset structureScript;

    /// <summary>
    /// Both tiles come from separate GetInstanceOfTile calls. Rotation and variation changes are
    /// later written to the cursor's tile and its failed tile one at a time.
    /// </summary>
    private Tile structureTile;
    private Tile structureFailedTile;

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

    /// <summary>
    /// Copied from the asset's canBeBuildWithDrag. When it is false, Brush, DragAndDrop, stroke
    /// start and brush resizing are refused in place mode but still allowed in remove mode.
    /// </summary>
    private bool canHaveBonuseModes;

    private DrawMode drawMode;
    private BuildMode buildMode;
    /// <summary>
    /// Set while a brush stroke is active; it forces the Brush branch in Run and suppresses both
    /// drag-and-drop and a second stroke start.
    /// </summary>
    private bool paintWasTriggered = false;
    private Cursor cursorScript { get => PlayerManager.instance.cursorScript; }
    #endregion

    #region Setup

    public BuildStructureState(MainInputActions playerInput)
    {
        stateName = PlayerManagerState.BuildStructure;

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
    /// Re-applies the selection while the state stays active. It drops any stroke listener, reloads
    /// the asset, tiles and UI indicators, and forces Place and Standard. The cursor setup runs
    /// after the switch calls so that it overrides whatever they applied, and then the cursor is
    /// refreshed.
    /// </summary>
    public override void Reset()
    {
        cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);

        structureScript = (StructureAsset)PlayerManager.instance.GetBuildSelection();
        buildObjectPrefab.SetStructureAssetForPreview(structureScript);
        // Computed from the preview's current rotation, which Reset does not clear, so a rotation
        // chosen earlier carries over to the new selection.
        Vector3Int translationVector = structureScript.TranslateOffset(buildObjectPrefab.GetRotation());

        structureTile = structureScript.GetInstanceOfTile();
        structureFailedTile = structureScript.GetInstanceOfTile();

        StructureAsset buildableObject = (StructureAsset)PlayerManager.instance.GetBuildSelection();
        if (buildableObject.canBeBuildWithDrag == true)
        {
            canHaveBonuseModes = true;
        }
        else
        {
            canHaveBonuseModes = false;
        }

        if (buildableObject.isRotatable == true)
        {
            UIManager.instance.ToggleRotationIndicator(true);
        }
        else
        {
            UIManager.instance.ToggleRotationIndicator(false);
        }

        UIManager.instance.ToggleVisualVariationIndicator(buildableObject.HasVariations());
        UIManager.instance.ToggleDeleteIndicator(true);

        buildingActionMap.Enable();
        // Enabling the map also enables ChangeBrushSize; SwitchDrawMode enables it again only on
        // entering Brush.
        changeBrushSizeAction.Disable();

        SwitchBuildMode(BuildMode.Place);
        SwitchDrawMode(DrawMode.Standard);

        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        cursorScript.UpdateCursorTile(structureTile, structureFailedTile, PlayerManager.instance.GetBuildSelection(), structureScript.showAccessPointsInPreview);
        cursorScript.UpdateOffestAndAccessPoints(translationVector, buildObjectPrefab.GetRelativeAccessPoints());
        cursorScript.RefreshCursor();
    }

    /// <summary>
    /// Sets up the preview component, tiles, cursor offset and UI indicators on entry, then
    /// subscribes the cancel, rotate, flip and variation handlers that UnsubscribeActions later
    /// removes.
    /// </summary>
    public override void Invoke()
    {
        // The component is read from BuildManager's structurePrefab object itself and not from a
        // spawned copy, so rotation and variation persist on that object between entries.
        buildObjectPrefab = BuildManager.instance.structurePrefab.GetComponent<Structure>();
        structureScript = (StructureAsset)PlayerManager.instance.GetBuildSelection();
        buildObjectPrefab.SetStructureAssetForPreview(structureScript);
        Vector3Int translationVector = structureScript.TranslateOffset(buildObjectPrefab.GetRotation());

        structureTile = structureScript.GetInstanceOfTile();
        structureFailedTile = structureScript.GetInstanceOfTile();

        StructureAsset buildableObject = (StructureAsset)PlayerManager.instance.GetBuildSelection();
        canHaveBonuseModes = buildableObject.canBeBuildWithDrag;

        cursorScript.SetCursorMode(CursorModes.DrawSingleObject);
        cursorScript.UpdateCursorTile(structureTile, structureFailedTile, PlayerManager.instance.GetBuildSelection(), structureScript.showAccessPointsInPreview);
        cursorScript.UpdateOffestAndAccessPoints(translationVector, buildObjectPrefab.GetRelativeAccessPoints());

        UIManager.instance.CloseUIContextMenu(true);

        buildingActionMap.Enable();
        changeBrushSizeAction.Disable();

        // Set directly instead of through the switch methods, so the cursor setup above stays in
        // place.
        drawMode = DrawMode.Standard;
        buildMode = BuildMode.Place;

        if (buildableObject.isRotatable == true)
        {
            UIManager.instance.ToggleRotationIndicator(true);
        }
        else
        {
            UIManager.instance.ToggleRotationIndicator(false);
        }

        UIManager.instance.ToggleVisualVariationIndicator(buildableObject.HasVariations());
        UIManager.instance.ToggleDeleteIndicator(true);

        paintAction.canceled += OnPaintActionCanceled;
        dragAndDropModeAction.canceled += OnPaintActionCanceled;
        rotateLeftAction.performed += OnRotateLeftActionPerformed;
        rotateRightAction.performed += OnRotateRightActionPerformed;
        flipAction.performed += OnFlipActionPerformed;
        changeVisualAction.performed += OnChangeVisualActionPerformed;
    }

    #endregion

    #region Loop

    /// <summary>
    /// Same order as the roof tool, but each draw mode is granted only in remove mode or for
    /// drag-buildable assets. Example: with canBeBuildWithDrag false, in place mode with BrushMode
    /// held, both branches are skipped and the cursor falls back to Standard; holding DeleteMode in
    /// the same frame switches to Remove first, so Brush is granted.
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
            if (buildMode == BuildMode.Remove || canHaveBonuseModes)
            {
                SwitchDrawMode(DrawMode.Brush);
                // The early return stops the Standard fallback at the end from overriding the
                // chosen mode.
                return;
            }

        }
        // check drag and drop mode
        if (dragAndDropModeAction.phase == InputActionPhase.Performed && !paintWasTriggered)
        {
            if (buildMode == BuildMode.Remove || canHaveBonuseModes)
            {
                SwitchDrawMode(DrawMode.DragAndDrop);
                return;
            }
        }

        // Reached when no mode was requested or when the asset refuses them in place mode.
        SwitchDrawMode(DrawMode.Standard);
    }

    /// <summary>
    /// Besides clearing the cursor like the roof tool, this puts the preview back to rotation 0 and
    /// hides the three indicators; UIManager is null-checked and the cursor only through its null
    /// test.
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
    /// Disables the whole Building map and removes every handler that Invoke added.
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
    /// Acts only on a change. Entering Place restores the structure tile and recomputes the offset
    /// and access points for the preview's current rotation; entering Remove shows the erase tile.
    /// </summary>
    private void SwitchBuildMode(BuildMode newMode)
    {
        if (buildMode == newMode) return;

        if (newMode == BuildMode.Place)
        {
            cursorScript.UpdateCursorTile(structureTile, structureFailedTile, PlayerManager.instance.GetBuildSelection(), structureScript.showAccessPointsInPreview);
            Vector3Int translationVector = structureScript.TranslateOffset(buildObjectPrefab.GetRotation());
            cursorScript.UpdateOffestAndAccessPoints(translationVector, buildObjectPrefab.GetRelativeAccessPoints());
        }

        if (newMode == BuildMode.Remove)
        {
            cursorScript.SetCursorEraseTile();
        }

        buildMode = newMode;
    }

    /// <summary>
    /// Leaving Brush disables brush resizing and entering Brush enables it; each draw mode maps to
    /// one cursor mode.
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
    /// Run calls this every frame while Paint and Place are held and no stroke is active, so in
    /// place mode with a non-drag asset it does nothing on each of those frames.
    /// </summary>
    public void OnPaintActionPerformed()
    {
        if (buildMode == BuildMode.Remove || canHaveBonuseModes == true)
        {
            paintWasTriggered = true;

            cursorScript.cursorEnteredPosition.AddListener(OnCursorPositionEnteredAction);

            SwitchDrawMode(DrawMode.Brush);
            OnPlaceActionPerformed();
        }
    }

    public void OnPaintActionCanceled(InputAction.CallbackContext context)
    {
        if (paintWasTriggered == true)
        {
            paintWasTriggered = false;
            cursorScript.cursorEnteredPosition.RemoveListener(OnCursorPositionEnteredAction);
        }
    }

    /// <summary>
    /// Called for each cell the cursor enters during a stroke. Blueprints get the preview's
    /// rotation and variation ID so that they match what the cursor shows; removal is tagged as
    /// Structure. There is no pointer-over-UI check here.
    /// </summary>
    public void OnCursorPositionEnteredAction()
    {
        //Place Blueprint
        if (buildMode == BuildMode.Place)
        {
            if (cursorScript.GetCursorPosList().Count > 0)
            {
                IBuildableObjectAsset buildableObject = PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset;
                bool hasSpawnedSome = BlueprintManager.instance.TrySpawnBlueprints(PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset, cursorScript.GetCursorPosList(), buildObjectPrefab.GetRotation(), buildObjectPrefab.GetVisualVariationID());
                BlueprintManager.instance.HandleBlueprintPlaceEffect(hasSpawnedSome, buildableObject.GetResourceCost(), buildableObject);
            }
        }
        //Remove Blueprint
        if (buildMode == BuildMode.Remove)
        {
            BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Structure, 0, false);
        }
    }

    /// <summary>
    /// Skipped while the pointer is over UI. Placing needs at least one cell and uses the preview's
    /// rotation and variation; removal is passed the list as it is.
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
                    bool hasSpawnedSome = BlueprintManager.instance.TrySpawnBlueprints(PlayerManager.instance.GetBuildSelection() as IBuildableObjectAsset, cursorScript.GetCursorPosList(), buildObjectPrefab.GetRotation(), buildObjectPrefab.GetVisualVariationID());
                    BlueprintManager.instance.HandleBlueprintPlaceEffect(hasSpawnedSome, buildableObject.GetResourceCost(), buildableObject);
                }
            }
            //Remove Blueprint
            else if (buildMode == BuildMode.Remove)
            {
                BlueprintManager.instance.TryRemoveBlueprints(cursorScript.GetCursorPosList(), BuildMenuAssetType.Structure, 0, false);
            }
        }
    }

    /// <summary>
    /// Gated the same way as the bonus draw modes; the scroll sign then grows or shrinks the brush,
    /// and zero does nothing.
    /// </summary>
    public void OnChangeBrushSizeActionPerformed()
    {
        if (buildMode == BuildMode.Remove || canHaveBonuseModes == true)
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
    }

    /// <summary>
    /// Ignored in remove mode or when the preview cannot rotate. The cursor's tile and failed tile
    /// are cast to CursorTile, so both must be CursorTile instances. After rotating, both tiles get
    /// the new rotation, and the offset and access points are recomputed, because TranslateOffset
    /// depends on the rotation.
    /// </summary>
    private void RotateAsset(bool right)
    {
        if (buildMode == BuildMode.Remove) return;
        if (!buildObjectPrefab.IsRotatable()) return;

        CursorTile cursorTile = (CursorTile)cursorScript.GetCursorTile();

        //Rotate
        if (right)
        {
            buildObjectPrefab.RotateRight();
        }
        else
        {
            buildObjectPrefab.RotateLeft();
        }
        cursorTile.rotation = buildObjectPrefab.GetRotation();

        // translate the cursor
        Vector3Int translationVector = structureScript.TranslateOffset(buildObjectPrefab.GetRotation());
        ((CursorTile)cursorScript.GetCursorFailedTile()).rotation = buildObjectPrefab.GetRotation();

        cursorScript.UpdateOffestAndAccessPoints(translationVector, buildObjectPrefab.GetRelativeAccessPoints());
    }

    /// <summary>
    /// Checks only IsRotatable and not the build mode. It flips the preview and then updates both
    /// tiles' rotation, the offset and the access points, as RotateAsset does.
    /// </summary>
    public void OnFlipActionPerformed(InputAction.CallbackContext context)
    {
        if (!buildObjectPrefab.IsRotatable()) return;

        CursorTile cursorTile = (CursorTile)cursorScript.GetCursorTile();

        //Rotate
        buildObjectPrefab.Flip();
        cursorTile.rotation = buildObjectPrefab.GetRotation();

        // translate the cursor
        Vector3Int translationVector = structureScript.TranslateOffset(buildObjectPrefab.GetRotation());
        ((CursorTile)cursorScript.GetCursorFailedTile()).rotation = buildObjectPrefab.GetRotation();

        cursorScript.UpdateOffestAndAccessPoints(translationVector, buildObjectPrefab.GetRelativeAccessPoints());
    }

    /// <summary>
    /// Ignored in remove mode or when the preview has no variations. It advances the preview to its
    /// next variation and copies the ID to both cursor tiles; the offset is not recomputed, since
    /// here only rotation feeds TranslateOffset.
    /// </summary>
    private void OnChangeVisualActionPerformed(InputAction.CallbackContext context)
    {
        if (buildMode == BuildMode.Remove) return;
        if (!buildObjectPrefab.HasVariations()) return;

        CursorTile cursorTile = (CursorTile)cursorScript.GetCursorTile();
        CursorTile cursorFailedTile = (CursorTile)cursorScript.GetCursorFailedTile();

        buildObjectPrefab.ChangeToNextVariation();

        cursorTile.visualVariation = buildObjectPrefab.GetVisualVariationID();
        cursorFailedTile.visualVariation = buildObjectPrefab.GetVisualVariationID();
    }

    /// <summary>
    /// Thin wrappers that map the two rotate actions onto RotateAsset with the direction flag.
    /// </summary>
    public void OnRotateLeftActionPerformed(InputAction.CallbackContext context)
    {
        RotateAsset(false);
    }

    public void OnRotateRightActionPerformed(InputAction.CallbackContext context)
    {
        RotateAsset(true);
    }
    #endregion
}
