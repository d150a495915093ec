/*
 * Turns the mouse position into a grid cell each frame and draws a build preview there, on a stack
 * of cursor tilemaps with one layer per buildable type plus a default layer. UpdateCursorTile or
 * UpdateCursorTileWithOffset chooses the preview tiles. SetCursorMode chooses how cells are
 * gathered: a single cell, a rectangle outline or fill, a centered square, or a search bounded by
 * walls. Outside Idle, Update rebuilds cursorPosList from that mode each frame. Other code reads
 * the cells through GetCursorPosList and listens to cursorLeftPosition and cursorEnteredPosition
 * when the cell changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using TMPro;

public class Cursor : MonoBehaviour
{
    /// <summary>
    /// Cloned in Awake once for each entry of templateBuildOrder and once more for the default
    /// layer, and each clone is placed under this prefab's parent.
    /// </summary>
    [SerializeField] Tilemap cursorTilemapPrefab;

    /// <summary>
    /// Keyed by the layer named in TileWithOffset.buildableObjectTypeLayer. DrawCursorTile indexes
    /// it directly, so a non-default tile whose layer has no entry here throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<BuildableObjectType, Tilemap> cursorTilemapByBuildObject;

    /// <summary>
    /// Receives the tiles flagged isDefault. It is created last in Awake with the final counter
    /// value, so it sorts above every per-type layer.
    /// </summary>
    Tilemap defaultTilemap;

    /// <summary>
    /// Holds the access-point markers. These are drawn at the cursor cell plus each point's
    /// relative position, without posOffset.
    /// </summary>
    [SerializeField] Tilemap accessPointTilemap;



    /// <summary>
    /// In Idle, Update only tracks the cell and fires the events; it does not rebuild cursorPosList
    /// or redraw the preview.
    /// </summary>
    CursorModes cursorMode = CursorModes.Idle;
    /// <summary>
    /// Until this runs, select input does not change the mouse texture, and Update cannot read the
    /// mouse, so cursorPosW keeps its last value. OnDestroy removes the two handlers added here.
    /// </summary>
    public void InjectDependencies(PlayerManager playerManager, MainInputActions inputActions)
    {
        this.playerManager = playerManager;
        this.mainInputAction = inputActions;
        mousePositionAction = inputActions.Global.MousePosition;
        selectAction = mainInputAction.Global.Select;
        selectAction.started += OnSelectActionStarted;
        selectAction.canceled += OnSelectActionCanceled;

    }

    /// <summary>
    /// Half-width of the centered square modes, kept within 0..4 by the three setters. For example,
    /// a size of 2 gives a 5 by 5 square.
    /// </summary>
    int centeredRectangleSize = 0;

    /// <summary>
    /// Replaced with a new list instead of being cleared, so a list already handed out by
    /// GetCursorPosList keeps its old cells.
    /// </summary>
    List<Vector3Int> cursorPosList;

    [SerializeField] Texture2D mouseCursorOff;

    [SerializeField] Texture2D mouseCursorOn;

    [SerializeField] Texture2D mouseCursorOpen;

    [SerializeField] Texture2D mouseCursorClosed;

    /// <summary>
    /// Preview used by SetCursorEraseTile. It has no failed variant and no build menu asset, so it
    /// shows the same on every cell.
    /// </summary>
    [SerializeField] CursorTile cursorEraseTile;
    /// <summary>
    /// Used for Neutral and any unlisted direction. The four directional tiles and their Secondary
    /// variants are chosen by GetCursorTileForDirection.
    /// </summary>
    [SerializeField] CursorTile cursorAccessPointTile;
    [SerializeField] CursorTile cursorAccessPointTileRight;
    [SerializeField] CursorTile cursorAccessPointTileLeft;
    [SerializeField] CursorTile cursorAccessPointTileUp;
    [SerializeField] CursorTile cursorAccessPointTileDown;
    [SerializeField] CursorTile cursorAccessPointTileRightSecondary;
    [SerializeField] CursorTile cursorAccessPointTileLeftSecondary;
    [SerializeField] CursorTile cursorAccessPointTileUpSecondary;
    [SerializeField] CursorTile cursorAccessPointTileDownSecondary;

    /// <summary>
    /// Set by UpdateOffestAndAccessPoints and reset to null by UpdateCursorTileWithOffset. The
    /// drawing loops read its Length whenever showAccessPoints is true.
    /// </summary>
    AccessPointPosition[] accessPoints;
    bool showAccessPoints;

    Vector3Int cursorPos = new Vector3Int(0, 0, 0);

    /// <summary>
    /// Holds screen pixels right after the input read and world units after conversion. If the
    /// mouse last lay outside the viewport, GetCursorPosW returns screen coordinates.
    /// </summary>
    Vector2 cursorPosW = new Vector2(0, 0);

    /// <summary>
    /// Update assigns cursorPos here on each cell change. Resetting it to zero makes the next
    /// Update treat the current cell as new and fire both events, unless the cursor sits at the
    /// origin.
    /// </summary>
    Vector3Int lastPos = new Vector3Int(0, 0, 0);

    //initial Pos of building for drawing rectangles
    Vector3Int initPos = new Vector3Int(0, 0, 0);

    //Offset between centered cursor and pivot of current building, added to cursor and cursorpos list
    Vector3Int posOffset = new Vector3Int(0,0,0);

    /// <summary>
    /// While true, Update returns at once, leaving the cell, the list and the preview as they were.
    /// </summary>
    bool isFrozen = false;

    /// <summary>
    /// When set, DrawCursorTile asks it for each cell whether the blueprint fits, and draws the
    /// failed tiles where it does not. When null, every cell gets the normal tiles.
    /// </summary>
    IBuildMenuAsset buildMenuAsset;
    List<TileWithOffset> cursorTile;
    List<TileWithOffset> cursorTileFailed;

    /// <summary>
    /// The zone lit in IdleHighlightRoom mode. At most one zone is on, because the old one is
    /// switched off before it is replaced or cleared.
    /// </summary>
    public Zone highlightedZone;

    /// <summary>
    /// Both events are created anew in Awake, which replaces any listeners assigned before it. Left
    /// fires before lastPos and the zone highlight are updated, and entered fires after.
    /// </summary>
    public UnityEvent cursorLeftPosition;
    public UnityEvent cursorEnteredPosition;

    PlayerManager playerManager;
    MainInputActions mainInputAction;
    InputAction selectAction;
    InputAction mousePositionAction;

    /// <summary>
    /// Set when a mode other than DrawSingleObject begins while the pointer is over UI. While it is
    /// set, UpdateCursorPosList draws nothing, and only the next mode change clears it.
    /// </summary>
    bool startedAboveUI;

    Camera mainCamera;

    /// <summary>
    /// Starts with the off texture and empty state, then builds the per-type preview layers
    /// followed by the default layer.
    /// </summary>
    private void Awake()
    {
        SetCursorTexture(mouseCursorOff);
        cursorPosList = new List<Vector3Int>();
        showAccessPoints = false;
        accessPoints = null;
        cursorLeftPosition = new UnityEvent();
        cursorEnteredPosition = new UnityEvent();
        mainCamera = Camera.main;

        cursorTilemapByBuildObject = new Dictionary<BuildableObjectType, Tilemap>();
        int i = 0;
        foreach (BuildableObjectType type in BuildableTemplateAsset.templateBuildOrder)
        {
             Tilemap tile = Instantiate(cursorTilemapPrefab, cursorTilemapPrefab.transform.parent);
            var comp = tile.GetComponent<TilemapRenderer>();
            // The counter raises each clone's sorting order by its place in templateBuildOrder.
            // With three types the clones get +0, +1 and +2, and the default layer gets +3.
            comp.sortingOrder += i;
            tile.gameObject.SetActive(true);
            tile.name = "Cursor Tilemap " + type.ToString();
            cursorTilemapByBuildObject.Add(type,tile);
            i ++;
        }
        defaultTilemap = Instantiate(cursorTilemapPrefab, cursorTilemapPrefab.transform.parent);
        var defaultComp = defaultTilemap.GetComponent<TilemapRenderer>();
        defaultComp.sortingOrder += i;
        defaultTilemap.gameObject.SetActive(true);

        defaultTilemap.name = "Cursor Tilemap Default";
    }

    /// <summary>
    /// One preview tile placed at an offset from the cursor cell. isDefault sends it to
    /// defaultTilemap, and otherwise buildableObjectTypeLayer picks the layer. ignoreErrorColor
    /// keeps the red tint off it when it is in the failed list.
    /// </summary>
    public class TileWithOffset
    {
        public Tile tile;
        public bool isDefault;
        public bool ignoreErrorColor;
        public BuildableObjectType buildableObjectTypeLayer;
        public Vector3Int offset;
    }
    public void Start()
    {
    }

    //ACCESS POINTS
    public void UpdateOffestAndAccessPoints(Vector3Int offset, AccessPointPosition[] accessPoints)
    {
        // Clears both kinds of layer, stores the new offset and points, and redraws a single
        // preview at the cursor cell shifted by the offset.
        ClearAllCursorTiles();
        accessPointTilemap.ClearAllTiles();
        this.accessPoints = accessPoints;
        // Set offset
        posOffset = offset;
        // Recalculate cursorPosList
        cursorPosList = new List<Vector3Int>();
        // Resets the list to the cursor cell alone, without the offset, matching what
        // DrawSingleObject mode produces.
        cursorPosList.Add(cursorPos);
        DrawCursorTile(cursorPos, posOffset);

        if (showAccessPoints)
        {
            for (int i = 0; i < accessPoints.Length; i++)
            {
                // Access points ignore posOffset. For example, relativePosition (1,0) with the
                // cursor at (5,5) marks (6,5).
                Vector3Int accessPointPos = new Vector3Int(cursorPos.x + accessPoints[i].relativePosition.x, cursorPos.y + accessPoints[i].relativePosition.y, 0);
                accessPointTilemap.SetTile(accessPointPos, GetCursorTileForDirection(accessPoints[i].direction, accessPoints[i].isSecondary));
            }
        }
    }
    /// <summary>
    /// Secondary points take the Secondary variant of each rotation. Neutral and any other
    /// direction fall back to the plain access-point tile in both branches.
    /// </summary>
    CursorTile GetCursorTileForDirection(Utils.FacingDirection direction, bool isSecondary)
    {
        if (isSecondary) {
            switch (direction)
            {
                case Utils.FacingDirection.Neutral:
                    return cursorAccessPointTile;
                case Utils.FacingDirection.R0_Down:
                    return cursorAccessPointTileDownSecondary;
                case Utils.FacingDirection.R90_Right:
                    return cursorAccessPointTileRightSecondary;
                case Utils.FacingDirection.R270_Left:
                    return cursorAccessPointTileLeftSecondary;
                case Utils.FacingDirection.R180_Up:
                    return cursorAccessPointTileUpSecondary;
                default:
                    return cursorAccessPointTile;
            }
        }
        else
        {
            switch (direction)
            {
                case Utils.FacingDirection.Neutral:
                    return cursorAccessPointTile;
                case Utils.FacingDirection.R0_Down:
                    return cursorAccessPointTileDown;
                case Utils.FacingDirection.R90_Right:
                    return cursorAccessPointTileRight;
                case Utils.FacingDirection.R270_Left:
                    return cursorAccessPointTileLeft;
                case Utils.FacingDirection.R180_Up:
                    return cursorAccessPointTileUp;
                default:
                    return cursorAccessPointTile;
            }
        }
    }

    public void Update()
    {
        if (isFrozen)
        {
            return;
        }
        // No cell tracking, events or preview updates happen while the loading manager reports
        // loading.
        if (LoadingManager.instance.IsLoading())
        {
            return;
        }

        // Get cursor pos
        if (mousePositionAction != null)
        {
            cursorPosW = mousePositionAction.ReadValue<Vector2>();
        }

        // Fix top-right bug
        Vector3 viewportPos = mainCamera.ScreenToViewportPoint(cursorPosW);
        // Only positions inside the camera viewport, 0 to 1 on both axes, are converted. Outside
        // it, the frame keeps the previous cell and does not rebuild the preview.
        if (
            viewportPos.x >= 0 && viewportPos.x <= 1 &&
            viewportPos.y >= 0 && viewportPos.y <= 1
           )
        {
            cursorPosW = (Vector2) mainCamera.ScreenToWorldPoint(cursorPosW);
            cursorPos = WorldManager.instance.WorldToCell(cursorPosW);

            //change tiles
            if (cursorPos != lastPos)
            {
                cursorLeftPosition.Invoke();

                lastPos = cursorPos;
                // The zone highlight is handled only in IdleHighlightRoom. A queued or open UI
                // dialogue switches off any lit zone instead.
                if (cursorMode == CursorModes.IdleHighlightRoom)
                {
                    if (UIManager.instance.HasUIDialogueQueuedOrOpened())
                    {
                        if (highlightedZone != null)
                        {
                            highlightedZone.ToggleCursorOn(false);
                            highlightedZone = null;
                        }
                    }
                    else
                    {
                        Vector2Int worldSize = WorldManager.instance.GetWorldSize();
                        // Excludes the outer ring of cells: on a map 10 wide, only columns 1 to 8
                        // can highlight a zone. This also keeps the mapData lookups inside the
                        // array.
                        if (cursorPos.x > 0 && cursorPos.y > 0 && cursorPos.x < worldSize.x - 1 && cursorPos.y < worldSize.y - 1)
                        {
                            if (WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone != null)
                            {
                                if (highlightedZone != null)
                                {
                                    // Switches from the old zone to the new one only when they
                                    // differ, so moving within one zone does not toggle it.
                                    if (highlightedZone != WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone)
                                    {
                                        highlightedZone.ToggleCursorOn(false);
                                        highlightedZone = WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone;
                                        highlightedZone.ToggleCursorOn();
                                    }
                                }
                                else
                                {
                                    highlightedZone = WorldManager.instance.mapData[cursorPos.x, cursorPos.y].zone;
                                    highlightedZone.ToggleCursorOn();
                                }
                            }
                            else
                            {
                                if (highlightedZone != null)
                                {
                                    highlightedZone.ToggleCursorOn(false);
                                    highlightedZone = null;
                                }
                            }
                        }
                        else
                        {
                            if (highlightedZone != null)
                            {
                                highlightedZone.ToggleCursorOn(false);
                                highlightedZone = null;
                            }
                        }
                    }

                }
                cursorEnteredPosition.Invoke();
            }

            //modes that rely on the cursorPosList
            if (cursorMode != CursorModes.Idle
                )
            {
                // Runs every frame in non-Idle modes, not only on a cell change, so drag
                // rectangles and placement checks stay current while the mouse is still.
                UpdateCursorPosList();

            }
        }
    }
    /// <summary>
    /// Clears every per-type layer and the default layer. The access-point layer is cleared
    /// separately by callers that need it.
    /// </summary>
    private void ClearAllCursorTiles()
    {
        foreach (KeyValuePair<BuildableObjectType, Tilemap> co in cursorTilemapByBuildObject)
        {
            co.Value.ClearAllTiles();
        }
        defaultTilemap.ClearAllTiles();
    }
    /// <summary>
    /// Always wipes the preview first. When the pointer is over UI or the mode began above UI,
    /// nothing is redrawn and cursorPosList keeps its previous cells.
    /// </summary>
    private void UpdateCursorPosList()
    {
        //clear cursor tilemap
        ClearAllCursorTiles();
        if (showAccessPoints)
        {
            accessPointTilemap.ClearAllTiles();
        }

        //update list
        if (!EventSystem.current.IsPointerOverGameObject() &&
            !startedAboveUI)
        {
            cursorPosList = new List<Vector3Int>();
            switch (cursorMode)
            {
                case CursorModes.IdleHighlightRoom:
                    cursorPosList.Add(cursorPos);
                    break;
                case CursorModes.DrawSingleObject:
                    cursorPosList.Add(cursorPos);
                    break;
                case CursorModes.DrawRectangle:
                    // Drag rectangles span from initPos, fixed when the mode was entered, to the
                    // current cell.
                    DrawRectangle(GetRectangleStart(), GetRectangleEnd());
                    break;
                case CursorModes.DrawRectangleCentered:
                    // Centered squares are built from cursorPos plus and minus the size. For
                    // example, cursor (10,10) with size 1 gives corners (9,9) and (11,11).
                    DrawRectangle(cursorPos - new Vector3Int(centeredRectangleSize, centeredRectangleSize, 0),
                        cursorPos + new Vector3Int(centeredRectangleSize, centeredRectangleSize, 0));
                    break;
                case CursorModes.DrawFilledRectangle:
                    DrawFilledRectangle(GetRectangleStart(), GetRectangleEnd());
                    break;
                case CursorModes.DrawFilledRectangleCentered:
                    DrawFilledRectangle(cursorPos - new Vector3Int(centeredRectangleSize, centeredRectangleSize, 0),
                        cursorPos + new Vector3Int(centeredRectangleSize, centeredRectangleSize, 0));
                    break;
                case CursorModes.DrawCursorFromBuilding:
                    // Wall drag fills the area enclosed by walls around the cursor, or nothing if
                    // the search fails.
                    DrawCursorFromDFSSearch();
                    break;
            }

            //update cursor tilemap based on cursorPos list
            //DrawSingleObject is used when there is only 1 cursor position in the cursorPosList
            if (cursorMode == CursorModes.DrawSingleObject)
            {
                // Only single-object mode applies posOffset and access points. Index 0 exists
                // because this mode added cursorPos just above. The other modes draw each cell
                // unshifted.
                DrawCursorTile(cursorPosList[0], posOffset);

                if (showAccessPoints)
                {
                    for (int i = 0; i < accessPoints.Length; i++)
                    {
                        Vector3Int accessPointPos = new Vector3Int(cursorPos.x + accessPoints[i].relativePosition.x, cursorPos.y + accessPoints[i].relativePosition.y, 0);
                        accessPointTilemap.SetTile(accessPointPos, GetCursorTileForDirection(accessPoints[i].direction, accessPoints[i].isSecondary));
                    }
                }
            }
            else
            {
                for (int i = 0; i < cursorPosList.Count; i ++)
                {
                    DrawCursorTile(cursorPosList[i], Vector3Int.zero);
                }
            }

        }
    }

    /// <summary>
    /// Writes every entry of the chosen list at position + offset + tile offset. For example,
    /// entries at (0,0) and (1,0) drawn at cell (4,4) with offset (0,1) cover (4,5) and (5,5). The
    /// placement check uses position alone, without the offset.
    /// </summary>
    void DrawCursorTile(Vector3Int position, Vector3Int offset)
    {
        if (buildMenuAsset != null)
        {
            if (buildMenuAsset.CanPlaceBlueprint(position))
            {
                foreach (TileWithOffset cursor in cursorTile)
                {
                    if (cursor.isDefault)
                    {
                        defaultTilemap.SetTile(position + offset + cursor.offset, cursor.tile);
                    }
                    else
                    {
                        cursorTilemapByBuildObject[cursor.buildableObjectTypeLayer].SetTile(position + offset + cursor.offset, cursor.tile);
                    }
                    
                }
            }
            else
            {
                foreach (TileWithOffset cursor in cursorTileFailed)
                {
                    if (cursor.isDefault)
                    {
                        defaultTilemap.SetTile(position + offset + cursor.offset, cursor.tile);
                    }
                    else
                    {
                        cursorTilemapByBuildObject[cursor.buildableObjectTypeLayer].SetTile(position + offset + cursor.offset, cursor.tile);
                    }
                }
            }
        }
        else
        {
            foreach (TileWithOffset cursor in cursorTile)
            {
                if (cursor.isDefault)
                {
                    defaultTilemap.SetTile(position + offset + cursor.offset, cursor.tile);
                }
                else
                {
                    cursorTilemapByBuildObject[cursor.buildableObjectTypeLayer].SetTile(position + offset + cursor.offset, cursor.tile);
                }
            }
        }
    }

    public void OnSelectActionStarted(InputAction.CallbackContext context)
    {

        // Pressing select swaps the mouse texture, and release or cancel restores the off texture.
        SetCursorTexture(mouseCursorOn);
    }
    public void OnSelectActionCanceled(InputAction.CallbackContext context)
    {
        SetCursorTexture(mouseCursorOff);
    }

    /// <summary>
    /// Returns the first normal entry. UpdateCursorTile fills that list only when it is given a
    /// non-null tile.
    /// </summary>
    public Tile GetCursorTile()
    {
        return cursorTile[0].tile;
    }

    public Tile GetCursorFailedTile()
    {
        return cursorTileFailed[0].tile;
    }

    void SetCursorTexture(Texture2D tex)
    {
        // The hotspot sits 3 pixels in from the texture's top-left corner on each axis.
        UnityEngine.Cursor.SetCursor(tex, new Vector2(3, 3), UnityEngine.CursorMode.Auto);
    }

    public void ToggleFreeze(bool val)
    {
        isFrozen = val;
    }
    /// <summary>
    /// Only clears the preview layers. In non-Idle modes the next Update redraws it.
    /// </summary>
    public void RefreshCursor()
    {
        ClearAllCursorTiles();
    }
    public Vector3Int GetCursorPos()
    {
        return cursorPos;
    }
    public Vector3 GetCursorPosW()
    {
        return cursorPosW;
    }
    /// <summary>
    /// Returns the live list, which stays as it is until the next rebuild swaps in a new one.
    /// </summary>
    public List<Vector3Int> GetCursorPosList()
    {
        return cursorPosList;
    }

    public void SetCursorEraseTile()
    {
        UpdateCursorTile(cursorEraseTile, null);
    }

    /// <summary>
    /// Wraps each non-null tile as a single default-layer entry at zero offset, then hands off to
    /// UpdateCursorTileWithOffset.
    /// </summary>
    public void UpdateCursorTile(Tile cursorTile = null, Tile cursorTileFailed = null, IBuildMenuAsset buildMenuAsset = null, bool hasAccessPoints = false)
    {
        List<TileWithOffset> cursorTiles = new List<TileWithOffset>();
        if (cursorTile != null)
        {
            cursorTiles.Add(new TileWithOffset { tile = cursorTile, offset = Vector3Int.zero, isDefault = true});
        }

        List<TileWithOffset> cursorTilesFailed = new List<TileWithOffset>();
        if (cursorTileFailed != null)
        {
            cursorTilesFailed.Add(new TileWithOffset { tile = cursorTileFailed, offset = Vector3Int.zero, isDefault = true});
        }

        UpdateCursorTileWithOffset(cursorTiles, cursorTilesFailed, buildMenuAsset, hasAccessPoints);


    }

    /// <summary>
    /// Replaces the preview lists and resets offset, cells, access points and lastPos, so the next
    /// Update treats the cell as new.
    /// </summary>
    public void UpdateCursorTileWithOffset(List<TileWithOffset> cursorTile, List<TileWithOffset> cursorTileFailed, IBuildMenuAsset buildMenuAsset = null, bool hasAccessPoints = false)
    {
        this.buildMenuAsset = buildMenuAsset;

        this.cursorTile = cursorTile;
        this.cursorTileFailed = cursorTileFailed;

        foreach (TileWithOffset cursor in cursorTileFailed)
        {
            if (!cursor.ignoreErrorColor)
            {
                // Sets the color on the Tile objects passed in, so the red tint stays on those
                // objects wherever else they are drawn.
                cursor.tile.color = new Color32(255, 0, 0, 255);
            }
        }
        lastPos = Vector3Int.zero;
        posOffset = Vector3Int.zero;

        // These checks let the method run before Awake has built the layers, or without an
        // access-point tilemap assigned.
        if (cursorTilemapByBuildObject != null)
            ClearAllCursorTiles();
        if (accessPointTilemap != null)
            accessPointTilemap.ClearAllTiles();
        cursorPosList = new List<Vector3Int>();
        accessPoints = null;
        showAccessPoints = hasAccessPoints;
    }

    public void SetCursorMode(CursorModes newMode)
    {
        // Setting the current mode again does nothing, which keeps the drag anchor and preview
        // intact.
        if (cursorMode != newMode)
        {
            //avoid drawing from ui
            startedAboveUI = false;

            //keep track of secondary cursor start
            if ((cursorMode != CursorModes.DrawFilledRectangle || newMode != CursorModes.DrawRectangle) &&
                (cursorMode != CursorModes.DrawRectangle || newMode != CursorModes.DrawFilledRectangle)
                )
            {
                // initPos is left alone when switching between DrawRectangle and
                // DrawFilledRectangle, so the drag anchor survives toggling fill. When leaving
                // single-object mode, the anchor includes posOffset, so the rectangle starts at
                // the shifted preview cell.
                if (cursorMode == CursorModes.DrawSingleObject)
                {
                    initPos = cursorPos + posOffset;
                  
                }
                else
                {
                    initPos = cursorPos;
                }
            }
           
            //cannot draw from ui
            if (EventSystem.current.IsPointerOverGameObject() &&
               newMode != CursorModes.DrawSingleObject)
            {
                // Drags that begin over UI are blocked until the next mode change. Single-object
                // mode is exempt because it is the mode used while hovering.
                startedAboveUI = true;
            }


            //clear tilemaps
            if (highlightedZone != null)
            {
                // Any lit zone is switched off on every mode change. Update relights a zone only
                // in IdleHighlightRoom, and only when the cell changes.
                highlightedZone.ToggleCursorOn(false);
                highlightedZone = null;
            }

            // The preview stays only when coming from single-object mode into a mode other than
            // centered rectangle, Idle or room highlight. This keeps the placed preview visible
            // while a drag begins.
            if (newMode == CursorModes.DrawRectangleCentered ||
               newMode == CursorModes.Idle ||
               newMode == CursorModes.IdleHighlightRoom ||
               cursorMode != CursorModes.DrawSingleObject)
            {
                ClearAllCursorTiles();
            }

            // The list is rebuilt at once so that the new mode's preview appears without waiting
            // for the next frame.
            cursorPosList = new List<Vector3Int>();
            cursorMode = newMode;
            UpdateCursorPosList();
        }
    }


    //for rectangles
    public void SetRectangleSize(int size)
    {
        // Sizes outside 0..4 are ignored. A change clears the preview and resets lastPos, so the
        // next Update fires the cell events and redraws.
        if (size >= 0 && size <= 4)
        {
            centeredRectangleSize = size;


            //reset last position
            lastPos = Vector3Int.zero;

            //clear tilemaps
            ClearAllCursorTiles();
            if (showAccessPoints)
            {
                accessPointTilemap.ClearAllTiles();
            }
            cursorPosList = new List<Vector3Int>();

        }
    }
    public void IncreaseRectangleSize()
    {
        // Grows the square one step, up to the same upper limit of 4 that SetRectangleSize uses.
        if (centeredRectangleSize < 4)
        {
            centeredRectangleSize += 1;

            //reset last position
            lastPos = Vector3Int.zero;

            //clear tilemaps
            ClearAllCursorTiles();
            if (showAccessPoints)
            {
                accessPointTilemap.ClearAllTiles();
            }
            cursorPosList = new List<Vector3Int>();
        }
    }

    public void DecreaseRectangleSize()
    {
        // Shrinks one step, down to 0, where the centered square is the single cursor cell.
        if (centeredRectangleSize > 0)
        {
            centeredRectangleSize -= 1;

            //reset last position
            lastPos = Vector3Int.zero;

            //clear tilemaps
            ClearAllCursorTiles();
            if (showAccessPoints)
            {
                accessPointTilemap.ClearAllTiles();
            }
            cursorPosList = new List<Vector3Int>();
        }
    }
    public bool HasCursorPositionChanged()
    {
        // Update sets lastPos right after firing cursorLeftPosition, so this is true inside that
        // event's listeners and after a reset, and false once a frame's Update has finished.
        return cursorPos != lastPos;
    }
    /// <summary>
    /// Clamps each side to buildSquareMaxWidth and returns the lower-left corner for the quadrant
    /// the cursor lies in. For example, initPos (5,5) and cursor (2,8) give width 3 and height 3,
    /// fall to the last branch and return (2,5).
    /// </summary>
    Vector3Int GetRectangleStart()
    {
        int rectangleMaxSize = GameManager.instance.gameSettings.buildSquareMaxWidth;
        int rectangleWidth = Mathf.Min(rectangleMaxSize,Mathf.Abs(cursorPos.x - initPos.x));
        int rectangleHeight = Mathf.Min(rectangleMaxSize, Mathf.Abs(cursorPos.y - initPos.y));
        if (initPos.x <= cursorPos.x && initPos.y <= cursorPos.y)
        {
            return initPos;
        }
        else if (initPos.x < cursorPos.x && initPos.y > cursorPos.y)
        {
            return initPos + new Vector3Int(0, -rectangleHeight, 0);
        }
        else if (initPos.x >= cursorPos.x && initPos.y >= cursorPos.y)
        {
            return initPos + new Vector3Int(-rectangleWidth, -rectangleHeight, 0);
        }
        else
        {
            return initPos + new Vector3Int(-rectangleWidth, 0, 0);
        }
    }
    /// <summary>
    /// Mirrors GetRectangleStart for the upper-right corner. For example, initPos (5,5), cursor
    /// (20,3) and a maximum of 10 give width 10 and height 2, so the second branch returns (15,5),
    /// paired with start (5,3).
    /// </summary>
    Vector3Int GetRectangleEnd()
    {
        int rectangleMaxSize = GameManager.instance.gameSettings.buildSquareMaxWidth;
        int rectangleWidth = Mathf.Min(rectangleMaxSize, Mathf.Abs(cursorPos.x - initPos.x));
        int rectangleHeight = Mathf.Min(rectangleMaxSize, Mathf.Abs(cursorPos.y - initPos.y));
        if (initPos.x <= cursorPos.x && initPos.y <= cursorPos.y)
        {
            return initPos + new Vector3Int(rectangleWidth, rectangleHeight, 0);
        }
        else if (initPos.x < cursorPos.x && initPos.y > cursorPos.y)
        {
            return initPos + new Vector3Int(rectangleWidth, 0, 0);
        }
        else if (initPos.x >= cursorPos.x && initPos.y >= cursorPos.y)
        {
            return initPos;
        }
        else
        {
            return initPos + new Vector3Int(0, rectangleHeight, 0);
        }
    }

    /// <summary>
    /// Keeps only the border cells, inclusive of both corners. A 3 by 3 box yields 8 cells, and
    /// start equal to end yields one cell.
    /// </summary>
    void DrawRectangle(Vector3Int start, Vector3Int end)
    {
        for (int i = start.x; i <= end.x; i++)
        {
            for (int j = start.y; j <= end.y; j++)
            {
                if (i == start.x || i == end.x || j == start.y || j == end.y)
                {
                    cursorPosList.Add(new Vector3Int(i, j, 0));
                }
            }
        }
    }

    public bool HasRectangleMode()
    {
        return cursorMode == CursorModes.DrawFilledRectangle ||
            cursorMode == CursorModes.DrawFilledRectangleCentered ||
            cursorMode == CursorModes.DrawRectangle ||
            cursorMode == CursorModes.DrawRectangleCentered;
    }

    /// <summary>
    /// Drag sizes are inclusive, so start (2,5) and end (5,8) give 4 by 4. Centered sizes are 2 *
    /// size + 1, and every other mode reports 0 by 0.
    /// </summary>
    public Vector2Int GetRectangleSize()
    {
        Vector3Int rectangleStart = GetRectangleStart();
        Vector3Int rectangleEnd = GetRectangleEnd();
        switch (cursorMode)
        {
            case CursorModes.DrawRectangle:
                return new Vector2Int(rectangleEnd.x - rectangleStart.x + 1, rectangleEnd.y - rectangleStart.y + 1);
            case CursorModes.DrawRectangleCentered:
                return new Vector2Int(2 * centeredRectangleSize + 1, 2 * centeredRectangleSize + 1);
            case CursorModes.DrawFilledRectangle:
                return new Vector2Int(rectangleEnd.x - rectangleStart.x + 1, rectangleEnd.y - rectangleStart.y + 1);
            case CursorModes.DrawFilledRectangleCentered:
                return new Vector2Int(2 * centeredRectangleSize + 1, 2 * centeredRectangleSize + 1);
           default:
                return new Vector2Int(0,0);
        }
    }

    /// <summary>
    /// Adds every cell of the inclusive box, column by column. A 3 by 3 box yields 9 cells.
    /// </summary>
    void DrawFilledRectangle(Vector3Int start, Vector3Int end)
    {
        for (int i = start.x; i <= end.x; i++)
        {
            for (int j = start.y; j <= end.y; j++)
            {
                cursorPosList.Add(new Vector3Int(i,j,0));
            }
        }
    }

    //for drag buildable walls
    void DrawCursorFromDFSSearch()
    {
        cursorPosList.AddRange(DFSWallSearch(cursorPos));
    }
    /// <summary>
    /// Runs an iterative depth-first flood fill from start over cells with no wall tile, stepping
    /// through the first four rows of Dictionaries.directions. It returns the visited cells, or an
    /// empty list when start is on the edge ring or on a wall, when the fill reaches the edge ring,
    /// or when it hits the pop limit.
    /// </summary>
    List<Vector3Int> DFSWallSearch(Vector3Int start)
    {
        List<Vector3Int> visited = new List<Vector3Int>();
        List<Vector3Int> active = new List<Vector3Int>();
        int loopCount = 0;
        Vector2Int worldSize = WorldManager.instance.GetWorldSize();

        if (start.x > 0 && start.y > 0 && start.x < worldSize.x-1 && start.y < worldSize.y - 1)
        {
            if(!BuildManager.instance.wallsTilemap.HasTile(start)) {
                active.Add(start);
            }
        }

        while (active.Count != 0)
        {
            Vector3Int node = active[active.Count - 1];
            active.RemoveAt(active.Count - 1);
            // A cell can be pushed more than once, from each of its neighbours, so duplicates are
            // skipped here instead of when pushing.
            if (!visited.Contains(node))
            {
                visited.Add(node);
                for (int i = 0; i < 4; i++)
                {
                    Vector3Int target = new Vector3Int(node.x + Dictionaries.directions[i, 0], node.y + Dictionaries.directions[i, 1], 0);
                    if (target.x > 0 && target.y > 0 && target.x < worldSize.x - 1 && target.y < worldSize.y - 1)
                    {
                        if (!BuildManager.instance.wallsTilemap.HasTile(target))
                        {
                            active.Add(target);
                        }
                    }
                    else
                    {
                        // Reaching the outer ring means walls do not enclose the area, so the
                        // whole search is abandoned and nothing is drawn.
                        return new List<Vector3Int>();
                    }
                }
            }
            loopCount++;
            // Every pop counts, duplicates included, so regions somewhat under 200 cells can
            // already hit this limit and return empty.
            if (loopCount == 200)
            {
                return new List<Vector3Int>();
            }
        }

        return visited;
    }

    public void OnDestroy()
    {
        // Guards against a destroy before InjectDependencies ran, when no handlers were
        // subscribed.
        if (selectAction != null)
        {
            selectAction.started -= OnSelectActionStarted;
            selectAction.canceled -= OnSelectActionCanceled;
        }
    }
    }
