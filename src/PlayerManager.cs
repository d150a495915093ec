/*
 * Acts as the single scene-wide hub for player control. It routes input actions to build, zone,
 * roof and overlay handling, keeps the current build tool, zone and highlighted object, and tracks
 * the ruling organization, whose inventory is merged into the player's. Awake creates the
 * inventory, the listener table and the debuff module. BindInputActions then caches the actions,
 * subscribes handlers and builds the state machine. AfterLoadingFinished subscribes to game ticks
 * and starts that state machine, so it must run after BindInputActions. Saving goes through
 * Serialize, then LoadSaveData for plain values and BindSaveData to resolve the ruling
 * organization from its ID.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Debuffs;

/// <summary>
/// Awake writes itself to the static instance field, so the last instance to wake is the one other
/// code reaches through PlayerManager.instance.
/// </summary>
public class PlayerManager : MonoBehaviour, ISerializable
{
    // client members
    [NonSerialized]
    public StateMachine<PlayerManagerState, PlayerManager> stateMachine;
    [SerializeField]
    public Cursor cursorScript;
    /// <summary>
    /// Created in Awake. SetRulingOrganization and BindSaveData both add the ruling organization's
    /// inanimate inventory collection to it.
    /// </summary>
    [NonSerialized] public WarehouseInventoryCollection playerInventory;

    /// <summary>
    /// SetOverlayState passes the legend that matches the active overlay to
    /// UIManager.TurnOnOverlayLegend.
    /// </summary>
    public List<LegendTuple> temperatureLegend;
    public List<LegendTuple> soilQualityLegend;
    public List<LegendTuple> beautyLegend;
    public List<LegendTuple> undergroundResourcesLegend;

    public MainInputActions mainInputActions;

    /// <summary>
    /// Cached in BindInputActions. ToggleMainMenuState and ToggleGlobalMap always enable or disable
    /// the Global and Debug maps together.
    /// </summary>
    private InputActionMap globalActionsMap;
    private InputActionMap optionsActionsMap;
    private InputActionMap uiActionsMap;
    private InputActionMap debugMap;

    /// <summary>
    /// The zone overlay, display zones, display roofs, cancel selection and cancel actions are
    /// polled in Update. The others are subscribed in BindInputActions and unsubscribed in
    /// OnDestroy.
    /// </summary>
    private InputAction toggleZoneOverlayAction;
    private InputAction toggleRoofAction;
    private InputAction displayZonesAction;
    private InputAction displayRoofsAction;
    private InputAction pauseGameAction;
    private InputAction speed1Action;
    private InputAction speed2Action;
    private InputAction speed3Action;
    private InputAction speed4Action;
    private InputAction speed5Action;
    private InputAction debugSpeedAction;
    private InputAction cancelSelectionAction;
    private InputAction cancelAction;
    private InputAction quicksaveAction;
    private InputAction quickloadAction;
    private InputAction toggleUIAction;
    private InputAction muteAction;
    private InputAction toggleDebugTilemapAction;
    private InputAction toggleTemperatureAction;
    private InputAction toggleBeautyAction;
    private InputAction toggleSoilQualityAction;
    private InputAction toggleUndergroundMiningRichness;

    /// <summary>
    /// Changing it through SetZoneSelection calls ToggleSelected on both the old zone and the new
    /// one.
    /// </summary>
    private Zone zoneSelection;
    private IBuildMenuAsset buildSelection;
    private ISelectable highlightedObject;

    /// <summary>
    /// Maps each listened action to the coroutine running its listener, so StopListeningToAction
    /// can stop the matching coroutine.
    /// </summary>
    Dictionary<InputActionPerformedData, Coroutine> activeActionListeners;

    /// <summary>
    /// Ticked every game minute. Its debuffs add their reputation change inside GetRulerReputation.
    /// </summary>
    public DebuffModule<SettlementDebuffType> settlementDebuffModule;
    public static PlayerManager instance;

    public ActiveOrganization rulingActiveOrganization;
    ///////// saved data ///////// 
    bool hasConfirmedIntroMessage;
    /// <summary>
    /// Only one overlay is active at a time. AfterLoadingFinished resets it to None.
    /// </summary>
    private OverlayState overlayState;
    /// <summary>
    /// StorePrioritizedResourcesToClipboard rebuilds it as a fresh dictionary on each copy.
    /// </summary>
    public Dictionary<ResourceName, bool> storagePrioritizedResourcesClipboard;
    public RemovalLayer removalToolMask;
    public RemovalToolMode removalToolMode;

    /// <summary>
    /// GetRulerReputation reuses the cached value while the world time equals this timestamp.
    /// </summary>
    private uint lastRulerReputationTimestamp;
    private float lastRulerReputationValue;

    /// <summary>
    /// Runs before any binding or loading, so the inventory, the listener table and the debuff
    /// module exist when save data or input binding first touch them.
    /// </summary>
    public void Awake() {
        instance = this;
        playerInventory = new WarehouseInventoryCollection();
        activeActionListeners = new Dictionary<InputActionPerformedData, Coroutine>();
        settlementDebuffModule = new DebuffModule<SettlementDebuffType>(null);
    }

    public void StorePrioritizedResourcesToClipboard(Zone zone)
    {
        // A new dictionary is filled from the zone's pairs, so later edits to the zone do not
        // reach the clipboard and edits to the clipboard do not reach the zone.
        storagePrioritizedResourcesClipboard = new Dictionary<ResourceName, bool>();
        foreach(var prioritizedResources in zone.storagePrioritizedResources)
        {
            storagePrioritizedResourcesClipboard.Add(prioritizedResources.Key, prioritizedResources.Value);
        }
    }

    /// <summary>
    /// Subscribed to the player inventory's reserved event in AfterLoadingFinished. Each reserved
    /// resource raises at most one out-of-stock notification while its flag stays true.
    /// </summary>
    public void OnPlayerInventoryResourceReserved(List<ResourceCostTuple> reservedResources)
    {
        var outOfStockData = MarketManager.instance.outOfStockNotified;
        foreach (var resource in reservedResources)
        {

            // Resources with no entry in outOfStockNotified are skipped entirely. Resources
            // already flagged true are skipped as well.
            if (outOfStockData.ContainsKey(resource.first) && outOfStockData[resource.first] == false)
            {
                // Both market data arrays are indexed by the resource enum's integer value. Sell
                // mode on either the local market or the caravan market is enough.
                if (MarketManager.instance.warehouseResourceLocalMarketData[(int)resource.first].IsSellModeAndSpecific() || MarketManager.instance.warehouseResourceCaravanMarketData[(int)resource.first].IsSellModeAndSpecific())
                {
                    // The free amount is checked after the reservation, so reserving the last free
                    // unit is what raises the toast.
                    if (playerInventory.GetInventory().GetFreeResourceAmount(resource.first) == 0)
                    {
                        ResourceNotificationContextData toast = new ResourceNotificationContextData();
                        toast.resource = resource.first;
                        NotificationManager.instance.TriggerNotification(NotificationName.MarketOutOfStock, NotificationContextTypeName.Default, toast);
                        // Setting the flag stops this resource from raising the notification again
                        // on later reservations.
                        outOfStockData[resource.first] = true;
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// Stores the ruling organization as its numeric ID, or -1 when none is set. BindSaveData turns
    /// the ID back into the object.
    /// </summary>
    public ISerializableItem Serialize() {
        PlayerManagerSaveData playerManagerSaveData = new PlayerManagerSaveData();
        if(this.rulingActiveOrganization != null)
        {
            playerManagerSaveData.rulingFamilyID = this.rulingActiveOrganization.GetNumID();
        } else
        {
            playerManagerSaveData.rulingFamilyID = -1;
        }
        playerManagerSaveData.hasConfirmedIntroMessage = hasConfirmedIntroMessage;
        playerManagerSaveData.settlementDebuffModuleSaveData = (DebuffModuleSaveData)settlementDebuffModule.Serialize();
        return playerManagerSaveData;
    }

    /// <summary>
    /// Restores plain values only. The debuff module's coroutine is advanced once through MoveNext,
    /// so only its work up to the first yield runs here.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData) {
        PlayerManagerSaveData playerManagerSaveData = (PlayerManagerSaveData)saveData;
        hasConfirmedIntroMessage = playerManagerSaveData.hasConfirmedIntroMessage;
        if(playerManagerSaveData.settlementDebuffModuleSaveData != null)
        {
            settlementDebuffModule.LoadSaveData(playerManagerSaveData.settlementDebuffModuleSaveData).MoveNext();
        }
        yield return 0;
    }

    /// <summary>
    /// Resolves the ruling organization through NPCManager's organization database. A saved ID of
    /// -1 leaves the current field untouched.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        PlayerManagerSaveData saveDataT = (PlayerManagerSaveData)saveData;
        if (saveDataT.rulingFamilyID != -1)
        {
            this.rulingActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveDataT.rulingFamilyID);
        } 
        // Adding the inventory collection and binding the debuffs happen after this yield, on the
        // next step of the coroutine.
        yield return 0;
        if(this.rulingActiveOrganization != null) {
            // Mirrors SetRulingOrganization, so a loaded game ends up with the same merged
            // inventory as a new game.
            playerInventory.AddCollection(this.rulingActiveOrganization.inanimateInventoryCollection);
        }
        if(saveDataT.settlementDebuffModuleSaveData != null)
        {
            // As in LoadSaveData, only the first step of the module's bind coroutine runs.
            settlementDebuffModule.BindSaveData(saveDataT.settlementDebuffModuleSaveData).MoveNext();
        }
        yield return 0;
    }
    
    public void InitNewGameData()
    {
    }

    /// <summary>
    /// Must run before AfterLoadingFinished, because the state machine that method starts is
    /// created here. Only the UI and Options maps are enabled in this method.
    /// </summary>
    public void BindInputActions(MainInputActions inputActions)
    {
        mainInputActions = inputActions;

        // Lets a removed zone clear the zone selection through OnZoneRemovedAction.
        BuildManager.instance.zoneRemovedEvent.AddListener(OnZoneRemovedAction);

        //We need this one to be able to immediately cancel selected tools
        mainInputActions.UI.Enable();
        mainInputActions.Options.Enable();

        globalActionsMap = mainInputActions.Global;
        optionsActionsMap = mainInputActions.Options;
        uiActionsMap = mainInputActions.UI;
        debugMap = mainInputActions.Debug;

        toggleZoneOverlayAction = mainInputActions.Global.ToggleZoneOverlay;
        toggleRoofAction = mainInputActions.Global.ToggleRoof;
        displayZonesAction = mainInputActions.Global.DisplayZones;
        displayRoofsAction = mainInputActions.Global.DisplayRoofs;
        pauseGameAction = mainInputActions.Global.Pause;
        speed1Action = mainInputActions.Global.SpeedI;
        speed2Action = mainInputActions.Global.SpeedII;
        speed3Action = mainInputActions.Global.SpeedIII;
        speed4Action = mainInputActions.Global.SpeedIV;
        speed5Action = mainInputActions.Global.SpeedV;
        debugSpeedAction = mainInputActions.Debug.DebugSpeed;
        cancelSelectionAction = mainInputActions.Global.CancelSelection;
        quicksaveAction = mainInputActions.Global.Quicksave;
        quickloadAction = mainInputActions.Global.Quickload;
        toggleUIAction = mainInputActions.Global.ToggleUI;
        toggleDebugTilemapAction = mainInputActions.Debug.ToggleDebugTilemap;
        muteAction = mainInputActions.Options.Mute;
        cancelAction = mainInputActions.UI.Cancel;
        toggleTemperatureAction = mainInputActions.Global.DisplayTemperature;
        toggleBeautyAction = mainInputActions.Global.DisplayBeauty;
        toggleSoilQualityAction = mainInputActions.Global.DisplaySoilQuality;
        toggleUndergroundMiningRichness = mainInputActions.Global.DisplayUndergroundResources;

        toggleRoofAction.performed += OnToggleRoofActionPerformed;
        toggleRoofAction.canceled += OnToggleRoofActionCanceled;
        pauseGameAction.performed += OnPauseActionPerformed;
        speed1Action.performed += OnSpeed1ActionPerformed;
        speed2Action.performed += OnSpeed2ActionPerformed;
        speed3Action.performed += OnSpeed3ActionPerformed;
        speed4Action.performed += OnSpeed4ActionPerformed;
        speed5Action.performed += OnSpeed5ActionPerformed;
        debugSpeedAction.performed += OnSpeedDebugActionPerformed;
        toggleTemperatureAction.performed += OnToggleTemperaturePerformed;
        toggleBeautyAction.performed += OnToggleBeautyPerformed;
        toggleSoilQualityAction.performed += OnToggleSoilQualityPerformed;
        toggleUndergroundMiningRichness.performed += OnToggleUndergroundMiningRichnessPerformed;

        muteAction.performed += OnMutePerformed;
        quicksaveAction.performed += OnQuicksaveActionPerformed;
        quickloadAction.performed += OnQuickLoadActionPerformed;
        // The debug tilemap handler is only subscribed in debug builds. OnDestroy removes it
        // unconditionally, and removing a delegate that was never added leaves the event
        // unchanged.
        if (DebugConfig.DEBUG_ON) {
            toggleDebugTilemapAction.performed += OnToggleDebugTilemapActionPerformed;
        }

        // Has to follow the assignment of mainInputActions, because every state except Idle
        // receives it in its constructor.
        CreateStateMachine();
        // The cursor gets both this manager and the input actions it reads.
        cursorScript.InjectDependencies(this, mainInputActions);

    }

    private void OnMutePerformed(InputAction.CallbackContext context)
    {
    }

    /// <summary>
    /// Subscribes to the day, early day, minute, game over and NPC death events, and to the
    /// inventory's reserved event.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        GameManager.instance.onDayTick.AddListener(SocialOnDayTick);
        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(OnWorldNPCDeathWithoutFamily);
        GameManager.instance.onEarlyDayTick.AddListener(OnEarlyDayTick);
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        playerInventory.GetInventory().GetOnResourcesReservedEvent().AddListener(OnPlayerInventoryResourceReserved);

        // Scales a 32 pixel drag threshold from a 160 dpi baseline. At 320 dpi this gives 64. When
        // Unity reports 0 dpi, the Max keeps it at 32.
        EventSystem.current.pixelDragThreshold = Mathf.Max(32, (int)(32f*Screen.dpi/160f));

        // The state loop runs as a coroutine on this MonoBehaviour, so it stops when this
        // component is destroyed or its GameObject is deactivated.
        StartCoroutine(stateMachine.RunState());
        overlayState = OverlayState.None;
        // Only the first step of the module's coroutine is executed.
        settlementDebuffModule.AfterLoadingFinished().MoveNext();
        yield break;
    }

    private void SocialOnDayTick(uint day, uint deltaDays)
    {

    }

    /// <summary>
    /// Requires a ruling organization. It returns the average happiness of the Servant work group
    /// category.
    /// </summary>
    public float GetDemesneServantToOrganizationRelationshipValue()
    {
        return this.rulingActiveOrganization.worldOrganization.GetAverageHappinessOfWorkGroupCategory(WorkGroupCategory.Servant);
    }

    private void OnMinuteTick(uint minute, uint deltaMinutes)
    {
        settlementDebuffModule.OnMinuteTick();
    }

    /// <summary>
    /// initialization must happen from the states that are called in the state machine.
    /// </summary>
    private void CreateStateMachine()
    {
        // Builds twelve states keyed by PlayerManagerState and starts the machine in Idle. Idle is
        // the only state created without the input actions.
        Dictionary<PlayerManagerState, StateMachineState<PlayerManagerState, PlayerManager>> stateDict = new();

        stateDict.Add(PlayerManagerState.Idle, new IdleState());
        stateDict.Add(PlayerManagerState.GameIdle, new GameIdleState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildFloor, new BuildFloorState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildZone, new BuildZoneState(mainInputActions));
        stateDict.Add(PlayerManagerState.RoomVisibleIdle, new RoomVisibleIdleState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildStructure, new BuildStructureState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildDecoration, new BuildDecorationState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildWall, new BuildWallState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildRoof, new BuildRoofState(mainInputActions));
        stateDict.Add(PlayerManagerState.EraseTool, new EraseToolState(mainInputActions));
        stateDict.Add(PlayerManagerState.MainMenuIdle, new MainMenuIdleState(mainInputActions));
        stateDict.Add(PlayerManagerState.BuildTemplate, new BuildTemplateState(mainInputActions));

        stateMachine = new StateMachine<PlayerManagerState, PlayerManager>(stateDict, PlayerManagerState.Idle, this);
    }

    public MainInputActions GetMainInputActions() {
        return mainInputActions;
    }

    /// <summary>
    /// Returns the display name of the first bound control only when it is a keyboard key. It
    /// returns null when nothing is bound or the first control is not a KeyControl.
    /// </summary>
    public String GetToggleZoneKeyAsString() {
        if (displayZonesAction.controls.Count > 0) {
            var control = displayZonesAction.controls[0] as KeyControl;
            if (control != null) {
                return control.displayName;
            }
        }
        return null;
    }

    /// <summary>
    /// Every zone whose asset is player restricted gets a stewardry tenure owned by the new ruling
    /// organization. That tenure has zero salary, fee and socage, cannot be reassigned and is
    /// exempt from taxation.
    /// </summary>
    public void SetRulingOrganization(ActiveOrganization rulingActiveOrganization)
    {
        this.rulingActiveOrganization = rulingActiveOrganization;
        foreach(var zone in BuildManager.instance.zoneDB.GetAllItems()) 
        {
            if(zone.GetZoneAsset().isPlayerRestrictedZone)
            {
                ZoneTenureSaveData saveData = new ZoneTenureSaveData();
                saveData.dailySalary = 0;
                saveData.socagePercentage = 0;
                saveData.dailyFee = 0;
                saveData.tenureType = (int)ZoneTenure.TenureType.stewardry;
                saveData.reassignable = false;
                saveData.ownerFamilyID = rulingActiveOrganization.GetNumID();
                saveData.exemptTaxation = true;
                zone.SetTenure(new ZoneTenure(saveData, rulingActiveOrganization));
            }
        }
        this.playerInventory.AddCollection(rulingActiveOrganization.inanimateInventoryCollection);
    }

    public bool HasSetRulingFamily() {
        return rulingActiveOrganization != null;
    }

    public String GetRulingPlayerFullName()
    {
        return rulingActiveOrganization.worldOrganization.GetFamilyHeadFullName();
    }

    //Events
    public void OnZoneToggleValueChanged(Boolean value)
    {
        //Turning toggle OFF
        SetZoneSelection(null);

        // The zone selection is cleared whatever the value. When turning off with a zone tool
        // active, SetBuildSelection(null) runs first. That leaves buildSelection null, so the
        // later branch also runs and the state ends up as GameIdle.
        if (buildSelection != null && !value && buildSelection.GetBuildMenuAssetType() == BuildMenuAssetType.Zone)
        {
            SetBuildSelection(null);
        }

        //Turning toggle ON
        if (value && buildSelection == null)
        {
            // Turning on without a build tool moves the state machine to RoomVisibleIdle.
            stateMachine.UpdateState(PlayerManagerState.RoomVisibleIdle);

            if (toggleZoneOverlayAction.phase == InputActionPhase.Started)
            {
                //Don't allow toggling while building a placement itself
                toggleZoneOverlayAction.Disable();
            }
        }//Turning toggle OFF
        else if (!value && buildSelection == null)
        {
            stateMachine.UpdateState(PlayerManagerState.GameIdle);
            // Re-enables the action that was disabled above, or by SetBuildSelection on entering
            // BuildZone.
            toggleZoneOverlayAction.Enable();
        }
    }

    /// <summary>
    /// Each case sets all four overlays and the legend, so at most one overlay is ever shown. A
    /// value outside the enum throws.
    /// </summary>
    private void SetOverlayState(OverlayState state)
    {
        overlayState = state;
        switch (overlayState)
        {
            case OverlayState.None:
                {
                    WeatherManager.instance.SetSoilQualityOverlay(false);
                    WeatherManager.instance.SetTemperatureOverlay(false);
                    BeautyManager.instance.SetBeautyOverlay(false);
                    WorldManager.instance.SetUndergroundMiningRichnessOverlay(false);
                    UIManager.instance.TUrnOffOverlayLegend();
                    return;
                }
            case OverlayState.Temperature:
                {
                    WeatherManager.instance.SetSoilQualityOverlay(false);
                    WeatherManager.instance.SetTemperatureOverlay(true);
                    BeautyManager.instance.SetBeautyOverlay(false);
                    WorldManager.instance.SetUndergroundMiningRichnessOverlay(false);
                    UIManager.instance.TurnOnOverlayLegend(temperatureLegend);
                    return;
                }
            case OverlayState.Beauty:
                {
                    WeatherManager.instance.SetSoilQualityOverlay(false);
                    WeatherManager.instance.SetTemperatureOverlay(false);
                    BeautyManager.instance.SetBeautyOverlay(true);
                    WorldManager.instance.SetUndergroundMiningRichnessOverlay(false);
                    UIManager.instance.TurnOnOverlayLegend(beautyLegend);
                    return;
                }
            case OverlayState.SoilQuality:
                {
                    WeatherManager.instance.SetSoilQualityOverlay(true);
                    WeatherManager.instance.SetTemperatureOverlay(false);
                    BeautyManager.instance.SetBeautyOverlay(false);
                    WorldManager.instance.SetUndergroundMiningRichnessOverlay(false);
                    UIManager.instance.TurnOnOverlayLegend(soilQualityLegend);
                    return;
                }
            case OverlayState.UndergroundMiningRichness:
                {
                    WeatherManager.instance.SetSoilQualityOverlay(false);
                    WeatherManager.instance.SetTemperatureOverlay(false);
                    BeautyManager.instance.SetBeautyOverlay(false);
                    WorldManager.instance.SetUndergroundMiningRichnessOverlay(true);
                    UIManager.instance.TurnOnOverlayLegend(undergroundResourcesLegend);
                    return;
                }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Unlike the zone toggle, turning this on neither changes state nor clears the zone selection.
    /// It only disables the held roof action.
    /// </summary>
    public void OnRoofToggleValueChanged(Boolean value)
    {
        //Turning toggle OFF

        if (buildSelection != null && !value && buildSelection.GetBuildMenuAssetType() == BuildMenuAssetType.Roof)
        {
            SetBuildSelection(null);
        }

        //Turning toggle ON
        if (value && buildSelection == null)
        {
            if (toggleRoofAction.phase == InputActionPhase.Started)
            {
                //Don't allow toggling while building a placement itself
                toggleRoofAction.Disable();
            }
        }//Turning toggle OFF
        else if (!value && buildSelection == null)
        {
            // Returning to GameIdle and re-enabling the roof action undoes what entering BuildRoof
            // did in SetBuildSelection.
            stateMachine.UpdateState(PlayerManagerState.GameIdle);
            toggleRoofAction.Enable();
        }
    }

    /// <summary>
    /// Entering the main menu disables the Global and Debug maps but leaves UI and Options enabled,
    /// so cancel and options input keep working there.
    /// </summary>
    public void ToggleMainMenuState(bool val) {
        if (val) {
            stateMachine.UpdateState(PlayerManagerState.MainMenuIdle);
            globalActionsMap.Disable();
            debugMap.Disable();
        }
        else {
            stateMachine.UpdateState(PlayerManagerState.GameIdle);
            globalActionsMap.Enable();
            debugMap.Enable();
        }
    }

    /// <summary>
    /// Switches the Global and Debug maps without touching the state machine.
    /// </summary>
    public void ToggleGlobalMap(bool val) {
        if (val) {
            globalActionsMap.Enable();
            debugMap.Enable();
        }
        else {
            globalActionsMap.Disable();
            debugMap.Disable();
        }
    }

    public void ToggleOptionsMap(bool val) {
        if (val) {
            optionsActionsMap.Enable();
        }
        else {
            optionsActionsMap.Disable();
        }
    }

    public IBuildMenuAsset GetBuildSelection()
    {
        return buildSelection;
    }

    public Zone GetZoneSelection()
    {
        return zoneSelection;
    }

    /// <summary>
    /// The previous zone is deselected before the field changes. Passing the zone that is already
    /// selected deselects it and then selects it again with the new highlightBorder value.
    /// </summary>
    public void SetZoneSelection(Zone zone, bool highlightBorder = false)
    {
        if (zoneSelection != null)
        {
            zoneSelection.ToggleSelected(false);
        }

        zoneSelection = zone;

        if (zoneSelection != null)
        {
            zoneSelection.ToggleSelected(true, highlightBorder);
        }
    }

    /// <summary>
    /// Shows the total cost over every cursor position. With a cost of 2 of a resource per
    /// placement and 5 positions, the tooltip lists 10. It is hidden when there is no selection, no
    /// positions, or a tool is selected.
    /// </summary>
    public void SetTooltipForBuildSelection()
    {
        int placementCount = cursorScript.GetCursorPosList().Count;

        UIManager.instance.ResetCursorTooltip();
        if (buildSelection == null || placementCount == 0 || buildSelection is ToolAsset)
        {
            UIManager.instance.ToggleCursorTooltip(false);
            return;
        }

        UIManager.instance.ToggleCursorTooltip(true);

        // Zone assets list no resource cost. They show only the rectangle size, which falls back
        // to 1x1 outside rectangle mode.
        if (buildSelection is ZoneAsset == false)
        {
            List<ResourceCostTuple> resourceCostTupleList = new List<ResourceCostTuple>();

            foreach (ResourceCostTupleSO resourceCostTupleSO in buildSelection.GetResourceCost())
            {
                resourceCostTupleList.Add(new ResourceCostTuple(resourceCostTupleSO.first.resourceName, resourceCostTupleSO.second * placementCount));
            }

            UIManager.instance.SetCursorTooltipCostList(resourceCostTupleList);

            if(cursorScript.HasRectangleMode()) {
                UIManager.instance.SetCursorRectangleSize(cursorScript.GetRectangleSize());
            }

        } else
        {
            if (cursorScript.HasRectangleMode())
            {
                UIManager.instance.SetCursorRectangleSize(cursorScript.GetRectangleSize());
            } else
            {
                UIManager.instance.SetCursorRectangleSize(new Vector2Int(1, 1));
            }
        }

    }

    /// <summary>
    /// Shows the raw beauty value under the cursor as tooltip text. The tooltip is hidden when the
    /// cursor is outside the map.
    /// </summary>
    public void SetCursorBeautyDebugValue() {
        if (WorldManager.IsWithinMapBoundaries(cursorScript.GetCursorPos())) {
            int beauty = BeautyManager.instance.GetBeautyAtPosition(cursorScript.GetCursorPos());
            UIManager.instance.ToggleCursorTooltip(true);
            UIManager.instance.ResetCursorTooltip();
            UIManager.instance.SetCursorCustomTooltipText(beauty.ToString());
        }
        else {
            UIManager.instance.ToggleCursorTooltip(false);
        }
    }

    public void SetBuildSelection(IBuildMenuAsset buildSelection)
    {
        // After game over every selection is forced to null, so no build tool can become active.
        if (GameManager.instance.IsGameOver())
        {
            buildSelection = null;
        }

        this.buildSelection = buildSelection;

        if (buildSelection == null)
        {
            // With no selection, the tooltip and erase filters close, the tutorial build sequences
            // are tested again, and the state returns to RoomVisibleIdle or GameIdle depending on
            // zone visibility.
            UIManager.instance.ToggleCursorTooltip(false);
            UIManager.instance.CloseEraseFilters();

            TutorialSequenceManager.instance.TestBuildSequences();

            // stateMachine can still be null when this runs before BindInputActions. The non-null
            // branch below dereferences it, and the switch after it skips a null one.
            if (stateMachine != null)
            {
                if (UIManager.instance.IsZoneVisible())
                {
                    stateMachine.UpdateState(PlayerManagerState.RoomVisibleIdle);
                }
                else
                {
                    stateMachine.UpdateState(PlayerManagerState.GameIdle);
                }
            }

        }
        else
        {
            // Each build asset names its own state through GetBuildState.
            stateMachine.UpdateState(buildSelection.GetBuildState());

            // Erase filters stay open only when the removal tool is selected.
            if (!(this.buildSelection is ToolAsset toolAsset && toolAsset.toolName == ToolName.RemovalTool))
            {
                UIManager.instance.CloseEraseFilters();
            }
           
        }

        // Entering BuildZone or BuildRoof disables the matching hold action.
        // OnZoneToggleValueChanged or OnRoofToggleValueChanged re-enables it when turned off.
        switch (stateMachine?.currentStateName)
        {
            case PlayerManagerState.BuildZone:
                {
                    toggleZoneOverlayAction.Disable();
                    break;
                }
            case PlayerManagerState.BuildRoof:
                {
                    toggleRoofAction.Disable();
                    break;
                }
        }
    }

    /// <summary>
    /// Polled from Update. Pressing the hold action shows zones unless a UI dialogue is queued or
    /// open.
    /// </summary>
    public void OnToggleZoneOverlayActionPerformed()
    {
        if (!UIManager.instance.HasUIDialogueQueuedOrOpened())
        {
            UIManager.instance.ToggleZoneVisibility(true);
        }
    }

    /// <summary>
    /// Releasing the hold hides zones again, except in BuildZone or while a dialogue or context
    /// menu is open.
    /// </summary>
    public void OnToggleZoneOverlayActionCanceled()
    {
        if (stateMachine.currentStateName != PlayerManagerState.BuildZone)
        {
            if (!UIManager.instance.HasUIDialogueQueuedOrOpened() && !UIManager.instance.HasUIContextMenuOpen())
            {
                UIManager.instance.ToggleZoneVisibility(false);
            }
        }
    }

    /// <summary>
    /// Subscribed handler. The roof pair works like the zone hold: all roofs show on press and none
    /// on release.
    /// </summary>
    public void OnToggleRoofActionPerformed(InputAction.CallbackContext context)
    {
        if(!UIManager.instance.HasUIDialogueQueuedOrOpened())
        {
            UIManager.instance.ToggleRoofVisibility(RoofVisibilityState.All);
        }
    }

    /// <summary>
    /// Roofs stay visible on release while in BuildRoof.
    /// </summary>
    public void OnToggleRoofActionCanceled(InputAction.CallbackContext context)
    {
        if (stateMachine.currentStateName != PlayerManagerState.BuildRoof)
        {
            if(!UIManager.instance.HasUIDialogueQueuedOrOpened())
            {
                UIManager.instance.ToggleRoofVisibility(RoofVisibilityState.None);
            }
            
        }
    }

    /// <summary>
    /// Polled from Update. It flips zone visibility instead of holding it.
    /// </summary>
    public void OnDisplayZonesActionPerformed()
    {
        if (!UIManager.instance.HasUIDialogueQueuedOrOpened()) {
            UIManager.instance.ToggleZoneVisibility();
        }
    }

    public void OnDisplayRoofsActionPerformed()
    {
        if (!UIManager.instance.HasUIDialogueQueuedOrOpened())
        {
            UIManager.instance.ToggleRoofVisibility();
        }
    }

    /// <summary>
    /// The key only calls the manager's toggle. overlayState itself changes through
    /// OnToggleTemperatureSet.
    /// </summary>
    private void OnToggleTemperaturePerformed(InputAction.CallbackContext context)
    {
        WeatherManager.instance.ToggleTemperature();
    }

    /// <summary>
    /// Changes state only when the request disagrees with the current overlay. For example, with
    /// Beauty active, OnToggleTemperatureSet(false) leaves Beauty on, and a repeated true for
    /// Temperature does nothing.
    /// </summary>
    public void OnToggleTemperatureSet(bool val)
    {
        if(overlayState == OverlayState.Temperature && val == false)
        {
            SetOverlayState(OverlayState.None);
        }
        else if(overlayState != OverlayState.Temperature && val == true)
        {
            SetOverlayState(OverlayState.Temperature);
        }
    }

    private void OnToggleBeautyPerformed(InputAction.CallbackContext context)
    {
        BeautyManager.instance.ToggleBeauty();
    }

    /// <summary>
    /// Follows the same rule as OnToggleTemperatureSet, applied to the beauty overlay.
    /// </summary>
    public void OnToggleBeautySet(bool val)
    {
        if (overlayState == OverlayState.Beauty && val == false)
        {
            SetOverlayState(OverlayState.None);
        }
        else if(overlayState != OverlayState.Beauty && val == true)
        {
            SetOverlayState(OverlayState.Beauty);
        }
    }

    private void OnToggleSoilQualityPerformed(InputAction.CallbackContext context)
    {
        WeatherManager.instance.ToggleSoilQuality();
    }

    /// <summary>
    /// Follows the same rule as OnToggleTemperatureSet, applied to the soil quality overlay.
    /// </summary>
    public void OnToggleSoilQualitySet(bool val)
    {
        if (overlayState == OverlayState.SoilQuality && val == false)
        {
            SetOverlayState(OverlayState.None);
        }
        else if (overlayState != OverlayState.SoilQuality && val == true)
        {
            SetOverlayState(OverlayState.SoilQuality);
        }
    }

    private void OnToggleUndergroundMiningRichnessPerformed(InputAction.CallbackContext context)
    {
        WorldManager.instance.ToggleUndergroundMiningRichness();
    }

    /// <summary>
    /// Follows the same rule as OnToggleTemperatureSet, applied to the underground mining richness
    /// overlay.
    /// </summary>
    public void OnToggleUndergroundMiningRichnessSet(bool val)
    {
        if(overlayState == OverlayState.UndergroundMiningRichness && val == false)
        {
            SetOverlayState(OverlayState.None);
        }
        else if(overlayState != OverlayState.UndergroundMiningRichness && val == true)
        {
            SetOverlayState(OverlayState.UndergroundMiningRichness);
        }
    }

    /// <summary>
    /// A speed level of 0 counts as paused, so this key unpauses from it and pauses from any other
    /// level.
    /// </summary>
    public void OnPauseActionPerformed(InputAction.CallbackContext context)
    {
        if (GameManager.instance.GetGameSpeedLvl() == 0)
        {
            GameManager.instance.PauseGamePlayer(false);
        }else
        {
            GameManager.instance.PauseGamePlayer(true);
        }
    }

    /// <summary>
    /// The speed keys pass levels 1 to 5 to the UI clock instead of setting the game speed
    /// directly.
    /// </summary>
    public void OnSpeed1ActionPerformed(InputAction.CallbackContext context)
    {
        UIManager.instance.ToggleUIClock(1);
    }

    public void OnSpeed2ActionPerformed(InputAction.CallbackContext context)
    {
        UIManager.instance.ToggleUIClock(2);
    }

    public void OnSpeed3ActionPerformed(InputAction.CallbackContext context)
    {
        UIManager.instance.ToggleUIClock(3);
    }

    public void OnSpeed4ActionPerformed(InputAction.CallbackContext context)
    {
        UIManager.instance.ToggleUIClock(4);
    }

    public void OnSpeed5ActionPerformed(InputAction.CallbackContext context)
    {
        UIManager.instance.ToggleUIClock(5);
    }

    /// <summary>
    /// Has no effect unless the debug speed is active. The multiplier is used directly as the speed
    /// level.
    /// </summary>
    public void OnSpeedDebugActionPerformed(InputAction.CallbackContext context)
    {
        if(GameManager.instance.debugSpeedActive){
            GameManager.instance.SetGameSpeedLvl(GameManager.instance.debugSpeedMultiplier);
        }
    }

    /// <summary>
    /// Each step stops the chain once it acts. An open dialogue blocks everything, then a closed
    /// context menu, then clearing selections. Zones are hidden and roofs reset only when the
    /// pointer is not over UI and no toggle was closed.
    /// </summary>
    public void OnCancelSelectionActionPerformed()
    {
        if (!UIManager.instance.HasUIDialogueQueuedOrOpened())
        {
            if (!UIManager.instance.CloseUIContextMenu(true))
            {
                if (buildSelection != null || zoneSelection != null)
                {
                    SetBuildSelection(null);
                    SetZoneSelection(null);
                } else
                {
                    if(!EventSystem.current.IsPointerOverGameObject() && !UIManager.instance.CloseActiveToggle())
                    {
                        if (UIManager.instance.IsZoneVisible())
                        {
                            UIManager.instance.ToggleZoneVisibility(false);
                        }

                        UIManager.instance.ResetRoofVisibility();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears both selections. SetBuildSelection's game over check then refuses any new build tool.
    /// </summary>
    void OnGameOver()
    {
        SetBuildSelection(null);
        SetZoneSelection(null);
        if(UIManager.instance.IsZoneVisible()) {
            stateMachine.UpdateState(PlayerManagerState.RoomVisibleIdle);
        } else {
            stateMachine.UpdateState(PlayerManagerState.GameIdle);
        }
        
    }

    /// <summary>
    /// The game ends when the first Ruler work group has no members. This assumes the Ruler entry
    /// exists and holds at least one work group, and is only checked once a ruling organization is
    /// set.
    /// </summary>
    void OnWorldNPCDeathWithoutFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType)
    {
        //Are we the ruling family and do we have any members of our workgroup left?
        if(this.rulingActiveOrganization != null) {
            if(this.rulingActiveOrganization.worldOrganization.GetWorkGroups()[WorkGroupName.Ruler][0].GetMemberCount() == 0)
            {
                GameManager.instance.SetGameOver(GameOverTrigger.RulingFamilyDeath);
            }
        }
        
    }

    /// <summary>
    /// Each step runs only when every earlier one closed nothing. The order is main menu UI
    /// visibility, top UI, context menu, selections, active toggle, zones, overlay, then highlight.
    /// The main menu opens only when nothing else was left to close.
    /// </summary>
    public void OnCancelActionPerformed()
    {
        if(!UIManager.instance.ToggleUIVisibilityWithMainMenu())
        {
            if(!UIManager.instance.CloseTopUI())
            {
                if (!UIManager.instance.CloseUIContextMenu(true)) {
                if(buildSelection != null || zoneSelection != null)
                {
                    SetBuildSelection(null);
                    SetZoneSelection(null);
                }
                else
                {
                    if (!UIManager.instance.CloseActiveToggle()) {
                        if (UIManager.instance.IsZoneVisible()){
                            UIManager.instance.ToggleZoneVisibility(false);

                        }else if (overlayState != OverlayState.None)
                        {
                            SetOverlayState(OverlayState.None);
                        }
                        else if(highlightedObject != null)
                        {
                            SetHighlightedObject(null);
                        }
                        else
                        {
                            UIManager.instance.OpenMainMenu();
                        }
                    }
                }
            }
            }
        }
    }

    /// <summary>
    /// Marks the save to run at the end of the frame under the name "quicksave". Quickload starts
    /// loading its file immediately.
    /// </summary>
    public void OnQuicksaveActionPerformed(InputAction.CallbackContext context) {
        GameManager.instance.MarkShouldSaveEndOfFrame("quicksave");
    }

    public void OnQuickLoadActionPerformed(InputAction.CallbackContext context) {
        LoadingManager.instance.LoadGame("quicksave.sgz");
    }

    public void OnToggleDebugTilemapActionPerformed(InputAction.CallbackContext context) {
    }

    /// <summary>
    /// Clears the selection and the cursor's highlighted zone only when the removed zone is the
    /// selected one, so neither keeps a reference to it.
    /// </summary>
    public void OnZoneRemovedAction(Zone zone) {
        if (GetZoneSelection() == zone) {
            SetZoneSelection(null);
            cursorScript.highlightedZone = null;
        }
    }

    /// <summary>
    /// Lets the current state clean up, then removes the handlers only if BindInputActions ran,
    /// since the cached actions are null otherwise.
    /// </summary>
    public void OnDestroy()
    {
        if (stateMachine != null) {
            stateMachine.currentStateDefinition.OnDestroy();
        }

        if (mainInputActions != null)
        {
            toggleRoofAction.performed -= OnToggleRoofActionPerformed;
            toggleRoofAction.canceled -= OnToggleRoofActionCanceled;
            pauseGameAction.performed -= OnPauseActionPerformed;
            speed1Action.performed -= OnSpeed1ActionPerformed;
            speed2Action.performed -= OnSpeed2ActionPerformed;
            speed3Action.performed -= OnSpeed3ActionPerformed;
            speed4Action.performed -= OnSpeed4ActionPerformed;
            speed5Action.performed -= OnSpeed5ActionPerformed;
            debugSpeedAction.performed -= OnSpeedDebugActionPerformed;
            toggleTemperatureAction.performed -= OnToggleTemperaturePerformed;
            toggleBeautyAction.performed -= OnToggleBeautyPerformed;
            toggleSoilQualityAction.performed -= OnToggleSoilQualityPerformed;
            toggleUndergroundMiningRichness.performed -= OnToggleUndergroundMiningRichnessPerformed;
            quicksaveAction.performed -= OnQuicksaveActionPerformed;
            quickloadAction.performed -= OnQuickLoadActionPerformed;
            toggleDebugTilemapAction.performed -= OnToggleDebugTilemapActionPerformed;
            muteAction.performed -= OnMutePerformed;
        }
    }

    /// <summary>
    /// Returns early for the same object. The previous object is un-highlighted before the field
    /// changes, and the selected item text refreshes afterwards.
    /// </summary>
    public void SetHighlightedObject(ISelectable newHighlightObject)
    {

        if (highlightedObject == newHighlightObject)
        {
            return;
        }

        //Director Mode might be active
        if(UIManager.instance == null)
        {
            return;
        }

        // A destroyed UnityEngine.Object stored behind an interface passes a plain null check but
        // reports Equals(null) as true, so this skips calling into it.
        if (highlightedObject != null && !highlightedObject.Equals(null))
        {
            highlightedObject.ToggleHighlight(false);
        }

        highlightedObject = newHighlightObject;

        if (highlightedObject != null)
        {
            highlightedObject.ToggleHighlight(true);
        }

        UIManager.instance.RefreshSelectedItemDetailText();
    }

    public ISelectable GetHighlightedObject()
    {
        return highlightedObject;
    }

    public BaseOrganization GetBaseRulingOrganization() {
        return rulingActiveOrganization?.baseOrganization;
    }

    public WorldOrganization GetWorldRulingOrganization()
    {
        return rulingActiveOrganization?.worldOrganization;
    }

    public ActiveOrganization GetActiveRulingOrganization()
    {
        return rulingActiveOrganization;
    }

    /**
     * Gets the amount of people part of a work group of this category
     */
    public int GetAmountOfPeopleInWorkGroupCategory(WorkGroupCategory category)
    {
        // Counts the active members of every work group in the category, across all work group
        // names. It requires a ruling organization.
        int amount = 0;

        foreach (var tuple in rulingActiveOrganization.worldOrganization.GetWorkGroups())
        {
            foreach (var item in tuple.Value)
            {
                if (item.GetWorkGroupCategory() == category)
                {
                    amount += item.GetActiveMembers().Count;
                }
            }
        }
        return amount;
    }

    public void ConfirmIntroMessage() {
        hasConfirmedIntroMessage = true;
    }

    public bool HasConfirmedIntroMessage() {
        return hasConfirmedIntroMessage;
    }

    /// <summary>
    /// Caches the result per world time. forceNewUpdate bypasses the cache, and a ruling
    /// organization is required.
    /// </summary>
    public float GetRulerReputation(bool forceNewUpdate = false)
    {
        uint timestamp = GameManager.instance.GetWorldTime();

        if(!forceNewUpdate && lastRulerReputationTimestamp == timestamp)
        {
            return lastRulerReputationValue;
        }

        float reputation = 0;
        int numOrgs = 0;
        //get all settlement level family businesses, as well as ruling, military, and servants
        List<WorldOrganization> orgs = NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness);
        // Each relationship is passed through the same reputation curve before averaging.
        var curve = NPCManager.instance.relationshipData.organizationReputationImpactGraph;
        foreach (WorldOrganization org in orgs)
        {
            reputation += curve.Evaluate(org.GetFamilyRulerRelationshipNormalized());
            numOrgs++;
        }
        // Servant and military relationships each count as one more organization, but only when
        // the ruling organization has members in that category.
        if(rulingActiveOrganization.worldOrganization.HasMemberInSocialPurposeType(WorkGroupCategory.Servant))
        {
            reputation += curve.Evaluate(GetDemesneServantToOrganizationRelationshipValue());
            numOrgs++;
        }
        if (rulingActiveOrganization.worldOrganization.HasMemberInSocialPurposeType(WorkGroupCategory.Military))
        {
            reputation += curve.Evaluate(MilitaryManager.instance.GetDemesneMilitaryToOrganizationRelationshipValue());
            numOrgs++;
        }

        // Stays 0 when nothing was counted, so an empty settlement starts from 0 before debuffs.
        if (numOrgs > 0)
        {
            reputation /= numOrgs;
        }

        //Debuffs
        foreach (var debuffsList in settlementDebuffModule.GetDebuffDict())
        {
            foreach (var debuff in debuffsList.Value)
            {
                reputation += debuff.GetSettlementReputationChangePerStack();
            }
        }

        lastRulerReputationValue = Mathf.Clamp01(reputation);
        lastRulerReputationTimestamp = timestamp;

        return lastRulerReputationValue;
    }

    /// <summary>
    /// Maps the count of player-controlled NPCs linearly onto the multiplier range. With a size
    /// range of 10 to 50 and 30 NPCs, t is 0.5, giving the midpoint of the multiplier range.
    /// </summary>
    public float GetSettlementSizeRatingMultiplier()
    {
        //NPC count range from 0 - however many is max
        int npcAmount = NPCManager.instance.GetNumNPCsControlledByPlayer();

        var data = NPCManager.instance.npcData;

        var minMaxXsettlementSizeRating = data.minMaxSettlementSizeRatingSettlementSize.x;
        var minMaxYsettlementSizeRating = data.minMaxSettlementSizeRatingSettlementSize.y;

        //normalize values for uses with lerp
        float settlementSizeRatingDivisor = (float)(npcAmount - minMaxXsettlementSizeRating) / (minMaxYsettlementSizeRating - minMaxXsettlementSizeRating);

        // Mathf.Lerp clamps t to the range 0 to 1, so counts outside the size range give the end
        // multipliers.
        return Mathf.Lerp(data.minMaxSettlementSizeRatingMultiplierBySize.x, data.minMaxSettlementSizeRatingMultiplierBySize.y, settlementSizeRatingDivisor);
    }

    /// <summary>
    /// The listener stops itself once the action is performed in all directions. Listening to the
    /// same data twice makes Dictionary.Add throw.
    /// </summary>
    public void StartListeningToAction(InputActionPerformedData actionData)
    {
        actionData.actionPerformedInAllDirections.AddListener(StopListeningToAction);
        activeActionListeners.Add(actionData, StartCoroutine(actionData.InputActionPerformedListener()));
    }

    /// <summary>
    /// Data with no entry in the dictionary only has its listener removed.
    /// </summary>
    public void StopListeningToAction(InputActionPerformedData actionData)
    {
        actionData.actionPerformedInAllDirections.RemoveListener(StopListeningToAction);

        if (activeActionListeners.ContainsKey(actionData))
        {
            StopCoroutine(activeActionListeners[actionData]);
            activeActionListeners.Remove(actionData);
        }
    }

    private void OnEarlyDayTick(uint day, uint delaDays)
    {
        // From day-of-year index 4 onward, each early day tick asks for the InnZone tutorial tip.
        if (WorldTime.GetDayOfYearIndex(GameManager.instance.GetWorldTime()) >= 4)
        {
            //Spawn the zone details notification
            NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.InnZone);
        }
    }

    /// <summary>
    /// Skipped during loading. The null checks cover frames before BindInputActions has assigned
    /// the actions.
    /// </summary>
    private void Update()
    {
        if (LoadingManager.instance.IsLoading()) {
            return;
        }

        if(displayZonesAction != null)
            if (displayZonesAction.WasPerformedThisFrame())
            {
                OnDisplayZonesActionPerformed();
            }

        if(displayRoofsAction != null)
            if (displayRoofsAction.WasPerformedThisFrame())
            {
                OnDisplayRoofsActionPerformed();
            }

        if(cancelSelectionAction != null)
            if (cancelSelectionAction.WasPerformedThisFrame())
            {
                OnCancelSelectionActionPerformed();
            }

        if(cancelAction != null)
            if(cancelAction.WasPerformedThisFrame())
            {
                OnCancelActionPerformed();
            }
        // Press and release are both checked in the same frame, so a tap shorter than one frame
        // shows and then hides zones in order.
        if (toggleZoneOverlayAction != null)
        {
            if (toggleZoneOverlayAction.WasPerformedThisFrame())
            {
                OnToggleZoneOverlayActionPerformed();
            }
        }

        if (toggleZoneOverlayAction != null)
        {
            if (toggleZoneOverlayAction.WasReleasedThisFrame())
            {
                OnToggleZoneOverlayActionCanceled();
            }
        }
    }

    /// <summary>
    /// Resetting the HighlightMode action cancels any in-progress press, so a key held when focus
    /// changed does not stay active.
    /// </summary>
    void OnApplicationFocus(bool hasFocus) {
        if (mainInputActions == null) {
            return;
        }

        mainInputActions.Global.HighlightMode.Reset();
        
    }

}
