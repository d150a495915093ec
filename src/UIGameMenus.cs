/*
 * Small UI behaviours that connect menu buttons and toggles to the game managers and dialogs. Most
 * subscribe to their control in Awake or Start. Dialog openers create the dialog through
 * UIManager.InstantiateUIDialogue, call Init before Open, and listen for its close event. A
 * toggle-based opener acts only when switched on. The close handler switches the toggle back off,
 * and the resulting false value is ignored. Other pieces here show and hide overlays, cycle roof
 * visibility, show loading progress and keep a live resource list in sync with the player's
 * inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Scripts.UI;

public class GameMenuPanelCategoryToggle : MonoBehaviour
{
    public GameObject scrollview;
    public Toggle toggle;

    private void Awake()
    {
        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// The toggle's value directly shows or hides its category scrollview.
    /// </summary>
    private void OnValueChanged(bool value)
    {
        scrollview.SetActive(value);
    }

}

/// <summary>
/// Remembers the chapter and page the tutorial was closed on, so the next opening resumes there.
/// </summary>
public class HelpMenuToggle : MonoBehaviour
{
    TutorialChapters chapter = TutorialChapters.Controls;
    int page;
    public Toggle toggle;

    private void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void InjectDependencies()
    {

    }

    /// <summary>
    /// withIntro resets only the chapter to Controls; the stored page is kept. Setting isOn
    /// notifies listeners only when the value changes, so a toggle that is already on does not
    /// reopen the screen.
    /// </summary>
    public void OpenTutorial(bool withIntro)
    {
        if (withIntro)
        {
            chapter = TutorialChapters.Controls;
        }

        toggle.isOn = true;
    }
    public void OpenTutorialAtPage(TutorialChapters chapter, int page)
    {
        this.chapter = chapter;
        this.page = page;
        toggle.isOn = true;
    }

    /// <summary>
    /// Pauses the game and locks camera movement before the tutorial opens. OnTutorialClosed undoes
    /// both.
    /// </summary>
    public void OnClickAction(bool val)
    {
        if (val)
        {
            GameManager.instance.PauseGameFromUI(val);
            CameraManager.instance.ToggleMovement(false);
            UITutorialScreen tutorialScreen = UIManager.instance.InstantiateUIDialogue(UIDialogueName.TutorialScreen, false) as UITutorialScreen;
            tutorialScreen.Init(chapter, page);
            tutorialScreen.Open();
            tutorialScreen.tutorialClosed.AddListener(OnTutorialClosed);
        }
    }

    /// <summary>
    /// Stores the position reported by the closing screen. It then switches the toggle off, which
    /// calls OnClickAction(false); that call does nothing.
    /// </summary>
    public void OnTutorialClosed(TutorialChapters chapter, int page)
    {
        GameManager.instance.PauseGameFromUI(false);
        CameraManager.instance.ToggleMovement(true);
        this.chapter = chapter;
        this.page = page;
        toggle.isOn = false; 
    }
}

public class HideUIButton : MonoBehaviour
{
    public Button hideUIButton;

    void Awake()
    {
        hideUIButton.onClick.AddListener(OnHideUIButtonClick);
    }

    public void OnHideUIButtonClick()
    {
        UIManager.instance.ToggleUIVisibility(false);
    }
}

public class KingsTaxesToggle : MonoBehaviour
{
    public Toggle toggle;

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void OnClickAction(bool val)
    {
        if (val)
        {
            OpenReportScreen(false, false);
        }
    }

    IUIDialogue lastScreen;
    /// <summary>
    /// Remembers the screen so that TriggerReport can close it before opening a report.
    /// </summary>
    void OpenReportScreen(bool triggerReport, bool firstReport)
    {

        UIKingsReportScreen screen = UIManager.instance.InstantiateUIDialogue(UIDialogueName.KingsReport, false) as UIKingsReportScreen;
        screen.Init(triggerReport, firstReport);
        screen.Open();
        lastScreen = screen;
        screen.reportClosed.AddListener(OnKingsReportClosed);
    }


    public void OnKingsReportClosed()
    {
        toggle.isOn = false;
    }

    /// <summary>
    /// Closes any remembered report screen first. The toggle is then ticked without notification,
    /// so OnClickAction does not open a second, non-triggered screen on top of the triggered one.
    /// </summary>
    public void TriggerReport(bool firstReport)
    {
        if(lastScreen != null)
        {
            UIManager.instance.CloseUIDialogue(lastScreen, false);
            lastScreen = null;
        }
        toggle.SetIsOnWithoutNotify(true);
        OpenReportScreen(true, firstReport);
    }
}

public class LoadingProgressBar : MonoBehaviour
{
    public TMP_Text loadingText;
    public TMP_Text progressLabel;
    public RectTransform loadingBar;
    public Image loadingBarImage;

    /// <summary>
    /// val is used as a fraction. Only an exact 1 switches the prompt text. The percent label is
    /// truncated, so 0.999 shows 99%. Example: 0.5 gives "50%", a 95-unit bar and hue 0.15. The hue
    /// rises from red at 0 to green at 0.3.
    /// </summary>
    public void SetProggress(float val)
    {
        if(val == 1f)
        {
            loadingText.text = LocalizationManager.GetUIText("MainMenu_loadingPrompt1");
        }else
        {
            loadingText.text = LocalizationManager.GetUIText("MainMenu_loadingPrompt0");
        }
        progressLabel.text = ((int)(val*100)).ToString() + "%";
        loadingBar.sizeDelta = new Vector2(190f * val, loadingBar.sizeDelta.y);
        loadingBarImage.color = Color.HSVToRGB(0.3f * val, 1f, 0.7f);
    }
}

public class MainMenuToggle : MonoBehaviour
{
    public Button menuButton;
    public UIMainMenu mainMenuScript;
    public int speedBeforeMenu;
    private MainInputActions inputActions;
    /// <summary>
    /// Must be called before the button is used, because OnClick and OnMenuClosed both use the
    /// stored input actions.
    /// </summary>
    public void LoadInputActions(MainInputActions mainInputActions)
    {
        this.inputActions = mainInputActions;
    }
    void Start()
    {
        menuButton.onClick.AddListener(OnClick);
        mainMenuScript.onMenuClosed.AddListener(OnMenuClosed);
    }

    /// <summary>
    /// Does nothing while the main menu is already open. It saves the game speed level before the
    /// clock is set to 0, so OnMenuClosed can restore it.
    /// </summary>
    public void OnClick()
    {
        if(mainMenuScript.gameObject.activeInHierarchy == false)
        {

            inputActions.Global.Disable();
            mainMenuScript.Open(false);
            CameraManager.instance.ToggleMovement(false);
            CameraManager.instance.TogglePostProcessing(true);
            speedBeforeMenu = GameManager.instance.GetGameSpeedLvl();
            UIManager.instance.ToggleUIClock(0);
            UIManager.instance.ToggleUIVisibility(false);
        }
    }

    /// <summary>
    /// Reverses each step of OnClick, restoring the saved speed level rather than a fixed one.
    /// </summary>
    void OnMenuClosed()
    {
        inputActions.Global.Enable();
        CameraManager.instance.ToggleMovement(true);
        CameraManager.instance.TogglePostProcessing(false);
        UIManager.instance.ToggleUIClock(speedBeforeMenu);
        UIManager.instance.ToggleUIVisibility(true);
    }
}

public class MarketPriceListButton : MonoBehaviour
{
    [SerializeField]
    private Button marketPriceListButton;

    private void Awake()
    {
        marketPriceListButton.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        UIMarketPriceList uiMarketPriceList = UIManager.instance.InstantiateUIDialogue(UIDialogueName.MarketPriceList, false) as UIMarketPriceList;
        uiMarketPriceList.Init();
        uiMarketPriceList.Open();
    }
}

public class NPCListButton : MonoBehaviour
{
    [SerializeField]
    private Button npcListButton;

    private void Awake()
    {
        npcListButton.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Opens the population book with no preselected entries, the Undefined filter and the
    /// Personality sub-view.
    /// </summary>
    private void OnClick()
    {
        UIPopulationBook uiFamilyDetails = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
        uiFamilyDetails.Init(null, null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality, null);
        uiFamilyDetails.Open();
    }
}

public class RequestFamilyToggle : MonoBehaviour
{
    public Toggle toggle;

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    /// <summary>
    /// Opens the dialog only when switched on. The close handler switches the toggle back off.
    /// </summary>
    public void OnClickAction(bool val)
    {
        if (val)
        {
            UIRequestFamilyWithFavor screen = UIManager.instance.InstantiateUIDialogue(UIDialogueName.RequestFamilyWithFavor, false) as UIRequestFamilyWithFavor;
            screen.Init();
            screen.Open();
            lastScreen = screen;
            screen.uiClosed.AddListener(OnKingsReportClosed);
        }
    }

    IUIDialogue lastScreen;
    public void OnKingsReportClosed()
    {
        toggle.isOn = false;
    }

}

public class RoofVisibleToggleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Button zoneVisibleButton;
    public Sprite highlightSprite;
    public Sprite noneSprite;
    public Sprite onlyWallsSprite;
    public Sprite allSprite;
    public Sprite disabledSprite;

    private bool pointerOn;

    /// <summary>
    /// The state actually shown. It can differ from BuildManager's stored state after
    /// SetRoofVisibilityStateTemporary; ResetRoofVisibility brings the two back in line.
    /// </summary>
    private RoofVisibilityState internalState;

    void Start()
    {
        zoneVisibleButton.onClick.AddListener(ToggleRoofVisibility);
    }

    /// <summary>
    /// Cycles the stored state None → WallsOnly → All → None. Any other value leaves it unchanged.
    /// </summary>
    public void ToggleRoofVisibility()
    {
        switch (BuildManager.instance.roofVisibilityState)
        {
            case RoofVisibilityState.None:
                SetRoofVisibilityState(RoofVisibilityState.WallsOnly);
                break;
            case RoofVisibilityState.WallsOnly:
                SetRoofVisibilityState(RoofVisibilityState.All);
                break;
            case RoofVisibilityState.All:
                SetRoofVisibilityState(RoofVisibilityState.None);
                break;
            default:
                break;
        }
    }

    public void ResetRoofVisibility()
    {
        internalState = BuildManager.instance.roofVisibilityState;
        SetVisualState();
    }

    public void SetRoofVisibilityState(RoofVisibilityState roofVisibilityState)
    {
        BuildManager.instance.roofVisibilityState = roofVisibilityState;
        internalState = roofVisibilityState;
        SetVisualState();
    }

    /// <summary>
    /// Changes only what is displayed. BuildManager's stored state is untouched.
    /// </summary>
    public void SetRoofVisibilityStateTemporary(RoofVisibilityState roofVisibilityState)
    {
        internalState = roofVisibilityState;
        SetVisualState();
    }

    /// <summary>
    /// The roof and wall tilemaps are never shown together. WallsOnly shows only the wall layer.
    /// Weather is drawn over roofs only in All.
    /// </summary>
    private void SetVisualState()
    {
        switch (internalState)
        {
            case RoofVisibilityState.None:
                BuildManager.instance.roofsTilemap.gameObject.SetActive(false);
                BuildManager.instance.roofsWallsTilemap.gameObject.SetActive(false);
                WeatherManager.instance.SetDisplayWeatherEffectOverRoof(false);
                break;
            case RoofVisibilityState.WallsOnly:
                BuildManager.instance.roofsTilemap.gameObject.SetActive(false);
                BuildManager.instance.roofsWallsTilemap.gameObject.SetActive(true);
                WeatherManager.instance.SetDisplayWeatherEffectOverRoof(false);
                break;
            case RoofVisibilityState.All:
                BuildManager.instance.roofsTilemap.gameObject.SetActive(true);
                BuildManager.instance.roofsWallsTilemap.gameObject.SetActive(false);
                WeatherManager.instance.SetDisplayWeatherEffectOverRoof(true);
                break;
            default:
                break;
        }
        UpdateButtonSprite();
    }

    /// <summary>
    /// A disabled button always shows the disabled sprite. The highlight sprite is used only while
    /// hovered in the None state; hovering in other states keeps their own sprite.
    /// </summary>
    void UpdateButtonSprite()
    {
        if (!zoneVisibleButton.interactable)
        {
            zoneVisibleButton.image.sprite = disabledSprite;
        }
        else
        {
            if (pointerOn && internalState == RoofVisibilityState.None)
            {
                zoneVisibleButton.image.sprite = highlightSprite;
                return;
            }

            switch (internalState)
            {
                case RoofVisibilityState.None:
                    zoneVisibleButton.image.sprite = noneSprite;
                    break;
                case RoofVisibilityState.WallsOnly:
                    zoneVisibleButton.image.sprite = onlyWallsSprite;
                    break;
                case RoofVisibilityState.All:
                    zoneVisibleButton.image.sprite = allSprite;
                    break;
                default:
                    break;
            }
        }

    }

    public void OnPointerEnter(PointerEventData data)
    {
        pointerOn = true;
        UpdateButtonSprite();
    }

    public void OnPointerExit(PointerEventData data)
    {
        pointerOn = false;
        UpdateButtonSprite();
    }

    /// <summary>
    /// Re-evaluated every frame so that changes to the button's interactable flag appear without a
    /// visibility change.
    /// </summary>
    public void Update()
    {
        UpdateButtonSprite();
    }
}

public class ShowBlueprintsToggle : MonoBehaviour
{
    public Toggle toggle;

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void OnClickAction(bool val)
    {
        // Shows or hides blueprints to match the toggle's value.
        BlueprintManager.instance.ToggleBlueprintVisbility(val);
    }
}

public class SoilQualityToggle : MonoBehaviour
{
    public Toggle toggle;

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void OnClickAction(bool val)
    {
        // Forwards the toggle's value to PlayerManager to turn the soil quality overlay on or off.
        PlayerManager.instance.OnToggleSoilQualitySet(val);
    }

}

public class TemperatureToggle : MonoBehaviour
{
    public Toggle toggle;

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void OnClickAction(bool val)
    {
        // Forwards the toggle's value to PlayerManager to turn the temperature overlay on or off.
        PlayerManager.instance.OnToggleTemperatureSet(val);
    }

}

public class ToolButton : MonoBehaviour
{
    public ToolAsset toolAsset;
    public Button button;
    public RemovalToolMode defaultMode;
    public GameMenuPanel gameMenuPanel;

    /// <summary>
    /// The tooltip is set only when a tool asset is assigned, and this needs a UIOnHoverTooltip on
    /// the same object.
    /// </summary>
    void Awake()
    {
        if (toolAsset != null)
        {
            GetComponent<UIOnHoverTooltip>().SetToolName(toolAsset);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        button.onClick.AddListener(OnClick);
    }


    public void OnClick()
    {
        //close zone selection
        PlayerManager.instance.SetZoneSelection(null, false);
        //setup selection
        PlayerManager.instance.SetBuildSelection(toolAsset);
        // The removal tool also opens the erase-mode panel with this button's default mode.
        if (toolAsset.toolName == ToolName.RemovalTool)
        {
            //trigger erase mode
            gameMenuPanel.TriggerEraseMode(defaultMode);
        }
    }
}

public class UIHideForSteamOnStart : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }
}
public class UIMenuConfirmation : MonoBehaviour
{
    public Button okButton;
    public Button cancelButton;

    public TMP_Text headerLabel;
    public TMP_Text messageLabel;
}

public class UIOpenSteamStorePageButton : MonoBehaviour
{
    public Button button;

    public string URL;
    public uint appID;

    private void Start()
    {
        button.onClick.AddListener(OnButtonClick);
    }

    public void OnButtonClick()
    {
        // Opens the configured URL through Application.OpenURL.
        Application.OpenURL(URL);
    }

    private void Update()
    {
    }
}

public class UIOpenToWebpage : MonoBehaviour
{
    public Button button;

    public string url;

    public bool useSteamOverlay = true;

    void Start()
    {
        button.onClick.AddListener(OnClickAction);
    }

    private void OnClickAction()
    {
        // Opens url through Application.OpenURL.
        Application.OpenURL(url);
    }
}

/// <summary>
/// Builds the resource list once in Start and refreshes its amounts every frame from the player
/// inventory.
/// </summary>
public class UIPlayerResources : MonoBehaviour
{
    [SerializeField]
    private GameObject resourceItem;
    [SerializeField]
    private GameObject resourceTypeItem;
    [SerializeField]
    private RectTransform resourcesContent;

    private Dictionary<ResourceType, ResourceTypeListItem> resourceTypeItems;
    private Dictionary<ResourceType, List<ResourceListItem>> resourceItems;
    /// <summary>
    /// Maps each resource name to its row for direct updates. The coin rows must be present here,
    /// because Update indexes them directly.
    /// </summary>
    private Dictionary<ResourceName, ResourceListItem> resourceItemsDict;

    // Start is called before the first frame update
    void Start()
    {
        resourceItems = new Dictionary<ResourceType, List<ResourceListItem>>();
        resourceTypeItems = new Dictionary<ResourceType, ResourceTypeListItem>();
        resourceItemsDict = new Dictionary<ResourceName, ResourceListItem>();
        // Adds one header per ResourceType in enum order, each followed by its rows. Rows are
        // created right after their header, so each one sits below it in the content. Money rows
        // come from the currency names. A name listed under two types would make Dictionary.Add
        // throw.
        foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
        {
            ResourceTypeListItem rListItem = Instantiate(resourceTypeItem, resourcesContent).GetComponent<ResourceTypeListItem>();
            rListItem.SetResourceType(resourceType);
            resourceTypeItems.Add(resourceType, rListItem);
            resourceItems.Add(resourceType, new List<ResourceListItem>());
            List<ResourceName> resourceList = null;
            if (resourceType == ResourceType.Money)
            {
                resourceList = EconomyManager.instance.GetCurrencyResourceNames();
            }
            else
            {
                resourceList = EconomyManager.instance.GetResourceNamesOfResourceType(resourceType, true);
            }

            foreach (ResourceName resourceName in resourceList)
            {
                ResourceListItem haulableListItem = Instantiate(resourceItem, resourcesContent).GetComponent<ResourceListItem>();
                haulableListItem.SetResourceType(resourceName, 0, false, false);
                resourceItems[resourceType].Add(haulableListItem);
                resourceItemsDict.Add(resourceName, haulableListItem);
            }
        }
    }

    public void Update()
    {
        IInventoryView inventoryView = PlayerManager.instance.playerInventory.GetInventory();
        // The single money total is split into copper, silver and gold. The loop below skips those
        // three keys so the split amounts are not overwritten with raw inventory values.
        MoneyDistribution moneyDistribution = Utils.GetMoneyDistribution(inventoryView.GetResourceAmount(ResourceName.Money));
        resourceItemsDict[ResourceName.CopperCoins].SetResourceAmount(moneyDistribution.copper);
        resourceItemsDict[ResourceName.SilverCoins].SetResourceAmount(moneyDistribution.silver);
        resourceItemsDict[ResourceName.GoldCoins].SetResourceAmount(moneyDistribution.gold);

        foreach (var item in resourceItemsDict)
        {
            if (item.Key == ResourceName.CopperCoins || item.Key == ResourceName.SilverCoins || item.Key == ResourceName.GoldCoins)
                continue;
            item.Value.SetResourceAmount(inventoryView.GetResourceAmount(item.Key));
        }

        //hide categories with no ammount
        foreach (var kvp in resourceItems)
        {

            // A header is shown only if at least one of its rows has a positive amount. A type
            // with no rows is always hidden.
            bool hasAmount = false;
            foreach (var item in kvp.Value)
            {
                if(item.GetResourceAmount() > 0)
                {
                    hasAmount = true;
                    break;
                }
            }

            resourceTypeItems[kvp.Key].gameObject.SetActive(hasAmount);
        }
    }

    /// <summary>
    /// Shows or hides only the rows of one category. Its header is left to Update.
    /// </summary>
    public void ToggleCategory(ResourceType category, bool val)
    {
        for (int i = 0; i < resourceItems[category].Count; i++)
        {
            resourceItems[category][i].ToggleVisibility(val);
        }
    }
}
