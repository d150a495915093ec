/*
 * Represents the body of a dead NPC or animal as an object on the world grid. The body decays each
 * in-game minute, can be dragged, reserved by AI agents, eaten from, and stored in a knackery or
 * execution display. HP runs as a fraction from MaxHP (1) down to 0. Decay and eating lower it,
 * the sprite colour follows it, and reaching 0 calls Remove, which undoes every registration.
 * Loading runs in three ordered phases. LoadSaveData copies plain values, BindSaveData resolves
 * saved IDs into objects, and AfterLoadingFinished registers the corpse with CorpseManager and the
 * minute tick. The corpse's interactionCellID must always match the CorpseManager grid bucket it
 * was added to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class Corpse : MonoBehaviour, IAIDraggable, IAITargetable, IGridObject, IAIResourceFlowTarget,
    INotificationTarget, IDBItem, ISerializable, ISelectable
{
    public int id;
    public AgentType agentType;
    /// <summary>
    /// The NPC or animal this body came from. The code casts it to BaseNPC or BaseAnimal according
    /// to agentType, and it is set through SetMortalBase so the base's activeCorpse link follows
    /// it.
    /// </summary>
    public IMortalObject mortalBase;
    /// <summary>
    /// Null means CorpseManager tracks the corpse in its unowned list. Otherwise Remove unregisters
    /// it from this organization. Saved as -1 when null.
    /// </summary>
    private ActiveOrganization owningActiveOrganization;

    /// <summary>
    /// The z component is forced to 0 by every setter in this class, so map lookups and cell
    /// comparisons work on the 2D cell.
    /// </summary>
    public Vector3Int posInGrid;
    public float timePassed;

    /// <summary>
    /// While true, CanDrag and CanReserve both refuse.
    /// </summary>
    public bool dragged;
    private AIAgent draggingAgent;

    /// <summary>
    /// When either of these is set, GetAccessPoints uses that structure's access points instead of
    /// the cells around the corpse.
    /// </summary>
    private StructureBehavior.KnackeryBehavior storedInKnackery;
    private StructureBehavior.ExecutionDisplayBehavior storedExecutionDisplay;

    [SerializeField] private SelectionHighlight selectionHighlight;
    [SerializeField] private SpritesheetAnimator npcAnimator;

    private Utils.FacingDirection facingDirection;

    //management
    public AudioPlayer audioPlayer;
    /// <summary>
    /// Holds reservations planned ahead by agents, kept apart from the reservers list of agents
    /// currently targeting the corpse.
    /// </summary>
    private AgentPlanReservableModule agentPlanReservableModule;
    /// <summary>
    /// Agents currently targeting this corpse. CanReserve lets in at most maxReservers of them.
    /// </summary>
    private List<AIAgent> reservers;
    private int maxReservers = 4;
    /// <summary>
    /// Makes AfterLoadingFinished run its registrations once, so the tick listener and grid entry
    /// are not added twice.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;

    /// <summary>
    /// Key of the CorpseManager grid bucket holding this corpse. It must be updated together with
    /// the bucket move, or RemoveCorpseFromGrid will look in the wrong bucket.
    /// </summary>
    private Vector3Int interactionCellID;

    //decay
    private float HP;
    /// <summary>
    /// Resting tilt in degrees applied by SetBaseAnimatorRotation.
    /// </summary>
    private float baseRotationZ = 45f;
    /// <summary>
    /// Not saved. Spawn and AfterLoadingFinished both set it to 1, so HP is a fraction that
    /// GetDecayPercentage, GetAvailableWeight and UpdateVisuals rely on.
    /// </summary>
    private float MaxHP;

    public Dictionary<string, SpritesheetAnimation> npcFullVisualsAnimations;
    /// <summary>
    /// Destroyed by DestroyTextures when the corpse is removed.
    /// </summary>
    private Texture2D npcFullVisualTexture;

    /// <summary>
    /// Creates the reservation module and reservers list here, because the load phases and
    /// reservation calls use them before anything else sets them.
    /// </summary>
    public void Awake()
    {
        selectionHighlight.SetTargetSize(new Vector2(1, 1));
        SetBaseAnimatorRotation();
        agentPlanReservableModule = new AgentPlanReservableModule();
        reservers = new List<AIAgent>();
    }

    /// <summary>
    /// Only stores the texture and animations. They appear on screen once SetVisuals is called with
    /// them, as AfterLoadingFinished does.
    /// </summary>
    public void UpdateTexturesForNPC(Texture2D fullVisualTexture,
        Dictionary<string, SpritesheetAnimation> npcFullVisualsAnimations)
    {
        this.npcFullVisualsAnimations = npcFullVisualsAnimations;
        npcFullVisualTexture = fullVisualTexture;
    }

    public void SetVisuals(Dictionary<string, SpritesheetAnimation> animations)
    {
        // Hands the clips to the animator, then selects the idle state that matches facing and
        // agent type.
        npcAnimator.SetAnimationClips(animations, 7);
        RefreshVisuals();
    }

    void RefreshVisuals()
    {
        // NPCs pick an idle state per facing direction. Animals use IdleLeft whatever the facing.
        // Other agent types leave the animator state unchanged.
        if (agentType == AgentType.NPC)
        {
            switch (facingDirection)
            {
                case Utils.FacingDirection.R0_Down:
                    npcAnimator.SetState(NPCAnimStates.IdleFront.ToString());
                    break;
                case Utils.FacingDirection.R90_Right:
                    npcAnimator.SetState(NPCAnimStates.IdleRight.ToString());
                    break;
                case Utils.FacingDirection.R180_Up:
                    npcAnimator.SetState(NPCAnimStates.IdleBack.ToString());
                    break;
                case Utils.FacingDirection.R270_Left:
                    npcAnimator.SetState(NPCAnimStates.IdleLeft.ToString());
                    break;
            }
        }
        else if (agentType == AgentType.Animal)
        {
            npcAnimator.SetState(AnimalAnimStates.IdleLeft.ToString());
        }
    }
    public void SetFacingDirection(Utils.FacingDirection facingDirection)
    {
        this.facingDirection = facingDirection;
        RefreshVisuals();
    }

    /// <summary>
    /// Snaps the corpse to the centre of a grid cell.
    /// </summary>
    public void SetPositionByGrid(Vector3Int posInGrid)
    {
        this.posInGrid = posInGrid;
        // The cell stored is flattened to z = 0.
        this.posInGrid.z = 0;
        Vector3 pos = transform.position;
        pos = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
        // Sets z to the cell centre's y minus 0.5, so depth follows vertical position. For
        // example, a centre at y 10.5 gives z 10.
        pos = new Vector3(pos.x, pos.y, pos.y - 0.5f);
        transform.position = pos;
    }

    #region IAITargetable Implementation

    public string GetTargetableDisplayName()
    {
        // NPCs give their full name plus the localized word for corpse, animals their localized
        // display name plus that word. Any other base gives the word alone.
        if (mortalBase is BaseNPC npc)
        {
            return npc.GetFullName() + " " + LocalizationManager.GetUIText("Corpse");
        }

        if (mortalBase is BaseAnimal animal)
        {
            return LocalizationManager.GetDisplayName(animal.animalName) + " " + LocalizationManager.GetUIText("Corpse");
        }

        return LocalizationManager.GetUIText("Corpse");
    }

    #endregion

    #region ISerializable

    /// <summary>
    /// References to other objects are stored as numeric IDs, with -1 meaning none. The dragging
    /// agent is stored by its string ID only when one exists.
    /// </summary>
    public ISerializableItem Serialize()
    {
        CorpseSaveData corpseSaveData = new CorpseSaveData();
        corpseSaveData.id = id;
        corpseSaveData.agentID = mortalBase.GetNumID();
        corpseSaveData.agentType = (int) agentType;
        corpseSaveData.posInGrid = posInGrid;
        corpseSaveData.position = transform.position;
        corpseSaveData.timePassed = timePassed;
        corpseSaveData.dragged = dragged;
        if (draggingAgent != null)
        {
            corpseSaveData.draggingAgentID = draggingAgent.AIAgentType.GetID();
        }

        if (owningActiveOrganization != null)
        {
            corpseSaveData.owningActiveOrganization = owningActiveOrganization.GetNumID();
        }
        else
        {
            corpseSaveData.owningActiveOrganization = -1;
        }

        corpseSaveData.agentPlanReservableModule =
            (AgentPlanReservableModuleSaveData) agentPlanReservableModule.Serialize();
        if (storedInKnackery != null)
        {
            corpseSaveData.knackeryStructureID = storedInKnackery.GetStructure().GetNumID();
        }
        else
        {
            corpseSaveData.knackeryStructureID = -1;
        }

        corpseSaveData.executionDisplayStructureID =
            storedExecutionDisplay != null ? storedExecutionDisplay.GetStructure().GetNumID() : -1;
        corpseSaveData.HP = HP;
        // Stores the root transform's rotation as Euler angles so LoadSaveData can rebuild it.
        corpseSaveData.rotation = transform.rotation.eulerAngles;
        corpseSaveData.facingDirection = (int) facingDirection;
        return corpseSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // First load phase: copies plain values only. Objects are resolved in BindSaveData, which
        // reads the agentType set here.
        CorpseSaveData corpseSaveData = (CorpseSaveData) saveData;
        id = corpseSaveData.id;
        posInGrid = corpseSaveData.posInGrid;
        transform.position = corpseSaveData.position;
        timePassed = corpseSaveData.timePassed;
        agentType = (AgentType) corpseSaveData.agentType;
        dragged = corpseSaveData.dragged;
        // MoveNext runs the module's loader once, up to its first yield or its end.
        agentPlanReservableModule.LoadSaveData(corpseSaveData.agentPlanReservableModule).MoveNext();
        HP = corpseSaveData.HP;
        transform.rotation = Quaternion.Euler(corpseSaveData.rotation);
        facingDirection = (Utils.FacingDirection) corpseSaveData.facingDirection;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        // Second load phase. It depends on agentType restored by LoadSaveData, and throws for any
        // agent type other than NPC or Animal.
        CorpseSaveData corpseSaveData = (CorpseSaveData) saveData;
        IMortalObject mortalObject = null;
        switch (agentType)
        {
            case AgentType.NPC:
                mortalObject = NPCManager.instance.baseNPCDB.GetItemByID(corpseSaveData.agentID);
                break;
            case AgentType.Animal:
                mortalObject = AnimalManager.instance.baseAnimalDB.GetItemByID(corpseSaveData.agentID);
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        // Also points the NPC or animal's activeCorpse back at this corpse.
        SetMortalBase(mortalObject);

        if (corpseSaveData.owningActiveOrganization != -1)
        {
            owningActiveOrganization =
                NPCManager.instance.activeOrganizationDB.GetItemByID(corpseSaveData.owningActiveOrganization);
        }

        agentPlanReservableModule.BindSaveData(corpseSaveData.agentPlanReservableModule).MoveNext();
        if (corpseSaveData.knackeryStructureID != -1)
        {
            storedInKnackery = BuildManager.instance.structureDB.GetItemByID(corpseSaveData.knackeryStructureID)
                ?.GetStructureBehavior() as StructureBehavior.KnackeryBehavior;
            // Puts the corpse back into the knackery's storage. Nothing happens when the structure
            // did not resolve to a knackery.
            storedInKnackery?.StoreCorpse(this);
        }

        if (corpseSaveData.executionDisplayStructureID > 0)
        {
            storedExecutionDisplay = BuildManager.instance.structureDB.GetItemByID(corpseSaveData.executionDisplayStructureID)
                ?.GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior;
        }

        // Drag state survives loading only if the saved dragging agent resolves to an
        // IAIAgentType. Otherwise dragged is cleared so the corpse is not left refusing CanDrag
        // and CanReserve.
        if (dragged && corpseSaveData.draggingAgentID != null)
        {
            IAITargetable dragTargetable = Utils.GetTargetableByID(corpseSaveData.draggingAgentID);
            if (dragTargetable != null && dragTargetable is IAIAgentType aiAgentType)
            {
                draggingAgent = aiAgentType.GetAgent();
            }
            else
            {
                dragged = false;
            }
        }
        else
        {
            dragged = false;
        }

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        // Third load phase, guarded so its registrations happen once.
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }

        hasExecutedAfterLoadingFinished = true;
        if (owningActiveOrganization == null)
        {
            // Unowned corpses are tracked by CorpseManager, which Remove and OnMinuteTick later
            // take them out of.
            CorpseManager.instance.AddUnownedCorpse(this);
        }

        if (mortalBase is BaseNPC baseNPC)
        {
            // Called before SetVisuals, which reads npcFullVisualsAnimations.
            CorpseManager.instance.corpseFactory.RefreshCorpseNPCVisuals(this, baseNPC);
            SetVisuals(npcFullVisualsAnimations);
        }
        else if (mortalBase is BaseAnimal baseAnimal)
        {
            SetVisuals(baseAnimal.animations);
        }

        // Decay starts from here. Remove takes the listener away again.
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        agentPlanReservableModule.AfterLoadingFinished().MoveNext();
        // Integer division per component. For example, cell (25,13,0) with a search distance of 10
        // gives bucket (2,1,0).
        interactionCellID = posInGrid / AnimalManager.instance.animalData.carnivoreFoodSearchDistance;
        CorpseManager.instance.AddCorpseToGrid(interactionCellID, this);
        MaxHP = 1f;
        // Applies the colour for the loaded HP now that MaxHP is set.
        UpdateVisuals();
    }

    #endregion

    #region IAIPathTargetable Implementation

    /// <summary>
    /// An execution display takes priority, then a knackery. Otherwise the surrounding cells are
    /// filtered, sorted by distance to targetPos, and each is mapped to the access point of its map
    /// cell, nearest first.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
    {
        if (storedExecutionDisplay != null)
        {
            return storedExecutionDisplay.GetStructure().GetAccessPoints(targetPos, aiAgent);
        }
        if (storedInKnackery != null)
        {
            return storedInKnackery.GetStructure().GetAccessPoints(targetPos, aiAgent);
        }
        List<IGridObject> relevantGridObjects =
            GridObjectUtils.FilterValidGridObjects(
                new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(GetPosInGrid(), false, true)), true);
        relevantGridObjects =
            GridObjectUtils.SortGridObjectsByDistanceToTarget(relevantGridObjects, targetPos, 0f);
        List<AccessPoint> accessPoints = new List<AccessPoint>();
        for (int i = 0; i < relevantGridObjects.Count; i++)
        {
            Vector3Int gridPos = relevantGridObjects[i].GetPosInGrid();
            accessPoints.Add(WorldManager.instance.mapData[gridPos.x, gridPos.y].accessPoint);
        }

        return accessPoints;
    }

    public Vector3Int GetPosInGrid()
    {
        return posInGrid;
    }

    /// <summary>
    /// Agents rotate toward the corpse's own cell only.
    /// </summary>
    public List<Vector3Int> GetRotateToPosInGrid()
    {
        List<Vector3Int> retval = new List<Vector3Int>();
        retval.Add(posInGrid);
        return retval;
    }

    #endregion

    #region IAIResourceFlowTarget Implementation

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

    public bool IsReserved()
    {
        return reservers.Count > 0;
    }

    public bool CanReserve()
    {
        // With maxReservers 4, a fifth agent is refused. Any agent is refused while the corpse is
        // dragged.
        return reservers.Count < maxReservers && !dragged;
    }

    public string GetID()
    {
        // The "C_" prefix is joined to the numeric id, so corpse 12 gives "C_12".
        return "C_" + id;
    }

    #endregion

    #region Time & State

    public float GetTimePassed()
    {
        return timePassed;
    }

    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    public string GetState()
    {
        // Returns the state key for the corpse kind, or an empty string for other agent types.
        switch (agentType)
        {
            case AgentType.NPC:
                return "NPC_hasNPCCorpse";
            case AgentType.Animal:
                return "NPC_hasAnimalCorpse";
            default:
                return "";
        }
    }

    #endregion

    #region IDraggable Implementation

    public bool CanDrag()
    {
        return !dragged;
    }

    /// <summary>
    /// Taking a corpse off an execution display removes it from that display.
    /// storedExecutionDisplay itself is left as it was.
    /// </summary>
    public void StartDragging(AIAgent draggingAgent)
    {
        dragged = true;
        this.draggingAgent = draggingAgent;
        if (storedExecutionDisplay != null)
        {
            storedExecutionDisplay.RemoveCorpse(this);
        }
    }

    public void StopDragging()
    {
        // Snaps to the centre of the last cell OnDraggedMovement recorded.
        SetPositionByGrid(posInGrid);
        dragged = false;
        draggingAgent = null;
        // A dropped animal corpse that has a knackery set and sits on a knackery structure is
        // stored by the structure under its cell.
        if (storedInKnackery != null && mortalBase is BaseAnimal)
        {
            if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure != null)
            {
                if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure.GetStructureBehavior() is
                    StructureBehavior.KnackeryBehavior knackeryBehavior)
                {
                    knackeryBehavior.StoreCorpse(this);
                }
            }
        }
    }

    public void OnNoDraggedMovement()
    {
    }

    public void OnDraggedMovement(Vector3 previousPos, Vector3 nextPos)
    {
        // Moves along the path using the shared helper with a 0.7 factor. The cell is then
        // recomputed from the new world position so StopDragging snaps to where the body ended up.
        transform.position = Utils.GetDraggablePosOnMovement(0.7f, transform.position, previousPos, nextPos);
        posInGrid = WorldManager.instance.worldGrid.WorldToCell(transform.position);
        posInGrid.z = 0;
        // A door in the corpse's current cell is opened as the corpse passes through.
        if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure != null)
        {
            if (WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure.GetStructureBehavior() is
                StructureBehavior.DoorBehavior doorBehavior)
            {
                doorBehavior.Open();
            }
        }
    }

    #endregion

    #region Details & Highlights

    public string GetUIDetailText()
    {
        string uiDetailText = "";
        // NPC corpses show their owner with title. Animal corpses show the animal name, plus a
        // second line naming the owning organization when there is one. Other types give an empty
        // string.
        switch (agentType)
        {
            case AgentType.NPC:
                BaseNPC baseNPC = (BaseNPC) mortalBase;
                uiDetailText = LocalizationManager.GetUIText("UI_Tooltip_Corpse_Owner") + " " +
                               baseNPC.GetFullNameWithTitle();
                break;
            case AgentType.Animal:
                BaseAnimal baseAnimal = (BaseAnimal) mortalBase;
                uiDetailText = LocalizationManager.GetUIText("UI_Tooltip_Corpse_Owner") + " " +
                               LocalizationManager.GetDisplayName(baseAnimal.animalName);
                if (owningActiveOrganization != null)
                {
                    uiDetailText += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_Family_Owner") + " " +
                                    owningActiveOrganization.GetOrganizationName();
                }

                break;
        }

        return uiDetailText;
    }

    public void ToggleHighlight(bool val)
    {
        // Acts as a toggle. Passing true while already highlighted turns the highlight off, as
        // does passing false.
        if (val && !IsHighlighted())
        {
            selectionHighlight.HighlightOn(false);
        }
        else
        {
            selectionHighlight.HighlightOff();
        }
    }

    public bool IsHighlighted()
    {
        return selectionHighlight.IsHighlighted();
    }

    #endregion

    #region General

    /// <summary>
    /// A fresh corpse starts at full HP, a fraction of 1.
    /// </summary>
    public void Spawn()
    {
        MaxHP = 1f;
        HP = MaxHP;
    }

    public void Remove()
    {
        // Undoes the registrations made elsewhere: tick listener, drag, ownership, knackery,
        // removal broadcast, highlight, grid bucket and DB, then the GameObject.
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        if (dragged)
        {
            if (draggingAgent != null)
            {
                draggingAgent.StopDraggingObject(this);
            }
        }

        if (owningActiveOrganization != null)
        {
            owningActiveOrganization.RemoveNonZoneTargetable(this);
        }
        else
        {
            CorpseManager.instance.RemoveUnownedCorpse(this);
        }

        if (storedInKnackery != null)
        {
            storedInKnackery.RemoveCorpse(this);
        }

        // Announces the removal to every targetHasBeenRemoved listener before the object is
        // destroyed.
        WorldManager.instance.targetHasBeenRemoved.Invoke(this);
        if (PlayerManager.instance.GetHighlightedObject() == this)
        {
            PlayerManager.instance.SetHighlightedObject(null);
        }

        CorpseManager.instance.RemoveCorpseFromGrid(interactionCellID, this);
        CorpseManager.instance.CorpseDB.RemoveFromDB(id);
        // Unity defers Object.Destroy until the end of the frame, so the texture cleanup below
        // still runs on this instance.
        Object.Destroy(gameObject);

        DestroyTextures();
    }

    private void TryDestroyTexture(Texture2D texture)
    {
        if (texture != null)
        {
            Object.Destroy(texture);
        }
    }

    public void DestroyTextures()
    {
        TryDestroyTexture(npcFullVisualTexture);
    }

    #endregion

    #region IAIInventory Implementation

    public IInventoryView GetInventory()
    {
        return null;
    }

    #endregion

    #region AgentPlanReservable

    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
    }

    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        // Returns true as soon as any current reserver other than ignoreAgent is found. Otherwise
        // it asks the planned-reservation module.
        foreach (AIAgent agent in reservers)
        {
            if (agent != ignoreAgent)
            {
                return true;
            }
        }

        return agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
    }

    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        // The current reservers are appended to the list returned by the module.
        List<AIAgent> plannedReservers = agentPlanReservableModule.GetReservers();
        plannedReservers.AddRange(reservers);
        return plannedReservers;
    }

    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        List<ReserverWithActivity> currentAndPlannedReservers = agentPlanReservableModule.GetReserversWithActivity();
        foreach (AIAgent reserver in reservers)
        {
            // The activity is null when a reserver has no current plan step.
            currentAndPlannedReservers.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
        }
        return currentAndPlannedReservers;
    }

    public int GetMaxReservers()
    {
        return 1;
    }

    #endregion

    #region Info

    /// <summary>
    /// An animal corpse is worth its butcherable market price rounded up, so 12.2 gives 13. Other
    /// corpses are worth 0.
    /// </summary>
    public int GetWealthValue()
    {
        if (agentType == AgentType.Animal)
        {
            BaseAnimal baseAnimal = mortalBase as BaseAnimal;
            return Mathf.CeilToInt(MarketManager.instance.GetButcherableMarketPrice(baseAnimal.animalName));
        }

        return 0;
    }

    public bool IsSoldAsAnimalCorpse()
    {
        // The ruling organization's animal corpses are looked up in the market's local warehouse
        // sell list. Other organizations use their own sell list keyed by animal name.
        if (mortalBase is BaseAnimal baseAnimal)
        {
            if (owningActiveOrganization.IsRulingOrganization() == true)
            {
                return MarketManager.instance.GetWarehouseLocalSellAnimalCorpses(baseAnimal.animalName).Contains(this);
            }
            else
            {
                return owningActiveOrganization.corpseAnimalSellDict[baseAnimal.animalName].Contains(this);
            }
        }

        return false;
    }

    public void MarkInaccessible()
    {

    }

    public bool IsMarkedInaccessible(uint worldTime)
    {
        return false;
    }

    public bool TriggersNotificationNotReached()
    {
        return false;
    }

    #endregion

    #region World State Handling

    public StructureBehavior.KnackeryBehavior GetKnackery()
    {
        return storedInKnackery;
    }

    public void SetKnackery(StructureBehavior.KnackeryBehavior knackeryBehavior)
    {
        // Storing in a knackery picks a random collision-mask cell as posInGrid. It then places
        // the sprite near the mean of all mask cells with a random offset and tilt. Clearing the
        // knackery snaps back to the cell and restores the base tilt.
        storedInKnackery = knackeryBehavior;
        if (storedInKnackery != null)
        {
            // Random position and rotation inside the Knackery
            List<Vector3Int> positions = knackeryBehavior.GetStructure().GetCollisionMask();
            posInGrid = positions[Random.Range(0, positions.Count)];

            Vector3 meanPos = Vector3.zero;
            foreach (Vector3Int pos in positions)
            {
                meanPos += pos;
            }

            meanPos /= positions.Count;
            // The mean is in cell coordinates. For example, mask cells (4,6) and (5,6) average to
            // (4.5,6), plus 0.5 gives (5,6.5), then up to half a cell of jitter on each axis.
            transform.position = meanPos + new Vector3(.5f, .5f, 0) + new Vector3(Random.Range(-.5f, .5f), Random.Range(-.5f, .5f), 0);
            // A random tilt between 10 and 80 degrees.
            npcAnimator.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(10f, 80f));
        }
        else
        {
            SetPositionByGrid(posInGrid);
            SetBaseAnimatorRotation();
        }
    }

    #endregion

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

    public Vector3Int GetNotificationPosition()
    {
        return GetPosInGrid();
    }

    public ISelectable GetSelectableFromTarget()
    {
        return this;
    }

    public float GetDecayPercentage()
    {
        // A value of 0 is fresh and 1 is fully decayed. For example, HP 0.25 gives 0.75.
        return 1f - (HP / MaxHP);
    }

    /// <summary>
    /// Each tick first moves the corpse to a new grid bucket if its cell bucket changed. It then
    /// applies decay, removes the corpse at HP 0, and otherwise hands an unowned corpse to the
    /// player's ruling organization when it lies in a zone that is not a hunting area.
    /// </summary>
    void OnMinuteTick(uint minute, uint minutesPassed)
    {
        // This local copy shadows the field for the rest of the tick.
        Vector3Int posInGrid = this.posInGrid;
        Vector3Int corpseCellID = CorpseManager.instance.GetCorpseGridCellID(posInGrid);
        if (corpseCellID != interactionCellID)
        {
            CorpseManager.instance.RemoveCorpseFromGrid(interactionCellID, this);
            CorpseManager.instance.AddCorpseToGrid(corpseCellID, this);
            interactionCellID = corpseCellID;
        }

        // Decay scales with the minutes elapsed. For example, a damage of 0.001 per minute over 60
        // minutes lowers HP by 0.06. Animal and NPC corpses use separate settings.
        HP -= minutesPassed * (agentType == AgentType.Animal ? GameManager.instance.gameSettings.animalCorpseDamageMinute : GameManager.instance.gameSettings.npcCorpseDamageMinute);
        UpdateVisuals();
        if (HP <= 0)
        {
            Remove();
        }
        else if (owningActiveOrganization == null)
        {
            if (WorldManager.IsWithinMapBoundaries(posInGrid))
            {
                Zone zone = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].zone;
                if (zone != null)
                {
                    if (!(zone.GetZoneBehaviour() is ZoneBehaviors.HuntingAreaBehavior))
                    {
                        CorpseManager.instance.RemoveUnownedCorpse(this);
                        // Moves the corpse from CorpseManager's unowned list into the ruling
                        // organization's non-zone targetables.
                        PlayerManager.instance.GetActiveRulingOrganization().AddNonZoneTargetable(this);
                    }
                }
            }
        }
    }

    // Only use for Animal Corpses or NPC ones, if they get implemented with decay (primarily for Eating Weight)
    public bool CanEatFromCorpse()
    {
        return HP > 0;
    }

    public int GetAvailableWeight()
    {
        // HP fraction times max weight, rounded up. For example, an NPC corpse at HP 0.5 gives
        // 2500, and at 0.3001 gives 1501.
        return Mathf.CeilToInt(HP * GetMaxWeight());
    }

    public int GetMaxWeight()
    {
        // NPC corpses use a fixed 5000, animals their own weight, and any other type 0.
        if (agentType == AgentType.NPC)
        {
            return 5000;
        }

        if (agentType == AgentType.Animal)
        {
            return ((BaseAnimal)mortalBase).GetAnimalWeight();
        }

        return 0;
    }

    public void EatFromCorpse(int weightEaten)
    {
        // Converts the weight into an HP fraction and caps it at the remaining HP. For example,
        // eating 100 from a 400-weight animal costs 0.25 HP.
        float HPChange = Mathf.Min((float)weightEaten / GetMaxWeight(), HP);
        HP -= HPChange;
        // An emptied corpse is clamped to 0 and removed.
        if (HP <= 0)
        {
            HP = 0;
            Remove();
        }

        UpdateVisuals();
    }

    void UpdateVisuals()
    {
        // The gradient is sampled at the decay fraction: 0 for a fresh corpse and 1 for a fully
        // decayed one.
        float hpPercent = HP / MaxHP;
        npcAnimator.spriteRenderer.color = CorpseManager.instance.healthColorGradient.Evaluate(1 - hpPercent);
    }

    public void SetExecutionDisplay(StructureBehavior.ExecutionDisplayBehavior executionDisplayBehavior)
    {
        storedExecutionDisplay = executionDisplayBehavior;
    }

    public bool HasExecutionDisplay()
    {
        return storedExecutionDisplay != null;
    }

    /// <summary>
    /// The lying pose uses the 45-degree tilt with sorting order 7. The lifted pose below uses an
    /// upright sprite at order 13, which Unity draws over lower orders.
    /// </summary>
    public void SetBaseAnimatorRotation()
    {
        npcAnimator.transform.rotation = Quaternion.Euler(0f, 0f, baseRotationZ);
        npcAnimator.spriteRenderer.sortingOrder = 7;
    }

    public void SetLiftedAnimatorRotation()
    {
        npcAnimator.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        npcAnimator.spriteRenderer.sortingOrder = 13;
    }

    public bool IsAllowedToBeBuried()
    {
        // Burial is allowed when the corpse is on no display, or when its display allows removal.
        return storedExecutionDisplay == null || storedExecutionDisplay.CorpseIsAllowedToBeRemoved();
    }

    public void SetMortalBase(IMortalObject mortalBase)
    {
        // Passing null clears the activeCorpse link on the current base. Passing a base points
        // that base's link at this corpse.
        if (mortalBase == null)
        {
            if (this.mortalBase is BaseNPC baseNPC)
            {
                baseNPC.activeCorpse = null;
            }
            else if (this.mortalBase is BaseAnimal baseAnimal)
            {
                baseAnimal.activeCorpse = null;
            }
        }
        else
        {
            if (mortalBase is BaseNPC baseNPC)
            {
                baseNPC.activeCorpse = this;
            }
            else if (mortalBase is BaseAnimal baseAnimal)
            {
                baseAnimal.activeCorpse = this;
            }
        }

        this.mortalBase = mortalBase;
    }

    //corpses are at 100% of their value
    public float GetPricePercentage()
    {
        return 1;
    }

    public void SetOwningActiveOrganization(ActiveOrganization activeOrganization)
    {
        owningActiveOrganization = activeOrganization;
        // The highlighted object's detail text shows the owner, so it is refreshed after a change.
        if (IsHighlighted())
        {
            UIManager.instance.RefreshSelectedItemDetailText();
        }
    }

    public ActiveOrganization GetOwningActiveOrganization()
    {
        return owningActiveOrganization;
    }
}
