using System;
using System.Collections;
using System.Collections.Generic;
using static Logger;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.Rendering;
using static BuildManager;
using static BlueprintManager;
using UnityEngine.Events;
using Achievements;
using static Inventory;
using static WorldManager;

/// <summary>
/// One placed blueprint, acting at once as an AI build target, grid object, inventory owner,
/// notification target, selectable and database item. Most members read buildableObjectAsset, so
/// Spawn or BindSaveData must have run before any other method.
/// </summary>
public class Blueprint : ISerializable, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, IHasInventory, IInventoryOwner, ISelectable
{
    /// <summary>
    /// Describes what will be built; its type decides every switch in this class and it supplies
    /// tiles, covered cells, access points, cost, tier and the final ConstructObject call.
    /// </summary>
    private IBuildableObjectAsset buildableObjectAsset;
    /// <summary>
    /// Database key; GetNumID returns it, GetID prefixes it with "BP_", and Remove deletes this
    /// entry from blueprintDB by it.
    /// </summary>
    public int id;
    /// <summary>
    /// Rotation handed to the asset whenever covered cells, tile offset, access points or the
    /// displayed tile are computed.
    /// </summary>
    private int rotation;
    //stores which the visualVariationID which was chosen when this blueprint was placed
    private int visualVariationID;
    /// <summary>
    /// Anchor cell of the blueprint; tile painting, the context menu, notifications, inventory
    /// drops and the wall support square are all placed relative to it.
    /// </summary>
    private Vector3Int posInGrid;
    
    /// <summary>
    /// Stored, returned by GetTimePassed and SetTimePassed, and saved; nothing else in this class
    /// reads it.
    /// </summary>
    private float timePassed;
    
    /// <summary>
    /// Direct target reservation; only one agent can hold it, matching GetMaxReservers returning 1.
    /// Plan reservations are tracked separately in agentPlanReservableModule.
    /// </summary>
    private bool isReserved;
    private AIAgent reserver;
    
    /// <summary>
    /// Computed from the asset in AfterLoadingFinished; GetAccessPoints returns these primary
    /// points before the secondary ones.
    /// </summary>
    private List<AccessPoint> accessPoints;
    private List<AccessPoint> secondaryAccessPoints;
    
    //This is a list of all the spots this blueprint takes up
    //It's updated when the blueprint is loaded AND placed, BUT NOT when the blueprint is rotated.
    //It is not synced when rotated because "rotateToPosInGrid" does the job, but this will need to be synced
    //in case of unified blueprint rotation.
    private List<Vector3Int> gridspots;

    /// <summary>
    /// Set once by StartProgress and never cleared here; it picks the progressed tile style and, in
    /// Remove, decides whether the inventory is dropped and friction re-evaluated.
    /// </summary>
    private bool isInProgress;
    /// <summary>
    /// Cached result of the last full-cost inventory check, kept so OnInventoryChange can detect
    /// the change from missing resources to fully supplied.
    /// </summary>
    private bool haveAllResources;
    /// <summary>
    /// Set by FinishedBuildProgress; OnInventoryChange builds only when this and haveAllResources
    /// are both true.
    /// </summary>
    private bool finishedBuildProgress;
    /// <summary>
    /// Holds supplied resources; created in the constructor as a Blueprint-type inventory owned by
    /// this object.
    /// </summary>
    private Inventory inventory;
    /// <summary>
    /// Tracks agents that plan to use this blueprint, in addition to the single direct reserver.
    /// </summary>
    private AgentPlanReservableModule agentPlanReservableModule;

    private bool highlighted;
    /// <summary>
    /// Either the highlight child of the selection collider or, when no collider exists, an
    /// instance created from selectionHighlightPrefab in ToggleHighlight.
    /// </summary>
    private SelectionHighlight selectionHighlight;
    private GameObject selectionHighlightPrefab;

    /// <summary>
    /// Only created for structures and decorations, and only when a UIManager exists; its presence
    /// decides which highlight path ToggleHighlight takes, and Remove destroys its GameObject.
    /// </summary>
    private BoxCollider2D structureCollider;

    /// <summary>
    /// World time of the last "access blocked" notification, used to throttle repeats by
    /// notificationRefreshTime.
    /// </summary>
    private uint lastNoBuildNotificationTimestamp;
    /// <summary>
    /// World time of the last MarkInaccessible call, read by IsMarkedInaccessible.
    /// </summary>
    public uint lastInaccessibleMarkTimestamp;
    
    /// <summary>
    /// Keeps AfterLoadingFinished from running twice, which would otherwise attach a second
    /// inventory listener and a second selection collider.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;

    /// <summary>
    /// True while this blueprint is listed in one of the WorldManager public modules;
    /// TryAddToPublicModule and TryRemoveFromPublicModule test it so the blueprint is neither added
    /// twice nor removed when absent.
    /// </summary>
    public bool isUnowned;

    /// <summary>
    /// Saved and restored here; nothing else in this class reads or writes it.
    /// </summary>
    public bool noFundsNotified;
    
    /// <summary>
    /// Organization contracted to build this blueprint. When set, the blueprint sits in that
    /// organization's buildable lists and, if the builder does not own the zone, fees are billed to
    /// the zone owner or ruling organization.
    /// </summary>
    public ActiveOrganization ExternalBuildingActiveOrganization;

    /// <summary>
    /// Component on the selection collider object that points back to this blueprint; Remove
    /// compares it with the highlighted object so selection via the proxy is also cleared.
    /// </summary>
    private BlueprintSelectableProxy blueprintProxy;

    private IUIDialogue activeContextMenu;

    //Set if the placement type has is more specific then just a buildableObjectType (Decoration only yet)
    //Which is the combination the playerplaced from. Especially usefull for decorations with multiple possible tiles
    private int placementIndex;

    #region Save Data

    /// <summary>
    /// Subtracted from resource and construction fees, with each result floored at zero; saved as
    /// priceDeduction.
    /// </summary>
    private int priceDeductionForResources;

    #endregion

    /// <summary>
    /// Only creates empty collections, the inventory and the plan module; the asset, position and
    /// rotation stay unset until Spawn or LoadSaveData and BindSaveData run.
    /// </summary>
    public Blueprint()
    {
        accessPoints = new List<AccessPoint>();
        secondaryAccessPoints = new List<AccessPoint>();

        gridspots = new List<Vector3Int>();

        isInProgress = false;
        inventory = EconomyManager.instance.CreateInventory(InventoryType.Blueprint, this);
        agentPlanReservableModule = new AgentPlanReservableModule();
    }

    /// <summary>
    /// Runs on every inventory content change once AfterLoadingFinished has attached it. It first
    /// reports supplies to each module that may list this blueprint, chosen by ownership, tier and
    /// external builder. It then builds if both completion flags were already set, and otherwise
    /// refreshes haveAllResources and bills an external builder's resource fee when supply becomes
    /// complete.
    /// </summary>
    private void OnInventoryChange()
    {
        BuildableTierName tierName = GetBuildableTier();

        // Unowned branch: with an external builder both the builder's list and the world's
        // requested list are informed; otherwise default-tier blueprints go to the world buildable
        // module and other tiers to the world unrequested module.
        if (isUnowned)
        {
            if (ExternalBuildingActiveOrganization != null)
            {
                ExternalBuildingActiveOrganization.buildableBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
                WorldManager.instance.unownedNonBuildableRequestedBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
            }
            else if (GetBuildableTier() == BuildableTierName.Default)
            {
                WorldManager.instance.unownedBuildableBlueprints.DetectSuppliedResourcesOnBlueprint(this);
            }
            else
            {
                WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
            }
        }
        else
        {
            // Owned branch: an external builder's list is informed along with the owner's
            // requested list, otherwise the owner's buildable or unrequested list depending on
            // whether the owner can build this tier.
            ActiveOrganization blueprintOwningActiveOrganization = GetOwningZone()?.GetZoneOwner();
            
            if (ExternalBuildingActiveOrganization != null)
            {
                ExternalBuildingActiveOrganization.buildableBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
                if (blueprintOwningActiveOrganization != null)
                {
                    blueprintOwningActiveOrganization.nonBuildableRequestedBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
                }
            }
            else
            {
                if (blueprintOwningActiveOrganization != null)
                {
                    if (blueprintOwningActiveOrganization.CanBuildBuildableTier(tierName))
                    {
                        blueprintOwningActiveOrganization.buildableBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
                    }
                    else
                    {
                        blueprintOwningActiveOrganization.nonBuildableUnrequestedBlueprints[tierName].DetectSuppliedResourcesOnBlueprint(this);
                    }
                }
            }
        }

        // Uses haveAllResources from an earlier call, before it is recomputed below, so building
        // here requires a previous change to have already found the full cost present.
        if (haveAllResources && finishedBuildProgress)
        {
            BuildBlueprint();
            return;
        }

        // The previous value is kept so the fee below is registered only on the change from not
        // fully supplied to fully supplied, not on every later change.
        bool hadAllResources = this.haveAllResources;

        haveAllResources = inventory.HasFreeAmountOfResources(GetResourceCost());

        if (haveAllResources && !hadAllResources && ExternalBuildingActiveOrganization != null)
        {
            // No resource fee is registered when the external builder is itself the zone owner.
            if (ExternalBuildingActiveOrganization != GetOwningZone()?.GetZoneOwner())
            {
                ActiveOrganization payerOrg = GetOwningZone()?.GetZoneOwner();

                // When no zone owner exists, for instance because the cells span two zones or
                // none, the active ruling organization pays.
                if (payerOrg == null)
                {
                    payerOrg = PlayerManager.instance.GetActiveRulingOrganization();
                }

                int buildingFee = PurchaseBuildService.GetPriceForBlueprintResources(GetBuildableTier(), GetBuildableObjectAsset());
                // Example: a resource price of 120 with a deduction of 150 gives Max(0, -30) = 0,
                // so a deduction never turns into a credit.
                buildingFee = Mathf.Max(0, buildingFee - GetPriceDeductionForResources());
                payerOrg.AddBlueprintRegisteredForServicePayment(ExternalBuildingActiveOrganization, buildingFee, this);
            }
        }
    }

