/*
 * Coordinates the game's screen UI from one scene-wide singleton: HUD visibility and layout,
 * dialogue windows, world-space context menus, cursor tooltips, delayed-encounter entries, the
 * debuff status monitor, floating messages and UI scaling. Awake builds the prefab library map,
 * pre-instantiates cached dialogues and, when the debuff manager exists, the status counters. Init
 * then opens either the main menu or the HUD. Open dialogues form an ordered stack: the first one
 * opened hides and locks the HUD controls and turns post-processing on, and closing the last one
 * reverses this. A normalized slider value drives the scale, which is reapplied whenever the
 * screen resolution changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using TMPro;
using UnityEngine.InputSystem;
using Debuffs;
using UnityEngine.Video;

public class UIManager : MonoBehaviour {

	/// <summary>
	/// Singleton reference assigned in Awake; AnimateErrorMessage and AnimateConfirmMessage also
	/// read their prefab through it.
	/// </summary>
	public static UIManager instance = null;

	/// <summary>
	/// Current HUD layout flag, written only by ToggleContrasedHUD; true selects the layout with
	/// menu backgrounds shown.
	/// </summary>
	public bool contrastedHUD = true;

	[SerializeField] Canvas cameraUICanvas;
	[SerializeField] CanvasScaler cameraUICanvasScaler;
	[SerializeField] Canvas overlayUICanvas;
	[SerializeField] CanvasScaler overlayUICanvasScaler;
	[SerializeField] Transform openedDialoguesTransform;
	[SerializeField] Transform uiWorldSpaceTransform;
	[SerializeField] Transform uiOverlayTransform;
	/// <summary>
	/// Source of the name-to-dialogue map that Awake stores in dialogueLibraryDict.
	/// </summary>
	[SerializeField] UIDialogueLibrary dialogueLibrary;

	/// <summary>
	/// Context menu prefabs, chosen by InstantiateContextMenu from the requested name and parented
	/// to the world-space UI transform.
	/// </summary>
	[SerializeField] public GameObject UIZoneContextMenuPrefab;
	[SerializeField] public GameObject UIFeederContextMenuPrefab;
	[SerializeField] public GameObject UIGroundStorageContextMenuPrefab;
	[SerializeField] public GameObject UIStructureContextMenuPrefab;
	[SerializeField] public GameObject UIBlueprintContextMenuPrefab;
	[SerializeField] public GameObject UILoadingSiteContextMenuPrefab;
	[SerializeField] public GameObject UIMachinimaContextMenuPrefab;

	[SerializeField] GameMenuPanel gameMenuPanel;
	[SerializeField] Transform goalsListTransform;
	[SerializeField] GameObject underlayHUD;
	[SerializeField] GameObject overlayHUD;
	[SerializeField] HelpMenuToggle helpMenuToggle;
	[SerializeField] UIClock uiClock;
	[SerializeField] SelectedItemText selectedItemDetailText;
	[SerializeField] Toggle zoneVisibleToggle;
	[SerializeField] RoofVisibleToggleButton roofVisibleToggle;
	[SerializeField] Toggle kingsReportToggle;
	[SerializeField] MainMenuToggle mainMenuButton;
	[SerializeField] UIMainMenu mainMenuScript;
	[SerializeField] GameObject selectionHighlightPrefab;
	[SerializeField] GameObject selectionHighlightColliderPrefab;
	[SerializeField] UserReportingScript userReportingScript;
	[SerializeField] GameObject gameOverHUD;
	[SerializeField] TMP_Text gameOverLabelMain;
	[SerializeField] TMP_Text gameOverLabelReason;
	[SerializeField] KingSpeechBubble kingSpeechBubble;
	[SerializeField] CursorTooltip cursorTooltip;
	[SerializeField] UIOverlayLegend overlayLegend;
	/// <summary>
	/// Floating label prefab. InstantiateFadeoutItemWorld puts it under the world-space UI; the
	/// Animate methods create it with no parent.
	/// </summary>
	[SerializeField] GameObject fadeoutUIItem;

	[SerializeField] GameObject showcaseLabelObject;
	[SerializeField] GameObject showcaseIdleObject;
	[SerializeField] VideoPlayer showcaseIdlePlayer;

	public UIRebindOverlay rebindOverlay;

	/// <summary>
	/// Last normalized (0 to 1) scale passed to SetUIScale, kept so Update can reapply it after a
	/// resolution change.
	/// </summary>
	private float normalizedScaleFactor = 1f;

	/// <summary>
	/// Bounds of the unfactored scale: normalized 0 maps to 0.75 and normalized 1 maps to 1.3,
	/// before the screen-width factor is applied.
	/// </summary>
	private static float minUIScale = 0.75f;
	private static float maxUIScale = 1.3f;


    #region Category toggles
    /// <summary>
    /// Read by IsZoneToggleCategoryActive; the production toggles below are read by
    /// IsProductionToggleCategoryActive.
    /// </summary>
    public Toggle essentialsToggle;
	public Toggle peasantsToggle;
	public Toggle manorToggle;
	public Toggle clergyToggle;

	public Toggle productionEssentialsToggle;
	public Toggle productionPeasantsToggle;
	public Toggle productionManorToggle;
	public Toggle productionClergyToggle;
    #endregion

    public Button cancelGuidingSequenceButton;
    public Button debugButton;

    #region Delayed encounters
    [Header("Delayed encounters")]
    public RectTransform delayedEncounterParent;
	public RectTransform delayedEncounterContent;
	public GameObject delayedEncounterPrefab;
	/// <summary>
	/// Live delayed-encounter entries; the create and remove methods show delayedEncounterParent
	/// only while this list is non-empty.
	/// </summary>
	public List<UIDelayedEncounter> delayedEncounterItems;
    #endregion

    #region Debuff status monitor
    [Header("Status monitor")]
    public RectTransform statusMonitorParentTop;
	public RectTransform statusMonitorParent;
	public RectTransform statusMonitorContentTop;
	public RectTransform statusMonitorContent;
	public GameObject statusMonitorPrefab;
	/// <summary>
	/// One counter display per monitored debuff definition. It stays null until
	/// InitializeStatusMonitor runs, and Update, SetUIHidden and ToggleStatusMonitorOnTop iterate
	/// it, so it must be built before those run.
	/// </summary>
	public Dictionary<DebuffDefinition, UIDebuffCounterDiplay> debuffCounterDisplays;
    /// <summary>
    /// Running total of targets added minus targets removed across all counters; the active status
    /// panel is shown only while it is above zero.
    /// </summary>
    private int trackedDebuffsCounter = 0;
    #endregion

    #region Alternative HUD variant
    [Header("HUD variant")]
	public GameObject toolsBackground;
	public GameObject buildMenuBackground;
	public GameObject actionMenuBackground;
	public GameObject overlayMenuBackground;

	public RectTransform overlayMenuParent;
	public GameObject actionMenuParent;

	public RectTransform actionsMiddleParent;
	public RectTransform actionsRightParent;
	public RectTransform tooltipsParent;
    #endregion

    #region UI dialogue management
    /// <summary>
    /// Ordered stack of open dialogues. The last element is the top window closed by CloseTopUI.
    /// Moving from zero to one entry, or from one to zero, hides or restores the HUD.
    /// </summary>
    private List<IUIDialogue> openUIDialogues;
	/// <summary>
	/// Dialogues instantiated once in Awake; InstantiateUIDialogue hands back these same instances
	/// instead of creating new ones.
	/// </summary>
	private Dictionary<UIDialogueName, IUIDialogue> cachedUIDialogues;
	/// <summary>
	/// Maps each dialogue name to the library entry whose parent GameObject is cloned when a window
	/// is created.
	/// </summary>
	private Dictionary<UIDialogueName, IUIDialogue> dialogueLibraryDict;
	/// <summary>
	/// The single open context menu. It is tracked apart from openUIDialogues, and opening a new
	/// one force-closes the old one.
	/// </summary>
	private IUIDialogue activeContextMenu;
    #endregion

    /// <summary>
    /// Set by Init; while true, ToggleUIVisibility refuses to show the HUD.
    /// </summary>
    private bool isInMainMenu;

	public UIInstantiatedEvent onUIInstantiated;
	public UnityEvent onZoneviewDisplayOn;
	public UnityEvent onZoneviewDisplayOff;
	public UnityEvent onFirstUIOpened;
	public UnityEvent onLastUIClosed;
    /// <summary>
    /// Unlike the events above, this one is created by its initializer and is not replaced in
    /// Awake.
    /// </summary>
    public UnityEvent onDisplayOrScreenUpdated = new UnityEvent();

    public UnityEvent onFontOptionChanged;
	public bool statusMonitorOnTop = false;

    /// <summary>
    /// Starts at (0,0), so the first Update outside loading always sees a change and applies the
    /// stored scale.
    /// </summary>
    private Vector2Int lastResolution;

    public List<UIHudMenuAnimator> contrastedHUDHideToggles;

	void Awake () {
		// A later UIManager takes over the singleton slot, and the earlier UIManager component is
		// destroyed.
		if (instance == null)
			instance = this;
		else if (instance != this) {
			Destroy (instance);
			instance = this;
		}

		// The encounter panel starts hidden until CreateDelayedEncounterItem adds the first entry.
		delayedEncounterParent.gameObject.SetActive (false);

		openUIDialogues = new List<IUIDialogue> ();
		cachedUIDialogues = new Dictionary<UIDialogueName, IUIDialogue>();
		userReportingScript.UserReportDone.AddListener(OnCustomUserReportClosed);

		onUIInstantiated = new UIInstantiatedEvent ();
		onZoneviewDisplayOn = new UnityEvent ();
		onZoneviewDisplayOff = new UnityEvent ();
		onFirstUIOpened = new UnityEvent ();
		onLastUIClosed = new UnityEvent ();

		cameraUICanvas.sortingLayerName = "UI";
		cameraUICanvas.sortingOrder = 4;

		overlayUICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		overlayUICanvas.sortingOrder = 2;

		delayedEncounterItems = new List<UIDelayedEncounter> ();
		
		onFontOptionChanged = new UnityEvent ();

        //Dictionnary caching
        dialogueLibraryDict = dialogueLibrary.GetDialogueLibraryDict();
		// Cached dialogues are created here under openedDialoguesTransform, never as overlays, and
		// are prepared later by InitForCache in Init.
		foreach (KeyValuePair<UIDialogueName, IUIDialogue> kvp in dialogueLibraryDict) {
			if (kvp.Value.IsCached()) {
				GameObject uiObject = InstantiateUIDialogueGO (kvp.Key, false);
				cachedUIDialogues.Add(kvp.Key, uiObject.GetComponent<IUIDialogue> ());
			}
		}
        // If the debuff manager is absent at this point, InitializeStatusMonitor can be called
        // later; it returns early once the map exists, so repeated calls are harmless.
        if (DebuffManager.instance != null) InitializeStatusMonitor();
        showcaseLabelObject.gameObject.SetActive (false);
    }

	/// <summary>
	/// Walks every debuff definition group and creates one counter for each definition flagged as
	/// monitored, keyed by the definition. A definition appearing twice would make Add throw.
	/// </summary>
	public void InitializeStatusMonitor () {
		if (debuffCounterDisplays != null) return;

        debuffCounterDisplays = new Dictionary<DebuffDefinition, UIDebuffCounterDiplay>();
        foreach (var contextDebuffs in DebuffManager.instance.debuffFactory.GetDebuffDefinitions()) {
            foreach (var debuffDef in contextDebuffs.Value) {
                if (!debuffDef.Value.monitored) continue;
                // The parent is chosen from statusMonitorOnTop at build time;
                // ToggleStatusMonitorOnTop moves the counters afterwards.
                GameObject counterObj = Instantiate(statusMonitorPrefab.gameObject, statusMonitorOnTop ? statusMonitorContentTop : statusMonitorContent);
                // Counters are created inactive here.
                counterObj.SetActive(false);
                UIDebuffCounterDiplay counterDisplay = counterObj.GetComponent<UIDebuffCounterDiplay>();
                counterDisplay.SetDebuff(debuffDef.Value);
                debuffCounterDisplays.Add(debuffDef.Value, counterDisplay);
            }
        }
    }

	/// <summary>
	/// Game over shows the game-over panel through OnGameOver.
	/// </summary>
	void Start () {
		GameManager.instance.OnGameOverTriggered.AddListener (OnGameOver);
    }

	/// <summary>
	/// Switches between the two HUD layouts. With true, the backgrounds are shown, the action menu
	/// moves under actionsRightParent, the overlay menu sits at y 75 and the tooltip area's bottom
	/// offset is 120. With false, these become actionsMiddleParent, 25 and 70.
	/// </summary>
	public void ToggleContrasedHUD (bool val) {
		contrastedHUD = val;

		foreach (UIHudMenuAnimator toggle in contrastedHUDHideToggles)
			toggle.SwitchHUD (val);

		toolsBackground.gameObject.SetActive (val);
		buildMenuBackground.gameObject.SetActive (val);
		actionMenuBackground.gameObject.SetActive (val);
		overlayMenuBackground.gameObject.SetActive (val);
		actionMenuParent.transform.SetParent (val ? actionsRightParent : actionsMiddleParent);
		overlayMenuParent.anchoredPosition = new Vector2(overlayMenuParent.anchoredPosition.x, val ? 75f : 25f);
		tooltipsParent.offsetMin = new Vector2(tooltipsParent.offsetMin.x, val ? 120f : 70f);
	}

	/// <summary>
	/// Moves every counter to the top or bottom container and adjusts its tooltip anchor (y 27 on
	/// top, 45 at the bottom). Only the matching panel can become active, and only while something
	/// is tracked.
	/// </summary>
	public void ToggleStatusMonitorOnTop (bool val) {
		statusMonitorOnTop = val;
		foreach (var kvp in debuffCounterDisplays) {
			// Passing false keeps each counter's local layout instead of its world position when
			// it is reparented.
			kvp.Value.gameObject.transform.SetParent( val ? statusMonitorContentTop : statusMonitorContent,false );
			kvp.Value.onHoverTooltip.anchorPosition = new Vector2(10, val ? 27 : 45);
		}
		statusMonitorParentTop.gameObject.SetActive (val && trackedDebuffsCounter > 0);
		statusMonitorParent.gameObject.SetActive(!val && trackedDebuffsCounter > 0);
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for a debuff with no counter, meaning one
	/// not flagged as monitored. Example: adding two targets and then removing one leaves the total
	/// at 1, so the panel stays visible.
	/// </summary>
	public void AddDebuffCounterTarget (DebuffDefinition debuff, INotificationTarget target) {
		debuffCounterDisplays[debuff].AddTargetable (target);
        trackedDebuffsCounter++;
        if (statusMonitorOnTop) statusMonitorParentTop.gameObject.SetActive (trackedDebuffsCounter>0);
        else statusMonitorParent.gameObject.SetActive(trackedDebuffsCounter > 0);
    }

	public void RemoveDebuffCounterTarget(DebuffDefinition debuff, INotificationTarget target) {
		debuffCounterDisplays[debuff].RemoveTargetable(target);
        trackedDebuffsCounter--;
        if (statusMonitorOnTop) statusMonitorParentTop.gameObject.SetActive(trackedDebuffsCounter > 0);
        else statusMonitorParent.gameObject.SetActive(trackedDebuffsCounter > 0);
    }

	/// <summary>
	/// Untargetable entries count toward the same total as targets, so they keep the panel visible
	/// too.
	/// </summary>
	public void AddDebuffCounterUntargetableTarget(DebuffDefinition debuff) {
		debuffCounterDisplays[debuff].AddUntargetableTarget();
        trackedDebuffsCounter++;
        if (statusMonitorOnTop) statusMonitorParentTop.gameObject.SetActive(trackedDebuffsCounter > 0);
        else statusMonitorParent.gameObject.SetActive(trackedDebuffsCounter > 0);
    }

	public void RemoveDebuffCounterUntargetableTarget(DebuffDefinition debuff) {
		debuffCounterDisplays[debuff].RemoveUntargetableTarget();
        trackedDebuffsCounter--;
        if (statusMonitorOnTop) statusMonitorParentTop.gameObject.SetActive(trackedDebuffsCounter > 0);
        else statusMonitorParent.gameObject.SetActive(trackedDebuffsCounter > 0);
    }

    public void Update () {
		// The resolution check runs only when a loading manager exists and is not loading. The
		// scale depends on Screen.width, so the stored normalized value is reapplied on a change.
		if (LoadingManager.instance != null && !LoadingManager.instance.IsLoading ()) {
			if (Screen.currentResolution.width != lastResolution.x || Screen.currentResolution.height != lastResolution.y) {
				SetUIScale (normalizedScaleFactor);
				lastResolution = new Vector2Int (Screen.currentResolution.width, Screen.currentResolution.height);
			}
		}
		if (GameManager.instance != null) {
            // Re-evaluated every frame, so the cancel button follows game mode changes without any
            // event.
            cancelGuidingSequenceButton.gameObject.SetActive(GameManager.instance.gameMode == GameMode.Tutorial);
        }

		// Every counter is refreshed every frame.
		foreach (KeyValuePair<DebuffDefinition, UIDebuffCounterDiplay> kvp in debuffCounterDisplays) {
			kvp.Value.Refresh();
		}
    }

	/// <summary>
	/// Reuses the game-over panel labels that ToggleNoWarehouseMessage also writes.
	/// </summary>
	void OnGameOver () {
		gameOverHUD.SetActive(true);
		gameOverLabelMain.text = LocalizationManager.GetUIText ("UI_gameOver_title");
		gameOverLabelReason.text = LocalizationManager.GetGameOverText (GameManager.instance.GetGameOverTrigger());
	}

	public void ToggleCursorTooltip (bool val) {
		cursorTooltip.gameObject.SetActive (val);
	}

	public void CloseEraseFilters () {
		gameMenuPanel.CloseEraseFilters ();
	}

	public void ResetCursorTooltip () {
		cursorTooltip.ResetTooltip ();
	}

	/// <summary>
	/// Category lists are checked in order (essentials, peasants, artisan, clergy), and the first
	/// list containing the zone decides. The artisan list maps to manorToggle. A zone in no list
	/// returns false.
	/// </summary>
	public bool IsZoneToggleCategoryActive(ZoneName zone) {
		if (BuildManager.instance.essentialZones.Contains (zone)) {
			return essentialsToggle.isOn;
		} else if (BuildManager.instance.peasantZones.Contains (zone)) {
			return peasantsToggle.isOn;
		} else if (BuildManager.instance.artisanZones.Contains (zone)) {
			return manorToggle.isOn;
		} else if (BuildManager.instance.clergyZones.Contains (zone)) {
			return clergyToggle.isOn;
		}
		return false;
	}

	/// <summary>
	/// Same first-match order as the zone version, using the production structure lists; an
	/// unlisted structure returns false.
	/// </summary>
	public bool IsProductionToggleCategoryActive(StructureName structure)
	{
		if (BuildManager.instance.essentialProductionStructures.Contains(structure))
		{
			return productionEssentialsToggle.isOn;
		}
		else if (BuildManager.instance.peasantProductionStructures.Contains(structure))
		{
			return productionPeasantsToggle.isOn;
		}
		else if (BuildManager.instance.artisanProductionStructures.Contains(structure))
		{
			return productionManorToggle.isOn;
		}
		else if (BuildManager.instance.clergyProductionStructures.Contains(structure))
		{
			return productionClergyToggle.isOn;
		}
		return false;
	}

	public void SetCursorTooltipCostList (List<ResourceCostTuple> cost) {
		cursorTooltip.SetResourceCost (cost);
	}

	public void SetCursorTooltipText (string labelKey) {
		cursorTooltip.SetTextLabel (labelKey);
	}

	public void SetCursorCustomTooltipText(string text) {
		cursorTooltip.SetCustomValue (text);
	}

	public void SetCursorRectangleSize (Vector2Int size) {
		cursorTooltip.SetSizeLabel (size);
	}

	/// <summary>
	/// Shares the game-over panel. It does nothing after game over, so the game-over text is never
	/// replaced by the warehouse notice.
	/// </summary>
	public void ToggleNoWarehouseMessage (bool val) {
		if (!GameManager.instance.IsGameOver ()) {
			gameOverHUD.SetActive (val);
			gameOverLabelMain.text = LocalizationManager.GetUIText ("UI_warehouseMissingNotifier");
			gameOverLabelReason.text = LocalizationManager.GetUIText ("UI_warehouseMissingNotifier2");
		}
	}
		
	private void OnDestroy () {
		if (PlayerManager.instance != null) {
			MainInputActions mainInputActions = PlayerManager.instance.GetMainInputActions ();
		}
	}
		
	public void TriggerKingSpeechBubble (string text, int onPage = 0, PlayerGoalsGroup groupThatSpawnsFamilyOnStart = null) {
		kingSpeechBubble.Open (text, onPage, groupThatSpawnsFamilyOnStart);
	}

	public void ForceCloseKingSpeechBubble () {
		kingSpeechBubble.Close ();
	}

	public GameMenuPanel GetMenuPanel () {
		return gameMenuPanel;
	}

	public void ToggleKingTaxesToggleVisibility (bool val) {
		kingsReportToggle.gameObject.SetActive (val);
	}

	public void ToggleDebugButtonVisibility (bool val) {
		debugButton.gameObject.SetActive (val);
	}

	/// <summary>
	/// Uses activeInHierarchy, so this is also false when a parent of the button is inactive.
	/// </summary>
	public bool IsDeubgButtonVisible () {
		return debugButton.gameObject.activeInHierarchy;
	}

	public void BindInpuctActions (MainInputActions mainInputActions) {
		mainMenuButton.LoadInputActions (mainInputActions);
	}

	#region UI management
	/// <summary>
	/// Runs after Awake, because it prepares the dialogues that Awake cached. In the main menu it
	/// opens the menu, hides the HUD and sets game speed level 1.
	/// </summary>
	public void Init (bool isInMainMenu) {
		this.isInMainMenu = isInMainMenu;

		//Main menu init if needed
		if (isInMainMenu) {
			mainMenuScript.Open (true);
			ToggleUIVisibility (false);
			GameManager.instance.SetGameSpeedLvl (1);
		} else {
			ToggleUIVisibility (true);
		}

		gameMenuPanel.Init ();

		// Each cached dialogue gets InitForCache once here.
		foreach (KeyValuePair<UIDialogueName, IUIDialogue> kvp in cachedUIDialogues) {
			kvp.Value.InitForCache ();
		}
	}

	public void InitUIClock () {
		uiClock.Init ();
	}

	public void ToggleUIClock (int lvl) {
		uiClock.ToggleSpeed (lvl);
	}

	public void RefreshSelectedItemDetailText () {
		if (selectedItemDetailText != null)
			selectedItemDetailText.Refresh ();
	}

	public GameObject GetSelectionHighlight () {
		return selectionHighlightPrefab;
	}

	public GameObject GetSelectionHighlightCollider () {
		return selectionHighlightColliderPrefab;
	}

	public void TurnOnOverlayLegend (List<LegendTuple> items) {
		overlayLegend.TurnOn (items);
	}

	public void TUrnOffOverlayLegend () {
		overlayLegend.TurnOff ();
	}

	/// <summary>
	/// Assigning isOn also fires the toggle's own onValueChanged when the value changes, before the
	/// zone view event below.
	/// </summary>
	public void ToggleZoneVisibility () {
		zoneVisibleToggle.isOn = !zoneVisibleToggle.isOn;
		if (zoneVisibleToggle.isOn)
			onZoneviewDisplayOn.Invoke ();
		else
			onZoneviewDisplayOff.Invoke ();
	}

	/// <summary>
	/// Unlike the flipping overload, this invokes the matching event even when the value is
	/// unchanged.
	/// </summary>
	public void ToggleZoneVisibility (bool val) {
		zoneVisibleToggle.isOn = val;
		if (val)
			onZoneviewDisplayOn.Invoke ();
		else
			onZoneviewDisplayOff.Invoke ();
	}

	public bool IsZoneVisible () {
		return zoneVisibleToggle.isOn;
	}

	public Toggle.ToggleEvent GetOnZoneVisibilityChanged () {
		return zoneVisibleToggle.onValueChanged;
	}

	public void ToggleRoofVisibility () {
		roofVisibleToggle.ToggleRoofVisibility ();
	}

	public void ToggleRoofVisibilityTemporary (RoofVisibilityState state) {
		roofVisibleToggle.SetRoofVisibilityStateTemporary (state);
	}

	public void ResetRoofVisibility () {
		roofVisibleToggle.ResetRoofVisibility ();
	}

	public void ToggleRoofVisibility (RoofVisibilityState state) {
		roofVisibleToggle.SetRoofVisibilityState (state);
	}

	public Transform GetGoalsListTransform () {
		return goalsListTransform;
	}

	public Transform GetOpenedDialoguesTransform () {
		return openedDialoguesTransform;
	}

	/// <summary>
	/// The new entry is recorded in delayedEncounterItems so RemoveDelayedEncounterItem can find it
	/// by presenter. The panel becomes visible because the list now has at least one entry.
	/// </summary>
	public void CreateDelayedEncounterItem (ActiveNPC presenter, PublicHearingEncounter encounter) {
		GameObject isofaceItem = Instantiate (delayedEncounterPrefab, delayedEncounterContent);
		UIDelayedEncounter script = isofaceItem.GetComponent<UIDelayedEncounter> ();
		script.SetItem (presenter, encounter);
		delayedEncounterItems.Add (script);
		isofaceItem.gameObject.SetActive (true);
		delayedEncounterParent.gameObject.SetActive ( delayedEncounterItems.Count > 0 );
	}

	public void CreateDelayedEncounterItem (WorldOrganization organization) {
		GameObject isofaceItem = Instantiate (delayedEncounterPrefab, delayedEncounterContent);
		UIDelayedEncounter script = isofaceItem.GetComponent<UIDelayedEncounter> ();
		script.SetItem (organization);
		delayedEncounterItems.Add (script);
		isofaceItem.gameObject.SetActive (true);
		delayedEncounterParent.gameObject.SetActive (delayedEncounterItems.Count > 0);
	}

	/// <summary>
	/// Removes only the first entry whose presenter matches; with no match nothing changes and the
	/// panel's visibility is left as is.
	/// </summary>
	public void RemoveDelayedEncounterItem (ActiveNPC presenter) {
		UIDelayedEncounter uIDelayedEncounter = null;
		foreach (UIDelayedEncounter item in delayedEncounterItems) {
			if (item.presenter == presenter) {
				uIDelayedEncounter = item;
				break;
			}
		}
		if (uIDelayedEncounter != null) {
			Destroy (uIDelayedEncounter.gameObject);
			delayedEncounterItems.Remove (uIDelayedEncounter);
			delayedEncounterParent.gameObject.SetActive (delayedEncounterItems.Count > 0);
		}
	}

	public void RemoveDelayedEncounterItem (WorldOrganization organization) {
		UIDelayedEncounter uIDelayedEncounter = null;
		foreach (UIDelayedEncounter item in delayedEncounterItems) {
			if (item.worldOrganization == organization) {
				uIDelayedEncounter = item;
				break;
			}
		}
		if (uIDelayedEncounter != null) {
			Destroy (uIDelayedEncounter.gameObject);
			delayedEncounterItems.Remove (uIDelayedEncounter);
			delayedEncounterParent.gameObject.SetActive (delayedEncounterItems.Count > 0);
		}
	}

	//Will instantiate the exact same ui within the cache (if cached)
	public IUIDialogue InstantiateUIDialogue (UIDialogueName uiDialogueName, bool asOverlay = false) {
		//Return quit
		if (uiDialogueName == UIDialogueName.Undefined)
			return null;

		//Hide game UI when going from none to at least one ui window
		if (openUIDialogues.Count == 0) {
			// Going from no open windows to one hides and locks the HUD, turns post-processing on
			// and fires onFirstUIOpened; later opens skip this.
			SetUIHidden (true);
			CameraManager.instance.TogglePostProcessing(true);	
			onFirstUIOpened.Invoke ();
		}

		//Get cached or new window
		IUIDialogue toInstantiate;
		// TryGetValue leaves null on a miss, so a name without a cached dialogue gets a newly
		// instantiated window on every call.
		cachedUIDialogues.TryGetValue (uiDialogueName, out toInstantiate);
		if (toInstantiate == null) {
			//Create new window not already opened
			GameObject uiObject = InstantiateUIDialogueGO (uiDialogueName, asOverlay);
			toInstantiate = uiObject.GetComponent<IUIDialogue> ();
		}
		// Moving the window to the end makes a reopened window the top one. Example: with [A, B]
		// open, opening A again gives [B, A].
		if (openUIDialogues.Contains (toInstantiate))
			openUIDialogues.Remove (toInstantiate);
		openUIDialogues.Add (toInstantiate); //For proper window display order

		onUIInstantiated.Invoke (toInstantiate);
		return toInstantiate;
    }

	/// <summary>
	/// Clones the library entry's parent GameObject under the overlay transform or the dialogues
	/// transform. A name missing from the library throws KeyNotFoundException.
	/// </summary>
	private GameObject InstantiateUIDialogueGO (UIDialogueName uiDialogueName, bool asOverlay) {
		//Create new window not already opened
		Transform parent = openedDialoguesTransform;
		if (asOverlay) {
			parent = uiOverlayTransform;
		}
		return Instantiate (dialogueLibraryDict [uiDialogueName].GetParentGameObject (), parent);
	}

	/// <summary>
	/// Only one context menu exists at a time: the previous one is force-closed first. Only the
	/// seven names listed below have a prefab here.
	/// </summary>
	public IUIDialogue InstantiateContextMenu (UIDialogueName uiDialogueName) {
		//Destroy previous menu before opening new one
		if (activeContextMenu != null) {
			CloseUIContextMenu (true);
		}

		GameObject cMenu = null;
		switch (uiDialogueName) {
		case UIDialogueName.ZoneContextMenu:
			cMenu = Instantiate (UIZoneContextMenuPrefab, uiWorldSpaceTransform);
			break;
		case UIDialogueName.FeederContextMenu:
			cMenu = Instantiate (UIFeederContextMenuPrefab, uiWorldSpaceTransform);
			break;
		case UIDialogueName.GroundStorageContextMenu:
			cMenu = Instantiate (UIGroundStorageContextMenuPrefab, uiWorldSpaceTransform);
			break;
		case UIDialogueName.StructureContextMenu:
            cMenu = Instantiate(UIStructureContextMenuPrefab, uiWorldSpaceTransform);
			break;
		case UIDialogueName.MachinimaContextMenu:
			cMenu = Instantiate (UIMachinimaContextMenuPrefab, uiWorldSpaceTransform);
			break;
		case UIDialogueName.BlueprintContextMenu:
			cMenu = Instantiate (UIBlueprintContextMenuPrefab, uiWorldSpaceTransform);
			break;
		case UIDialogueName.LoadingSiteContextMenu:
			cMenu = Instantiate (UILoadingSiteContextMenuPrefab, uiWorldSpaceTransform);
			break;
		}
		cMenu.SetActive (true);

		// The menu is not pushed onto openUIDialogues, so CloseTopUI reaches it only after the
		// user report, all dialogues and the main menu.
		activeContextMenu = cMenu.GetComponent<IUIDialogue> ();
		return activeContextMenu;
	}
		
	public void OpenMainMenu () {
		StartCoroutine (OpenMainMenuFrameDelayed ());
	}

	public IEnumerator OpenMainMenuFrameDelayed () {
		// Waits one frame, then opens the main menu only if no dialogue was opened in the
		// meantime.
		yield return 0;
		if (openUIDialogues.Count == 0)
			mainMenuButton.OnClick ();
	}

	/// <summary>
	/// Hides the HUD and fires onFirstUIOpened without touching openUIDialogues;
	/// OnCustomUserReportClosed undoes this.
	/// </summary>
	public void OpenCustomUserReport () {
		SetUIHidden (true);
		onFirstUIOpened.Invoke ();
		userReportingScript.CreateUserReport ();
	}

	public void OpenTutorialUI (TutorialChapters chapter, int page = 0) {
		helpMenuToggle.OpenTutorialAtPage (chapter, page);
	}

	/// <summary>
	/// The HUD is restored only when neither the main menu nor any dialogue is still open.
	/// </summary>
	public void OnCustomUserReportClosed () {
		if (!HasUIDialogueQueuedOrOpened ()) {
			SetUIHidden (false);
			onLastUIClosed.Invoke ();
		}
	}

	public bool HasUIDialogueQueuedOrOpened () {
		return mainMenuScript.IsOpen () || openUIDialogues.Count > 0;
	}

	/// <summary>
	/// Closes one layer per call, in priority order: user report, top dialogue, main menu, context
	/// menu. Returns false only when there is nothing to close.
	/// </summary>
	public bool CloseTopUI () {
		if (userReportingScript.State != UserReportState.None) {
			userReportingScript.CancelUserReport ();
			return true;
		} else if (openUIDialogues.Count > 0) {
			// The top window may refuse to close. The method still returns true in that case, but
			// the stack is left unchanged.
			if(openUIDialogues[openUIDialogues.Count - 1].Close (false)) {
				openUIDialogues.RemoveAt (openUIDialogues.Count - 1);
				if (openUIDialogues.Count == 0) {
					SetUIHidden (false);
					onLastUIClosed.Invoke ();
					if (!mainMenuScript.IsOpen ()) {
						// Post-processing stays on while the main menu is open, since the menu is
						// shown over it.
						CameraManager.instance.TogglePostProcessing (false);
					}
				}
				return true;
			}
			return true;
		} else if (mainMenuScript.IsOpen ()) {
			mainMenuScript.Close ();
			return true;
		} else if (activeContextMenu != null) {
			CloseUIContextMenu (true);
			return true;
		} else {
			return false;
		}
	}

	public bool CloseActiveToggle () {
		return gameMenuPanel.CloseActiveToggle ();
	}

	public void ToggleMainMenuInteractivity (bool val) {
		mainMenuScript.mainButtons.ToggleButtonsInteractable (val);
	}

	public void SetKingOrQueenAnimation (UIKingOrQueenAnimationState state) {
		mainMenuScript.kingOrQueen.SetAnimationState (state);
	}

	/// <summary>
	/// Returns false when the window is not in the stack or refuses to close. forceClose is passed
	/// through to the window.
	/// </summary>
	public bool CloseUIDialogue (IUIDialogue ui, bool forceClose = false) {
		if (openUIDialogues.Contains (ui)) {
			if (ui.Close (forceClose)) {
				openUIDialogues.Remove (ui);
				if(openUIDialogues.Count == 0) {
					SetUIHidden (false);
					onLastUIClosed.Invoke ();
					if(!mainMenuScript.IsOpen()) {
						CameraManager.instance.TogglePostProcessing(false);
					}
				}
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}

	/// <summary>
	/// With true, the HUD is locked: counter buttons and the selected-item buttons become
	/// non-interactable and the game menu is hidden. With false, all of these are restored.
	/// </summary>
	void SetUIHidden (bool val) { //Value = true to lock UI
        foreach (var kvp in debuffCounterDisplays)
        {
			kvp.Value.button.interactable = !val;
		}
		
		if (val)
			gameMenuPanel.SetState (GameMenuState.hidden);
		else
			gameMenuPanel.SetState (GameMenuState.visible);
		selectedItemDetailText.showAllInfoButton.interactable = !val;
		selectedItemDetailText.cancelBuildingButton.interactable = !val;
	}

	public bool HasUIContextMenuOpen () {
		// UnityEngine.Object overrides Equals, so a destroyed menu compares equal to null even
		// though the interface reference itself is not null.
		return activeContextMenu != null && !activeContextMenu.Equals (null);
	}

	public bool HasUIContextMenuOpen (UIDialogueName contextMenuName) {
		return activeContextMenu != null && activeContextMenu.GetName() == contextMenuName;
	}

	/// <summary>
	/// Returns false when no live menu exists or the menu refuses to close. On success it also
	/// clears the player's zone selection and highlighted object.
	/// </summary>
	public bool CloseUIContextMenu (bool forceClose = true) {
		//Is there an active contextual menu
		if (activeContextMenu == null || activeContextMenu.Equals (null)) {	
			return false;
		} else {
			//Close the window
			if (activeContextMenu.Close (forceClose)) {
				activeContextMenu = null;
				PlayerManager.instance.SetZoneSelection (null, false);
				PlayerManager.instance.SetHighlightedObject (null);
				return true;
			} else {
				return false;
			}
		}
	}

	#endregion

	#region UI scaling
	public float GetUIScale () {
		return cameraUICanvasScaler.scaleFactor;
	}

	//Give the default value a 0-1 range. It is given to a Slider so it needs to be normalized (min 0 max 1);
	public static float GetDefaultUIScale () {
		//Factor is always 1
		return ((1f) - minUIScale) / (maxUIScale - minUIScale);
	}

	/// <summary>
	/// Inverts SetUIScale: it divides out the width factor, subtracts the minimum and divides by
	/// the range. Example: at width 1920 with scale 1.0 this gives (1 - 0.75) / 0.55, about 0.4545.
	/// Because SetUIScale rounds, the result may not match the slider value exactly.
	/// </summary>
	public float GetUIScaleNormalized () {
		float factor = Screen.width / 1920f;
		float diff = maxUIScale - minUIScale;
		return (cameraUICanvasScaler.scaleFactor / factor - minUIScale) / diff;
	}

	/// <summary>
	/// Maps a 0 to 1 value onto 0.75 to 1.3, rounds it and multiplies it by Screen.width / 1920.
	/// Example: 0 at width 3840 gives 0.75 * 2 = 1.5. The result is applied to both canvas scalers,
	/// the world-space UI transform and the splash screen.
	/// </summary>
	public float SetUIScale (float normalizedScaleFactor) {
		this.normalizedScaleFactor = normalizedScaleFactor;

		float diff = maxUIScale - minUIScale;
		float unfactoredScaleFactor = normalizedScaleFactor * diff + minUIScale;
		// Rounds to two decimals, for example 1.3 * 100 = 130, giving 1.3.
		float optimisedScaleFactor = Mathf.RoundToInt (unfactoredScaleFactor * 100f) / 100f;

		float factor = Screen.width / 1920f;
		float scaleFactor = optimisedScaleFactor * factor;

		cameraUICanvasScaler.scaleFactor = scaleFactor;
		overlayUICanvasScaler.scaleFactor = scaleFactor;
		uiWorldSpaceTransform.localScale = new Vector3 (scaleFactor, scaleFactor, scaleFactor);
		LoadingManager.instance.SetSplashScreenUIScale (scaleFactor);
		// Returns the rounded scale before the width factor is applied, not the scale actually set
		// on the canvases.
		return optimisedScaleFactor;
	}
	#endregion

	/// <summary>
	/// Returns whether either HUD object actually changed state. Example: when both are already
	/// active, passing true returns false.
	/// </summary>
	public bool ToggleUIVisibility (bool val) {
		//Never a case in the main menu
		if (isInMainMenu && val)
			return false;
		// The change is measured before SetActive runs, so the result reflects the previous state.
		bool hudToggled = underlayHUD.activeSelf != val || overlayHUD.gameObject.activeSelf != val;
		underlayHUD.gameObject.SetActive (val);
		overlayHUD.gameObject.SetActive (val);
		return hudToggled;
	}

	//Overall UI visibility is ON so it can be toggled back to visible if needed by a bind
	public bool ToggleUIVisibilityWithMainMenu () {
		// Acts only when no dialogue is open. The main menu is closed only when showing the HUD
		// actually changed something.
		if (openUIDialogues.Count == 0) {
			if (ToggleUIVisibility (true)) {
				if (mainMenuScript.IsOpen()) {
					mainMenuScript.Close ();
				}
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}

	public void ToggleRotationIndicator (bool val) {
		gameMenuPanel.ToggleRotationIndicator (val);
	}

	public void ToggleVisualVariationIndicator (bool val) {
		gameMenuPanel.ToggleVisualVariationIndicator (val);
	}

	public void ToggleZonePlacementIndicator (bool val) {
		gameMenuPanel.ToggleZonePlacementIndicator (val);
	}

	public void ToggleDeleteIndicator (bool val) {
		gameMenuPanel.ToggleDeleteIndicator (val);
	}

	public void OnDisplayOrScreenUpdated () {
        onDisplayOrScreenUpdated.Invoke();
    }

	#region Spending labels
	/// <summary>
	/// Parented to the world-space UI with local values kept; the caller configures the returned
	/// label.
	/// </summary>
	public UISpendingLabel InstantiateFadeoutItemWorld () {
		GameObject prefab = Instantiate (fadeoutUIItem, uiWorldSpaceTransform, false);
		UISpendingLabel script = prefab.GetComponent<UISpendingLabel> ();
		return script;
	}

	/// <summary>
	/// Plays the error sound unless withSound is false. The label has no parent and is placed 1.5
	/// units above the given world position.
	/// </summary>
	public void AnimateErrorMessage (string text, Vector3 worldPosition, bool withSound = true) {
		if (withSound) {
			SoundManager.instance.sfxSoundGroup.PlayClip (SFXName.Notify_Error, null, 0.0001f);
		}
		GameObject labelObject = Instantiate (instance.fadeoutUIItem);
		Vector3 worldPos = new Vector3 (worldPosition.x, worldPosition.y + 1.5f, worldPosition.z);
		labelObject.GetComponent<UISpendingLabel> ().SetMessage (text, worldPos, UISpendingLabelMessageType.Error);
	}	

	public void AnimateConfirmMessage (string text, Vector3 worldPosition) {
		GameObject labelObject = Instantiate (instance.fadeoutUIItem);
		Vector3 worldPos = new Vector3 (worldPosition.x, worldPosition.y + 1.5f, worldPosition.z);
		labelObject.GetComponent<UISpendingLabel> ().SetMessage (text, worldPos, UISpendingLabelMessageType.Confirm);
	}

	/// <summary>
	/// Uses the cursor position as the world position and always plays the sound.
	/// </summary>
	public void AnimateErrorMessage (string text) {
		AnimateErrorMessage (text, PlayerManager.instance.cursorScript.GetCursorPos (), true);
	}
#endregion

}
