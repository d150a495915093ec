/*
 * Represents one placed object on the tile map. It records the cells it covers, can own an
 * inventory, and delegates per-type logic to a behavior object chosen by its structure name. It
 * also tracks the agents that are present or planned at it, loses HP over time, and keeps
 * rotation, animation and access-point state consistent. Construct sets up the fields, animators
 * and behavior. A new placement then runs Init, while a loaded one runs LoadSaveData and then
 * BindSaveData. After either path, AfterLoadingFinished registers the object with world registries
 * and subscribes to day and minute ticks, and Remove undoes all of that. Map cells in
 * WorldManager.instance.mapData point back to this object for every covered cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;


/// <summary>
/// Several interfaces are implemented here directly, and the reservation, inventory and
/// deterioration calls are routed to fields such as reservers, agentPlanReservableModule, inventory
/// and hp.
/// </summary>
public class Structure : MonoBehaviour, ISelectable, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IDeteriorable, IBuildableObject, IHasInventory, IInventoryOwner, IAnimatorObject {

    [SerializeField] private SelectionHighlight selectionHighlight;
    [SerializeField] private BoxCollider2D structureCollider;
    /// <summary>
    /// Rotation in degrees. SetRotation, RotateLeft, RotateRight and Flip keep it at 0, 90, 180 or
    /// 270, and it forms the "R" part of every animator state key.
    /// </summary>
    [SerializeField] private int rotation;
    /// <summary>
    /// Access points relative to the anchor cell after rotation. TranslateAccessPoints rebuilds
    /// this array from the asset's unrotated array whenever the rotation changes.
    /// </summary>
    [SerializeField] private AccessPointPosition[] accessPointPositions;
    [SerializeField] private Light2D lightComponent;
    [SerializeField] public AudioPlayer audioPlayer;
    
    [Header("Animators")]
    [SerializeField] private SpriteRenderer spriteRednerer;
    [SerializeField] private SpritesheetAnimator spritesheetAnimator;
    [SerializeField] private SpritesheetAnimator shadowSpriteAnimator;
    [SerializeField] private SpritesheetAnimator effectsSpriteAnimator;
    [SerializeField] private GameObject graphicsGO;
    
    private IUIDialogue activeContextMenu;
    private int structureID;
    /// <summary>
    /// Index of the animation set. It is combined with rotation into state keys such as "R90S1" for
    /// all three animators.
    /// </summary>
    private int activeAnimationSetID;
    private float lightAnimationProgress;
    private int activeAnimationLightSetID;
    private StructureAsset structureAsset;
    private IStructureBehavior structureBehavior;
    private Inventory inventory;
    /// <summary>
    /// The anchor cell, taken from the transform when Construct runs. It is used for access points,
    /// the roof check, zone lookups at load time and inventory drops.
    /// </summary>
    private Vector3Int positionInGrid;
    /// <summary>
    /// The covering data from Construct, one entry per cell, each with its allowed floor types.
    /// gridPositions holds just the cells of these entries in the same order.
    /// </summary>
    private List<CoveringPositionData> coveringPositions;
    private List<Vector3Int> gridPositions;
    private Vector2 graphicsOffset;
    private float timePassed;
    /// <summary>
    /// Current health, kept between 0 and structureAsset.maxHP. DeteriorationUtils.GetDamageLevel
    /// reads it to derive damageLevel.
    /// </summary>
    private float hp;
    /// <summary>
    /// The last derived damage level. Every HP change compares the new level to this one, so
    /// beauty, weather protection and the material are updated only when the level actually
    /// changes.
    /// </summary>
    private DamageLevel damageLevel;
    private int variationID;
    /// <summary>
    /// Records which initiator placed the current removal mark. TryMarkForRemoval and
    /// TryRemoveMarkForRemoval compare it against the caller's initiator.
    /// </summary>
    private RemoveStructureInitiatorName removeStructureInitiatorName;
    public bool isMarkedToBeRemoved;
    private static readonly int DamageLevelID = Shader.PropertyToID("_damageLevel");


    /// <summary>
    /// Agents currently present at the structure. The same agent can appear more than once because
    /// ReserveAsTarget does not check for duplicates.
    /// </summary>
    private List<AIAgent> reservers;
    private List<AccessPoint> accessPoints;

    /// <summary>
    /// Holds reservations made by agents' future plan steps, as opposed to the present agents in
    /// reservers. It is saved, loaded and bound together with the structure.
    /// </summary>
    private AgentPlanReservableModule agentPlanReservableModule;

    // These values are set during taxation and used by the taken resource action. They must be cleared
    // after the taken resource action has run.
    private Dictionary<ResourceName, int> movedTaxedResourcesToPay;
    private Dictionary<ResourceName, int> movedTaxesForCurrentSeason;
    private Dictionary<ResourceName, int> movedClergyTaxedResourcesToPay;
    private Dictionary<ResourceName, int> movedClergyTaxesForCurrentSeason;
    /// <summary>
    /// The world time of the last MarkInaccessible call, which IsMarkedInaccessible compares
    /// against the configured timeout. It is saved so the mark survives a reload.
    /// </summary>
    public uint lastInaccessibleMarkTimestamp;

    /// <summary>
    /// Makes AfterLoadingFinished run only once. A second run would add the tick listeners again,
    /// so every day and minute tick would then be handled twice.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished = false;


    /// <summary>
    /// This must run before Init or LoadSaveData, and the transform must already sit at the
    /// placement, because positionInGrid is read from it here. The animators get layered sort
    /// orders: with sortOrder 10, the shadow uses 9, the structure 10 and the effects 11.
    /// </summary>
    public void Construct(int id, StructureAsset structureAsset, int rotation, int variationID, Vector2 offset, int sortOrder, List<CoveringPositionData> collisionMask, Inventory inventory = null) {
        this.structureAsset = structureAsset;
        this.graphicsOffset = offset;
        this.coveringPositions = collisionMask;
        this.variationID = variationID;
        this.structureID = id;
        graphicsGO.transform.localPosition = offset;
        shadowSpriteAnimator.gameObject.transform.localPosition = offset;
        positionInGrid = WorldManager.instance.WorldToCell(this.gameObject.transform.position);
        Vector2Int size = structureAsset.CalculateSize();
        // With no animation sets, the collider takes the asset's cell size, for example 2 by 1 for
        // a two-cell table. Otherwise it takes the bounds of the first keyframe of the first set's
        // first variation at R0.
        if (structureAsset.animations.Length == 0) {
            structureCollider.size = new Vector3(size.x, size.y, 0);
        } else {
            //The collider size is the size of the structure sprite in the direction right (so R0, not with variation or set selected)
            structureCollider.size = structureAsset.animations[0].spriteAnimationByVariationRotations[0].animationR0.keyFrames[0].bounds.size;
        }
        this.inventory = inventory;
        gridPositions = new List<Vector3Int>();
        foreach (CoveringPositionData p in coveringPositions) {
            gridPositions.Add(p.position);
        }
        this.reservers = new List<AIAgent>();
        agentPlanReservableModule = new AgentPlanReservableModule();
        // The world access points are computed here from the raw rotation argument. SetRotation
        // below rebuilds only accessPointPositions and leaves this list alone, so a later rotation
        // change needs UpdateAccessPoints to refresh it.
        this.accessPoints = structureAsset.CalculateAccessPoints(positionInGrid, rotation);
        this.selectionHighlight.SetTargetSize(size);

        //Initialize structure's animation
        var structureAnimations = structureAsset.CreateStructureAnimationClips(variationID);
        spritesheetAnimator.SetAnimationClips(structureAnimations, sortOrder);

        // Set the shadow animation
        shadowSpriteAnimator.SetAnimationClips(structureAsset.CreateShadowAnimationClips(variationID), sortOrder - 1);

        // Set light animation
        effectsSpriteAnimator.SetAnimationClips(structureAsset.CreateLightAnimationClips(variationID), sortOrder + 1);

        // This drives the rotation value through its validation, rebuilds accessPointPositions and
        // selects the first animator state. Unsupported angles leave the serialized default in
        // place.
        SetRotation(rotation);
        UpdateZSorting();

        // The behavior is created after the animators have their clips because some behaviors
        // receive the same clip dictionary. It may be null when the structure name has no case in
        // the factory.
        structureBehavior = CreateStructureBehavior(structureAnimations);

        // Each sprite change can move the pivot, so the depth is recomputed every time the
        // animator swaps sprites.
        spritesheetAnimator.OnSpriteChange.AddListener((int a) => {
            UpdateZSorting();
        });
    }

    /// <summary>
    /// Collects the structure state into one save record. The four tax dictionaries are stored as
    /// null when unset, and LoadSaveData restores that null-versus-empty distinction.
    /// </summary>
    public ISerializableItem Serialize() {
        StructureSaveData data = new StructureSaveData();
        data.behaviorSaveData = (StructureBehaviorSaveData) structureBehavior.Serialize();
        
        data.graphicsOffset = this.graphicsOffset;
        if (inventory != null) {
            data.inventorySaveData = (InventorySaveData) inventory.Serialize();
        } else {
            data.inventorySaveData = null;
        }
        data.rotation = rotation;
        data.setID = activeAnimationSetID;
        data.structureID = this.structureID;
        data.structureName = (int) structureAsset.structureName;
        data.worldPosition = this.gameObject.transform.position;
        data.timePassed = timePassed;
        data.removeStructureInitiatorName = (int) removeStructureInitiatorName;
        data.isMarkedToBeRemoved = isMarkedToBeRemoved;
        data.hp = hp;
        data.agentPlanReservableModule = (AgentPlanReservableModuleSaveData) agentPlanReservableModule.Serialize();
        data.lastInaccessibleMarkTimestamp = lastInaccessibleMarkTimestamp;
        data.variationID = variationID;
        data.movedTaxedResourcesToPay = movedTaxedResourcesToPay != null ? ResourceDictSaveData.Serialize(movedTaxedResourcesToPay) : null;
        data.movedTaxesForCurrentSeason = movedTaxesForCurrentSeason != null ? ResourceDictSaveData.Serialize(movedTaxesForCurrentSeason) : null;
        data.movedClergyTaxedResourcesToPay = movedClergyTaxedResourcesToPay != null ? ResourceDictSaveData.Serialize(movedClergyTaxedResourcesToPay) : null;
        data.movedClergyTaxesForCurrentSeason = movedClergyTaxesForCurrentSeason != null ? ResourceDictSaveData.Serialize(movedClergyTaxesForCurrentSeason) : null;
        return data;
    }

    /// <summary>
    /// Each nested loader is advanced with a single MoveNext, so only the part up to its first
    /// yield runs here. As the note says, the inventory must be loaded before the behavior, and the
    /// set ID must be applied before the behavior load so that the behavior can override it.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData) {
        StructureSaveData data = (StructureSaveData) saveData;
        if (data.inventorySaveData != null && inventory != null) {
            inventory.LoadSaveData(data.inventorySaveData).MoveNext(); //Note: Inventory needs to be loaded before behaviour
        }

        variationID = data.variationID;
        // The set ID applied here is the saved data.setID. The behaviour load that
        // follows may change it.
        SetSetID(data.setID);
        structureBehavior.LoadSaveData(data.behaviorSaveData).MoveNext();
        SetRotation(data.rotation);
        timePassed = data.timePassed;
        removeStructureInitiatorName = (RemoveStructureInitiatorName) data.removeStructureInitiatorName;
        isMarkedToBeRemoved = data.isMarkedToBeRemoved;
        // The saved HP passes through the version patch helper and is then capped at the current
        // maxHP. For example, a saved 150 with maxHP 100 becomes 100.
        hp = VersionPatchUtilities.LoadStructureHPValue(data.hp, structureAsset.maxHP);
        hp = Mathf.Min(hp, structureAsset.maxHP);
        // The damage level is not saved; it is derived again from the restored HP so that the
        // cached value matches hp.
        damageLevel = DeteriorationUtils.GetDamageLevel(this);
        agentPlanReservableModule.LoadSaveData(data.agentPlanReservableModule).MoveNext();
        lastInaccessibleMarkTimestamp = data.lastInaccessibleMarkTimestamp;
        // Each tax dictionary is recreated only when the save held one, so fields that were null
        // at save time stay null after loading.
        if (data.movedTaxedResourcesToPay != null) {
            movedTaxedResourcesToPay = new Dictionary<ResourceName, int>();
            ResourceDictSaveData.LoadSaveData(data.movedTaxedResourcesToPay, movedTaxedResourcesToPay).MoveNext();
        }

        if (data.movedTaxesForCurrentSeason != null) {
            movedTaxesForCurrentSeason = new Dictionary<ResourceName, int>();
            ResourceDictSaveData.LoadSaveData(data.movedTaxesForCurrentSeason, movedTaxesForCurrentSeason).MoveNext();
        }

        if (data.movedClergyTaxedResourcesToPay != null) {
            movedClergyTaxedResourcesToPay = new Dictionary<ResourceName, int>();
            ResourceDictSaveData.LoadSaveData(data.movedClergyTaxedResourcesToPay, movedClergyTaxedResourcesToPay).MoveNext();
        }

        if (data.movedClergyTaxesForCurrentSeason != null) {
            movedClergyTaxesForCurrentSeason = new Dictionary<ResourceName, int>();
            ResourceDictSaveData.LoadSaveData(data.movedClergyTaxesForCurrentSeason, movedClergyTaxesForCurrentSeason).MoveNext();
        }

        yield break;
    }

    /// <summary>
    /// This runs after LoadSaveData. It writes this structure back into every covered map cell and
    /// then lets the behavior, inventory and plan module resolve their references. Unlike Init, it
    /// neither adds the structure to zones nor rolls new HP.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData) {
        StructureSaveData data = (StructureSaveData) saveData;
        foreach (Vector3Int p in gridPositions) {
            WorldManager.instance.mapData[p.x, p.y].structureGO = this.gameObject;
            WorldManager.instance.mapData[p.x, p.y].structure = this;
        }
        structureBehavior.BindSaveData(data.behaviorSaveData).MoveNext();
        
        if (data.inventorySaveData != null && inventory != null) {
            inventory.BindSaveData(data.inventorySaveData).MoveNext();
        }

        agentPlanReservableModule.BindSaveData(data.agentPlanReservableModule).MoveNext();
        yield break;
    }

    /// <summary>
    /// This is the setup for a new placement, the counterpart to the load path. It claims each
    /// covered cell and registers with the zone of each cell that has one; a structure spanning two
    /// cells of one zone calls AddIAITargetable twice on that zone.
    /// </summary>
    public void Init() {
        foreach(Vector3Int p in gridPositions) {
            WorldManager.instance.mapData[p.x, p.y].structureGO = this.gameObject;
            WorldManager.instance.mapData[p.x, p.y].structure = this;
            if(WorldManager.instance.mapData[p.x, p.y].zone != null) {
                WorldManager.instance.mapData[p.x, p.y].zone.AddIAITargetable(this);
            }
        }
        
        // New structures start between 90% and 100% of maxHP. For example, maxHP 200 gives a value
        // from 180 to 200.
        this.hp = this.structureAsset.maxHP * UnityEngine.Random.Range(0.9f, 1.0f);
        this.damageLevel = DeteriorationUtils.GetDamageLevel(this);

        SetSetID(0); //Will spawn with index 0 as set ID and will randomize through behaviour
        structureBehavior.InitData();
        WorldManager.instance.targetConstructedEvent.Invoke(this);
    }

    /// <summary>
    /// This runs for both new and loaded structures once the world is ready. It re-evaluates
    /// walking friction on each covered cell and registers vegetation and blocking data. It also
    /// re-registers repair and removal bookkeeping and finally subscribes to the game clock.
    /// </summary>
    public IEnumerator AfterLoadingFinished() {
        if (hasExecutedAfterLoadingFinished) {
            yield break;
        }
        hasExecutedAfterLoadingFinished = true;
        bool changedWalkingFriction = false;
        foreach (Vector3Int p in gridPositions) {
            changedWalkingFriction |= WorldManager.instance.ReevaluateFriction(p);
        }
        // Doors always trigger the world-changed event even when no friction changed.
        bool updateInaccessibleObjectsInstantly = changedWalkingFriction || GetStructureBehavior() is StructureBehavior.DoorBehavior;
        if (updateInaccessibleObjectsInstantly) {
            WorldManager.instance.InvokeWorldHasChanged(gridPositions, "Structure changed friction or is door");
        }

        foreach(Vector3Int p in gridPositions) {
            // This classification is mirrored in Remove, which unregisters wild plants and rocks
            // as non-tree vegetation, trees from both lists, and everything else as blocking
            // vegetation. A change here needs the matching change there.
            if (structureAsset.structureName == StructureName.WildPlant || structureBehavior is StructureBehavior.RockBehavior) {
                WorldManager.instance.RegisterNonTreeVegetation(p);
            }
            else if (structureBehavior is StructureBehavior.TreeBehavior) {
                WorldManager.instance.RegisterNonTreeVegetation(p);
                WorldManager.instance.RegisterTree(p);
            }
            else {
                WorldManager.instance.RegisterBlockingVegetationAtCell(p);
            }
        }

        // Passing null sizes the collider from the first keyframe of set 0 at the current
        // rotation, or uses a one-cell fallback when there are no clips.
        SetColliderSize(null);
        
        if (inventory != null) {
            inventory.AfterLoadingFinished().MoveNext();
        }

        // Only the anchor cell's zone is used here, whereas GetOwningZone checks every covered
        // cell.
        var zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;

        // Deteriorating structures in a zone without tenure go into the world's unowned repair
        // list, and the Contains check prevents duplicates.
        if (zone != null && structureAsset.deteriorates && zone.GetZoneTenure() == null && !WorldManager.instance.unownedObjectsForRepair.Contains(this)) {
            WorldManager.instance.unownedObjectsForRepair.Add(this);
        }

        // A loaded removal mark is registered again with the zone owner, or with the world's
        // unowned list when there is no owner, and its tilemap marks are repainted.
        if (isMarkedToBeRemoved) {
            if (zone != null) {
                if (zone.GetZoneTenure() != null) {
                    zone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
                } else if (WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false) {
                    WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
                }
            } else if (WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false) {
                WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
            }

            foreach(Vector3Int p in gridPositions) {
                BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Structure, p, 0);
            }
        }
        agentPlanReservableModule.AfterLoadingFinished().MoveNext();
        structureBehavior.AfterLoadingFinished().MoveNext();
        // Both listeners are removed again in Remove. The minute listener exists only for
        // deteriorating assets, matching the condition used there.
        GameManager.instance.onDayTick.AddListener(OnDayTick);
        if (structureAsset.deteriorates) {
            GameManager.instance.onMinuteTick.AddListener(DeterioriationMinuteTick);
            UpdateDeteriorationVisual();
        }
        yield break;
    }

    /// <summary>
    /// The day parameter is compared with fixed values 0 and 2 only. Other days leave the tax
    /// dictionaries untouched.
    /// </summary>
    private void OnDayTick(uint day, uint deltaDays) {
        if (day == 0) {
            // Erase taxes for the current season. Note that this happens at
            // season start (not after payment), as people might have paid taxes early.
            movedTaxesForCurrentSeason = null;
            movedClergyTaxesForCurrentSeason = null;
        }
        // On day 2, the to-pay moves are also dropped. From then on both pairs stay null until
        // SetTempTransferResources sets them again.
        if (day == 2) {
            movedTaxedResourcesToPay = null;
            movedClergyTaxedResourcesToPay = null;
        }
    }

    /// <summary>
    /// HP drops by deltaMinutes times the weather speed times the difficulty multiplier. The
    /// roofless speed applies when the anchor cell has no roof.
    /// </summary>
    private void DeterioriationMinuteTick(uint minute, uint deltaMinutes) {
        // Decay runs only while HP is above 10% of maxHP. With maxHP 100, hp 10.5 still decays and
        // can fall to about 9.7 in one tick, after which the ratio check stops further decay.
        if (structureAsset.deteriorates && hp / structureAsset.maxHP > 0.1f) {
            if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].roof == null) {
                hp -= deltaMinutes * WeatherManager.instance.GetDeteriorationNoRoofSpeed() * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.StructureDegradation);
            } else {
                hp -= deltaMinutes * WeatherManager.instance.GetDeteriorationSpeed() * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.StructureDegradation);
            }

            hp = Mathf.Max(hp, 0);

            DamageLevel newLevel = DeteriorationUtils.GetDamageLevel(this);
            // When the level changes, beauty and weather are told both the old and the new level
            // before the cached level is overwritten, so they can undo the old contribution.
            if (newLevel != damageLevel) {
                BeautyManager.instance.UpdateBeautyByDeterioriation(this, damageLevel, newLevel);
                WeatherManager.instance.UpdateProtectionPercentageByDeterioriation(this, damageLevel, newLevel);

                damageLevel = newLevel;
                UpdateDeteriorationVisual();
            }
        }
    }

    /// <summary>
    /// The depth is written into the root's z as world y plus graphics offset y plus pivot shift,
    /// minus 0.0001. For example, y 5, offset y 0.5 and a pivot at 48 pixels give (48 - 16) / 32 =
    /// 1 and z = 6.4999. A pivot at 16 pixels adds nothing.
    /// </summary>
    public void UpdateZSorting() {
        // Z-Sorting. The origin of structures is not in the center of the sprite. Instead, for
        // large structures, it takes the x/y shift of the sprite and calculates the offset from there. This can
        // cause the origin to be outside the sprite bounds at various points.
        // To correct for this, we use the pivot of the sprite (the exact value of the sprite's origin).
        float pivotYOffset = 0;
        if (spritesheetAnimator.spriteRenderer.sprite != null) {
            pivotYOffset = (spritesheetAnimator.spriteRenderer.sprite.pivot.y - 16) / 32;
        }

        float zSorting = this.gameObject.gameObject.transform.position.y + graphicsOffset.y - 0.0001f + pivotYOffset;
        this.gameObject.transform.position = new Vector3(this.gameObject.gameObject.transform.position.x, this.gameObject.gameObject.transform.position.y, zSorting);

    }

    /// <summary>
    /// This swaps the whole material of the main sprite renderer for the one BuildManager assigns
    /// to the current damage level.
    /// </summary>
    private void UpdateDeteriorationVisual() {
        spriteRednerer.material = BuildManager.instance.GetStructureMaterialByDamageLevel(damageLevel);
    }

    /// <summary>
    /// Creates a behavior by type. To be used when creating or loading
    /// a structure.
    /// </summary>
    /// <param name="spriteAnimations"></param>
    /// <returns></returns>
    private IStructureBehavior CreateStructureBehavior(Dictionary<string, SpritesheetAnimation> spriteAnimations) {

        // This maps each structure name to a behavior instance; the same behavior type is reused
        // across many names with different constructor arguments. Names without a case fall
        // through to the null return at the end.
        switch (structureAsset.structureName) {
            case StructureName.GoodStoneChair:
                return new StructureBehavior.ChairBehavior(this, false, true, 0.1f, spriteAnimations, false, false);
            case StructureName.ExpensiveStoneChair:
                return new StructureBehavior.ChairBehavior(this, false, true, 0.1f, spriteAnimations, false, false);
            case StructureName.SteelBench:
                return new StructureBehavior.ChairBehavior(this, true, true, 0.1f, spriteAnimations, false, false);
            case StructureName.GoodWoodenBench:
                return new StructureBehavior.ChairBehavior(this, true, true, 0.1f, spriteAnimations, false, false);
            case StructureName.GoodStoneBench:
                return new StructureBehavior.ChairBehavior(this, true, true, 0.1f, spriteAnimations, false, false);
            case StructureName.BigStoneTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.BigWoodenTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.ExpensiveBigStoneTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.ExpensiveBigWoodenTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.ExpensiveStoneTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.GoodBigStoneTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.GoodBigWoodenTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.GoodStoneTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.WoodenChair:
                return new StructureBehavior.ChairBehavior(this, false, false, 0.1f, spriteAnimations, false, false);
            case StructureName.GoodWoodenChair:
                return new StructureBehavior.ChairBehavior(this, false, true, 0.1f, spriteAnimations, false, false);
            case StructureName.UpholsteredChair:
                return new StructureBehavior.ChairBehavior(this, false, true, 0.1f, spriteAnimations, false, false);
            case StructureName.StoneChair:
                return new StructureBehavior.ChairBehavior(this, false, false, 0.05f, spriteAnimations, false, false);
            case StructureName.WoodenBench:
                return new StructureBehavior.ChairBehavior(this, true, false, 0.1f, spriteAnimations, false, false);
            case StructureName.StoneBench:
                return new StructureBehavior.ChairBehavior(this, true, false, 0.05f, spriteAnimations, false, false);
            case StructureName.Bookcase:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.RustyBookCase:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.WoodenTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.StrawBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, false);
            case StructureName.StrawDoubleBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, true);
            case StructureName.WoodenBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, false);
            case StructureName.WoodenDoubleBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, true);
            case StructureName.ExpensiveBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, false);
            case StructureName.ExpensiveDoubleBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, true);
            case StructureName.NobleBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, false);
            case StructureName.NobleDoubleBed:
                return new StructureBehavior.BedBehavior(this, spriteAnimations, true);
            case StructureName.Anvil:
                return new StructureBehavior.AnvilBehavior(this);
            case StructureName.CoolingCasket:
                // The two numbers are passed to the casket behavior as given.
                return new StructureBehavior.CoolingCasketBehavior(this, 1, 3);
            case StructureName.Cauldron:
                return new StructureBehavior.CauldronBehavior(this);
            case StructureName.FlailingSpot:
                return new StructureBehavior.FlailingSpotBehavior(this);
            case StructureName.FishingRod:
                return new StructureBehavior.FishingRodBehavior(this);
            case StructureName.Bloomery:
                return new StructureBehavior.BloomeryBehavior(this);
            case StructureName.Trellis:
                // The trellis and the small pot pass a downward vector of half a cell and a
                // quarter cell, while the farming spot and wild plants pass zero.
                return new StructureBehavior.PlantBehavior(this, false, true, new Vector2(0, -0.5f));
            case StructureName.CookingTable:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.SawHorse:
                return new StructureBehavior.MultiWorkStepBehavior(this, new SFXData(SFXName.Drop_Wood));
            case StructureName.Loom:
                return new StructureBehavior.InteractiveStructureBehavior(this, true);
            case StructureName.Windmill:
                return new StructureBehavior.MillBehavior(this);
            case StructureName.Oven:
                return new StructureBehavior.OvenBehavior(this, false);
            case StructureName.BlastFurnace:
                return new StructureBehavior.OvenBehavior(this, true);
            case StructureName.SpinningWheel:
                return new StructureBehavior.InteractiveStructureBehavior(this, true, new SFXData(SFXName.SpinningWheelLoop, 0, 0, true));
            case StructureName.TreeSpot:
                return new StructureBehavior.TreeBehavior(this);
            case StructureName.Well:
                return new StructureBehavior.WellBehavior(this);
            case StructureName.GrindingStone:
                return new StructureBehavior.GrindingStoneBehavior(this);
            case StructureName.WoodenBlock:
                return new StructureBehavior.WoodBlockBehavior(this);
            case StructureName.AlchemistsWorkshop:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.JewelcraftingTable:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.Beehive:
                return new StructureBehavior.BeeHiveBehavior(this);
            case StructureName.Churn:
                return new StructureBehavior.InteractiveStructureBehavior(this, true);
            case StructureName.Altar:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.OutdoorFeeder:
                return new StructureBehavior.FeederBehavior(this);
            case StructureName.FishingNet:
                  return new StructureBehavior.FishingNetBehavior(this);
            case StructureName.DaffodilPot:
                return new StructureBehavior.DecorativePlantBehavior(this);
            case StructureName.PaperDrier:
                // The recipe is looked up in the production library by key when the behavior is
                // created, so the key must exist then.
                return new StructureBehavior.WaitCraftingBehavior(this, EconomyManager.instance.productionRecipesLibrary["DryPaper"], false, false, null);
            case StructureName.PaperSiv:
                return new StructureBehavior.MultiWorkStepBehavior(this, new SFXData(SFXName.Bashing));
            case StructureName.PaperMill:
                return new StructureBehavior.WaitCraftingBehavior(
                    this, 
                    EconomyManager.instance.productionRecipesLibrary["MashRags"], 
                    true, false, new SFXData(SFXName.PaperMashing, 0, 0, true));
            case StructureName.GrapeMashingTub:
                return new StructureBehavior.MashingTubBehavior(this);
            case StructureName.RopeWalk:
                return new StructureBehavior.RopeWalkBehavior(this);
            case StructureName.Chest:
                return new StructureBehavior.StandardStorageBehavior(this, false, true);
            case StructureName.Regal:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.SmallShelves:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.FarmingSpot:
                return new StructureBehavior.PlantBehavior(this, true, true, Vector2.zero);
            case StructureName.WoodenDoor:
                return new StructureBehavior.DoorBehavior(this, false);
            case StructureName.HeavyDoor:
                return new StructureBehavior.DoorBehavior(this, false);
            case StructureName.SteelDoor:
                return new StructureBehavior.DoorBehavior(this, false);
            case StructureName.WattleFenceGate:
                return new StructureBehavior.DoorBehavior(this, true);
            case StructureName.WoodenFenceGate:
                return new StructureBehavior.DoorBehavior(this, true);
            case StructureName.SteelFenceGate:
                return new StructureBehavior.DoorBehavior(this, true);
            case StructureName.SmallRock:
                // The two rock sizes share the argument 1 and the clay rock passes 3.
                return new StructureBehavior.RockBehavior(this, 1);
            case StructureName.BigRock:
                return new StructureBehavior.RockBehavior(this, 1);  
            case StructureName.WildPlant:
                return new StructureBehavior.PlantBehavior(this, false, false, Vector2.zero);
            case StructureName.ClayRock:
                return new StructureBehavior.RockBehavior(this, 3);
            case StructureName.ArtStation:
                return new StructureBehavior.InteractiveStructureBehavior(this, false); 
            case StructureName.SmithingWorkshop:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.BowmakersWorkshop:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.ButchersTable:
                return new StructureBehavior.ButchersTableBehavior(this);
            case StructureName.TailoringWorkshop:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.ExecutionDisplay:
                return new StructureBehavior.ExecutionDisplayBehavior(this);
            case StructureName.Campfire:
                return new StructureBehavior.FireplaceBehavior(this);
            case StructureName.Fireplace:
                return new StructureBehavior.FireplaceBehavior(this);
            case StructureName.GlassFurnace:
                return new StructureBehavior.InteractiveStructureBehavior(this, true); 
            case StructureName.BrewingStation:
                return new StructureBehavior.BrewingStationBehavior(this);
            case StructureName.FilteringTub:
                return new StructureBehavior.FilteringTubBehavior(this);
            case StructureName.LeatherScrapingLog:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.LeatherStretchingFrame:
                return new StructureBehavior.WaitCraftingBehavior(this, EconomyManager.instance.productionRecipesLibrary["StretchLeather"], false, false, null);
            case StructureName.LeatherworkingTable:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.StoneGrave:
                return new StructureBehavior.GraveBehavior(this);
            case StructureName.Storefront:
                return new StructureBehavior.StoreBehavior(this);
            case StructureName.TanningLog:
                return new StructureBehavior.TanningLogBehavior(this);
            case StructureName.TanningPit:
                return new StructureBehavior.TanningPitBehavior(this);
            case StructureName.WoodenGrave:
                return new StructureBehavior.GraveBehavior(this);
            case StructureName.WritingTable:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.ExpensiveWoodenTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.BronzeStatue:
                return new StructureBehavior.DecorativeStructureBehavior(this);
            case StructureName.Bathtub:
                return new StructureBehavior.BathtubBehavior(this);
            case StructureName.StandingCandle:
                return new StructureBehavior.LightsourceBehavior(this);
            case StructureName.OilLamp:
                return new StructureBehavior.LightsourceBehavior(this);
            case StructureName.Lantern:
                return new StructureBehavior.LightsourceBehavior(this);
            case StructureName.LilliePot:
                return new StructureBehavior.DecorativePlantBehavior(this);
            case StructureName.GoldenStatue:
                return new StructureBehavior.DecorativeStructureBehavior(this);
            case StructureName.GoodWoodenTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.SilverStatue:
                return new StructureBehavior.DecorativeStructureBehavior(this);
            case StructureName.StoneStatue:
                return new StructureBehavior.DecorativeStructureBehavior(this);
            case StructureName.StoneTable:
                return new StructureBehavior.TableBehavior(this);
            case StructureName.Barrel:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.SmallBarrel:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.BarrelRails:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.Cabinet:
                return new StructureBehavior.StandardStorageBehavior(this, false, true);
            case StructureName.Drawers:
                return new StructureBehavior.StandardStorageBehavior(this, false, true);
            case StructureName.GroundStorage:
                return new StructureBehavior.GroundStorageBehavior(this);
            case StructureName.GroundDepository:
                return new StructureBehavior.GroundStorageBehavior(this);
            case StructureName.MeatHooks:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.Silo:
                return new StructureBehavior.StandardStorageBehavior(this, false, false);
            
            case StructureName.SmallHomegrowingPot: 
                return new StructureBehavior.PlantBehavior(this, false, true, new Vector2(0, -0.25f));
            
            case StructureName.ChickenBed:
                return new StructureBehavior.EggBedBehavior(this);
            
            
            case StructureName.SpeakingTable:
                return new StructureBehavior.SpeakerTableBehavior(this, false);
            case StructureName.WeaponRack:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.StorageBox:
                return new StructureBehavior.StandardStorageBehavior(this, true, false);
            case StructureName.MemorialGrave:
                return new StructureBehavior.GraveBehavior(this);
            case StructureName.SmallFallenTree:
                return new StructureBehavior.DecorativeStructureBehavior(this);
            case StructureName.BigFallenTree:
                return new StructureBehavior.DecorativeStructureBehavior(this);
            case StructureName.Knackery:
                return new StructureBehavior.KnackeryBehavior(this);
            case StructureName.Bar:
                // The bar and celebration bar share this behavior type and differ only in the
                // boolean. GetAccessPoints also matches on this type to split bar access points.
                return new BarStorageStructureBehavior(this, false);
            case StructureName.CaravanStorage:
                return new StructureBehavior.CaravanStorageBehavior(this);
            case StructureName.Trap:
                return new StructureBehavior.TrapBehavior(this);
            case StructureName.ForestFeeder:
                return new StructureBehavior.ForestFeederBehavior(this);
            case StructureName.Hideout:
                // The hideout and the guard post share the observing behavior with different flags
                // and a factor of 0.6 versus 0.25.
                return new StructureBehavior.ObservingStationBehavior(this, spriteAnimations, true, false, 0.6f);
            case StructureName.MachinimaObject:
                return new StructureBehavior.MachinimaBehavior(this);
            case StructureName.SculptingStation:
                return new StructureBehavior.ScluptingStationBehavior(this);
            case StructureName.JackOLantern:
                return new StructureBehavior.LightsourceBehavior(this);
            case StructureName.TheatreStage:
                return new StructureBehavior.StageBehavior(this, spriteAnimations);
            case StructureName.HoneyExtractor:
                return new StructureBehavior.InteractiveStructureBehavior(this, true);
            case StructureName.CoinmakingWorkshop:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.ApothecaryTable:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.GuardPost:
                return new StructureBehavior.ObservingStationBehavior(this, spriteAnimations, true, true, 0.25f);
            case StructureName.TrainingDummy:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.BuildersDesk:
                    return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.JailBench:
                return new StructureBehavior.ChairBehavior(this, true, false, 0.1f, spriteAnimations, true, false);
            case StructureName.JailChair:
                return new StructureBehavior.ChairBehavior(this, false, false, 0.1f, spriteAnimations, true, false);
            case StructureName.PublicStage:
                return new StructureBehavior.PublicStageBehavior(this);
            case StructureName.TendingStation:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.CelebrationBar:
                return new BarStorageStructureBehavior(this, true);
            case StructureName.Throne:
                // The two throne variants differ from the chairs above only in the last flag,
                // which is true for them.
                return new StructureBehavior.ChairBehavior(this, true, true, 0.1f, spriteAnimations, false, true);
            case StructureName.Mineshaft:
                return new StructureBehavior.MineshaftBehavior(this, spriteAnimations);
            case StructureName.CouncillorChair:
                return new StructureBehavior.ChairBehavior(this, false, true, 0.1f, spriteAnimations, false, false);
            case StructureName.Digsite:
                return new StructureBehavior.InteractiveStructureBehavior(this, false);
            case StructureName.SimpleCouncillorChair:
                return new StructureBehavior.ChairBehavior(this, false, true, 0.1f, spriteAnimations, false, false);
            case StructureName.SimpleThrone:
                return new StructureBehavior.ChairBehavior(this, true, true, 0.1f, spriteAnimations, false, true);
            case StructureName.LoadingSite:
                return new StructureBehavior.LoadingSiteBehavior(this);
        }

        return null;

    }

    /// <summary>
    /// This returns the live list. Remove replaces gridPositions with a new empty list, so a caller
    /// holding the old reference still sees the removed cells.
    /// </summary>
    public List<Vector3Int> GetCollisionMask() {
        return gridPositions;
    }

    /// <summary>
    /// This value is stored here and written to and restored from the save data unchanged.
    /// </summary>
    public float GetTimePassed() {
        return timePassed;
    }

    public void SetTimePassed(float timePassed) {
        this.timePassed = timePassed;
    }

    public void PlaySFX(SFXData sfxData) {
        audioPlayer.PlaySFX(sfxData);
    }

    public void StopSFX() {
        audioPlayer.StopGenerating();
    }

    public void SetBehavior(IStructureBehavior behavior) {
        this.structureBehavior = behavior;
    }

    /// <summary>
    /// The order of steps matters. The behavior is torn down first, then the DB entry is removed
    /// and any removal mark is cleared with the Destruction initiator, which skips the blueprint
    /// checks. The owning zone is read before the cells are cleared, because GetOwningZone relies
    /// on gridPositions.
    /// </summary>
    public void Remove() {
        if (structureBehavior != null) {
            structureBehavior.OnDestroy(); //Do this before removing from active structures since that refreshes sprites
        }

        if (BuildManager.instance != null) {
            BuildManager.instance.structureDB.RemoveFromDB(this.structureID);
        }
        
        if (isMarkedToBeRemoved && BuildManager.instance != null) {
            TryRemoveMarkForRemoval(RemoveStructureInitiatorName.Destruction);
        }
        WorldManager.instance.unownedObjectsForRepair.Remove(this);
        WorldManager.instance.targetHasBeenRemoved.Invoke(this);
        // This must run before gridPositions is replaced below, otherwise the zone lookup would
        // see no cells and return null.
        var owningZone = GetOwningZone();

        // This collects whether any covered cell changed friction once the cell no longer points
        // at this structure; only then is the world-changed event raised.
        bool structureChangedRoad = false;
        for(int i = 0; i < gridPositions.Count; i++) {
            WorldManager.instance.mapData[gridPositions[i].x, gridPositions[i].y].structureGO = null;
            WorldManager.instance.mapData[gridPositions[i].x, gridPositions[i].y].structure = null;
            structureChangedRoad |= WorldManager.instance.ReevaluateFriction(gridPositions[i]);
        }

        // A copy is kept because gridPositions is replaced by an empty list before the event and
        // the vegetation unregistering use the cells.
        List<Vector3Int> removedGridPositions = new List<Vector3Int>(gridPositions);

        // Contents are dropped for the organization owning the zone's tenure, or for the ruling
        // organization when there is no zone or tenure. They are dropped at the anchor cell.
        var activeOrganization = (ActiveOrganization) null;
        if (owningZone != null) {
            var zoneTenure = owningZone.GetZoneTenure();
            if (zoneTenure != null) {
                activeOrganization = zoneTenure.GetOwner();
            }
        }
        if (activeOrganization == null) {
            activeOrganization = PlayerManager.instance.GetActiveRulingOrganization();
        }

        if(inventory != null && activeOrganization != null) {
            inventory.DropFullInventory(activeOrganization, positionInGrid);
        }


        coveringPositions = new List<CoveringPositionData>();
        gridPositions = new List<Vector3Int>();
        if(owningZone != null) {
            owningZone.RemoveIAITargetable(this);
        }
        if(PlayerManager.instance.GetHighlightedObject() == this) {
            PlayerManager.instance.SetHighlightedObject(null);
        }
        GameManager.instance.onDayTick.RemoveListener(OnDayTick);
        if (structureAsset.deteriorates) {
            GameManager.instance.onMinuteTick.RemoveListener(DeterioriationMinuteTick);
        }
        if (structureChangedRoad) {
            WorldManager.instance.InvokeWorldHasChanged(removedGridPositions, "Structure removal changed friction");
        }
        // This mirrors the registration in AfterLoadingFinished. Wild plants and rocks unregister
        // as vegetation, trees also unregister from the tree list, and all others clear blocking
        // vegetation.
        foreach (Vector3Int p in removedGridPositions) {
            if (structureAsset.structureName == StructureName.WildPlant || structureBehavior is StructureBehavior.RockBehavior) {
                WorldManager.instance.UnregisterVegetation(p);
            } else if (structureBehavior is StructureBehavior.TreeBehavior) {
                WorldManager.instance.UnregisterVegetation(p);
                WorldManager.instance.UnregisterTree(p);
            } else {
                WorldManager.instance.UnregisterBlockingVegetationAtCell(p);
            }
        }
    }

    public Light2D GetLightSource() {
        return lightComponent;
    }

    public int GetNumID() {
        return structureID;
    }

    public void OnPrepareDestroyDBItem() {
    }

    public void OnDestroyDBItem() {
    }

    /// <summary>
    /// The ID is built by putting "S_" in front of the numeric ID, so structure 42 becomes "S_42".
    /// </summary>
    public string GetID() {
        return "S_" + structureID;
    }

    public int GetActiveAnimationSetID() {
        return activeAnimationSetID;
    }

    public SpriteRenderer GetSpriteRenderer() {
        return spriteRednerer;
    }

    public Transform GetGraphicsTransform() {
        return graphicsGO.transform;
    }
    public Vector2 GetGraphicsOffset() {
        return graphicsOffset;
    }

    public StructureAsset GetStructureAsset() {
        return structureAsset;
    }

    public IStructureBehavior GetStructureBehavior() {
        return structureBehavior;
    }

    public Vector3Int GetPosInGrid() {
        return positionInGrid;
    }

    /// <summary>
    /// For the fishing rod, this returns only the first covered cell whose terrain is water, for
    /// example the second cell of a two-cell rod standing on a shore. When no cell is water, and
    /// for every other structure, it returns the live list of all covered cells.
    /// </summary>
    public List<Vector3Int> GetRotateToPosInGrid() {
        if(structureAsset.structureName == StructureName.FishingRod) {
            foreach(Vector3Int potentialRotationPosition in gridPositions) {
                if(WorldManager.instance.mapData[potentialRotationPosition.x, potentialRotationPosition.y].terrainType == TerrainTypeName.Water) {
                    List<Vector3Int> singleElementList = new List<Vector3Int>();
                    singleElementList.Add(potentialRotationPosition);
                    return singleElementList;
                }
            }
            return gridPositions;
        } else {
            return gridPositions;
        }
    }

    public string GetTargetableDisplayName() {
        return LocalizationManager.GetDisplayName(structureAsset.structureName);
    }

    public int GetRotation() {
        return rotation;
    }

    public bool IsRotatable() {
        return structureAsset.isRotatable;
    }

    /// <summary>
    /// Only agents present in reservers are counted; planned reservations in
    /// agentPlanReservableModule are not included.
    /// </summary>
    public int GetReservationAmount() {
        return reservers.Count;
    }

    public void ToggleAnimation(bool val) {
        spritesheetAnimator.ToggleAnimation(val);
    }

    public SpritesheetAnimator GetSpritesheetAnimator() {
        return spritesheetAnimator;
    }

    #region Access Point
    /// <summary>
    /// Returns a sorted collection of unreserved, valid access points (not on shapes tile that is not on the zone)
    /// </summary>
    /// <param name="targetPos"></param>
    /// <param name="aiAgent"></param>
    /// <returns></returns>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent) {

        // The result starts as all world access points. For stores, bars, stages and four named
        // structures, the agent's current activity narrows it to specific indices; for example, a
        // storefront gives OccupyStoreActivity index 0 and any other activity index 1. No plan
        // step or a RemoveStructure activity keeps all points. The chosen points are then filtered
        // for validity and sorted by distance to targetPos.
        List<IGridObject> usedAccessPoints = new(accessPoints);
            if (aiAgent.CAPlanStep != null && aiAgent.CAPlanStep.activity is not RemoveStructure)
            {
                // The switch checks the behavior's type first and only reaches the name-based
                // cases through the default branch. A structure whose behavior matches a type case
                // never reaches the name cases.
                switch (structureBehavior)
                {
                    case StructureBehavior.StoreBehavior:
                        if (aiAgent.CAPlanStep.activity is OccupyStoreActivity ||
                            aiAgent.CAPlanStep.activity is StoreInTargetActivity ||
                            aiAgent.CAPlanStep.activity is ACEmptyAfterOccupyStore ||
                            aiAgent.CAPlanStep.activity is ACEmptyStore)
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                        }
                        else
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                        }
                        break;
                    // The bar serves refill and occupy activities from index 0. Other users get
                    // indices 1 and 2 when the asset defines at least three points, otherwise
                    // index 1.
                    case BarStorageStructureBehavior:
                        if (aiAgent.CAPlanStep.activity is OccupyBarActivity ||
                            aiAgent.CAPlanStep.activity is StoreInTargetActivity ||
                            aiAgent.CAPlanStep.activity is ACRefillBar)
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                        }
                        else if (accessPoints.Count > 2)
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[1], accessPoints[2] };
                        }
                        else
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                        }
                        break;
                    case StructureBehavior.StageBehavior:
                        if (aiAgent.CAPlanStep.activity is ACPlayAtTheatre)
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                        }
                        else
                        {
                            usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                        }
                        break;
                    default:
                        switch (structureAsset.structureName)
                        {
                            case StructureName.WritingTable:
                                // Only an agent that already has the skill being transferred
                                // stands at index 0; learners and any other activity use index 1.
                                if ((aiAgent.CAPlanStep.activity is ACTransferSkill transferSkillActivity) &&
                                    (aiAgent.AIAgentType as ActiveNPC).worldNPC.HasSkill(transferSkillActivity.skillName))
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                                }
                                else
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                                }
                                break;

                            case StructureName.TendingStation:
                                // Index 0 is used only while a doctor's tending step has a
                                // cooperative partner; otherwise index 1 is used.
                                if (aiAgent.CAPlanStep.activity is ACTendByDoctorWithStructure
                                    && aiAgent.CAPlanStep.cooperativePartner != null)
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                                }
                                else
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                                }
                                break;

                            case StructureName.TrainingDummy:
                                // Only ranged training uses index 1; melee training and every
                                // other activity at the dummy use index 0.
                                if (aiAgent.AIAgentType.HasRangedWeaponEquipped()
                                    && aiAgent.CAPlanStep.activity is ACTrainFightingSkill)
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                                }
                                else
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                                }
                                break;

                            case StructureName.Altar:
                                // Only a blessing by someone other than a minister uses index 1.
                                // The minister and all other activities use index 0.
                                if (aiAgent.CAPlanStep.activity is ACPerformBlessing &&
                                    (aiAgent.AIAgentType as ActiveNPC).baseNPC.GetImportantPersonType() != ImportantPersonType.Minister)
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[1] };
                                }
                                else
                                {
                                    usedAccessPoints = new List<IGridObject>() { accessPoints[0] };
                                }
                                break;

                            default:
                                break;
                        }
                        break;
                }
            }

        //Filter valid grid objects
        List<IGridObject> validAccessPoints = GridObjectUtils.FilterValidGridObjects(usedAccessPoints);

        //Sort by pathing factor
        validAccessPoints = GridObjectUtils.SortGridObjectsByDistanceToTarget(validAccessPoints, targetPos);

        List<AccessPoint> result = new List<AccessPoint>();

        // The filtering and sorting helpers work on IGridObject, so the entries are cast back to
        // AccessPoint here. Every entry came from accessPoints, so the casts hold.
        for (int i = 0; i < validAccessPoints.Count; i++) {
            result.Add((AccessPoint)validAccessPoints[i]);
        }
        

        return result;
    }
    public List<AccessPoint> GetAllAccessPoints() {
        return accessPoints;
    }
    #endregion

    #region Reservation
    /// <summary>
    /// Gets all reservers
    /// </summary>
    /// <returns></returns>
    public List<AIAgent> GetReservers() {
        return reservers;
    }

    /// <summary>
    /// Reserves the AIAgent as being present at this structure. Does not check for can reserve!
    /// </summary>
    /// <param name="aiAgent"></param>
    public void ReserveAsTarget(AIAgent aiAgent) {
        // There is no capacity check here, so callers must consult CanReserve first. Adding the
        // same agent twice makes it count twice.
        reservers.Add(aiAgent);
    }

    /// <summary>
    /// Releases the AIAgent from this structure. It is no longer reserved as being present.
    /// </summary>
    /// <param name="aiAgent"></param>
    public void FreeAsTarget(AIAgent aiAgent) {
        // List.Remove drops only the first match, so an agent added twice stays reserved after one
        // free.
        reservers.Remove(aiAgent);
    }

    /// <summary>
    /// Can be reserved by another AIAgent
    /// </summary>
    /// <returns></returns>
    public bool CanReserve() {
        // This compares present reservers with the asset's maxUsers. For example, with maxUsers 2
        // and two agents present, it returns false.
        return reservers.Count < structureAsset.maxUsers;
    }

    public int GetMaxReservers() {
        return structureAsset.maxUsers;
    }

    /// <summary>
    /// Any AIAgents reserving this structure?
    /// </summary>
    /// <returns></returns>
    public bool IsReserved() {
        return reservers.Count > 0;
    }
    #endregion

    #region ISelectable Implementation
    public string GetUIDetailText() {
        return structureBehavior.GetUIBehaviorDetailText();
    }

    /// <summary>
    /// A call with true while the structure is already highlighted takes the else branch, so it
    /// switches the highlight off and closes the menu. When switching on, one context menu is
    /// chosen by behavior type, or else by the asset having an inventory. Each menu is anchored at
    /// the grid position plus the collider offset plus 0.5 right and one cell up.
    /// </summary>
    public void ToggleHighlight(bool val) {
        if (val && !IsHighlighted()) {
            selectionHighlight.HighlightOn();
            if(structureBehavior is StructureBehavior.FeederBehavior) {
                StructureBehavior.FeederBehavior behavior = structureBehavior as StructureBehavior.FeederBehavior;
                activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.FeederContextMenu);
                UIFeederDetailContextMenu feederMenu = activeContextMenu as UIFeederDetailContextMenu;

                feederMenu.Init(GetPosInGrid() + new Vector3(structureCollider.offset.x + 0.5f, structureCollider.offset.y + 1f), behavior);
                feederMenu.Open();
            } else if(structureBehavior is StructureBehavior.GroundStorageBehavior) {
                StructureBehavior.GroundStorageBehavior behavior = structureBehavior as StructureBehavior.GroundStorageBehavior;
                activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.GroundStorageContextMenu);
                UIGroundStorageDetailContextMenu groundStorageDetailContextMenu = activeContextMenu as UIGroundStorageDetailContextMenu;

                groundStorageDetailContextMenu.Init(GetPosInGrid() + new Vector3(structureCollider.offset.x + 0.5f, structureCollider.offset.y + 1f), this, behavior);
                groundStorageDetailContextMenu.Open();
            } else if(structureBehavior is StructureBehavior.MachinimaBehavior) {
                StructureBehavior.MachinimaBehavior behavior = structureBehavior as StructureBehavior.MachinimaBehavior;
                activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.MachinimaContextMenu);
                UIMachinimaContextMenu machinimaDetailContextMenu = activeContextMenu as UIMachinimaContextMenu;

                machinimaDetailContextMenu.Init(GetPosInGrid() + new Vector3(structureCollider.offset.x + 0.5f, structureCollider.offset.y + 1.0f), behavior);
                machinimaDetailContextMenu.Open();
            } else if(structureBehavior is StructureBehavior.LoadingSiteBehavior loadingSiteBehavior) {
                activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.LoadingSiteContextMenu);
                UILoadingSiteContextMenu loadingSiteContextMenu = activeContextMenu as UILoadingSiteContextMenu;

                loadingSiteContextMenu.Init(GetPosInGrid() + new Vector3(structureCollider.offset.x + 0.5f, structureCollider.offset.y + 1.0f), this, loadingSiteBehavior);
                loadingSiteContextMenu.Open();
            } else if (structureAsset.inventoryType != InventoryType.None) {
                activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.StructureContextMenu);
                UIInventoryContextMenu itemMenu = activeContextMenu as UIInventoryContextMenu;
                // This cast gives null for non-store structures, and the inventory menu receives
                // it as is.
                StructureBehavior.StoreBehavior store = structureBehavior as StructureBehavior.StoreBehavior;

                itemMenu.Init(GetPosInGrid() + new Vector3(structureCollider.offset.x + 0.5f, structureCollider.offset.y + 1f), this, store);
                itemMenu.Open();
            }
        } else {
            selectionHighlight.HighlightOff();

            // The field is cleared before the UI manager closes the menu, so a structure without
            // an open menu does not close someone else's.
            if (activeContextMenu != null) {
                activeContextMenu = null;
                UIManager.instance.CloseUIContextMenu(true);
            }
        }
    }

    public bool IsHighlighted() {
        return selectionHighlight.IsHighlighted();
    }
    #endregion

    #region Animation/Spriting
    /// <summary>
    /// Used during generation to set structure asset for compatibility in calls
    /// Should not be used to set a valid structure!
    /// </summary>
    /// <param name="structureAsset"></param>
    public void SetStructureAssetForPreview(StructureAsset structureAsset) {
        // This gives a preview instance an asset so that rotation and set calls work. It relies on
        // the rest of the preview state already being set up, and it does not build a behavior or
        // access points.
        this.structureAsset = structureAsset;
        SetSetID(0);
        SetRotation(0);
        variationID = 0;
    }

    public AccessPointPosition[] GetRelativeAccessPoints() {
        return accessPointPositions;
    }
    /// <summary>
    /// All three animators receive the same key, for example "R90S2" for rotation 90 and set 2.
    /// Their clip dictionaries therefore have to share key names. Null animators are skipped.
    /// </summary>
    public void RefreshSpriteAnimator() {
        // structure
        if (spritesheetAnimator != null) {
            spritesheetAnimator.SetState("R" + rotation + "S" + activeAnimationSetID);
        }

        // shadow
        if (shadowSpriteAnimator != null) {
            shadowSpriteAnimator.SetState("R" + rotation + "S" + activeAnimationSetID);
        }

        // effects
        if (effectsSpriteAnimator != null) {
            effectsSpriteAnimator.SetState("R" + rotation + "S" + activeAnimationSetID);
        }
    }

    public int GetNumAnimations() {
        return structureAsset.animations.Length;
    }

    /// <summary>
    /// Any id up to and including the number of animation sets is accepted. With three sets, ids 0
    /// to 3 are stored and 4 returns false without changing anything.
    /// </summary>
    public bool SetSetID(int id) {
        if (id > structureAsset.animations.Length) {
            return false;
        }
        this.activeAnimationSetID = id;
        RefreshSpriteAnimator();
        return true;
    }

    /// <summary>
    /// Only 0, 90, 180, 270 and 360 are accepted, and 360 is stored as 0. Any other value, such as
    /// 45 or -90, is ignored silently. Unlike the rotate methods, this does not refresh the
    /// behavior's sprite or recompute the world access points.
    /// </summary>
    public void SetRotation(int r) {
        if(r < 0 || r > 360) {
            return;
        }
        switch (r) {
            case 0:
            case 90:
            case 180:
            case 270:
            case 360:
                if(r == 360) {
                    r = 0;
                }
                this.rotation = r;
                TranslateAccessPoints();
                RefreshSpriteAnimator();
                break;
        }
    }
    /// <summary>
    /// Applies default values to grid position and rotation
    /// </summary>
    public void UpdateAccessPoints() {
        // This rebuilds the world access points from the anchor cell and the current rotation. The
        // rotate methods change only the relative positions, so callers need this afterwards for
        // the world list to follow.
        this.accessPoints = structureAsset.CalculateAccessPoints(positionInGrid, rotation);
    }

    /// <summary>
    /// This turns clockwise by 90 degrees. A rotation of 0 is first raised to 360, so 0 becomes
    /// 270, and 270 becomes 180.
    /// </summary>
    public void RotateRight() {
        if(rotation == 0) {
            rotation = 360;
        }
        rotation -= 90;
        TranslateAccessPoints();
        RefreshSpriteAnimator();
        if(structureBehavior != null) {
            structureBehavior.RefreshSprite();
        }
    }

    /// <summary>
    /// This turns counterclockwise by 90 degrees with wrap-around: 270 plus 90 gives 360, which is
    /// stored as 0.
    /// </summary>
    public void RotateLeft() {
        rotation += 90;
        if(rotation == 360) {
            rotation = 0;
        }
        TranslateAccessPoints();
        RefreshSpriteAnimator();
        if (structureBehavior != null) {
            structureBehavior.RefreshSprite();
        }
    }

    /// <summary>
    /// This adds 180 degrees, so 0 and 180 swap, and 90 and 270 swap. A rotation outside these four
    /// values is left unchanged but still refreshes the animators.
    /// </summary>
    public void Flip() {
        if(rotation == 0) {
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
        if (structureBehavior != null) {
            structureBehavior.RefreshSprite();
        }
    }


    /// <summary>
    /// Without a sprite, the first keyframe of set 0 at the current rotation is used, whatever set
    /// is active. The key "R{rotation}S0" must therefore exist in the animator's clips. With no
    /// clips, a one-cell collider is used.
    /// </summary>
    public void SetColliderSize(Sprite sprite = null) {
        if (sprite == null) {
            if (spritesheetAnimator.GetAnimationClips().Count == 0) {
                SetColliderSize(Vector2.one, new Vector2(0.5f, 0.5f), 32);
            } else {
                SetColliderSize(spritesheetAnimator.GetAnimationClips()["R" + this.rotation + "S0"].keyFrames[0]);
            }

        } else {
            SetColliderSize(sprite.bounds.size, sprite.pivot, sprite.pixelsPerUnit);
        }
    }

    /// <summary>
    /// The offset moves the collider centre from the sprite's pivot to its geometric middle, plus
    /// the graphics offset. For example, size (2, 1), pivot (16, 16) pixels, 32 pixels per unit and
    /// a zero graphics offset give (1, 0.5) - (0.5, 0.5) = (0.5, 0). The selection highlight is
    /// given the same size and offset.
    /// </summary>
    private void SetColliderSize(Vector2 size, Vector2 spritePivot, float spritePixelsPerUnit) {
        Vector2 offset = graphicsOffset + (size / 2 - spritePivot / spritePixelsPerUnit); // We're not in the middle of a tile, so offset this. Offset is shifted offset by half a tile and the pivot
        this.structureCollider.size = size;
        this.structureCollider.offset = offset;
        selectionHighlight.SetTargetSize(size);
        selectionHighlight.SetOffset(offset);
    }



    #endregion

    #region Access Points

    /// <summary>
    /// This assigns the asset's array itself rather than a copy. TranslateAccessPoints later
    /// allocates a fresh array, so the asset's data is not written there.
    /// </summary>
    public void DefaultAccessPoints() {
        this.accessPointPositions = structureAsset.accessPointsWithDirection;
    }

    /// <summary>
    /// This rotates each relative position about the anchor. At 90, (x, y) becomes (-y, x), so (1,
    /// 0) becomes (0, 1). At 180 it becomes (-x, -y), and every other value uses the 270 rule (y,
    /// -x), so (1, 0) becomes (0, -1). Directions are turned by the same rotation, and the
    /// secondary flag is copied.
    /// </summary>
    private void TranslateAccessPoints() {

        AccessPointPosition[] tempAP = structureAsset.accessPointsWithDirection;
        accessPointPositions = new AccessPointPosition[structureAsset.accessPointsWithDirection.Length];

        if (rotation == 0) {
            for (int j = 0; j < accessPointPositions.Length; j++) {
                accessPointPositions[j].relativePosition.x = tempAP[j].relativePosition.x;
                accessPointPositions[j].relativePosition.y = tempAP[j].relativePosition.y;
                accessPointPositions[j].direction = Utils.TranslateFacingDirection(tempAP[j].direction, rotation);
                accessPointPositions[j].isSecondary = tempAP[j].isSecondary;
            }
        } else if (rotation == 90) {
            for (int j = 0; j < accessPointPositions.Length; j++) {
                accessPointPositions[j].relativePosition.x = -tempAP[j].relativePosition.y;
                accessPointPositions[j].relativePosition.y = tempAP[j].relativePosition.x;

                accessPointPositions[j].direction = Utils.TranslateFacingDirection(tempAP[j].direction, rotation);
                accessPointPositions[j].isSecondary = tempAP[j].isSecondary;
            }
        } else if (rotation == 180) {
            for (int j = 0; j < accessPointPositions.Length; j++) {
                accessPointPositions[j].relativePosition.x = -tempAP[j].relativePosition.x;
                accessPointPositions[j].relativePosition.y = -tempAP[j].relativePosition.y;

                accessPointPositions[j].direction = Utils.TranslateFacingDirection(tempAP[j].direction, rotation);
                accessPointPositions[j].isSecondary = tempAP[j].isSecondary;
            }
        } else {
            for (int j = 0; j < accessPointPositions.Length; j++) {
                accessPointPositions[j].relativePosition.x = tempAP[j].relativePosition.y;
                accessPointPositions[j].relativePosition.y = -tempAP[j].relativePosition.x;

                accessPointPositions[j].direction = Utils.TranslateFacingDirection(tempAP[j].direction, rotation);
                accessPointPositions[j].isSecondary = tempAP[j].isSecondary;
            }
        }
    }

    #endregion
    #region Removal
    /// <summary>
    /// A structure marked by a blueprint cannot be marked again, and the same initiator cannot mark
    /// it twice. Another initiator replaces the stored initiator. Any decoration blueprint on
    /// layers 0 to 4 of any covered cell also blocks the mark. On success, the cells are painted,
    /// owners are notified and overlapping objects are marked too.
    /// </summary>
    public bool TryMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName) {
        if (isMarkedToBeRemoved && this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint) {
            return false; //Cannot mark for removal if this is a blueprint already.
        }
        if (isMarkedToBeRemoved == true && removeStructureInitiatorName == this.removeStructureInitiatorName) {
            return false; //Already marked for removal by the same initiating blueprint.
        }

        //No decoration blueprints can overlap with this structure
        foreach (Vector3Int p in gridPositions) {
            for (int i = 0; i < 5; i++) {
                if (WorldManager.instance.mapData[p.x, p.y].decorationBlueprint[i] != null) {
                    return false;
                }
            }
        }

        foreach (Vector3Int p in gridPositions) {
            BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Structure, p, 0);
        }


        this.removeStructureInitiatorName = removeStructureInitiatorName;
        this.isMarkedToBeRemoved = true;

        // The owner is notified once per covered cell, so a four-cell structure in one owned zone
        // calls AddObjectMarkedToBeRemoved four times. For the unowned list, the Contains check
        // keeps a single entry.
        foreach (Vector3Int p in gridPositions) {
            Zone zone = WorldManager.instance.mapData[p.x, p.y].zone;
            if (zone != null) {
                if (zone.GetZoneTenure() != null) {
                    zone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
                } else if(WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false) {
                    WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
                }
            } else if (WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false) {
                WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
            }
        }

        //Special case: The structure removal GUI only lets people remove something from a single tile, but to cover special cases, it is necessary
        //to know overlapping regions from structures that overlap /other/ tiles too.
        for (int i = 0; i < 5; i++) {
            BuildManager.instance.TryMarkObjectsForRemoval((int) BuildableObjectType.Structure, gridPositions, removeStructureInitiatorName, i);
        }
        

        return true;
    }

    /// <summary>
    /// This refuses when no mark exists, or when both the stored and the requesting initiators are
    /// Blueprint. Any initiator other than Destruction must also pass the blueprint checks below.
    /// Remove uses Destruction so that a structure being destroyed always loses its mark.
    /// </summary>
    public bool TryRemoveMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName) {
        if (isMarkedToBeRemoved == false) {
            return false; //Removal mark already removed.
        }
        if (this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint && removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint) {
            return false; // Cannot remove marks of structures that are marked with blueprints.
        }
        if (removeStructureInitiatorName != RemoveStructureInitiatorName.Destruction) {
            //Checks for all blocking blueprints
            if (structureAsset.allowFloorReplacement) {
                foreach (Vector3Int p in gridPositions) {
                    if (WorldManager.instance.mapData[p.x, p.y].floorBlueprint != null) {
                        return false; //No easy way to know if it's "this structure's" floor or another, but we can check for one existing
                    }
                }
            }
            foreach (Vector3Int p in gridPositions) {
                if (WorldManager.instance.mapData[p.x, p.y].structureBlueprint != null) {
                    return false;
                }
                if (WorldManager.instance.mapData[p.x, p.y].wallBlueprint != null) {
                    return false;
                }
                // A roof blueprint blocks unmarking only for tree spots.
                if (WorldManager.instance.mapData[p.x, p.y].roofBlueprint != null && structureAsset.structureName == StructureName.TreeSpot) {
                    return false;
                }
            }
            //Structure blueprints around this structure that need their primary access points cleared
            foreach (Vector3Int p in gridPositions) {
                // A neighbouring structure blueprint that needs its primary access points cleared
                // keeps this mark in place when one of its access points lands on a covered cell.
                // For example, a blueprint east of cell p with an access point at p returns false.
                foreach (IGridObject surrounding in GridObjectUtils.FilterValidGridObjects(GridObjectUtils.GetSurroundingPositions(p, false, true), false)) {
                    Vector3Int surroundingPos = surrounding.GetPosInGrid();
                    Blueprint blueprint = WorldManager.instance.mapData[surroundingPos.x, surroundingPos.y].structureBlueprint;
                    if (blueprint != null && (blueprint.GetBuildableObjectAsset() as StructureAsset).clearPrimaryAccessPoints) {
                        foreach (AccessPoint accessPoint in blueprint.GetAccessPoints(surroundingPos, null)) {
                            if (accessPoint.GetPosInGrid() == p) {
                                return false;
                            }
                        }
                    }
                }
            }
        }
        // Unmarking notifies only zone owners here. The stored initiator name is left as it was,
        // and the mark is passed on to overlapping objects on all five layers.
        this.isMarkedToBeRemoved = false;
        foreach (Vector3Int p in gridPositions) {
            BuildManager.instance.EraseRemovalMarkTilemapVisual(BuildMenuAssetType.Structure, p, 0);
            Zone zone = WorldManager.instance.mapData[p.x, p.y].zone;
            if (zone != null) {
                if (zone.GetZoneTenure() != null) {
                    zone.GetZoneTenure().GetOwner().RemoveObjectMarkedToBeRemoved(this);
                }
            }
        }
        BlueprintManager.instance.OnMarkForRemovalRemoved(this);
        

        for (int i = 0; i < 5; i++) {
            BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Structure, gridPositions, removeStructureInitiatorName, i);
        }

        return true;
        
    }

    public bool IsMarkedForRemoval() {
        return isMarkedToBeRemoved;
    }

    /// <summary>
    /// The break leaves only the layer loop, but once any decoration is found on any layer of any
    /// covered cell, the result is false.
    /// </summary>
    public bool CanBeRemoved() {
        bool noDecorationsOnStructure = true;
        foreach(Vector3Int p in gridPositions) {
            for(int i = 0; i < 5; i++) {
                if (BuildManager.instance.GetBuildableObject(p, BuildableObjectType.Decoration, i) != null) {
                    noDecorationsOnStructure = false;
                    break;
                }
            }
        }
        return noDecorationsOnStructure;
    }

    public IBuildableObjectAsset GetBuildableObjectAsset() {
        return structureAsset;
    }
    #endregion

    #region HP

    public float GetHP() {
        return hp;
    }

    public float GetMaxHP() {
        return structureAsset.maxHP;
    }

    public bool Deteriorates() {
        return structureAsset.deteriorates;
    }

    public DamageLevel GetDeterioration() {
        return damageLevel;
    }

    /// <summary>
    /// A repair rolls HP anew to between 90% and 100% of maxHP, as Init does, and then notifies
    /// beauty and weather only if the damage level changed.
    /// </summary>
    public void RepairDeterioration() {
        this.hp = this.structureAsset.maxHP * UnityEngine.Random.Range(0.9f, 1.0f);
        DamageLevel newLevel = DeteriorationUtils.GetDamageLevel(this);
        if (newLevel != damageLevel) {
            BeautyManager.instance.UpdateBeautyByDeterioriation(this, damageLevel, newLevel);
            WeatherManager.instance.UpdateProtectionPercentageByDeterioriation(this, damageLevel, newLevel);

            damageLevel = newLevel;
            UpdateDeteriorationVisual();
        }
    }

    #endregion
    #region Ownership
    /// <summary>
    /// Gets the zone that this structure belongs to. May be null.
    /// </summary>
    /// <returns></returns>
    public Zone GetOwningZone() {
        // A single zone is returned only when every zoned cell shares it. For example, cells in
        // zone A and in no zone return A, cells split between A and B return null, and no zoned
        // cells return null.
        Zone owningZone = null;
        foreach(Vector3Int p in gridPositions) {
            Zone zone = WorldManager.instance.mapData[p.x, p.y].zone;
            if (zone == null) {
                continue;
            }
            if (owningZone == null) {
                owningZone = zone;
                continue;
            }
            if (owningZone != zone) {
                return null;
            }
        }
        return owningZone;
    }

    /// <summary>
    /// This returns true only when at least one covered cell lies in the given zone and no cell
    /// lies in another zone. Passing null returns false.
    /// </summary>
    public bool IsOwnedByZone(Zone zone) {
        bool ownedAnywhere = false;
        foreach (Vector3Int p in gridPositions) {
            Zone structureZone = WorldManager.instance.mapData[p.x, p.y].zone;
            if (structureZone == null) {
                continue;
            }
            if (structureZone != zone) {
                return false;
            }
            ownedAnywhere = true;
        }
        return ownedAnywhere;
    }

    /// <summary>
    /// This runs once per covered cell, so a zone covering several cells gets several remove calls
    /// for this structure.
    /// </summary>
    public void RemoveFromOverlappingZones() {
        foreach (Vector3Int p in gridPositions) {
            Zone zone = WorldManager.instance.mapData[p.x, p.y].zone;
            if (zone != null) {
                zone.RemoveIAITargetable(this);
            }
        }
    }

    /// <summary>
    /// The structure is added only when all of its zoned cells agree on one zone; split or unzoned
    /// structures stay unassigned.
    /// </summary>
    public void TryAssignToOwningZone() {
        Zone zoneOfStructure = GetOwningZone();
        if (zoneOfStructure != null) {
            zoneOfStructure.AddIAITargetable(this);
        }
    }

    #endregion

    #region AIResourceFlowTarget
    /// <summary>
    /// Every resource with a free, unreserved amount is reserved and spent from the inventory, then
    /// dropped as a pile at the NPC's cell rather than the structure's. For example, 10 wood with 3
    /// reserved drops 7.
    /// </summary>
    public void DropResourcesNotReserved(ActiveNPC npc) {
        if (inventory != null) {
            List<ResourceCostTuple> resourcesToDrop = new List<ResourceCostTuple>();
            foreach (KeyValuePair<ResourceName, Resource> kvp in inventory.GetAllowedResourceContent()) {
                if (kvp.Value.GetFreeAmount() > 0) {
                    resourcesToDrop.Add(new ResourceCostTuple(kvp.Key, kvp.Value.GetFreeAmount()));
                }
            }

            if (resourcesToDrop.Count > 0) {
                ResourceTicket ticket = inventory.ReserveResources(resourcesToDrop, npc);
                inventory.SpendResources(ticket);
                var activeOrganization = npc.GetActiveOrganization();
                EconomyManager.instance.DropTrashpile(resourcesToDrop, null, npc.GetPosInGrid(), activeOrganization, false, false);
            }
        }
    }

    #endregion

    #region HasInventory
    public IInventoryView GetInventory() {
        return inventory;
    }

    #endregion

    #region InventoryOwner
    public Sprite GetInventoryIcon() {
        return structureAsset.menuSprite;
    }

    public string GetInventoryOwnerName() {
        return LocalizationManager.GetDisplayName(structureAsset.structureName);
    }
    #endregion

    #region PlannableAgentReservableTarget
    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep) {
        agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep) {
        agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
    }
    /// <summary>
    /// This returns true as soon as any present reserver other than ignoreAgent is found. Otherwise
    /// the planned reservations decide.
    /// </summary>
    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent) {
        foreach(AIAgent agent in reservers) {
            if(agent != ignoreAgent) {
                return true;
            }
        }

        return agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
    }

    /// <summary>
    /// The present reservers are appended to the list the module returns. An agent that is both
    /// planned and present appears twice.
    /// </summary>
    public List<AIAgent> GetCurrentAndPlannedReservers() {
        List<AIAgent> plannedReservers = agentPlanReservableModule.GetReservers();

        plannedReservers.AddRange(reservers);

        return plannedReservers;
    }
    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity() {
        List<ReserverWithActivity> result = agentPlanReservableModule.GetReserversWithActivity();

        foreach (AIAgent reserver in reservers) {
            // A present agent without a current plan step is listed with a null activity.
            result.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
        }

        return result;
    }
    public List<PlannedAgents> GetPlannedReserversWithPlanStep() {
        return agentPlanReservableModule.GetPlannedReserversWithPlanStep();
    }

    #endregion
    #region Wealth
    /// <summary>
    /// Wealth is the asset's build cost priced through its salvage ratio, plus the inventory's own
    /// wealth when one exists.
    /// </summary>
    public int GetWealthValue() {
        int wealth = Utils.CalculatePrice(structureAsset.GetResourceCost(), structureAsset.salvageRatio);

        if (inventory != null) {
            wealth += inventory.GetWealthValue();
        }

        return wealth;
    }
    #endregion

    #region Blueprint Visibility

    /// <summary>
    /// This stores the current world time, which is saved and compared against the configured
    /// timeout in IsMarkedInaccessible.
    /// </summary>
    public void MarkInaccessible() {
        lastInaccessibleMarkTimestamp = GameManager.instance.GetWorldTime();
    }

    /// <summary>
    /// This returns true until WorldTime reports that gameSettings.blueprintInaccessibleTime has
    /// passed since the stored mark.
    /// </summary>
    public bool IsMarkedInaccessible(uint worldTime) {
        return !WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastInaccessibleMarkTimestamp, GameManager.instance.gameSettings.blueprintInaccessibleTime);
    }

    #endregion
    public bool TriggersNotificationNotReached() {
        return structureAsset.triggersNotReachedNotification;
    }
    #region TaxedStructure

    // These values are set during taxation and used by the taken resource action. They must be cleared
    // after the taken resource action has run.
    public void SetTempTransferResources(Dictionary<ResourceName, int> taxesToRemoveFromToPay, Dictionary<ResourceName, int> taxesToRemoveFromThisSeason, Dictionary<ResourceName, int> clergyTaxesToRemoveFromToPay, Dictionary<ResourceName, int> clergyTaxesToRemoveFromThisSeason) {
        this.movedTaxedResourcesToPay = taxesToRemoveFromToPay;
        this.movedTaxesForCurrentSeason = taxesToRemoveFromThisSeason;
        this.movedClergyTaxedResourcesToPay = clergyTaxesToRemoveFromToPay;
        this.movedClergyTaxesForCurrentSeason = clergyTaxesToRemoveFromThisSeason;
    }

    public float GetAnimationLength()
    {
        return spritesheetAnimator.GetAnimationLength();
    }
    public void RandomizeAnimationFrame()
    {
        spritesheetAnimator.RandomizeFrame();
    }


    /// <summary>
    /// Positive damage lowers HP down to a floor of 0 and updates the damage level as deterioration
    /// does. Because of the clamp, the exact zero test catches any overkill, so hp 5 hit by 8
    /// removes the structure through its asset. Zero or negative damage changes nothing and only
    /// plays the deflect sound.
    /// </summary>
    public void OnHit(float damage) {
        if (damage > 0) {
            hp -= damage;
            hp = Mathf.Max(hp, 0);

            DamageLevel newLevel = DeteriorationUtils.GetDamageLevel(this);
            if (newLevel != damageLevel) {
                BeautyManager.instance.UpdateBeautyByDeterioriation(this, damageLevel, newLevel);
                WeatherManager.instance.UpdateProtectionPercentageByDeterioriation(this, damageLevel, newLevel);

                damageLevel = newLevel;
                UpdateDeteriorationVisual();
            }
            if (hp == 0f) {
                structureAsset.RemoveObject(this);
            }
        } else {
            audioPlayer.PlaySFX(new SFXData(SFXName.DamageDeflected_Structure));
        }
    }

    /// <summary>
    /// This clears all four temporary tax dictionaries at once, which is the cleanup the tax
    /// comment above requires after the transfer has used them.
    /// </summary>
    public void ClearMovedTaxedFields() {
        movedTaxedResourcesToPay = null;
        movedTaxesForCurrentSeason = null;
        movedClergyTaxedResourcesToPay = null;
        movedClergyTaxesForCurrentSeason = null;
    }

    public Dictionary<ResourceName, int> GetTempFrameMovedTaxesForCurrentSeason() {
        return movedTaxesForCurrentSeason;
    }

    public Dictionary<ResourceName, int> GetTempFrameMovedTaxedResourcesToPay() {
        return movedTaxedResourcesToPay;
    }

    public Dictionary<ResourceName, int> GetTempFrameMovedClergyTaxesForCurrentSeason() {
        return movedClergyTaxesForCurrentSeason;
    }

    public Dictionary<ResourceName, int> GetTempFrameMovedClergyTaxedResourcesToPay() {
        return movedClergyTaxedResourcesToPay;
    }
    #endregion
    #region INotificationTarget
    public Vector3Int GetNotificationPosition() {
        return GetPosInGrid();
    }

    public ISelectable GetSelectableFromTarget() {
        return this;
    }
    #endregion

    #region Structure Variability
    public int GetVisualVariationID() {
        return variationID;
    }

    public bool HasVariations() {
        return structureAsset.HasVariations();
    }

    /// <summary>
    /// The number of variations is taken from the first animation set. For example, with three
    /// variations, id 2 wraps to 0. Only the ID changes here; the clips built in Construct are not
    /// rebuilt.
    /// </summary>
    public void ChangeToNextVariation() {
        int sprites = structureAsset.animations[0].spriteAnimationByVariationRotations.Count;
        variationID = (variationID + 1) % sprites;
    }

    /// <summary>
    /// The new value is reduced modulo the variation count of the first animation set, so 5 with
    /// three variations becomes 2.
    /// </summary>
    public void SetVariation(int newVariation) {
        int sprites = structureAsset.animations[0].spriteAnimationByVariationRotations.Count;
        variationID = newVariation % sprites;
    }
    #endregion

    /// <summary>
    /// This does a linear search of the covering data and returns the floor types of the first
    /// entry for the cell.
    /// </summary>
    public FloorType GetCanBuildOnFloorTypes(Vector3Int pos) {
        foreach(CoveringPositionData position in coveringPositions) {

            if (position.position == pos) {
                return position.canBuildOnFloorTypes;
            }
        }
        // A position the structure does not cover returns no floor type.
        return 0;
    }
}