    /// <summary>
    /// Calculates construction fee when blueprint is to be built.
    /// </summary>
    /// <returns></returns>
    public int GetConstructionFee()
    {
        // With any resources already in the inventory, only the building price is charged; with an
        // empty inventory the price that includes resources is used. Either result has the
        // deduction subtracted and is floored at zero, so a price of 200 with a deduction of 50
        // gives 150, and a deduction of 250 gives 0.
        int buildingFee = 0;

        if (GetInventory().GetExistingResourceContent().Count > 0)
        {
            buildingFee = Mathf.Max(0, PurchaseBuildService.GetPriceForBuildingBlueprint(GetBuildableTier(), GetBuildableObjectAsset()) - GetPriceDeductionForResources());
        }
        else
        {
            buildingFee = Mathf.Max(0, PurchaseBuildService.GetPriceForBuildingBlueprintWithResources(GetBuildableTier(), GetBuildableObjectAsset()) - GetPriceDeductionForResources());
        }

        return buildingFee;
    }

    /// <summary>
    /// Returns the raw building price, resource price and deduction separately, without subtracting
    /// or clamping them as GetConstructionFee does.
    /// </summary>
    public void GetConstructionFeeParts(out int fee, out int cost, out int discount)
    {
        fee = PurchaseBuildService.GetPriceForBuildingBlueprint(GetBuildableTier(), buildableObjectAsset);
        cost = PurchaseBuildService.GetPriceForBlueprintResources(GetBuildableTier(), buildableObjectAsset);
        discount = GetPriceDeductionForResources();
    }

    public string GetTargetableDisplayName()
    {
        return buildableObjectAsset.GetName();
    }

    /// <summary>
    /// Writes the asset as its type number plus name ID, which BindSaveData resolves back to an
    /// asset. The builder organization is stored by numeric ID only when one is set; BindSaveData
    /// treats IDs above zero as present.
    /// </summary>
    public ISerializableItem Serialize()
    {
        BlueprintSaveData blueprintSaveData = new BlueprintSaveData();

        blueprintSaveData.id = id;
        blueprintSaveData.noFundsNotified = noFundsNotified;
        blueprintSaveData.rotation = rotation;
        blueprintSaveData.position = posInGrid;
        blueprintSaveData.buildAssetType = (int)buildableObjectAsset.GetBuildableObjectType();
        blueprintSaveData.buildAssetNameID = buildableObjectAsset.GetSpecificNameID();
        blueprintSaveData.timePassed = timePassed;
        blueprintSaveData.isInProgress = isInProgress;
        blueprintSaveData.inventorySaveData = (InventorySaveData)inventory.Serialize();
        blueprintSaveData.haveAllResources = haveAllResources;
        blueprintSaveData.agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize();
        blueprintSaveData.lastNoBuildNotificationTimestamp = lastNoBuildNotificationTimestamp;
        blueprintSaveData.lastInaccessibleMarkTimestamp = lastInaccessibleMarkTimestamp;
        blueprintSaveData.placementIndex = placementIndex;
        blueprintSaveData.visualVariationID = visualVariationID;
        blueprintSaveData.priceDeduction = priceDeductionForResources;

        if (ExternalBuildingActiveOrganization != null)
        {
            blueprintSaveData.buildingOrganizationID = ExternalBuildingActiveOrganization.GetNumID();
        }

        return blueprintSaveData;
    }

    /// <summary>
    /// Copies the plain saved fields only; the asset, covered cells and organizations are resolved
    /// later in BindSaveData. The nested LoadSaveData enumerators are advanced with a single
    /// MoveNext, which runs them only up to their first yield.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        BlueprintSaveData blueprintSaveData = (BlueprintSaveData)saveData;

        rotation = blueprintSaveData.rotation;
        noFundsNotified = blueprintSaveData.noFundsNotified;
        posInGrid = blueprintSaveData.position;
        timePassed = blueprintSaveData.timePassed;
        isInProgress = blueprintSaveData.isInProgress;
        inventory.LoadSaveData(blueprintSaveData.inventorySaveData).MoveNext();
        haveAllResources = blueprintSaveData.haveAllResources;
        agentPlanReservableModule.LoadSaveData(blueprintSaveData.agentPlanReservableModule).MoveNext();
        lastNoBuildNotificationTimestamp = blueprintSaveData.lastNoBuildNotificationTimestamp;
        lastInaccessibleMarkTimestamp = blueprintSaveData.lastInaccessibleMarkTimestamp;
        placementIndex = blueprintSaveData.placementIndex;
        visualVariationID = blueprintSaveData.visualVariationID;
        priceDeductionForResources = blueprintSaveData.priceDeduction;

