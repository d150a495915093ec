/*
 * A pile of dropped items sits on one grid cell, where agents can target it, reserve it and empty
 * it. Construct sets its id, cell, inventory and world position. For a new pile, Init links it to
 * the map cell and an owner. For a loaded pile, LoadSaveData restores plain values and
 * BindSaveData restores those links. AfterLoadingFinished, which runs its body once, then
 * subscribes to inventory changes and draws the first sprite. After that, each inventory change
 * either redraws the pile by how full it is or, once it is empty, takes it out of the owner,
 * database, map and scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Trashpile : MonoBehaviour, ISelectable, IAITargetable, IGridObject, 
    IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IHasInventory, IInventoryOwner
{
    [SerializeField] private SelectionHighlight selectionHighlight;
    [SerializeField] private SpritesheetAnimator spriteAnimator;
    [SerializeField] private SpritesheetAnimator shadowAnimator;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private SpriteRenderer shadowRenderer;
    [SerializeField] private AudioPlayer audioPlayer;
    [SerializeField] private Sprite[] capacitySprites;
    [SerializeField] private Sprite[] shadowSprites;
    [SerializeField] private SpriteAnimationByVariationRotation[] cartAnimations;
    [SerializeField] private SpriteAnimationByVariationRotation[] cartShadowAnimations;

    private int trashpileID;
    private Inventory inventory;
    private Vector3Int positionInGrid;

    private float timePassed;

    private List<AIAgent> reservers;
    private ActiveOrganization owner;
    private AgentPlanReservableModule agentPlanReservableModule;

    private bool hasExecutedAfterLoadingFinished;

    private bool isCartTrashpile;
    private int rotation;

    private IUIDialogue activeContextMenu;
    public uint lastInaccessibleMarkTimestamp;

    private void Awake()
    {
        // The shadow gets order 8 and the pile gets order 9 on the same "Content" layer, so the
        // shadow is drawn under the pile sprite.
        shadowRenderer.sortingOrder = 8;
        shadowRenderer.sortingLayerName = "Content";
        spriteRenderer.sortingOrder = 9;
        spriteRenderer.sortingLayerName = "Content";

        // These objects are built in Awake, so reservation calls and Serialize have something to
        // work on before Construct or any load runs.
        reservers = new List<AIAgent>();
        agentPlanReservableModule = new AgentPlanReservableModule();
    }

    public string GetTargetableDisplayName()
    {
        return LocalizationManager.GetUIText("Trashpile_Name");
    }

    /// <summary>
    /// Sets only identity and placement. The map cell and owner are linked later by Init or
    /// BindSaveData. z is taken from y minus a tiny offset, so depth follows the row: a cell centre
    /// at y 3.5 gets z 3.4999.
    /// </summary>
    public void Construct(int id, Vector3Int posInGrid, Inventory inventory, bool isCart)
    {
        trashpileID = id;
        positionInGrid = posInGrid;
        this.inventory = inventory;
        Vector3 posGrid = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
        posGrid.z = posGrid.y - 0.0001f;
        transform.position = posGrid;
        isCartTrashpile = isCart;
    }

    /// <summary>
    /// Remove runs first, so the map cell no longer points at this pile and the change listener is
    /// detached. Emptying the inventory during the drop therefore cannot call Remove a second time.
    /// The whole inventory is then dropped on the same cell for the same owner.
    /// </summary>
    public void Relocate()
    {
        Remove();
        inventory.DropFullInventory(owner, positionInGrid, true);
    }

    /// <summary>
    /// Tears the pile down in a fixed order: detach from owner, stop listening, leave the database,
    /// clear the map cell, destroy, clear the player highlight if it is this pile, then tell
    /// removal listeners.
    /// </summary>
    public void Remove()
    {
        if (owner != null)
            owner.RemoveNonZoneTargetable(this);

        // Without this, later content changes would still call OnInventoryChanged on a pile that
        // no longer exists.
        inventory.OnInventoryContentChange.RemoveListener(OnInventoryChanged);

        EconomyManager.instance.trashpileDB.RemoveFromDB(trashpileID);
        WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].trashpile = null;

        // Unity delays the actual destruction until the end of the frame, so the steps below can
        // still compare against and pass this object.
        Destroy(gameObject);

        if (PlayerManager.instance.GetHighlightedObject() == this)
            PlayerManager.instance.SetHighlightedObject(null);

        WorldManager.instance.targetHasBeenRemoved.Invoke(this);

    }

    /// <summary>
    /// The owner is stored as its numeric id, or -1 when there is none; BindSaveData reads that
    /// marker back. A null inventory leaves inventorySaveData at its default.
    /// </summary>
    public ISerializableItem Serialize()
    {
        TrashpileSaveData data = new TrashpileSaveData();

        if(inventory != null)
            data.inventorySaveData = (InventorySaveData)inventory.Serialize();

        data.trashpileID = trashpileID;
        data.posIngrid = positionInGrid;

        data.timePassed = timePassed;

        if(owner != null)
            data.ownedFamilyID = owner.GetNumID();
        else
            data.ownedFamilyID = -1;

        data.agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize();

        data.isCartTrashpile = isCartTrashpile;
        data.rotation = rotation;

        data.lastInaccessibleMarkTimestamp = lastInaccessibleMarkTimestamp;

        return data;
    }

    /// <summary>
    /// Restores plain values only; links to other objects are left to BindSaveData. Each nested
    /// load is advanced with a single MoveNext, so it runs synchronously up to its first yield
    /// only. This assumes the inventory passed to Construct already exists.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        TrashpileSaveData data = (TrashpileSaveData)saveData;

        inventory.LoadSaveData(data.inventorySaveData).MoveNext();

        timePassed = data.timePassed;

        agentPlanReservableModule.LoadSaveData(data.agentPlanReservableModule).MoveNext();

        isCartTrashpile = data.isCartTrashpile;
        rotation = data.rotation;

        lastInaccessibleMarkTimestamp = data.lastInaccessibleMarkTimestamp;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        TrashpileSaveData data = (TrashpileSaveData)saveData;

        inventory.BindSaveData(data.inventorySaveData).MoveNext();

        WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].trashpile = this;

        // -1 is the marker Serialize writes for an unowned pile; in that case owner stays null.
        if(data.ownedFamilyID != -1)
            owner = NPCManager.instance.activeOrganizationDB.GetItemByID(data.ownedFamilyID);

        agentPlanReservableModule.BindSaveData(data.agentPlanReservableModule).MoveNext();

        yield break;
    }

    /// <summary>
    /// Registers a newly placed pile in its cell and with its owner, then announces it. If the
    /// owner's trash collection now has ten or more targets and WorldTime reports the last warning
    /// as 86400 units old, the timestamp is reset. A warning listing every trash target is sent
    /// only when the organization has a head, but the timestamp is reset in either case, so the
    /// throttle applies either way.
    /// </summary>
    public void Init(ActiveOrganization owner)
    {
        WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].trashpile = this;

        this.owner = owner;
        owner.AddNonZoneTargetable(this);

        WorldManager.instance.targetConstructedEvent.Invoke(this);

        if (owner.trashInventoryCollection.GetTargets().Count >= 10 &&
            WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), owner.lastTrashpileNotificationTimestamp, 86400))
        {
            owner.lastTrashpileNotificationTimestamp = GameManager.instance.GetWorldTime();

            if (owner.GetHeadOfOrganization() != null)
            {
                ActiveOrganizationNotificationContextData contextData = new ActiveOrganizationNotificationContextData();
                contextData.SetActiveOrganization(owner);

                NotificationManager.instance.TriggerNotification(NotificationName.TooManyTrashpiles, NotificationContextTypeName.Default,
                    contextData, new List<INotificationTarget>(owner.trashInventoryCollection.GetTargets()));
            }
        }

    }

    /// <summary>
    /// The pile must already have an owner, since the old owner is told to drop it before the new
    /// one adds it.
    /// </summary>
    public void SetOwningFamily(ActiveOrganization newOwningActiveOrganization)
    {
        owner.RemoveNonZoneTargetable(this);
        newOwningActiveOrganization.AddNonZoneTargetable(this);
        owner = newOwningActiveOrganization;
    }

    /// <summary>
    /// The flag makes repeat calls do nothing. Cart clips are installed before RefreshVisuals
    /// because RefreshCartVisuals picks animator states by the key names these clips are stored
    /// under.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
            yield break;

        hasExecutedAfterLoadingFinished = true;

        if (isCartTrashpile)
        {
            spriteAnimator.SetAnimationClips(CreateCartAnimationClips(), 13);
            shadowAnimator.SetAnimationClips(CreateShadowAnimationClips(), 12);
        }

        inventory.AfterLoadingFinished().MoveNext();
        // Listening starts only here, so content changes before this point neither redraw nor
        // remove the pile.
        inventory.OnInventoryContentChange.AddListener(OnInventoryChanged);

        RefreshVisuals();

        agentPlanReservableModule.AfterLoadingFinished().MoveNext();

        yield break;
    }

    /// <summary>
    /// Takes the valid cells around the pile and sorts them by distance to targetPos, so the
    /// nearest comes first. Each cell is then mapped to the access point stored in its map data.
    /// aiAgent does not affect the result.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
    {
        List<IGridObject> accesTiles = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(GetPosInGrid(), false)), true);
        accesTiles = GridObjectUtils.SortGridObjectsByDistanceToTarget(accesTiles, targetPos);
        List<AccessPoint> accessPoints = new List<AccessPoint>();

        for (int i = 0; i < accesTiles.Count; ++i)
        {
            Vector3Int accesTilePosInGrid = accesTiles[i].GetPosInGrid();
            accessPoints.Add(WorldManager.instance.mapData[accesTilePosInGrid.x, accesTilePosInGrid.y].accessPoint);
        }

        return accessPoints;
    }

    public List<Vector3Int> GetRotateToPosInGrid()
    {
        List<Vector3Int> rotTargets = new List<Vector3Int>();
        rotTargets.Add(positionInGrid);
        return rotTargets;
    }

    public List<AIAgent> GetReservers()
    {
        return reservers;
    }

    public void ReserveAsTarget(AIAgent aiAgent)
    {
        reservers.Add(aiAgent);
    }

    public void FreeAsTarget(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }

    /// <summary>
    /// Only direct reservations count toward the cap of four; planned reservations held by the
    /// module are not included.
    /// </summary>
    public bool CanReserve()
    {
        return reservers.Count < GetMaxReservers();
    }

    public int GetMaxReservers()
    {
        return 4;
    }

    public bool IsReserved()
    {
        return reservers.Count > 0;
    }

    /// <summary>
    /// The number gets a "TR_" prefix, so id 42 gives "TR_42".
    /// </summary>
    public string GetID()
    {
        return "TR_" + trashpileID.ToString();
    }

    public float GetTimePassed()
    {
        return timePassed;
    }

    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    public void SetRotation(int rotation)
    {
        this.rotation = rotation;
        RefreshVisuals();
    }

    /// <summary>
    /// Called on every content change: an empty inventory destroys the pile; anything else redraws
    /// it.
    /// </summary>
    public void OnInventoryChanged()
    {
        if (inventory.IsEmpty())
            Remove();
        else
            RefreshVisuals();
    }

    /// <summary>
    /// If Utils has a dedicated sprite for the cart's contents, it is shown with no shadow.
    /// Otherwise the fill fraction picks a clip: with 4 cart animations the step is 0.25, and p 0.6
    /// gives 2.4, which truncates to 2, so rotation 90 selects "R90A2" and "R90S2". The clamp keeps
    /// p 1.0 (index 4) at 3 and keeps negatives at 0. rotation must be 0, 90, 180 or 270 to match
    /// the clip keys. Both branches stop the animation, so a single frame is shown.
    /// </summary>
    public void RefreshCartVisuals()
    {
        Sprite filledSprite = Utils.GetCartResourceSprite(inventory);

        if (filledSprite != null)
        {
            spriteRenderer.sprite = filledSprite;
            shadowRenderer.sprite = null;
        }
        else
        {
            float p = Utils.GetCartFilledPercentage(inventory, GameManager.instance.gameSettings.inventoryCartFilledWeight);
            float step = 1.0f / cartAnimations.Length;
            int clipIndex = Mathf.Clamp((int)(p / step), 0, cartAnimations.Length - 1);
            spriteAnimator.SetState("R" + rotation.ToString() + "A" + clipIndex.ToString());
            shadowAnimator.SetState("R" + rotation.ToString() + "S" + clipIndex.ToString());
            spriteAnimator.SetFrame(0);
            shadowAnimator.SetFrame(0);
        }

        spriteAnimator.ToggleAnimation(false);
        shadowAnimator.ToggleAnimation(false);
    }

    private void RefreshNormalVisuals()
    {
        // Ground-resource sprites are used only when there is no equipment weight and exactly one
        // ground resource has a positive amount. A second ground resource switches back to
        // capacity sprites. Non-ground resources are not checked in this loop.
        var equipmentContent = inventory.GetEquipmentWeight();
        var resourceContent = inventory.GetAllowedResourceContent();

        Resource groundResource = null;
        bool isOnlyGroundResources = equipmentContent == 0;

        if (isOnlyGroundResources)
        {
            bool hasGroundResource = false;
            foreach (var resource in resourceContent)
            {
                if (resource.Value.GetAmount() <= 0)
                    continue;

                bool isGroundResource = resource.Value.IsGround();
                if (isGroundResource && hasGroundResource)
                {
                    isOnlyGroundResources = false;
                    break;
                }

                if (isGroundResource)
                {
                    hasGroundResource = true;
                    groundResource = resource.Value;
                }
            }
        }

        // A ratio at or below 0 picks the first sprite, a ratio at or above 1 picks the last, and
        // anything between is scaled to an index.
        float p = inventory.GetContentToCapacityRatio();

        if (isOnlyGroundResources && groundResource != null)
        {
            if (p <= 0)
            {
                spriteRenderer.sprite = groundResource.GetGroundSprites()[0];
                shadowRenderer.sprite = shadowSprites[0];
            }
            else if (p >= 1)
            {
                spriteRenderer.sprite = groundResource.GetGroundSprites()[groundResource.GetGroundSprites().Length - 1];
                shadowRenderer.sprite = shadowSprites[shadowSprites.Length - 1];
            }
            else
            {
                // Scales over Length - 1, so the last ground sprite appears only at full capacity.
                // With 5 sprites, p 0.6 gives (int)(0.6 × 4) = 2. The shadow index is clamped in
                // case there are fewer shadow sprites.
                int index = (int)(p * (groundResource.GetGroundSprites().Length - 1));
                spriteRenderer.sprite = groundResource.GetGroundSprites()[index];
                shadowRenderer.sprite = shadowSprites[index < shadowSprites.Length ? index : shadowSprites.Length - 1];
            }
        }
        else
        {
            if (p <= 0)
            {
                spriteRenderer.sprite = capacitySprites[0];
                shadowRenderer.sprite = shadowSprites[0];
            }
            else if (p >= 1)
            {
                spriteRenderer.sprite = capacitySprites[capacitySprites.Length - 1];
                shadowRenderer.sprite = shadowSprites[shadowSprites.Length - 1];
            }
            else
            {
                // Scales over the full Length, which stays in range because p < 1 here. With 4
                // sprites, p 0.6 gives 2 and p 0.99 gives 3.
                int index = (int)(p * capacitySprites.Length);
                spriteRenderer.sprite = capacitySprites[index];
                shadowRenderer.sprite = shadowSprites[index < shadowSprites.Length ? index : shadowSprites.Length - 1];
            }
        }
    }

    public void RefreshVisuals()
    {
        if (isCartTrashpile)
            RefreshCartVisuals();
        else
            RefreshNormalVisuals();
    }

    /// <summary>
    /// Builds keys of the form "R{rotation}A{index}" from variation 0 only, matching the state
    /// names RefreshCartVisuals requests. Each index is distinct, so Dictionary.Add never sees a
    /// duplicate key.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateCartAnimationClips()
    {
        Dictionary<string, SpritesheetAnimation> clips = new Dictionary<string, SpritesheetAnimation>();

        for (int i = 0; i < cartAnimations.Length; ++i)
        {
            clips.Add("R0A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR0);
            clips.Add("R90A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR90);
            clips.Add("R180A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR180);
            clips.Add("R270A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR270);
        }

        return clips;
    }

    /// <summary>
    /// Same scheme as the cart clips, but with an "S" infix, so shadow states such as "R90S2" line
    /// up with "R90A2".
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateShadowAnimationClips()
    {
        Dictionary<string, SpritesheetAnimation> clips = new Dictionary<string, SpritesheetAnimation>();

        for (int i = 0; i < cartShadowAnimations.Length; ++i)
        {
            clips.Add("R0S" + i.ToString(), cartShadowAnimations[i].spriteAnimationByVariationRotations[0].animationR0);
            clips.Add("R90S" + i.ToString(), cartShadowAnimations[i].spriteAnimationByVariationRotations[0].animationR90);
            clips.Add("R180S" + i.ToString(), cartShadowAnimations[i].spriteAnimationByVariationRotations[0].animationR180);
            clips.Add("R270S" + i.ToString(), cartShadowAnimations[i].spriteAnimationByVariationRotations[0].animationR270);
        }

        return clips;
    }

    public void PlaySFX(SFXData sfxData)
    {
        audioPlayer.PlaySFX(sfxData);
    }

    public void StopSFX()
    {
        audioPlayer.StopGenerating();
    }

    public int GetNumID()
    {
        return trashpileID;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    public SpriteRenderer GetSpriteRenderer()
    {
        return spriteRenderer;
    }

    public IInventoryView GetInventory()
    {
        return inventory;
    }

    public Vector3Int GetPosInGrid()
    {
        return positionInGrid;
    }

    public int GetReservationAmount()
    {
        return reservers.Count;
    }

    public string GetUIDetailText()
    {
        string text = LocalizationManager.GetUIText("Trashpile_flavor");

        if (owner != null)
            text += "\r\n" + LocalizationManager.GetUIText("UI_BelongsToLabel") + " " + owner.GetOrganizationName();

        return text;
    }

    /// <summary>
    /// Turning the highlight on when it is not already on opens the structure context menu half a
    /// cell right of and one cell above the grid position. Every other call, including true while
    /// already highlighted, closes the tracked menu and turns the highlight off.
    /// </summary>
    public void ToggleHighlight(bool val)
    {
        if (val && !IsHighlighted())
        {
            selectionHighlight.HighlightOn(false);
            activeContextMenu = UIManager.instance.InstantiateContextMenu(UIDialogueName.StructureContextMenu);
            // The cast requires the structure context menu to be a UIInventoryContextMenu; any
            // other dialog type throws InvalidCastException.
            UIInventoryContextMenu contextMenu = (UIInventoryContextMenu)activeContextMenu;
            contextMenu.Init(GetPosInGrid() + new Vector3(0.5f, 1.0f, 0.0f), this, null);
            contextMenu.Open();
        }
        else
        {
            if (activeContextMenu != null)
            {
                activeContextMenu = null;
                UIManager.instance.CloseUIContextMenu();
            }

            selectionHighlight.HighlightOff();
        }
    }

    public bool IsHighlighted()
    {
        return selectionHighlight.IsHighlighted();
    }

    public void Update()
    {

    }

    public Sprite GetInventoryIcon()
    {
        return capacitySprites[0];
    }

    public string GetInventoryOwnerName()
    {
        return LocalizationManager.GetUIText("Trashpile_Name");
    }

    public ActiveOrganization GetOwningFamily()
    {
        return owner;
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
    /// Returns true as soon as any direct reserver other than ignoreAgent is found; otherwise it
    /// asks the module about planned reservers.
    /// </summary>
    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        foreach (AIAgent reserver in reservers)
        {
            if (reserver != ignoreAgent)
                return true;
        }

        return agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
    }

    /// <summary>
    /// Adds the direct reservers after the planned ones; an agent that is in both appears twice.
    /// </summary>
    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        List<AIAgent> totalReservers = agentPlanReservableModule.GetReservers();
        totalReservers.AddRange(reservers);

        return totalReservers;
    }

    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        List<ReserverWithActivity> totalReserversWithActivity = agentPlanReservableModule.GetReserversWithActivity();

        foreach (var reserver in reservers)
        {
            // The activity is null when the reserver has no current plan step.
            totalReserversWithActivity.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
        }

        return totalReserversWithActivity;
    }

    public int GetWealthValue()
    {
        return inventory.GetWealthValue();
    }

    public void MarkInaccessible()
    {
        lastInaccessibleMarkTimestamp = GameManager.instance.GetWorldTime();
    }

    /// <summary>
    /// The pile counts as inaccessible until WorldTime reports the last mark as
    /// blueprintInaccessibleTime old.
    /// </summary>
    public bool IsMarkedInaccessible(uint worldTime)
    {
        return !WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastInaccessibleMarkTimestamp, GameManager.instance.gameSettings.blueprintInaccessibleTime);
    }

    public bool TriggersNotificationNotReached()
    {
        return true;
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
    /// Runs in the editor and converts every cart and shadow animation entry whenever the inspector
    /// values change.
    /// </summary>
    private void OnValidate()
    {
        foreach (SpriteAnimationByVariationRotation animationByVariationRotation in cartAnimations)
        {
            animationByVariationRotation.OnValidateConversion();
        }

        foreach (SpriteAnimationByVariationRotation animationByVariationRotation in cartShadowAnimations)
        {
            animationByVariationRotation.OnValidateConversion();
        }
    }
}
