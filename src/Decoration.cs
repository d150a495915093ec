/*
 * Keeps one placed decoration on the world grid and its place in the shared map data. Construct
 * stores the asset, pivot, footprint tiles and rotation and picks a behavior for the decoration
 * type; Init then writes the decoration into each footprint cell's slot and registers it with the
 * zones there. AfterLoadingFinished runs once and sets world position, sort order, animation clips
 * and collider, so it needs Construct's fields. Agents reserve the decoration either directly
 * through the reservers list or through the plan reservation module. Removal marks paint tilemap
 * marks and register the decoration with a zone owner or the world's unowned list, and Remove
 * undoes the map and zone entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Decoration :
  MonoBehaviour,
  ISelectable,
  IAITargetable,
  IGridObject,
  IAIResourceFlowTarget,
  INotificationTarget,
  IDBItem,
  ISerializable,
  IBuildableObject,
  IAnimatorObject {
  [SerializeField] private SelectionHighlight selectionHighlight;
  [SerializeField] private BoxCollider2D decorationCollider;
  [SerializeField] private Light2D lightComponent;
  [SerializeField] private AudioPlayer audioPlayer;

  [Header("Animators")] [SerializeField] private SpriteRenderer spriteRednerer;

  [SerializeField] private SpritesheetAnimator spritesheetAnimator;
  [SerializeField] private SpritesheetAnimator shadowSpriteAnimator;
  [SerializeField] private SpritesheetAnimator effectsSpriteAnimator;
  /// <summary>
  /// Source of the name, access points, animations, user limit and cost; Construct and
  /// SetDecorationAssetForPreview are the only places that assign it.
  /// </summary>
  private DecorationAsset decorationAsset;
  /// <summary>
  /// Set on the first AfterLoadingFinished call so that later calls return at once.
  /// </summary>
  private bool hasExecutedAfterLoadingFinished;
  private int id;
  /// <summary>
  /// Slot index into each map cell's decoration and decorationGO arrays; double-sided wall pieces
  /// also fill the slot from DecorationAsset.GetOppositePlacementIndex.
  /// </summary>
  public int placementIndex;
  /// <summary>
  /// Degrees, kept to 0, 90, 180 or 270 by SetRotation, RotateLeft, RotateRight and Flip; it also
  /// selects the animator state key.
  /// </summary>
  private int rotation;
  /// <summary>
  /// Footprint tiles; Remove replaces it with an empty list, so loops over it after removal touch
  /// no cells.
  /// </summary>
  private List<Vector3Int> collisionMask;
  private Vector2 pivot;
  private Vector3Int posInGrid;
  private List<AIAgent> reservers;
  private AgentPlanReservableModule agentPlanReservableModule;
  /// <summary>
  /// 13 on a wall or structure cell, otherwise 5; the shadow animator draws one below it and the
  /// effects animator one above.
  /// </summary>
  private int sortOrder;
  /// <summary>
  /// Built once in Construct from the construction position and rotation; later rotation changes
  /// only rebuild accessPointPositions.
  /// </summary>
  private List<AccessPoint> accessPoints;
  private int variationID;

  /// <summary>
  /// Call before Init: Init, SetRotation and the behavior all read the fields assigned here.
  /// </summary>
  public void Construct(int id, DecorationAsset decorationAsset, int rotation, int variationID, Vector2 pivot,
    List<Vector3Int> collisionMask, Vector3Int posInGrid, int placementIndex) {
    this.decorationAsset = decorationAsset;
    this.pivot = pivot;
    this.collisionMask = collisionMask;
    this.id = id;
    this.placementIndex = placementIndex;
    this.variationID = variationID;
    spritesheetAnimator.gameObject.transform.localPosition = pivot;
    shadowSpriteAnimator.gameObject.transform.localPosition = pivot;
    effectsSpriteAnimator.gameObject.transform.localPosition = pivot;
    this.posInGrid = posInGrid;
    reservers = new List<AIAgent>();
    agentPlanReservableModule = new AgentPlanReservableModule();
    // Uses the raw rotation argument, even one that SetRotation ignores.
    accessPoints = decorationAsset.CalculateAccessPoints(posInGrid, rotation);
    // Must follow the asset assignment, because TranslateAccessPoints reads
    // decorationAsset.accessPointsWithDirection.
    SetRotation(rotation);
    // Runs last; a decoration name with no case throws ArgumentOutOfRangeException after the
    // fields above are already set.
    CreateDecorationBehaviour();
  }

  //ISelectable
  public string GetTargetableDisplayName() {
    return LocalizationManager.GetDisplayName(decorationAsset.decorationName);
  }

  /// <summary>
  /// z is the cell centre y plus pivot.y less 0.0001, so a cell centre y of 4.5 and a pivot.y of
  /// 0.25 give z 4.7499.
  /// </summary>
  private void SetSortOrderAndPosition() {
    Vector3 pos = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
    pos.z = pos.y + pivot.y - 0.0001f;

    WorldManager.MapData mapData = WorldManager.instance.mapData[posInGrid.x, posInGrid.y];
    if (mapData.wall != null) {
      sortOrder = 13;
    } else {
      // On a structure cell, Utils.PlaceOnStructureWithZ positions the transform, and the early
      // return keeps the computed pos from overwriting it.
      if (mapData.structure != null) {
        sortOrder = 13;
        Utils.PlaceOnStructureWithZ(mapData.structure, transform, posInGrid, pivot, Vector3.zero);
        return;
      }

      sortOrder = 5;
    }

    transform.position = pos;
  }

  /// <summary>
  /// Torch and Candle become light sources with offsets Vector3Int.down and zero; the painting and
  /// window types share StandardBehavior.
  /// </summary>
  private void CreateDecorationBehaviour() {
    DecorationBehavior.BaseDecorationBehavior behavior = null;
    switch (decorationAsset.decorationName) {
      case DecorationName.Torch:
        behavior = new DecorationBehavior.LightSourceBehavior(this, Vector3Int.down);
        break;
      case DecorationName.Candle:
        behavior = new DecorationBehavior.LightSourceBehavior(this, Vector3Int.zero);
        break;
      case DecorationName.Painting:
        behavior = new DecorationBehavior.StandardBehavior(this);
        break;
      case DecorationName.WoodenWindow:
        behavior = new DecorationBehavior.StandardBehavior(this);
        break;
      case DecorationName.SteelWindow:
        behavior = new DecorationBehavior.StandardBehavior(this);
        break;
      case DecorationName.ExpensiveWindow:
        behavior = new DecorationBehavior.StandardBehavior(this);
        break;

      default:
        throw new System.ArgumentOutOfRangeException();
    }

    decorationBehavior = behavior;
  }

  /// <summary>
  /// Fills placementIndex, and for double-sided assets also the opposite index, in every footprint
  /// cell, and registers with the zone of each cell that has one.
  /// </summary>
  public void Init() {
    bool doubleSidedOverride = decorationAsset.doubleSidedOnWall;
    int oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
    foreach (Vector3Int tilePos in collisionMask) {
      WorldManager.instance.mapData[tilePos.x, tilePos.y].decorationGO[placementIndex] = gameObject;
      WorldManager.instance.mapData[tilePos.x, tilePos.y].decoration[placementIndex] = this;

      if (doubleSidedOverride) {
        WorldManager.instance.mapData[tilePos.x, tilePos.y].decorationGO[oppositePlacementIndex] = gameObject;
        WorldManager.instance.mapData[tilePos.x, tilePos.y].decoration[oppositePlacementIndex] = this;
      }

      if (WorldManager.instance.mapData[tilePos.x, tilePos.y].zone != null) {
        WorldManager.instance.mapData[tilePos.x, tilePos.y].zone.AddIAITargetable(this);
      }
    }

    // Resets to animation set 0 and refreshes all animator states before listeners of
    // targetConstructedEvent see the decoration.
    SetSetID(0);

    WorldManager.instance.targetConstructedEvent.Invoke(this);
  }

  #region Serialization

  /// <summary>
  /// Serializes both the plan module and the behavior, so decorationBehavior must be set, as
  /// Construct does.
  /// </summary>
  public ISerializableItem Serialize() {
    return new DecorationSaveData() {
      decorationName = (int)decorationAsset.decorationName, decorationID = id, rotation = rotation, pivot = pivot,
      posInGrid = posInGrid, activeAnimationSetID = activeAnimationSetID, isMarkedToBeRemoved = isMarkedToBeRemoved,
      timePassed = timePassed,
      agentPlanReservableModuleSaveData = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize(),
      decorationBehaviorSaveData = (DecorationBehaviorSaveData)decorationBehavior.Serialize(),
      lastInaccessibleMarkTimestamp = lastInaccessibleMarkTimestamp, variationID = variationID
    };
  }

  /// <summary>
  /// Only copies fields; each nested coroutine is advanced once with MoveNext, so only its first
  /// step runs, and this method itself yields nothing.
  /// </summary>
  public IEnumerator LoadSaveData(ISerializableItem saveData) {
    DecorationSaveData decorationSaveData = (DecorationSaveData)saveData;

    activeAnimationSetID = decorationSaveData.activeAnimationSetID;

    isMarkedToBeRemoved = decorationSaveData.isMarkedToBeRemoved;
    timePassed = decorationSaveData.timePassed;
    lastInaccessibleMarkTimestamp = decorationSaveData.lastInaccessibleMarkTimestamp;

    agentPlanReservableModule.LoadSaveData(decorationSaveData.agentPlanReservableModuleSaveData).MoveNext();

    variationID = decorationSaveData.variationID;
    if (decorationBehavior != null) {
      decorationBehavior.LoadSaveData(decorationSaveData.decorationBehaviorSaveData).MoveNext();
    }

    yield break;
  }

  /// <summary>
  /// Second load pass: hands the same record to the plan module and the behavior, each advanced one
  /// step.
  /// </summary>
  public IEnumerator BindSaveData(ISerializableItem saveData) {
    DecorationSaveData decorationSaveData = (DecorationSaveData)saveData;
    agentPlanReservableModule.BindSaveData(decorationSaveData.agentPlanReservableModuleSaveData).MoveNext();

    if (decorationBehavior != null) {
      decorationBehavior.BindSaveData(decorationSaveData.decorationBehaviorSaveData).MoveNext();
    }

    yield break;
  }


  /// <summary>
  /// Sort order is computed first because the three SetAnimationClips calls use it, and
  /// SetColliderSize follows them because it reads the loaded clips.
  /// </summary>
  public IEnumerator AfterLoadingFinished() {
    if (hasExecutedAfterLoadingFinished) {
      yield break;
    }

    hasExecutedAfterLoadingFinished = true;
    SetSortOrderAndPosition();
    Dictionary<string, SpritesheetAnimation> animationClips =
      decorationAsset.CreateStructureAnimationClips(variationID);
    spritesheetAnimator.SetAnimationClips(animationClips, sortOrder);
    // On a floor cell the shadow, main and effects layers are 4, 5 and 6; on a wall or structure
    // cell they are 12, 13 and 14.
    shadowSpriteAnimator.SetAnimationClips(decorationAsset.CreateShadowAnimationClips(variationID), sortOrder - 1);
    effectsSpriteAnimator.SetAnimationClips(decorationAsset.CreateLightAnimationClips(variationID), sortOrder + 1);
    SetColliderSize();

    // A saved removal mark is registered again using the zone at posInGrid only, and its tilemap
    // mark is repainted at placementIndex.
    if (isMarkedToBeRemoved) {
      Zone mapZone = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].zone;
      if (mapZone != null) {
        if (mapZone.GetZoneTenure() != null) {
          mapZone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
        }
      } else {
        if (!WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this)) {
          WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
        }
      }

      foreach (Vector3Int tilePos in collisionMask) {
        BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Decoration, tilePos,
          placementIndex);
      }
    }

    agentPlanReservableModule.AfterLoadingFinished().MoveNext();

    decorationBehavior.AfterLoadingFinished().MoveNext();
  }

  /// <summary>
  /// Order matters: behavior teardown, database removal and clearing the removal mark come first,
  /// then the removal event, then the map and zone entries are cleared.
  /// </summary>
  public void Remove() {
    if (decorationBehavior != null) {
      decorationBehavior.OnDestroy();
    }

    if (BuildManager.instance != null) {
      BuildManager.instance.decorationDB.RemoveFromDB(id);
    }

    // The stored initiator is reset first, so a mark that came from a Blueprint is cleared too.
    if (isMarkedToBeRemoved && BuildManager.instance != null) {
      removeStructureInitiatorName = RemoveStructureInitiatorName.Destruction;
      TryRemoveMarkForRemoval(RemoveStructureInitiatorName.Destruction);
    }

    // Raised while the map cells still reference this decoration and collisionMask still holds its
    // tiles.
    WorldManager.instance.targetHasBeenRemoved.Invoke(this);

    bool doubleSidedOverride = decorationAsset.doubleSidedOnWall;
    int oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
    for (int i = 0; i < collisionMask.Count; i++) {
      WorldManager.instance.mapData[collisionMask[i].x, collisionMask[i].y].decorationGO[placementIndex] = null;
      WorldManager.instance.mapData[collisionMask[i].x, collisionMask[i].y].decoration[placementIndex] = null;

      if (doubleSidedOverride) {
        WorldManager.instance.mapData[collisionMask[i].x, collisionMask[i].y].decorationGO[oppositePlacementIndex] =
          null;
        WorldManager.instance.mapData[collisionMask[i].x, collisionMask[i].y].decoration[oppositePlacementIndex] =
          null;
      }
    }

    Zone zone = GetOwningZone();
    ActiveOrganization owner = null;
    if (zone != null) {
      ZoneTenure tenure = zone.GetZoneTenure();
      if (tenure != null) {
        owner = tenure.GetOwner();
      }
    }

    if (owner == null) {
      owner = PlayerManager.instance.GetActiveRulingOrganization();
    }

    // targetZones makes sure each distinct zone gets RemoveIAITargetable once, even if it covers
    // several footprint tiles.
    List<Zone> targetZones = new List<Zone>();
    foreach (Vector3Int tilePos in collisionMask) {
      Zone tileZone = WorldManager.instance.mapData[tilePos.x, tilePos.y].zone;
      if (tileZone != null && !targetZones.Contains(tileZone)) {
        targetZones.Add(tileZone);
        tileZone.RemoveIAITargetable(this);
      }
    }

    // From here on, GetOwningZone returns null and the mark methods loop over no tiles.
    collisionMask = new List<Vector3Int>();

    // Clears the global highlight only when it points at this decoration.
    if (PlayerManager.instance.GetHighlightedObject() == (ISelectable)this) {
      PlayerManager.instance.SetHighlightedObject(null);
    }
  }

  /// <summary>
  /// Tiles without a zone are skipped; zones [A, none, A] give A, [A, B] give null, and a footprint
  /// with no zoned tile gives null.
  /// </summary>
  public Zone GetOwningZone() {
    Zone owner = null;
    foreach (Vector3Int tile in collisionMask) {
      Zone mapZone = WorldManager.instance.mapData[tile.x, tile.y].zone;
      if (mapZone != null) {
        if (owner == null) {
          owner = mapZone;
        } else {
          if (owner != mapZone) {
            //one of the cells is owned by another zone
            return null;
          }
        }
      }
    }

    return owner;
  }

  /// <summary>
  /// Accepts only 0, 90, 180, 270 or 360, turning 360 into 0; any other value, such as 45 or -90,
  /// returns with nothing changed.
  /// </summary>
  public void SetRotation(int r) {
    if (r < 0 || r > 360) {
      return;
    }

    switch (r) {
      case 0:
      case 90:
      case 180:
      case 270:
      case 360:
        if (r == 360) {
          r = 0;
        }

        rotation = r;
        TranslateAccessPoints();
        RefreshSpriteAnimator();
        break;
    }
  }

  /// <summary>
  /// Asset access points rotated to the current rotation, as offsets from the decoration's cell.
  /// </summary>
  private AccessPointPosition[] accessPointPositions;

  /// <summary>
  /// Rotates each offset counterclockwise: 90 maps (x, y) to (-y, x), 180 to (-x, -y), and the
  /// final branch, reached for 270, to (y, -x). For example (1, 0) becomes (0, 1) at 90 and (0, -1)
  /// at 270; directions go through Utils.TranslateFacingDirection and isSecondary is copied as is.
  /// </summary>
  private void TranslateAccessPoints() {
    AccessPointPosition[] points = decorationAsset.accessPointsWithDirection;
    accessPointPositions = new AccessPointPosition[decorationAsset.accessPointsWithDirection.Length];

    if (rotation == 0) {
      for (int i = 0; i < accessPointPositions.Length; i++) {
        //Calculate x and y
        accessPointPositions[i].relativePosition.x = points[i].relativePosition.x;
        accessPointPositions[i].relativePosition.y = points[i].relativePosition.y;

        //Direction
        accessPointPositions[i].direction = Utils.TranslateFacingDirection(points[i].direction, rotation);
        accessPointPositions[i].isSecondary = points[i].isSecondary;
      }
    } else if (rotation == 90) {
      for (int i = 0; i < accessPointPositions.Length; i++) {
        //Calculate x and y
        accessPointPositions[i].relativePosition.x = -points[i].relativePosition.y;
        accessPointPositions[i].relativePosition.y = points[i].relativePosition.x;

        //Direction
        accessPointPositions[i].direction = Utils.TranslateFacingDirection(points[i].direction, rotation);
        accessPointPositions[i].isSecondary = points[i].isSecondary;
      }
    } else if (rotation == 180) {
      for (int i = 0; i < accessPointPositions.Length; i++) {
        //Calculate x and y
        accessPointPositions[i].relativePosition.x = -points[i].relativePosition.x;
        accessPointPositions[i].relativePosition.y = -points[i].relativePosition.y;

        //Direction
        accessPointPositions[i].direction = Utils.TranslateFacingDirection(points[i].direction, rotation);
        accessPointPositions[i].isSecondary = points[i].isSecondary;
      }
    } else {
      for (int i = 0; i < accessPointPositions.Length; i++) {
        //Calculate x and y
        accessPointPositions[i].relativePosition.x = points[i].relativePosition.y;
        accessPointPositions[i].relativePosition.y = -points[i].relativePosition.x;

        //Direction
        accessPointPositions[i].direction = Utils.TranslateFacingDirection(points[i].direction, rotation);
        accessPointPositions[i].isSecondary = points[i].isSecondary;
      }
    }
  }

  #endregion
  /// <summary>
  /// All three animators get the same state key, "R" plus rotation plus "S" plus set id, so
  /// rotation 90 with set 2 gives "R90S2".
  /// </summary>
  public void RefreshSpriteAnimator() {
    if (spritesheetAnimator != null) {
      spritesheetAnimator.SetState("R" + rotation.ToString() + "S" + activeAnimationSetID.ToString());
    }

    if (shadowSpriteAnimator != null) {
      shadowSpriteAnimator.SetState("R" + rotation.ToString() + "S" + activeAnimationSetID.ToString());
    }

    if (effectsSpriteAnimator != null) {
      effectsSpriteAnimator.SetState("R" + rotation.ToString() + "S" + activeAnimationSetID.ToString());
    }
  }

  /// <summary>
  /// Turns the highlight on only when val is true and it is not already on; every other case,
  /// including true while already highlighted, turns it off.
  /// </summary>
  public void ToggleHighlight(bool val) {
    if (val && !IsHighlighted()) {
      selectionHighlight.HighlightOn(false);
      return;
    }

    selectionHighlight.HighlightOff();
  }

  public string GetUIDetailText() {
    return decorationBehavior.GetUIBehaviorDetailText();
  }

  public bool IsHighlighted() {
    return selectionHighlight.IsHighlighted();
  }

  public Vector3Int GetPosInGrid() {
    return posInGrid;
  }

  public IInventoryView GetInventory() {
    return null;
  }

  /// <summary>
  /// Prefixed string form of the numeric id, so id 12 gives "D_12".
  /// </summary>
  public string GetID() {
    return "D_" + id.ToString();
  }

  //AccessPoint
  public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent) {
    List<IGridObject> gridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(accessPoints));
    gridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(gridObjects, targetPos);
    List<AccessPoint> res = new List<AccessPoint>();
    for (int i = 0; i < gridObjects.Count; i++) {
      res.Add((AccessPoint)gridObjects[i]);
    }

    return res;
  }

  /// <summary>
  /// When the single access point sits on the decoration's own cell, returns the neighbour it
  /// faces, for example (4, 5) for posInGrid (5, 5) at rotation 90; otherwise callers get the
  /// collisionMask list itself.
  /// </summary>
  public List<Vector3Int> GetRotateToPosInGrid() {
    if (accessPointPositions.Length == 1 && accessPointPositions[0].relativePosition.x == 0 &&
        accessPointPositions[0].relativePosition.y == 0) {
      if (rotation == 0) {
        List<Vector3Int> pos = new List<Vector3Int>();
        pos.Add(new Vector3Int(posInGrid.x, posInGrid.y + 1, posInGrid.z));
        return pos;
      }

      if (rotation == 90) {
        List<Vector3Int> pos = new List<Vector3Int>();
        pos.Add(new Vector3Int(posInGrid.x - 1, posInGrid.y, posInGrid.z));
        return pos;
      }

      if (rotation == 180) {
        List<Vector3Int> pos = new List<Vector3Int>();
        pos.Add(new Vector3Int(posInGrid.x, posInGrid.y - 1, posInGrid.z));
        return pos;
      }

      List<Vector3Int> pos1 = new List<Vector3Int>();
      pos1.Add(new Vector3Int(posInGrid.x + 1, posInGrid.y, posInGrid.z));
      return pos1;
    }

    return collisionMask;
  }

  public List<AIAgent> GetReservers() {
    return reservers;
  }

  /// <summary>
  /// Adds without checking CanReserve or duplicates; FreeAsTarget removes just one occurrence of
  /// the agent.
  /// </summary>
  public void ReserveAsTarget(AIAgent aiAgent) {
    reservers.Add(aiAgent);
  }

  public void FreeAsTarget(AIAgent aiAgent) {
    reservers.Remove(aiAgent);
  }

  public bool IsReserved() {
    return reservers.Count > 0;
  }

  /// <summary>
  /// With maxUsers 2, one reserver still allows another reservation and two do not; planned
  /// reservers are not counted.
  /// </summary>
  public bool CanReserve() {
    return reservers.Count < decorationAsset.maxUsers;
  }

  public float GetTimePassed() {
    return timePassed;
  }

  public void SetTimePassed(float timePassed) {
    this.timePassed = timePassed;
  }

  public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep) {
    agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
  }

  public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep) {
    agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
  }

  /// <summary>
  /// Returns true on any direct reserver other than ignoreAgent; only when there is none does it
  /// ask the plan module.
  /// </summary>
  public bool IsOrHasPlannedReservers(AIAgent ignoreAgent) {
    foreach (AIAgent reserver in reservers) {
      if (reserver != ignoreAgent) {
        return true;
      }
    }

    return agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
  }

  /// <summary>
  /// Appends direct reservers to the module's list, so an agent that is both a direct and a planned
  /// reserver appears twice.
  /// </summary>
  public List<AIAgent> GetCurrentAndPlannedReservers() {
    List<AIAgent> res = agentPlanReservableModule.GetReservers();
    res.AddRange(reservers);
    return res;
  }

  public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity() {
    List<ReserverWithActivity> res = agentPlanReservableModule.GetReserversWithActivity();
    foreach (AIAgent reserver in reservers) {
      // The activity comes from the agent's current plan step and is null when the agent has no
      // step.
      res.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
    }

    return res;
  }

  //Feature
  public int GetMaxReservers() {
    return decorationAsset.maxUsers;
  }

  public int GetWealthValue() {
    return Utils.CalculatePrice(decorationAsset.GetResourceCost(), decorationAsset.salvageRatio);
  }

  public void MarkInaccessible() {
    lastInaccessibleMarkTimestamp = GameManager.instance.GetWorldTime();
  }

  /// <summary>
  /// True until blueprintInaccessibleTime has passed since the last MarkInaccessible timestamp,
  /// according to WorldTime.TimestampIsDeltaTimeAgo.
  /// </summary>
  public bool IsMarkedInaccessible(uint worldTime) {
    return !WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastInaccessibleMarkTimestamp,
      GameManager.instance.gameSettings.blueprintInaccessibleTime);
  }

  #region INotificationTarget

  public bool TriggersNotificationNotReached() {
    return true;
  }

  #endregion

  public DecorationAsset GetDecorationAsset() {
    return decorationAsset;
  }

  public int GetRotation() {
    return rotation;
  }

  /// <summary>
  /// Who requested the current removal mark; a Blueprint mark cannot be replaced, and a Destruction
  /// request cannot clear it.
  /// </summary>
  private RemoveStructureInitiatorName removeStructureInitiatorName;

  /// <summary>
  /// Refuses when the decoration is already marked by Blueprint or already marked by the same
  /// initiator. A mark from another initiator is replaced, so a Destruction mark followed by a
  /// Blueprint request goes ahead and stores Blueprint.
  /// </summary>
  public bool TryMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName) {
    if (isMarkedToBeRemoved && this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint) {
      return false;
    }

    if (isMarkedToBeRemoved && removeStructureInitiatorName == this.removeStructureInitiatorName) {
      return false;
    }

    bool doubleSidedOverride = decorationAsset.doubleSidedOnWall;
    int oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
    foreach (Vector3Int tilePos in collisionMask) {
      BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Decoration, tilePos, placementIndex);
      if (doubleSidedOverride) {
        BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Decoration, tilePos,
          oppositePlacementIndex);
      }
    }

    this.removeStructureInitiatorName = removeStructureInitiatorName;
    isMarkedToBeRemoved = true;
    // Tiles in an owned zone register with that zone's owner, once per tile, while tiles outside
    // any zone add the decoration to the world's unowned list at most once.
    foreach (Vector3Int tilePos in collisionMask) {
      Zone mapZone = WorldManager.instance.mapData[tilePos.x, tilePos.y].zone;
      if (mapZone != null) {
        if (mapZone.GetZoneTenure() != null) {
          mapZone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
        }
      } else {
        if (!WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this)) {
          WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
        }
      }
    }

    return true;
  }

  /// <summary>
  /// Fails when there is no mark, or when a Destruction request meets a Blueprint mark; any other
  /// initiator is then checked against the footprint's blueprints and removal marks.
  /// </summary>
  public bool TryRemoveMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName) {
    if (!isMarkedToBeRemoved ||
        (this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint &&
         removeStructureInitiatorName == RemoveStructureInitiatorName.Destruction)) {
      return false;
    }

    bool doubleSidedOverride = decorationAsset.doubleSidedOnWall;
    int oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
    // Destruction skips the blocking checks, which lets Remove clear the mark unconditionally.
    if (removeStructureInitiatorName != RemoveStructureInitiatorName.Destruction) {
      foreach (Vector3Int tilePos in collisionMask) {
        WorldManager.MapData mapData = WorldManager.instance.mapData[tilePos.x, tilePos.y];
        // A structure or wall blueprint, or a wall or structure already marked for removal, on any
        // footprint tile keeps the mark in place.
        if (mapData.structureBlueprint != null || mapData.wallBlueprint != null || (mapData.wall != null && mapData.wall.IsMarkedForRemoval()) || (mapData.structure != null && mapData.structure.IsMarkedForRemoval())) {
          return false;
        }

        if (mapData.wall != null) {
          // On a wall tile, a wall blueprint in one of the four neighbours blocks the request when
          // that direction's reversed placement index equals this decoration's slot, or its
          // opposite slot for double-sided assets.
          for (int i = 0; i < 4; i++) {
            Vector3Int neighbourPos = new Vector3Int(tilePos.x + Dictionaries.directions[i, 0],
              tilePos.y + Dictionaries.directions[i, 1], 0);
            if (WorldManager.IsWithinMapBoundaries(neighbourPos) &&
                WorldManager.instance.mapData[neighbourPos.x, neighbourPos.y].wallBlueprint != null) {
              if (Dictionaries.placementIndiciesReversed[i] == placementIndex ||
                  (doubleSidedOverride && Dictionaries.placementIndiciesReversed[i] == oppositePlacementIndex)) {
                return false;
              }
            }
          }
        }
      }
    }

    isMarkedToBeRemoved = false;
    foreach (Vector3Int tilePos in collisionMask) {
      BuildManager.instance.EraseRemovalMarkTilemapVisual(BuildMenuAssetType.Decoration, tilePos, placementIndex);
      if (doubleSidedOverride) {
        BuildManager.instance.EraseRemovalMarkTilemapVisual(BuildMenuAssetType.Decoration, tilePos,
          oppositePlacementIndex);
      }

      Zone mapZone = WorldManager.instance.mapData[tilePos.x, tilePos.y].zone;
      if (mapZone != null && mapZone.GetZoneTenure() != null) {
        mapZone.GetZoneTenure().GetOwner().RemoveObjectMarkedToBeRemoved(this);
      }
    }

    // Reached only after the mark is cleared, so BlueprintManager sees the decoration unmarked.
    BlueprintManager.instance.OnMarkForRemovalRemoved(this);
    return true;
  }

  public bool IsMarkedForRemoval() {
    return isMarkedToBeRemoved;
  }

  public bool CanBeRemoved() {
    return true;
  }

  public IBuildableObjectAsset GetBuildableObjectAsset() {
    return decorationAsset;
  }

  /// <summary>
  /// Swaps the asset without Construct, so accessPoints and collisionMask stay as they were;
  /// SetRotation(0) rebuilds accessPointPositions from the new asset.
  /// </summary>
  public void SetDecorationAssetForPreview(DecorationAsset decorationAsset) {
    this.decorationAsset = decorationAsset;
    SetSetID(0);
    SetRotation(0);
    variationID = 0;
  }

  public AccessPointPosition[] GetRelativeAccessPoints() {
    return accessPointPositions;
  }

  #region IAnimatorObject

  private int activeAnimationSetID;
  private bool isMarkedToBeRemoved;
  private float timePassed;

  /// <summary>
  /// Rejects an id above animations.Length and leaves the current set unchanged; an accepted id is
  /// stored and the animators are refreshed.
  /// </summary>
  public bool SetSetID(int id) {
    if (id > decorationAsset.animations.Length) {
      return false;
    }

    activeAnimationSetID = id;
    RefreshSpriteAnimator();
    return true;
  }

  #endregion

  public bool IsRotatable() {
    return decorationAsset.isRotatable;
  }

  /// <summary>
  /// Clockwise by 90: 0 first becomes 360, so 0 turns into 270 and 90 into 0; IsRotatable is not
  /// checked here.
  /// </summary>
  public void RotateRight() {
    if (rotation == 0) {
      rotation = 360;
    }

    rotation -= 90;
    TranslateAccessPoints();
    RefreshSpriteAnimator();
  }

  /// <summary>
  /// Counterclockwise by 90, wrapping 270 to 0 through 360.
  /// </summary>
  public void RotateLeft() {
    rotation += 90;
    if (rotation == 360) {
      rotation = 0;
    }

    TranslateAccessPoints();
    RefreshSpriteAnimator();
  }

  /// <summary>
  /// Adds 180 degrees; a value outside the four angles is left as it is, but the access points and
  /// animators are still refreshed.
  /// </summary>
  public void Flip() {
    if (rotation == 0) {
      rotation = 180;
    } else if (rotation == 90) {
      rotation = 270;
    } else if (rotation == 180) {
      rotation = 0;
    } else if (rotation == 270) {
      rotation = 90;
    }

    TranslateAccessPoints();
    RefreshSpriteAnimator();
  }

  /// <summary>
  /// With no sprite, it falls back to a unit box when there are no clips, otherwise to the first
  /// keyframe of the set-0 clip for the current rotation, which must exist in the dictionary or the
  /// lookup throws KeyNotFoundException.
  /// </summary>
  public void SetColliderSize(Sprite sprite = null) {
    if (sprite == null) {
      if (spritesheetAnimator.GetAnimationClips().Count == 0) {
        SetColliderSize(Vector2.one, new Vector2(0.5f, 0.5f), 32f);
      } else {
        SetColliderSize(spritesheetAnimator.GetAnimationClips()["R" + rotation.ToString() + "S0"].keyFrames[0]);
      }
    } else {
      SetColliderSize(sprite.bounds.size, sprite.pivot, sprite.pixelsPerUnit);
    }
  }

  private void SetColliderSize(Vector2 size, Vector2 spritePivot, float spritePixelsPerUnit) {
    // The sprite pivot is in pixels, so size (1, 2), pivot (16, 0) and 32 pixels per unit give
    // (0.5, 1) − (0.5, 0) = (0, 1), which is then shifted by the decoration's pivot.
    Vector2 centerOffset = (size / 2f) - (spritePivot / spritePixelsPerUnit);
    Vector2 colliderOffset = pivot + centerOffset;
    decorationCollider.size = size;
    decorationCollider.offset = colliderOffset;
    selectionHighlight.SetTargetSize(size);
    selectionHighlight.SetOffset(colliderOffset);
  }

  public Light2D GetLightSource() {
    return lightComponent;
  }

  public void PlaySFX(SFXData sfxData) {
    audioPlayer.PlaySFX(sfxData);
  }

  public void StopSFX() {
    audioPlayer.StopGenerating();
  }

  public SpritesheetAnimator GetSpritesheetAnimator() {
    return spritesheetAnimator;
  }

  public void RandomizeAnimationFrame() {
    spritesheetAnimator.RandomizeFrame();
  }

  public int GetNumID() {
    return id;
  }

  public void OnPrepareDestroyDBItem() {
  }

  public void OnDestroyDBItem() {
  }

  public bool HasVariations() {
    return decorationAsset.HasVariations();
  }

  /// <summary>
  /// The count comes from the first animation set's variation entries, and the index wraps, so with
  /// 3 variations 2 becomes 0; a count of zero makes the modulo throw DivideByZeroException.
  /// </summary>
  public void ChangeToNextVariation() {
    int variationCount = decorationAsset.animations[0].spriteAnimationByVariationRotations.Count;
    variationID = (variationID + 1) % variationCount;
  }

  /// <summary>
  /// Reduced modulo the same count, so 4 with 3 variations gives 1.
  /// </summary>
  public void SetVariation(int newVariation) {
    int variationCount = decorationAsset.animations[0].spriteAnimationByVariationRotations.Count;
    variationID = newVariation % variationCount;
  }

  public int GetVisualVariationID() {
    return variationID;
  }

  #region INotificationTarget

  public Vector3Int GetNotificationPosition() {
    return GetPosInGrid();
  }

  #endregion

  public ISelectable GetSelectableFromTarget() {
    return this;
  }

  /// <summary>
  /// Written by MarkInaccessible, saved by Serialize and restored by LoadSaveData.
  /// </summary>
  public uint lastInaccessibleMarkTimestamp;
  private DecorationBehavior.BaseDecorationBehavior decorationBehavior;

  public DecorationBehavior.BaseDecorationBehavior GetDecorationBehavior() {
    return decorationBehavior;
  }

  public List<Vector3Int> GetCollisionMask() {
    return collisionMask;
  }
}