        yield break;
    }

    /// <summary>
    /// Must follow LoadSaveData, because the covered cells are computed from the posInGrid and
    /// rotation restored there. It resolves the asset, rebuilds gridspots, restores the builder
    /// organization and then enrolls this blueprint in the organization or public lists.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        BlueprintSaveData blueprintSaveData = (BlueprintSaveData)saveData;

        BuildableObjectType buildableObjectType = (BuildableObjectType)blueprintSaveData.buildAssetType;

        buildableObjectAsset = BuildManager.instance.GetBuildableObjectAsset(buildableObjectType, VersionPatchUtilities.ValidateAssetNameID(buildableObjectType, blueprintSaveData.buildAssetNameID));

        // gridspots must be rebuilt before GetOwningZone runs below, since zone ownership is
        // derived from these cells.
        gridspots = buildableObjectAsset.GetCoveredGridspots(posInGrid, rotation);

        inventory.BindSaveData(blueprintSaveData.inventorySaveData).MoveNext();

        if (blueprintSaveData.buildingOrganizationID > 0)
        {
            ExternalBuildingActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(blueprintSaveData.buildingOrganizationID);
        }

        // Ownership is read through the zone tenure; a zone without tenure is treated like no
        // owner and the blueprint goes to the public module.
        ActiveOrganization blueprintOwningActiveOrganization = GetOwningZone()?.GetZoneTenure()?.GetOwner();

        if (blueprintOwningActiveOrganization != null)
        {
            BuildableTierName tierName = buildableObjectAsset.GetBuildableTier();

            if (ExternalBuildingActiveOrganization != null)
            {
                ExternalBuildingActiveOrganization.AddBlueprintToFamilyBuildables(this);
                blueprintOwningActiveOrganization.AddBlueprintToFamilyRequested(this);
            }
            else
            {
                // Without an external builder, an owner able to build this tier lists the
                // blueprint as buildable, otherwise as unrequested.
                if (blueprintOwningActiveOrganization.CanBuildBuildableTier(tierName))
                {
                    blueprintOwningActiveOrganization.AddBlueprintToFamilyBuildables(this);
                }
                else
                {
                    blueprintOwningActiveOrganization.AddBlueprintToFamilyUnrequested(this);
                }
            }
        }
        else
        {
            // ExternalBuildingActiveOrganization is already restored at this point, so
            // TryAddToPublicModule places non-default tiers with a builder in the requested public
            // module rather than the unrequested one.
            TryAddToPublicModule();

            //There can only be external builders on public lands
            if (ExternalBuildingActiveOrganization != null)
            {
                ExternalBuildingActiveOrganization.AddBlueprintToFamilyBuildables(this);
            }
        }

        agentPlanReservableModule.BindSaveData(blueprintSaveData.agentPlanReservableModule).MoveNext();

        yield break;
    }

    /// <summary>
    /// Completes loading once, guarded by hasExecutedAfterLoadingFinished: paints the tile,
    /// computes access points, hooks the inventory listener, creates the selection collider for
    /// structures and decorations, re-applies in-progress friction and adds wall support.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }

        hasExecutedAfterLoadingFinished = true;

        agentPlanReservableModule.AfterLoadingFinished().MoveNext();

        if (UIManager.instance != null)
        {
            selectionHighlightPrefab = UIManager.instance.GetSelectionHighlight();
        }

        // The rotation offset is used below both as the base for the collider's graphics offset.
        Vector3Int offset = buildableObjectAsset.GetOffsetFromRotation(rotation);

        UpdateTilemapVisuals();
        accessPoints = buildableObjectAsset.CalculateAccessPoints(posInGrid, rotation);
        secondaryAccessPoints = buildableObjectAsset.CalculateSecondaryAccessPoints(posInGrid, rotation);

        inventory.AfterLoadingFinished().MoveNext();
        // The listener is attached only here and detached in Remove, so supplies delivered before
        // this call do not run OnInventoryChange.
        inventory.OnInventoryContentChange.AddListener(OnInventoryChange);

        BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();
        
        if (buildableObjectType == BuildableObjectType.Structure || buildableObjectType == BuildableObjectType.Decoration)
        {
            //Since the structure is no longer only a tiletype we need to specify the selection range.
            if (UIManager.instance != null)
            {
                // The collider object is parented under the blueprint transform and centred on the
                // anchor cell; its size and offset are then fitted to the sprite in
                // SetColliderSize.
                GameObject selectionCollider = GameObject.Instantiate(UIManager.instance.GetSelectionHighlightCollider());

                selectionCollider.transform.parent = BlueprintManager.instance.blueprintTransform;
                selectionCollider.SetActive(true);
                selectionCollider.transform.position = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
                structureCollider = selectionCollider.GetComponent<BoxCollider2D>();
                selectionHighlight = selectionCollider.GetComponentInChildren<SelectionHighlight>(true);
                blueprintProxy = selectionCollider.GetComponent<BlueprintSelectableProxy>();
                blueprintProxy.blueprint = this;

                // The sprite is taken from the same rotation and visual variation the blueprint
                // was placed with, so the selectable area matches what is drawn.
                Sprite blueprintSprite = buildableObjectAsset.GetTileFromRotation(rotation, visualVariationID).sprite;
                Vector2 graphicsOffset = new Vector2(offset.x, offset.y);

                SetColliderSize(blueprintSprite.bounds.size, blueprintSprite.pivot, blueprintSprite.pixelsPerUnit, graphicsOffset);
            }
        }

        // Friction changes are not saved, so blueprints loaded as in progress re-apply them here.
        if (isInProgress)
        {
            SetInProgressFriction(buildableObjectType);
        }

        // Adds this wall's share of blueprintWallSupportIndex; Remove subtracts the same amount,
        // so the two calls must stay paired.
        TryUpdateBlueprintWallSupportIndex(posInGrid, true);

        yield break;
    }

    /// <summary>
    /// Updates the blueprints tilemap visuals to match the current state of the blueprint.
    /// </summary>
    public void UpdateTilemapVisuals()
    {
        // Does nothing once removed, so late visual updates cannot repaint an erased tile.
        if (hasBeenRemoved)
        {
            return;
        }

        Vector3Int offset = buildableObjectAsset.GetOffsetFromRotation(rotation);

        bool activeOrgBuildable = false;

        ActiveOrganization org = GetOwningZone()?.GetZoneTenure()?.GetOwner();
        BuildableTierName tierName = buildableObjectAsset.GetBuildableTier();

        // The buildable tile variant is shown when an external builder is assigned or the owning
        // organization can build this tier; otherwise the non-buildable variant is shown.
        if (ExternalBuildingActiveOrganization != null || (org != null && org.CanBuildBuildableTier(tierName)))
        {
            activeOrgBuildable = true;
        }

        Tile tile = buildableObjectAsset.GetTileFromRotationForBuilding(rotation, visualVariationID, activeOrgBuildable);

        // The paint type switches to the progressed style once StartProgress has set isInProgress.
        BlueprintManager.instance.PaintTilemapVisual(buildableObjectAsset.GetBuildMenuAssetType(), tile, posInGrid + offset,
            isInProgress ? TilemapPainType.ProgressedBlueprint : TilemapPainType.PlacedBlueprint, placementIndex);
    }

    public bool HasExecutedAfterLoadingFinished()
    {
        return hasExecutedAfterLoadingFinished;
    }

    /// <summary>
    /// Fits the collider and highlight to the sprite. pivotAddon moves the box from the sprite
    /// pivot to its centre: a sprite 2 by 1 units with pivot (32, 0) pixels at 32 pixels per unit
    /// gives (1 - 1, 0.5 - 0) = (0, 0.5), raising the box by half its height; the rotation offset
    /// is then added.
    /// </summary>
    private void SetColliderSize(Vector2 size, Vector2 spritePivot, float spritePixelsPerUnit, Vector2 graphicsOffset)
    {
        Vector2 pivotAddon = new Vector2(size.x / 2 - spritePivot.x / spritePixelsPerUnit, size.y / 2 - spritePivot.y / spritePixelsPerUnit);
        Vector2 finalOffset = graphicsOffset + pivotAddon;

        structureCollider.size = size;
        structureCollider.offset = finalOffset;
        selectionHighlight.SetTargetSize(size);
        selectionHighlight.SetOffset(finalOffset);
    }

    public int GetRotation()
    {
        return rotation;
    }

    /// <summary>
    /// Places a new blueprint. Conflicting blueprints on the covered cells are removed first, then
    /// position and rotation are stored, the cells are claimed in the blueprint map, zone or public
    /// registration is made, and existing world objects are marked for removal per type.
    /// </summary>
    public void Spawn(IBuildableObjectAsset buildableObjectAsset, Vector3Int position, int rotation, int visualVariationID, int placementIndex)
    {
        this.placementIndex = placementIndex;
        this.visualVariationID = visualVariationID;
        // Covered cells come from the position argument because posInGrid is only assigned further
        // down, after the conflicting blueprints are cleared.
        gridspots = buildableObjectAsset.GetCoveredGridspots(position, rotation);
        this.buildableObjectAsset = buildableObjectAsset;
        BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();

        // A double-sided wall decoration occupies both its placement index and the opposite one,
        // so every claim, removal and mark below is repeated for the opposite index.
        bool doubleSided = false;
        int oppositePlacementIndex = 0;

        if (buildableObjectAsset is DecorationAsset decorationAsset)
        {
            doubleSided = decorationAsset.doubleSidedOnWall;
            oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
        }

        switch (buildableObjectType)
        {
            case BuildableObjectType.Floor:
                //The second grid of this blueprint is intended as a removal of blueprints of the same type
                BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Floor, force: true);
                break;

            case BuildableObjectType.Structure:
            case BuildableObjectType.Wall:

                //The second grid of this blueprint is intended as a removal of blueprints of the same type
                //We remove structures & walls grouped, since they cannot overlap
                BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Wall, force: true);
                BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Structure, force: true);
                break;

            case BuildableObjectType.Decoration:

                // Decorations only clear blueprints at their own placement index (and the opposite
                // one when double-sided), so decorations on other sides of the same cell remain.
                BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Decoration, placementIndex, true);

                if (doubleSided)
                {
                    BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Decoration, oppositePlacementIndex, true);
                }
                break;

            case BuildableObjectType.Roof:
                //The second grid of this blueprint is intended as a removal of blueprints of the same type
                BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Roof, force: true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        BlueprintManager.instance.TryRemoveBlueprintsByPlacingSpecialConditions((int)buildableObjectType, gridspots, placementIndex);

        posInGrid = position;
        this.rotation = rotation;

        foreach (Vector3Int gridSpot in gridspots)
        {
            BlueprintManager.instance.SetBlueprintPartToMap(gridSpot, buildableObjectType, this, placementIndex);

            if (doubleSided)
            {
                BlueprintManager.instance.SetBlueprintPartToMap(gridSpot, buildableObjectType, this, oppositePlacementIndex);
            }
        }

        Zone owningZone = GetOwningZone();

        // A zone with a tenure owns the blueprint as a targetable; a zone without a tenure
        // registers it both as a targetable and in the public module; no single zone leaves it
        // public only.
        if (owningZone != null)
        {
            owningZone.AddIAITargetable(this);

            if (owningZone.GetZoneTenure() == null)
            {
                TryAddToPublicModule();
            }
        }
        else
        {
            TryAddToPublicModule();
        }

        switch (buildableObjectType)
        {
            case BuildableObjectType.Floor:
                // Grass field floors do not mark existing floors for removal, and
                // ConstructionIsAllowed always allows them.
                if (((FloorAsset)buildableObjectAsset).floorName != FloorName.GrassField)
                {
                    BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Floor, gridspots, RemoveStructureInitiatorName.Blueprint);
                }
                break;
            case BuildableObjectType.Structure:

                // Structures mark walls on their cells, since structures and walls cannot share a
                // cell.
                BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Wall, gridspots, RemoveStructureInitiatorName.Blueprint);
                
                StructureAsset structureAsset = buildableObjectAsset as StructureAsset;

                //Some Structures can never have primary access points
                if (structureAsset.clearPrimaryAccessPoints)
                {
                    List<Vector3Int> accessPosInGrids = new List<Vector3Int>();
                    
                    foreach (var accessPoint in buildableObjectAsset.CalculateAccessPoints(posInGrid, rotation))
                    {
                        accessPosInGrids.Add(accessPoint.GetPosInGrid());
                    }

                    BuildManager.instance.TryMarkAccessPointObjectsForRemoval(accessPosInGrids, RemoveStructureInitiatorName.Blueprint);
                }

                //Tutorial specific code for structures of certain inventory types
                if (structureAsset.inventoryType == InventoryType.Regal || structureAsset.inventoryType == InventoryType.Store ||
                    structureAsset.inventoryType == InventoryType.WorkStation)
                {
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.StructureBP);
                }
                else
                {
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.StorageBP);
                }
                break;
            case BuildableObjectType.Wall:
                BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Wall, gridspots, RemoveStructureInitiatorName.Blueprint);
                break;
            case BuildableObjectType.Decoration:
                BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Decoration, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);

                if (doubleSided)
                {
                    BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Decoration, gridspots, RemoveStructureInitiatorName.Blueprint, oppositePlacementIndex);
                }
                break;
            case BuildableObjectType.Roof:
                BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Roof, gridspots, RemoveStructureInitiatorName.Blueprint);
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.RoofBP);

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Returns false without removing when already removed, when a non-fence wall is the only
    /// blueprint support for a nearby roof blueprint, or when a bridge floor has a structure or
    /// wall blueprint on its anchor cell; otherwise calls Remove and returns true.
    /// </summary>
    public bool TryRemove()
    {
        if (hasBeenRemoved)
        {
            return false;
        }

        // Prevent walls from making hole in the wall support Index
        if (buildableObjectAsset is WallAsset wallAsset)
        {
            if (!wallAsset.isFence && !CanBeRemovedWithoutBreakingWallSupportIndex(posInGrid))
            {
                return false;
            }
        }
        else if (buildableObjectAsset is FloorAsset floorAsset)
        {
            // Only the anchor cell is checked for structure or wall blueprints on a bridge.
            if (floorAsset.floorType == FloorType.Bridge)
            {
                if (BlueprintManager.instance.HasBlueprint(posInGrid, BuildMenuAssetType.Structure) ||
                    BlueprintManager.instance.HasBlueprint(posInGrid, BuildMenuAssetType.Wall))
                {
                    return false; // This is now intentionally not working for preventing the player from making a bridge unstandable
                }
            }
        }

        Remove();
        return true;
    }

    /// <summary>
    /// Scans the same square TryUpdateBlueprintWallSupportIndex touches, (2r+1) by (2r+1) cells, 25
    /// cells for a range of 2. A cell blocks removal when it has a roof blueprint, no built wall
    /// support, and a blueprint wall support count of at most one, meaning this wall would be its
    /// last supporting blueprint.
    /// </summary>
    public bool CanBeRemovedWithoutBreakingWallSupportIndex(Vector3Int positionInGrid)
    {
        int maxRange = GameManager.instance.gameSettings.wallSupportCellRange;
        for (int x = -maxRange; x <= maxRange; x++)
        {
            for (int y = -maxRange; y <= maxRange; y++)
            {
                Vector3Int checkPosition = new Vector3Int(positionInGrid.x + x, positionInGrid.y + y, 0);

                if (WorldManager.IsWithinMapBoundaries(checkPosition)
                    && WorldManager.instance.mapData[checkPosition.x, checkPosition.y].roofBlueprint != null
                    && WorldManager.instance.mapData[checkPosition.x, checkPosition.y].wallSupportIndex <= 0
                    && WorldManager.instance.mapData[checkPosition.x, checkPosition.y].blueprintWallSupportIndex <= 1)
                {
                    return false; // If at least one position would end up unsupported by a wall it cannot be removed
                }
            }
        }

        return true; // No Roof or a roof could still be suported without a wall
    }

    /// <summary>
    /// Picks the module that ranks this blueprint for building. An external builder's buildable
    /// module wins; otherwise default-tier blueprints, or those whose responsible organization can
    /// build the tier, go to the owner's buildable module or the world one; everything else goes to
    /// an unrequested module.
    /// </summary>
    public AvailableBlueprintsModule GetPrioritizingModule()
    {
        ActiveOrganization blueprintOwningActiveOrganization = GetBlueprintOwningActiveOrganization();
        ActiveOrganization responsibleOrg = blueprintOwningActiveOrganization;

        if (responsibleOrg == null)
        {
            responsibleOrg = PlayerManager.instance.GetActiveRulingOrganization();
        }

        BuildableTierName tierName = GetBuildableTier();

        if (ExternalBuildingActiveOrganization != null)
        {
            return ExternalBuildingActiveOrganization.buildableBlueprints[tierName];
        }

        // The tier check uses the responsible organization, which falls back to the ruling
        // organization, while the returned module belongs to the owner or the world.
        if (tierName == BuildableTierName.Default || responsibleOrg.CanBuildBuildableTier(tierName))
        {
            if (blueprintOwningActiveOrganization == null)
            {
                return WorldManager.instance.unownedBuildableBlueprints;
            }

            return blueprintOwningActiveOrganization.buildableBlueprints[tierName];
        }

        if (blueprintOwningActiveOrganization == null)
        {
            return WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[tierName];
        }

        return blueprintOwningActiveOrganization.nonBuildableUnrequestedBlueprints[tierName];
    }

    /// <summary>
    /// Null when the cells span several zones or none, or when the zone has no tenure.
    /// </summary>
    public ActiveOrganization GetBlueprintOwningActiveOrganization()
    {
        Zone theZone = GetOwningZone();

        ActiveOrganization blueprintOwningActiveOrganization = null;

        if (theZone != null)
        {
            ZoneTenure tenure = theZone.GetZoneTenure();

            if (tenure != null)
            {
                blueprintOwningActiveOrganization = tenure.GetOwner();
            }
        }

        return blueprintOwningActiveOrganization;
    }

    /// <summary>
    /// Method serves the NPCs to know which org to bill.
    /// </summary>
    /// <returns></returns>
    public ActiveOrganization GetBlueprintResponsibleOrganization()
    {
        ActiveOrganization responsibleOrg = GetBlueprintOwningActiveOrganization();

        if (responsibleOrg == null)
        {
            responsibleOrg = PlayerManager.instance.GetActiveRulingOrganization();
        }

        return responsibleOrg;
    }

    /// <summary>
    /// Once set, Remove, TryRemove and UpdateTilemapVisuals return early and the highlight cannot
    /// be switched on again.
    /// </summary>
    private bool hasBeenRemoved;

    /// <summary>
    /// Tears down everything Spawn and loading set up. The inventory listener is detached first so
    /// that dropping the inventory below cannot run OnInventoryChange and trigger a build. It ends
    /// by raising targetHasBeenRemoved and deleting the database entry.
    /// </summary>
    public void Remove()
    {
        if (hasBeenRemoved)
        {
            return;
        }

        bool doubleSided = false;
        int oppositePlacementIndex = 0;

        if (buildableObjectAsset is DecorationAsset decorationAsset)
        {
            doubleSided = decorationAsset.doubleSidedOnWall;
            oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
        }

        hasBeenRemoved = true;
        inventory.OnInventoryContentChange.RemoveListener(OnInventoryChange);

        Vector3Int offset = buildableObjectAsset.GetOffsetFromRotation(rotation);
        // The tile is erased at the anchor plus rotation offset, the same spot
        // UpdateTilemapVisuals paints.
        BlueprintManager.instance.EraseTilemapVisual(buildableObjectAsset.GetBuildMenuAssetType(), posInGrid + offset, placementIndex);

        BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();

        // Clears this blueprint's slot on each covered cell, plus the opposite slot for
        // double-sided decorations, mirroring Spawn.
        foreach (Vector3Int gridSpot in gridspots)
        {
            BlueprintManager.instance.SetBlueprintPartToMap(gridSpot, buildableObjectType, null, placementIndex);

            if (doubleSided)
            {
                BlueprintManager.instance.SetBlueprintPartToMap(gridSpot, buildableObjectType, null, oppositePlacementIndex);
            }
        }

        // BuildBlueprint sets hasBeenBuilt before calling Remove, so decoration blueprints resting
        // on a structure or wall are only cancelled when the blueprint is cancelled, not when it
        // is built.
        if (!hasBeenBuilt)
        {
            if (buildableObjectAsset.GetBuildableObjectType() == BuildableObjectType.Structure)
            {
                //When removing a structure blueprint, remove all decorations on it that only have this blueprint as dependency
                for (int decorationIndex = 0; decorationIndex < WorldManager.instance.mapData[posInGrid.x, posInGrid.y].decorationBlueprint.Length; decorationIndex++)
                {
                    BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Decoration, decorationIndex, true);
                }
            }
            else if (buildableObjectAsset.GetBuildableObjectType() == BuildableObjectType.Wall)
            {
                for (int decorationIndex = 0; decorationIndex < WorldManager.instance.mapData[posInGrid.x, posInGrid.y].decorationBlueprint.Length; decorationIndex++)
                {
                    BlueprintManager.instance.TryRemoveBlueprints(gridspots, BuildMenuAssetType.Decoration, decorationIndex, true);
                }
            }
        }

        // Only in-progress blueprints have resources to hand back and changed friction, so both
        // are undone only here.
        if (isInProgress)
        {
            ActiveOrganization responsibleOrg = GetBlueprintResponsibleOrganization();

            if (responsibleOrg != null)
            {
                // The inventory is dropped at the anchor cell for the responsible organization; if
                // there is none, nothing is dropped.
                inventory.DropFullInventory(responsibleOrg, posInGrid, false);
            }

            // && binds tighter than ||, so this reads as a non-walkable structure, or any wall.
            if (buildableObjectType == BuildableObjectType.Structure && !((StructureAsset)buildableObjectAsset).isWalkable || buildableObjectType == BuildableObjectType.Wall)
            {
                bool requiresPathfinding = false;

                foreach (Vector3Int gridSpot in gridspots)
                {
                    requiresPathfinding |= WorldManager.instance.ReevaluateFriction(gridSpot);
                }

                //This is inefficient as this script does not need to know about the structures that exists not requests to be reevaluated....
                WorldManager.instance.InvokeWorldHasChanged(gridspots, "Blueprint in progress removed");

            }
        }

        // Clears the removal marks Spawn placed, case by case with the same types and placement
        // indices.
        switch (buildableObjectType)
        {
            case BuildableObjectType.Floor:
                BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Floor, gridspots, RemoveStructureInitiatorName.Blueprint);
                break;
            case BuildableObjectType.Structure:
                BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Wall, gridspots, RemoveStructureInitiatorName.Blueprint);
                if ((buildableObjectAsset as StructureAsset).clearPrimaryAccessPoints)
                {
                    List<Vector3Int> accessPosInGrids = new List<Vector3Int>();
                    
                    // Uses the access point list cached in AfterLoadingFinished, whereas Spawn
                    // recomputed the points from the asset.
                    foreach (var accessPoint in accessPoints)
                    {
                        accessPosInGrids.Add(accessPoint.GetPosInGrid());
                    }
                    
                    BuildManager.instance.TryRemoveMarkAccessPointObjectsForRemoval(accessPosInGrids, RemoveStructureInitiatorName.Blueprint);
                }
                break;
            case BuildableObjectType.Wall:
                BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Wall, gridspots, RemoveStructureInitiatorName.Blueprint);
                break;
            case BuildableObjectType.Decoration:
                BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);
                if (doubleSided)
                {
                    BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, gridspots, RemoveStructureInitiatorName.Blueprint, oppositePlacementIndex);
                }
                break;
            case BuildableObjectType.Roof:
                BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Roof, gridspots, RemoveStructureInitiatorName.Blueprint);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The highlighted object may be this blueprint or its selection proxy, so both are
        // compared.
        if (PlayerManager.instance.GetHighlightedObject() == this || PlayerManager.instance.GetHighlightedObject() == (object)blueprintProxy)
        {
            PlayerManager.instance.SetHighlightedObject(null);
        }

        // The owning zone must be read before gridspots is emptied, because GetOwningZone walks
        // gridspots and would otherwise find nothing.
        Zone owningZone = GetOwningZone();
        gridspots = new List<Vector3Int>(); //this needs to be a new list, or we get a ballerina bunny

        if (owningZone != null)
        {
            owningZone.RemoveIAITargetable(this);
        }

        if (structureCollider != null)
        {
            GameObject.Destroy(structureCollider.gameObject);
        }
        
        if (ExternalBuildingActiveOrganization != null)
        {
            // gridspots is empty by now, so GetOwningZone returns null and any assigned external
            // builder drops this blueprint from its buildable list here.
            if (ExternalBuildingActiveOrganization != GetOwningZone()?.GetZoneOwner())
            {
                ExternalBuildingActiveOrganization.RemoveBlueprintFromFamilyBuildables(this);
                ExternalBuildingActiveOrganization.OnBuildableBlueprintRemoved(this);
            }
        }
        
        TryRemoveFromPublicModule();

        // posInGrid is still intact, so this subtracts exactly the square that
        // AfterLoadingFinished added.
        TryUpdateBlueprintWallSupportIndex(posInGrid, false);

        WorldManager.instance.targetHasBeenRemoved.Invoke(this);
        BlueprintManager.instance.blueprintDB.RemoveFromDB(id);
    }

    /// <summary>
    /// Only non-fence walls count. Each in-bounds cell in the square of radius wallSupportCellRange
    /// around pos gets +1 when positive is true and -1 otherwise; a range of 1 touches 9 cells.
    /// </summary>
    public void TryUpdateBlueprintWallSupportIndex(Vector3Int pos, bool positive)
    {
        if (buildableObjectAsset is WallAsset wallAsset)
        {
            if (!wallAsset.isFence)
            {
                int maxRange = GameManager.instance.gameSettings.wallSupportCellRange;
                for (int x = -maxRange; x <= maxRange; x++)
                {
                    for (int y = -maxRange; y <= maxRange; y++)
                    {
                        Vector3Int checkPosition = new Vector3Int(pos.x + x, pos.y + y, 0);

                        if (WorldManager.IsWithinMapBoundaries(checkPosition))
                        {
                            if (positive)
                            {
                                WorldManager.instance.mapData[checkPosition.x, checkPosition.y].blueprintWallSupportIndex += 1;
                            }
                            else
                            {
                                WorldManager.instance.mapData[checkPosition.x, checkPosition.y].blueprintWallSupportIndex -= 1;
                            }
                        }
                    }
                }
            }
        }
    }

    #region Database

    public int GetNumID()
    {
        return id;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    #endregion

    public IBuildableObjectAsset GetBuildableObjectAsset()
    {
        return buildableObjectAsset;
    }

    /// <summary>
    /// Returns valid primary access points sorted by distance to targetPos, followed by valid
    /// secondary points sorted the same way, so every primary point is tried before any secondary
    /// one regardless of distance.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
    {
        //Order access by distance
        List<IGridObject> gridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(accessPoints));
        gridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(gridObjects, targetPos);

        List<AccessPoint> resultList = new List<AccessPoint>();

        for (int i = 0; i < gridObjects.Count; i++)
        {
            resultList.Add((AccessPoint)gridObjects[i]);
        }

        //Order secondary access by distance
        gridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(secondaryAccessPoints));
        gridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(gridObjects, targetPos);

        for (int i = 0; i < gridObjects.Count; i++)
        {
            resultList.Add((AccessPoint)gridObjects[i]);
        }

        return resultList;
    }

    public Vector3Int GetPosInGrid()
    {
        return posInGrid;
    }

    /// <summary>
    /// Returns the live gridspots list, not a copy, as does GetGridSpots.
    /// </summary>
    public List<Vector3Int> GetRotateToPosInGrid()
    {
        return gridspots;
    }

    public List<Vector3Int> GetGridSpots()
    {
        return gridspots;
    }

    /// <summary>
    /// Builds a new list on each call, empty or holding the single direct reserver.
    /// </summary>
    public List<AIAgent> GetReservers()
    {
        if (reserver == null)
        {
            return new List<AIAgent>();
        }

        List<AIAgent> result = new List<AIAgent>();
        result.Add(reserver);
        return result;
    }

    /// <summary>
    /// Overwrites any existing reserver, and FreeAsTarget clears it whichever agent is passed;
    /// CanReserve is the check meant to precede reserving.
    /// </summary>
    public void ReserveAsTarget(AIAgent aiAgent)
    {
        reserver = aiAgent;

        isReserved = true;
    }

    public void FreeAsTarget(AIAgent aiAgent)
    {
        reserver = null;
        isReserved = false;
    }

    public bool IsReserved()
    {
        return isReserved;
    }

    public bool CanReserve()
    {
        return !isReserved;
    }

    public string GetID()
    {
        return "BP_" + id.ToString();
    }

    public float GetTimePassed()
    {
        return timePassed;
    }

    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    /// <summary>
    /// Returns a list of resources that will be supplied to the inventory of the blueprint.
    /// </summary>
    /// <returns></returns>
    public List<ResourceCostTuple> GetResourceCost()
    {
        List<ResourceCostTuple> resourceList = new List<ResourceCostTuple>();
        List<ResourceCostTupleSO> resources = buildableObjectAsset.GetResourceCost();

        foreach (ResourceCostTupleSO resource in resources)
        {
            resourceList.Add(new ResourceCostTuple(resource.first.resourceName, resource.second));
        }

        return resourceList;
    }

    /// <summary>
    /// Returns a list of the build resources from the SO asset.
    /// </summary>
    /// <returns></returns>
    public List<ResourceCostTupleSO> GetResourceCostSO()
    {
        return buildableObjectAsset.GetResourceCost();
    }

    private bool hasBeenBuilt;

    public bool HasBeenBuilt()
    {
        return hasBeenBuilt;
    }

    /// <summary>
    /// Logs and returns if already built. Otherwise it registers the full building fee for an
    /// external builder that does not own the zone, with no deduction applied, then sets
    /// hasBeenBuilt, removes the blueprint and constructs the real object at the same cell,
    /// rotation and variation.
    /// </summary>
    public void BuildBlueprint()
    {
        if (hasBeenBuilt)
        {
            Logger.LogAllError("Blueprint was tried to be built twice");
            return;
        }

        if (ExternalBuildingActiveOrganization != null)
        {
            if (ExternalBuildingActiveOrganization != GetOwningZone()?.GetZoneOwner())
            {
                ActiveOrganization payerOrg = GetOwningZone()?.GetZoneOwner();

                if (payerOrg == null)
                {
                    payerOrg = PlayerManager.instance.GetActiveRulingOrganization();
                }

                int buildingFee = PurchaseBuildService.GetPriceForBuildingBlueprint(GetBuildableTier(), GetBuildableObjectAsset());
                payerOrg.AddBlueprintRegisteredForServicePayment(ExternalBuildingActiveOrganization, buildingFee, this);
            }
        }

        // Set before Remove so decoration blueprints on this one survive and ConstructionIsAllowed
        // reports false from here on.
        hasBeenBuilt = true;

        // Remove runs first so the blueprint's map slots and removal marks are released before
        // ConstructObject places the real object.
        Remove();
        buildableObjectAsset.ConstructObject(posInGrid, rotation, visualVariationID);

        //Count all build decorations that are not accessoires
        if (buildableObjectAsset is DecorationAsset || ((buildableObjectAsset as StructureAsset) != null &&
                                                        BuildManager.instance.structuresInDecorationsSubLibrary.ContainsKey(((StructureAsset)buildableObjectAsset).structureName)))
        {
            Achievements.AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.DecorationsBuilt, 1);
        }

        if (buildableObjectAsset is StructureAsset)
        {
            switch ((buildableObjectAsset as StructureAsset).structureName)
            {
                case StructureName.FarmingSpot:
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.FarmingSpot);
                    break;
                case StructureName.OutdoorFeeder:
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.Feeder);
                    break;
                case StructureName.CookingTable:
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.HungerDrop);
                    break;
                case StructureName.ChickenBed:
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.ChickenBed);
                    break;
                case StructureName.Storefront:
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.Storefronts);
                    break;
            }
        }
    }

    /// <summary>
    /// True as soon as any primary or secondary access point is walkable; false for a blueprint
    /// with no access points.
    /// </summary>
    public bool IsAnyAccessPointValid()
    {
        List<AccessPoint> aPoints = GetAccessPoints(posInGrid, null);
        bool anyAccessPointValid = false;
        foreach (AccessPoint accessPoint in aPoints)
        {
            if (accessPoint.IsWalkable())
            {
                anyAccessPointValid = true;
                break;
            }
        }
        return anyAccessPointValid;
    }

    /// <summary>
    /// Returns the same result as IsAnyAccessPointValid. When none is walkable and the blueprint is
    /// not a bridge floor, it notifies the player, but only once per notificationRefreshTime of
    /// world time.
    /// </summary>
    public bool CheckAndNotifyAccessPoints()
    {
        List<AccessPoint> aPoints = GetAccessPoints(posInGrid, null);

        bool anyAccessPointValid = IsAnyAccessPointValid();
        if (!anyAccessPointValid)
        {
            // There is no access point available for this blueprint - Warn the player.
            if (!(buildableObjectAsset is FloorAsset floorAsset && floorAsset.floorType == FloorType.Bridge))
            {
                if (WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastNoBuildNotificationTimestamp,
                        GameManager.instance.gameSettings.notificationRefreshTime))
                {
                    NotificationManager.instance.TriggerNotification(NotificationName.BuildingAccessBlocked, NotificationContextTypeName.Default, targets: new List<INotificationTarget>() { this });
                    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.StructureBlocked); //Tutorial code
                    lastNoBuildNotificationTimestamp = GameManager.instance.GetWorldTime();
                }
            }
        }

        return anyAccessPointValid;
    }

    public bool IsInIgnoreMode()
    {
        Zone owningZone = GetOwningZone();

        return owningZone != null && owningZone.ignoreBuilding;
    }

    /// <summary>
    /// An agent may build only when the cells are free of other agents' reservations and presence,
    /// and the blueprint's own rules allow construction.
    /// </summary>
    public bool CanBeBuiltByAgent(AIAgent agent)
    {
        if (!ConstructionIsAccessibleByAgent(agent))
        {
            return false;
        }

        return ConstructionIsAllowed();
    }

    /// <summary>
    /// Roofs and floors skip both checks. For other types, any covered cell whose access point is
    /// reserved by someone other than the agent's current access point, or where IsAgentAtGridPos
    /// reports an agent, blocks building.
    /// </summary>
    public bool ConstructionIsAccessibleByAgent(AIAgent agent)
    {
        BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();

        AccessPoint agentAccessPoint = agent.GetCurrentAccessPoint();

        for (int i = 0; i < gridspots.Count; i++)
        {
            if (buildableObjectType != BuildableObjectType.Roof && buildableObjectType != BuildableObjectType.Floor)
            {
                //Blueprint cannot be built if the access point is reserved by someone else
                if (WorldManager.instance.mapData[gridspots[i].x, gridspots[i].y].accessPoint.IsReserved())
                {
                    if (WorldManager.instance.mapData[gridspots[i].x, gridspots[i].y].accessPoint != agentAccessPoint)
                    {
                        return false;
                    }
                }
            }

            //Blueprint cannot be built if agent or not plan reserved agent is at the position
            if (buildableObjectType != BuildableObjectType.Roof && buildableObjectType != BuildableObjectType.Floor && WorldManager.instance.IsAgentAtGridPos(gridspots[i],
                    agent, false, true, true))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false if already built or in an ignore-building zone, then checks per-cell placement
    /// rules by type, and finally refuses while objects marked for removal by this blueprint's type
    /// are still present.
    /// </summary>
    public bool ConstructionIsAllowed()
    {
        if (hasBeenBuilt)
        {
            return false;
        }

        if (IsInIgnoreMode())
        {
            return false;
        }

        BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();

        for (int i = 0; i < gridspots.Count; i++)
        {
            if (buildableObjectType == BuildableObjectType.Wall)
            {
                //Wall cannot be connected to decoration
                Vector3Int posInGrid = gridspots[i];

                // For each of the four neighbours that has a built wall, a decoration or
                // decoration blueprint at the placement index Dictionaries.placementIndicies pairs
                // with that direction blocks the wall.
                for (int directionIndex = 0; directionIndex < 4; directionIndex++)
                {
                    Vector3Int autoTilePosInGrid = new Vector3Int(posInGrid.x + Dictionaries.directions[directionIndex, 0],
                        posInGrid.y + Dictionaries.directions[directionIndex, 1],
                        0);

                    if (WorldManager.IsWithinMapBoundaries(autoTilePosInGrid))
                    {
                        WorldManager.MapData autoTileMapData = WorldManager.instance.mapData[autoTilePosInGrid.x, autoTilePosInGrid.y];

                        if (autoTileMapData.wall != null)
                        {
                            int placementIndex = Dictionaries.placementIndicies[directionIndex];

                            if (autoTileMapData.decoration[placementIndex] != null || autoTileMapData.decorationBlueprint[placementIndex] != null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            if (buildableObjectType == BuildableObjectType.Roof)
            {
                //Cannot build roof if it is not supported by a wall
                if (WorldManager.instance.mapData[gridspots[i].x, gridspots[i].y].wallSupportIndex <= 0)
                {
                    return false;
                }
            }

            if (buildableObjectType == BuildableObjectType.Wall || buildableObjectType == BuildableObjectType.Structure)
            {
                TerrainTypeName terrainType = WorldManager.instance.mapData[gridspots[i].x, gridspots[i].y].terrainType;
                // A structure or wall cannot go on a bridge blueprint over water.
                FloorAsset floorAsset = WorldManager.instance.mapData[gridspots[i].x, gridspots[i].y].floorBlueprint?.GetBuildableObjectAsset() as FloorAsset;

                //Prevent structures on bridges over water unless bridge
                if (floorAsset != null && floorAsset.floorType == FloorType.Bridge && terrainType == TerrainTypeName.Water)
                {
                    return false;
                }
            }

            if (buildableObjectType == BuildableObjectType.Decoration)
            {
                DecorationAsset gridDecorationAsset = buildableObjectAsset as DecorationAsset;
                WorldManager.MapData mapData = WorldManager.instance.mapData[gridspots[i].x, gridspots[i].y];

                // A decoration needs either a wall that is not marked for removal and that it may
                // sit on, or a structure that allows decoration, is not marked for removal, and
                // that the decoration may sit on.
                if (mapData.wall == null || !gridDecorationAsset.buildOnWall || mapData.wall.IsMarkedForRemoval())
                {
                    if (!(mapData.structure != null &&
                          mapData.structure.GetStructureAsset().allowDecoration &&
                          gridDecorationAsset.buildOnStructure &&
                          !mapData.structure.IsMarkedForRemoval()))
                    {
                        return false;
                    }
                }
            }
        }

        bool doubleSided = false;
        int oppositePlacementIndex = 0;

        if (buildableObjectAsset is DecorationAsset decorationAsset)
        {
            doubleSided = decorationAsset.doubleSidedOnWall;
            oppositePlacementIndex = DecorationAsset.GetOppositePlacementIndex(placementIndex);
        }

        switch (buildableObjectType)
        {
            case BuildableObjectType.Floor:
                //Going to allow to build floors on top of marked for removal floors

                if (((FloorAsset)buildableObjectAsset).floorName == FloorName.GrassField)
                {
                    return true;
                }

                // Grass fields returned true above; other floors wait until the floors they marked
                // are gone.
                return !BuildManager.instance.HasMarkedObjectsForRemoval((int)BuildableObjectType.Floor, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);

            case BuildableObjectType.Structure:
                // Structures wait for the walls they marked in Spawn, matching the type used
                // there.
                return !BuildManager.instance.HasMarkedObjectsForRemoval((int)BuildableObjectType.Wall, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);

            case BuildableObjectType.Wall:
                return !BuildManager.instance.HasMarkedObjectsForRemoval((int)BuildableObjectType.Wall, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);

            case BuildableObjectType.Decoration:
                bool can = !BuildManager.instance.HasMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);
                if (doubleSided)
                {
                    can &= !BuildManager.instance.HasMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, gridspots, RemoveStructureInitiatorName.Blueprint, oppositePlacementIndex);
                }
                return can;
            case BuildableObjectType.Roof:
                return !BuildManager.instance.HasMarkedObjectsForRemoval((int)BuildableObjectType.Roof, gridspots, RemoveStructureInitiatorName.Blueprint, placementIndex);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Cells without a zone are ignored. Example: zones A, none, A give A; A and B give null; no
    /// zoned cells give null.
    /// </summary>
    public Zone GetOwningZone()
    {
        Zone owningZone = null;
        foreach (Vector3Int pos in gridspots)
        {
            Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (zone != null)
            {
                if (owningZone == null)
                {
                    owningZone = zone;
                }
                else if (owningZone != zone)
                {
                    //If there are two different zones as an owner, return null, as the blueprint is owned by no one
                    return null;
                }
            }
        }

        return owningZone;
    }

    /// <summary>
    /// True only if at least one cell lies in the given zone and no cell lies in a different one;
    /// unzoned cells are allowed.
    /// </summary>
    public bool IsOwnedByZone(Zone zone)
    {
        bool isOwnedByZone = false;

        foreach (Vector3Int pos in gridspots)
        {
            Zone foundZone = WorldManager.instance.mapData[pos.x, pos.y].zone;

            if (foundZone != null)
            {
                if (foundZone != zone)
                {
                    return false;
                }

                isOwnedByZone = true;
            }
        }

        return isOwnedByZone;
    }


    /// <summary>
    /// Removes the blueprint from each covered cell's zone, which may call the same zone more than
    /// once, then lists it in the public module.
    /// </summary>
    public void RemoveFromOverlappingZones()
    {
        foreach (Vector3Int gridPos in gridspots)
        {
            Zone zone = WorldManager.instance.mapData[gridPos.x, gridPos.y].zone;
            zone?.RemoveIAITargetable(this);
        }

        TryAddToPublicModule();
    }

    /// <summary>
    /// Exactly one owning zone makes the blueprint a zone target and takes it out of the public
    /// module; otherwise it goes public.
    /// </summary>
    public void TryAssignToOwningZone()
    {
        Zone owningZone = GetOwningZone();

        if (owningZone != null)
        {
            owningZone.AddIAITargetable(this);
            TryRemoveFromPublicModule();
        }
        else
        {
            TryAddToPublicModule();
        }
    }

    /// <summary>
    /// The public module is chosen by tier and by whether an external builder is set at the time of
    /// the call; TryRemoveFromPublicModule chooses the same way.
    /// </summary>
    public void TryAddToPublicModule()
    {
        if (!isUnowned)
        {
            isUnowned = true;

            BuildableTierName tierName = GetBuildableTier();

            if (tierName == BuildableTierName.Default)
            {
                WorldManager.instance.unownedBuildableBlueprints.AddBlueprint(this);
            }
            else
            {
                if (ExternalBuildingActiveOrganization != null)
                {
                    WorldManager.instance.unownedNonBuildableRequestedBlueprints[tierName].AddBlueprint(this);
                }
                else
                {
                    WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[tierName].AddBlueprint(this);
                }
            }
        }
    }

    public void TryRemoveFromPublicModule()
    {
        if (isUnowned)
        {
            isUnowned = false;

            BuildableTierName tierName = GetBuildableTier();

            if (tierName == BuildableTierName.Default)
            {
                WorldManager.instance.unownedBuildableBlueprints.RemoveBlueprint(this);
            }
            else
            {
                if (ExternalBuildingActiveOrganization != null)
                {
                    WorldManager.instance.unownedNonBuildableRequestedBlueprints[tierName].RemoveBlueprint(this);
                }
                else
                {
                    WorldManager.instance.unownedNonBuildableUnrequestedBlueprints[tierName].RemoveBlueprint(this);
                }
            }
        }
    }

    public bool IsInProgress()
    {
        return isInProgress;
    }

    /// <summary>
    /// Runs only on the first call. Walls, and structures that either disallow trashpiles or are
    /// ground storage or ground depository, relocate any trashpile on their cells before friction
    /// and tiles are updated.
    /// </summary>
    public void StartProgress()
    {
        if (!isInProgress)
        {
            isInProgress = true;
            BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();

            if (buildableObjectType == BuildableObjectType.Wall ||
                (buildableObjectType == BuildableObjectType.Structure && (!((StructureAsset)buildableObjectAsset).allowTrashpiles ||
                 ((StructureAsset)buildableObjectAsset).structureName == StructureName.GroundStorage ||
                 ((StructureAsset)buildableObjectAsset).structureName == StructureName.GroundDepository))) //Relocate trashpiles
            {
                for (int i = 0; i < gridspots.Count; i++)
                {
                    var currentTilePos = gridspots[i];
                    Trashpile trashpile = WorldManager.instance.mapData[currentTilePos.x, currentTilePos.y].trashpile;
                    if (trashpile != null)
                    {
                        trashpile.Relocate();
                    }
                }
            }

            SetInProgressFriction(buildableObjectType);

            UpdateTilemapVisuals();
        }
    }

    /// <summary>
    /// Re-evaluates friction on every covered cell and then raises one world-changed event for the
    /// whole set.
    /// </summary>
    private void SetInProgressFriction(BuildableObjectType type)
    {
        for (int i = 0; i < gridspots.Count; i++)
        {
            WorldManager.instance.ReevaluateFriction(gridspots[i]);
        }

        WorldManager.instance.InvokeWorldHasChanged(gridspots, "Blueprint set in progress");
    }

    public IInventoryView GetInventory()
    {
        return inventory;
    }

    /// <summary>
    /// Picks the sprite field each asset type exposes: a tile sprite for floors, walls and roofs, a
    /// menu sprite for structures and decorations.
    /// </summary>
    public Sprite GetInventoryIcon()
    {
        switch (buildableObjectAsset.GetBuildableObjectType())
        {
            case BuildableObjectType.Floor:
                return ((FloorAsset)buildableObjectAsset).floorTile.sprite;
            case BuildableObjectType.Structure:
                return ((StructureAsset)buildableObjectAsset).menuSprite;
            case BuildableObjectType.Wall:
                return ((WallAsset)buildableObjectAsset).wallTile.sprite;
            case BuildableObjectType.Decoration:
                return ((DecorationAsset)buildableObjectAsset).menuSprite;
            case BuildableObjectType.Roof:
                return ((RoofAsset)buildableObjectAsset).roofTile.sprite;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public string GetInventoryOwnerName()
    {
        // Joins the localized prefix and the asset name with a space; GetUIDetailText joins the
        // same parts without one.
        return LocalizationManager.GetUIText("Blueprint_prefix") + " " + GetBuildableObjectAssetName();
    }

    public string GetBuildableObjectAssetName()
    {
        switch (buildableObjectAsset.GetBuildableObjectType())
        {
            case BuildableObjectType.Floor:
                return LocalizationManager.GetDisplayName(((FloorAsset)buildableObjectAsset).floorName);
            case BuildableObjectType.Structure:
                return LocalizationManager.GetDisplayName(((StructureAsset)buildableObjectAsset).structureName);
            case BuildableObjectType.Wall:
                return LocalizationManager.GetDisplayName(((WallAsset)buildableObjectAsset).wallName);
            case BuildableObjectType.Decoration:
                return LocalizationManager.GetDisplayName(((DecorationAsset)buildableObjectAsset).decorationName);
            case BuildableObjectType.Roof:
                return LocalizationManager.GetDisplayName(((RoofAsset)buildableObjectAsset).roofName);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void FinishedBuildProgress()
    {
        finishedBuildProgress = true;
    }

    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
    }

    /// <summary>
    /// True when another agent holds the direct reservation, or when the plan module reports a
    /// planned reserver for ignoreAgent.
    /// </summary>
    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        return (IsReserved() && reserver != ignoreAgent) || agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
    }

    /// <summary>
    /// Starts from the plan module's list and appends the direct reserver if any.
    /// </summary>
    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        List<AIAgent> reservers = agentPlanReservableModule.GetReservers();
        if (reserver != null)
        {
            reservers.Add(reserver);
        }

        return reservers;
    }

    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        List<ReserverWithActivity> reservers = agentPlanReservableModule.GetReserversWithActivity();
        if (reserver != null)
        {
            // The activity is read from the reserver's current plan step and is null when it has
            // none.
            reservers.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
        }

        return reservers;
    }

    public int GetMaxReservers()
    {
        return 1;
    }

    /// <summary>
    /// Acts only when the requested state differs from the current one. Turning on either lights
    /// the collider-based highlight or instantiates a standalone one at the anchor cell, then opens
    /// the blueprint context menu; turning off hides the highlight and closes the menu.
    /// </summary>
    public void ToggleHighlight(bool val)
    {
        if (highlighted != val)
        {
            if (val && IsHighlighted() == false && !hasBeenRemoved)
            {
                //Generalized selection highlight
                if (structureCollider != null)
                {
                    selectionHighlight.HighlightOn(false);
                }
                else //Outdated selection highlight version
                {
                    selectionHighlight = GameObject.Instantiate(selectionHighlightPrefab)
                        .GetComponent<SelectionHighlight>();
                    selectionHighlight.transform.position = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
                    selectionHighlight.HighlightOn(true);
                }
            }
            else
            {
                // The Equals(null) check uses Unity's object comparison, which also reports
                // destroyed objects as null.
                if (selectionHighlight != null && !selectionHighlight.Equals(null))
                {
                    selectionHighlight.HighlightOff();
                }
            }

            if (val)
            {
                //Instantiate blueprint context menu
                activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.BlueprintContextMenu);
                UIBlueprintContextMenu blueprintContextMenu = (activeContextMenu as UIBlueprintContextMenu);
                // The menu is anchored half a cell right and one cell above the anchor.
                blueprintContextMenu.Init(GetPosInGrid() + new Vector3(0.5f, 1, 0), this);
                blueprintContextMenu.Open();
            }
            else
            {
                if (activeContextMenu != null)
                {
                    activeContextMenu = null;
                    UIManager.instance.CloseUIContextMenu(true);
                }
            }
        }

        highlighted = val;
    }

    public string GetUIDetailText()
    {
        BuildableObjectType buildableObjectType = buildableObjectAsset.GetBuildableObjectType();

        string uiDetailText = "";
        switch (buildableObjectType)
        {
            case BuildableObjectType.Floor:
                uiDetailText += LocalizationManager.GetUIText("Blueprint_prefix") + LocalizationManager.GetDisplayName(((FloorAsset)buildableObjectAsset).floorName);
                break;
            case BuildableObjectType.Structure:
                uiDetailText += LocalizationManager.GetUIText("Blueprint_prefix") + LocalizationManager.GetDisplayName(((StructureAsset)buildableObjectAsset).structureName);
                break;
            case BuildableObjectType.Wall:
                uiDetailText += LocalizationManager.GetUIText("Blueprint_prefix") + LocalizationManager.GetDisplayName(((WallAsset)buildableObjectAsset).wallName);
                break;
            case BuildableObjectType.Decoration:
                uiDetailText += LocalizationManager.GetUIText("Blueprint_prefix") + LocalizationManager.GetDisplayName(((DecorationAsset)buildableObjectAsset).decorationName);
                break;
            case BuildableObjectType.Roof:
                uiDetailText += LocalizationManager.GetUIText("Blueprint_prefix") + LocalizationManager.GetDisplayName(((RoofAsset)buildableObjectAsset).roofName);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return uiDetailText;
    }

    /// <summary>
    /// Weights each resource by weightPerUnit and counts only the missing weight, with oversupply
    /// clamped to zero per resource. Example: 4 wood of weight 2 and 2 stone of weight 5 give a
    /// total of 18; with 2 wood held, missing weight is 2*2 + 2*5 = 14 and the ratio is 1 - 14/18 ≈
    /// 0.22. An empty cost returns 1.
    /// </summary>
    public float GetSuppliedRatio()
    {
        int totalResource = 0;
        int currentResource = 0;

        foreach (ResourceCostTupleSO resource in buildableObjectAsset.GetResourceCost())
        {
            totalResource += resource.first.weightPerUnit * resource.second;
            currentResource += resource.first.weightPerUnit *
                               Mathf.Max(0, resource.second - inventory.GetResourceAmount(resource.first.resourceName));
        }

        //If no resources are missing, return 100%
        if (currentResource == 0)
        {
            return 1;
        }

        //Nothing has been supplied yet
        if (currentResource == totalResource)
        {
            return 0;
        }

        return 1 - (float)currentResource / totalResource;
    }

    /// <summary>
    /// Reports the supplied amount capped at the required amount for each cost entry.
    /// </summary>
    public List<ResourceSupplyTuple> GetSuppliedResources()
    {
        List<ResourceSupplyTuple> composedList = new List<ResourceSupplyTuple>();

        foreach (ResourceCostTupleSO resource in buildableObjectAsset.GetResourceCost())
        {
            composedList.Add(new ResourceSupplyTuple(resource.first.resourceName,
                Mathf.Min(resource.second, inventory.GetResourceAmount(resource.first.resourceName)), resource.second));
        }

        return composedList;
    }

    public bool IsHighlighted()
    {
        return highlighted;
    }

    public int GetWealthValue()
    {
        return inventory.GetWealthValue();
    }

    public float GetBuildPriority()
    {
        return buildableObjectAsset.GetBuildPriority();
    }

    public void MarkInaccessible()
    {
        lastInaccessibleMarkTimestamp = GameManager.instance.GetWorldTime();
    }

    /// <summary>
    /// A blueprint counts as inaccessible for as long as WorldTime does not yet report the last
    /// mark as blueprintInaccessibleTime old.
    /// </summary>
    public bool IsMarkedInaccessible(uint worldTime)
    {
        return !WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastInaccessibleMarkTimestamp,
            GameManager.instance.gameSettings.blueprintInaccessibleTime);
    }

    public bool TriggersNotificationNotReached()
    {
        return true;
    }

    public BuildableTierName GetBuildableTier()
    {
        return buildableObjectAsset.GetBuildableTier();
    }

    public BuildableTierDefinition GetBuildableTierDefinition()
    {
        return buildableObjectAsset.GetBuildableTierDefinition();
    }

    public ActiveOrganization GetExternalBuilderOrganization()
    {
        return ExternalBuildingActiveOrganization;
    }

    /// <summary>
    /// Detaches the current builder from its buildable list, attaches the new one, and repaints so
    /// the buildable tile variant follows the change; passing null only detaches.
    /// </summary>
    public void SetBuilder(ActiveOrganization buildingActiveOrganization)
    {
        if (ExternalBuildingActiveOrganization != null)
        {
            ExternalBuildingActiveOrganization.RemoveBlueprintFromFamilyBuildables(this);
            ExternalBuildingActiveOrganization.OnBuildableBlueprintRemoved(this);
        }
        
        ExternalBuildingActiveOrganization = buildingActiveOrganization;

        if (ExternalBuildingActiveOrganization != null)
        {
            buildingActiveOrganization.AddBlueprintToFamilyBuildables(this);
            buildingActiveOrganization.OnBuildableBlueprintAdded(this);
        }

        UpdateTilemapVisuals();
    }

    public Vector3Int GetNotificationPosition()
    {
        return GetPosInGrid();
    }

    public ISelectable GetSelectableFromTarget()
    {
        return this;
    }

    /// <summary>
    /// Returns the remaining costs of the blueprint, deducting already supplied resources that can be accessed.
    /// </summary>
    /// <returns></returns>
    public List<ResourceCostTuple> GetRemainingBlueprintCost()
    {
        IInventoryView inventoryView = GetInventory();
        List<ResourceCostTuple> blueprintCost = GetResourceCost();
        List<ResourceCostTuple> remainingCost = new List<ResourceCostTuple>();

        foreach (ResourceCostTuple resourceCost in blueprintCost)
        {
            int resourceNumber = resourceCost.second - inventoryView.GetFreeResourceAmount(resourceCost.first);
            if (resourceNumber > 0)
            {
                remainingCost.Add(new ResourceCostTuple(resourceCost.first, resourceNumber));
            }
        }

        return remainingCost;
    }

    public void SetPriceDeductionForResources(int priceDeduction)
    {
        priceDeductionForResources = priceDeduction;
    }

    public int GetPriceDeductionForResources()
    {
        return priceDeductionForResources;
    }

    public int GetVisualVariationID()
    {
        return visualVariationID;
    }

    /// <summary>
    /// Walks the module's priority list in order. Each earlier blueprint that ConstructionIsAllowed
    /// accepts reserves its full cost in deductedResources; on reaching this blueprint it checks
    /// whether what remains covers this cost. Example: 10 wood available, an earlier blueprint
    /// costs 6, this one needs 5: 4 remain, so false. Returns false when this blueprint is absent
    /// from the list.
    /// </summary>
    public bool HasResourcesToBeSupplied(AvailableBlueprintsModule availableBlueprintsModule, ActiveOrganization activeOrganization)
    {
        //Has resources to be supplied resources is done for external builders in OnInventoryChange Method.
        //It returns false always if the blueprint is externalbuilder.
        Dictionary<ResourceName, int> resourceAmountDict = activeOrganization.GetCurrentSeasonTotalTaxedCollection();
        IInventoryView organizationInventory = activeOrganization.inanimateInventoryCollection.GetInventory();
        Dictionary<ResourceName, int> contractedAvailableResources = activeOrganization.GetContractedAvailableResources();
        IInventoryView organizationNPCsInventory = activeOrganization.npcInventoryCollection.GetInventory();
        Dictionary<ResourceName, int> deductedResources = new Dictionary<ResourceName, int>();

        List<AvailableBlueprintsModule.BlueprintListItem> blueprintListItems = availableBlueprintsModule.blueprintPriorityList;

        for (int i = 0; i < blueprintListItems.Count; i++)
        {
            foreach (Blueprint blueprint in blueprintListItems[i].blueprints)
            {
                if (blueprint == this)
                {
                    if (HasResourcesForBlueprint(organizationInventory, organizationNPCsInventory, contractedAvailableResources, deductedResources,
                            blueprint.GetBuildableObjectAsset().GetResourceCost(),
                            resourceAmountDict))
                    {
                        return true;
                    }

                    return false;
                }
                else if (blueprint.ConstructionIsAllowed())
                {
                    Utils.AccumulateResourcesToDict(deductedResources, blueprint.GetResourceCost());
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Per resource, suppliable = free stored + contracted - already deducted - dead, where dead =
    /// Max(0, taxed total - free NPC surplus). Example: stored 8, contracted 2, deducted 3, taxed
    /// 5, surplus 4 give dead 1 and 6 suppliable, enough for a cost of 6. Any shortfall returns
    /// false; missing dictionary keys count as zero, and an empty cost returns true.
    /// </summary>
    protected bool HasResourcesForBlueprint(IInventoryView familyInventory, IInventoryView allNPCInventory, Dictionary<ResourceName, int> contractedAvailableResources, Dictionary<ResourceName, int> deductedResources, List<ResourceCostTupleSO> blueprintCost,
        Dictionary<ResourceName, int> taxedResourceDict)
    {
        foreach (ResourceCostTupleSO resourceCost in blueprintCost)
        {
            //How much resource has already been taken away by this method?
            ResourceName resourceName = resourceCost.first.resourceName;
            deductedResources.TryGetValue(resourceName, out var amountOfResourceDeducted);

            //How much taxed resource is available in family?
            taxedResourceDict.TryGetValue(resourceName, out var amountOfResourceAvailable);

            //How much resource has been contracted out by the family
            contractedAvailableResources.TryGetValue(resourceName, out var amountOfResourceContracted);

            //How much surplus content does and other npc have in their own pockets?
            int amountOfNPCSurplus = allNPCInventory.GetFreeResourceAmount(resourceName);

            //How much of the taxed resources are not available because they are killed as freehands
            int deadResourceInFamily = Mathf.Max(0, amountOfResourceAvailable - amountOfNPCSurplus);
            
            int freeFamilyStoredContent = familyInventory.GetFreeResourceAmount(resourceName);

            int suppliableFamilyResources =
                freeFamilyStoredContent + amountOfResourceContracted - amountOfResourceDeducted - deadResourceInFamily;
            
            if (suppliableFamilyResources < resourceCost.second)
            {
                return false;
            }
        }

        return true;
    }
}
