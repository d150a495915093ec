/*
 * Drives the bottom game menu: it slides the panel between hidden and visible and keeps one menu
 * toggle open at a time. It also runs the erase tool's mode and filter toggles and shows or hides
 * the placement indicators. SetState only records a target state. Update then picks a slide
 * direction, moves the panel a little each frame, and commits currentState only when an end
 * position is reached. Hiding the menu disables the toggles. Update turns them back on once the
 * panel is visible again. Erase filters are written straight into PlayerManager's removal mask.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameMenuPanel : MonoBehaviour
{
    /// <summary>
    /// Slide speed in anchored-position units per second. Hiding runs from y = 0 down to minY =
    /// -150, so it takes about 150 / 260 ≈ 0.58 s.
    /// </summary>
    const float transitionSpeed = 260f;

    public RectTransform rectTransform;
    public List<GameMenuPanelToggle> toggleList;
    public List<BuildMenuScrollview> scrollviewsList;
    public GameObject rotationIndicator;
    public GameObject zonePlacementIndicator;
    public GameObject deleteIndicator;
    public GameObject changeVisualIndicator;

    public GameObject eraseToolsWrapper;

    /// <summary>
    /// currentState changes only when a slide finishes. targetState changes at once in SetState.
    /// Update animates whenever the two differ.
    /// </summary>
    private GameMenuState currentState = GameMenuState.visible;
    private GameMenuState targetState = GameMenuState.visible;

    private Toggle activeToggle;
    private BuildMenuAnimation currentAnimation;
    private bool animating;

    /// <summary>
    /// Anchored y of the fully hidden panel. maxY is never assigned in this class, so the visible
    /// position is its default y = 0.
    /// </summary>
    private float minY = -150f;
    private float maxY;

    /// <summary>
    /// Set when SetState hides the menu and disables the toggles. Update uses it to re-enable the
    /// toggles exactly once after the panel is visible again.
    /// </summary>
    private bool disabledInteractivity;

    public RectTransform actionButtonsParent;
    public RectTransform contentMenus;
    public RectTransform overlayToggles;
    public CanvasScaler canvasScaler;


    [Header("Erase Tool Filters")]

    public GameObject eraseToolModeWrapper;
    public Toggle eraseModeStructures;
    public Toggle eraseModeBlueprints;
    public Toggle eraseModeCommands;

    public Toggle eraseFilterWalls;
    public Toggle eraseFilterFloors;
    public Toggle eraseFilterRoofs;
    public Toggle eraseFilterStructures;
    public Toggle eraseFilterDecorations;
    public Toggle eraseFilterClay;
    public Toggle eraseFilterRocks;
    public Toggle eraseFilterTrees;
    public Toggle eraseFilterHerbs;
    public Button eraseFilterNoLayer;
    public Button eraseFilterAllLayers;

    private bool eraseToolIsOn;

    /// <summary>
    /// Sets up the scrollviews before the toggles are initialised. It then wires the two bulk
    /// filter buttons and calls OnAllClick, so the erase tool starts with every filter on and a
    /// full mask.
    /// </summary>
    public void Init()
    {
        //setup all the scrollview
        for (int i = 0; i < scrollviewsList.Count; i++)
        {
            scrollviewsList[i].Setup();
        }

        //init all the togles
        foreach (GameMenuPanelToggle toggle in toggleList)
        {
            toggle.Init();
        }

        eraseFilterNoLayer.onClick.AddListener(OnEraseClick);
        eraseFilterAllLayers.onClick.AddListener(OnAllClick);
        OnAllClick();

    }
    public void Start()
    {
        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
    }

    /// <summary>
    /// Only toggles that also carry a BuildMenuToggle component are locked and switched off. Other
    /// menu toggles keep working after game over. The erase-mode panel is closed as well.
    /// </summary>
    private void OnGameOver()
    {
        foreach (GameMenuPanelToggle toggle in toggleList)
        {
            Component tg = toggle;
            var t = tg.GetComponent<Toggle>();
            if (tg.GetComponent<BuildMenuToggle>() != null && t != null)
            {
                t.interactable = false;
                t.isOn = false;
            }
        }
        eraseToolIsOn = false;
        eraseToolModeWrapper.gameObject.SetActive(false);
    }

    /// <summary>
    /// SetIsOnWithoutNotify clears each filter toggle without firing its listeners. The mask is
    /// then set in one step to RemovalLayer.Undefined.
    /// </summary>
    public void OnEraseClick()
    {
        eraseFilterWalls.SetIsOnWithoutNotify(false);
        eraseFilterFloors.SetIsOnWithoutNotify(false);
        eraseFilterRoofs.SetIsOnWithoutNotify(false);
        eraseFilterStructures.SetIsOnWithoutNotify(false);
        eraseFilterDecorations.SetIsOnWithoutNotify(false);
        eraseFilterTrees.SetIsOnWithoutNotify(false);
        eraseFilterRocks.SetIsOnWithoutNotify(false);
        eraseFilterClay.SetIsOnWithoutNotify(false);
        eraseFilterHerbs.SetIsOnWithoutNotify(false);
        PlayerManager.instance.removalToolMask = RemovalLayer.Undefined;
    }
    /// <summary>
    /// Turns every filter on without notifications. Casting -1 sets every bit of the mask, so all
    /// layers are selected, including any without a toggle here.
    /// </summary>
    public void OnAllClick()
    {
        eraseFilterWalls.SetIsOnWithoutNotify(true);
        eraseFilterFloors.SetIsOnWithoutNotify(true);
        eraseFilterRoofs.SetIsOnWithoutNotify(true);
        eraseFilterStructures.SetIsOnWithoutNotify(true);
        eraseFilterDecorations.SetIsOnWithoutNotify(true);
        eraseFilterTrees.SetIsOnWithoutNotify(true);
        eraseFilterRocks.SetIsOnWithoutNotify(true);
        eraseFilterClay.SetIsOnWithoutNotify(true);
        eraseFilterHerbs.SetIsOnWithoutNotify(true);
        PlayerManager.instance.removalToolMask = (RemovalLayer)(-1);
    }

    /// <summary>
    /// Opens the erase-mode panel and stores the mode in PlayerManager. It ticks only the mode
    /// toggle that matches defaultMode, without notifying. A mode other than these three leaves all
    /// of them off.
    /// </summary>
    public void TriggerEraseMode(RemovalToolMode defaultMode)
    {
        eraseToolIsOn = true;
        eraseToolModeWrapper.gameObject.SetActive(true);
        PlayerManager.instance.removalToolMode = defaultMode;
        eraseModeStructures.SetIsOnWithoutNotify(defaultMode == RemovalToolMode.Constructions);
        eraseModeBlueprints.SetIsOnWithoutNotify(defaultMode == RemovalToolMode.Blueprints);
        eraseModeCommands.SetIsOnWithoutNotify(defaultMode == RemovalToolMode.Commands);
    }

    private void Update()
    {
        //buttnos are moved lower so they dont collide with the content menu
        actionButtonsParent.anchoredPosition = new Vector2(actionButtonsParent.anchoredPosition.x, contentMenus.anchoredPosition.y + (Screen.width < canvasScaler.scaleFactor *(contentMenus.anchoredPosition.x + contentMenus.sizeDelta.x + actionButtonsParent.sizeDelta.x + overlayToggles.sizeDelta.x - overlayToggles.anchoredPosition.x + 50f) ? 50f : 0));

        if (animating)
        {
            // The step depends on frame time, so the slide speed does not depend on frame rate. At
            // 60 fps a step is about 4.3 units.
            float currentMovementAmount = Time.deltaTime * transitionSpeed;

            switch (currentAnimation)
            {
                case BuildMenuAnimation.HiddenToVisible:
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y + currentMovementAmount);
                    // Overshoot is clamped to the end position. Only here does currentState become
                    // visible and the animation stop.
                    if (rectTransform.anchoredPosition.y >= maxY)
                    {
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, maxY);
                        animating = false;
                        currentState = GameMenuState.visible;

                    }
                    break;
                case BuildMenuAnimation.VisibleToHidden:
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - currentMovementAmount);
                    if (rectTransform.anchoredPosition.y <= minY)
                    {
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, minY);
                        animating = false;
                        currentState = GameMenuState.hidden;

                    }
                    break;
            }
        }
        else
        {
            // The direction is chosen one frame and movement starts the next, because animating
            // only takes effect on the following Update.
            if (currentState != targetState)
            {
                switch (currentState)
                {
                    case GameMenuState.hidden:
                        currentAnimation = BuildMenuAnimation.HiddenToVisible;
                        break;
                    case GameMenuState.visible:
                        currentAnimation = BuildMenuAnimation.VisibleToHidden;
                        break;
                    default:
                        break;
                }

                animating = true;
            }
            else
            {
                // Toggles are re-enabled only after the show slide has finished, so they can't be
                // used while the panel is still moving.
                if (currentState == GameMenuState.visible && disabledInteractivity)
                {
                    foreach (GameMenuPanelToggle toggle in toggleList)
                    {
                        toggle.EnableInteractivity();
                    }
                    disabledInteractivity = false;
                }
            }
        }
    }

    /// <summary>
    /// Keeps at most one toggle on. The old toggle is switched off before the new one is stored. If
    /// that switch-off calls ToggleDeactivated, the new toggle is still recorded afterwards.
    /// </summary>
    public void ToggleActivated(Toggle newActiveToggle)
    {
        if (activeToggle != null)
        {
            activeToggle.isOn = false;
        }

        activeToggle = newActiveToggle;
    }

    /// <summary>
    /// Clears the stored toggle whichever toggle is passed in.
    /// </summary>
    public void ToggleDeactivated(Toggle deactivatedToggle)
    {
        if (activeToggle != null)
        {
            activeToggle = null;
        }
    }

    public void CloseEraseFilters()
    {
        if (eraseToolIsOn)
        {
            eraseToolIsOn = false;
            eraseToolModeWrapper.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switching the toggle off fires its value-changed listeners. The return value tells the
    /// caller whether any toggle was open.
    /// </summary>
    public bool CloseActiveToggle()
    {
        if (activeToggle != null)
        {
            activeToggle.isOn = false;
            return true;
        }
        return false;
    }

    public void ToggleRotationIndicator(bool val)
    {
        if (rotationIndicator != null)
        {
            rotationIndicator.SetActive(val);
        }
    }

    public void ToggleVisualVariationIndicator(bool val)
    {
        if (changeVisualIndicator != null)
        {
            changeVisualIndicator.SetActive(val);
        }
    }

    public void ToggleZonePlacementIndicator(bool val)
    {
        if (zonePlacementIndicator != null)
        {
            zonePlacementIndicator.SetActive(val);
        }
    }
    public void ToggleDeleteIndicator(bool val)
    {
        if (deleteIndicator != null)
        {
            deleteIndicator.SetActive(val);
        }
    }

    /// <summary>
    /// Repeated calls with the same state do nothing. Hiding clears the build selection, disables
    /// every toggle and closes the open one. Showing clears the zone selection.
    /// </summary>
    public void SetState(GameMenuState toState)
    {
        if (targetState != toState)
        {
            targetState = toState;
            if (targetState == GameMenuState.hidden)
            {
                //remove build selection
                PlayerManager.instance.SetBuildSelection(null);

                //We first disable the interactivity of all toggles. This resets the current toggles that are active
                //and we keep track of them
                foreach (GameMenuPanelToggle toggle in toggleList)
                {
                    toggle.DisableInteractivity();
                    // The flag is set inside the loop, so with an empty toggleList it stays false
                    // and Update re-enables nothing.
                    disabledInteractivity = true;
                }
                CloseActiveToggle();
            }

            if (targetState == GameMenuState.visible)
            {
                //close zone selection if we open the state
                PlayerManager.instance.SetZoneSelection(null, false);
            }

            // A slide in progress is reversed in place. Movement is relative to the current
            // position, so the panel turns back from wherever it is. currentState is committed
            // when it reaches the other end.
            if (animating)
            {
                switch (currentAnimation)
                {
                    case BuildMenuAnimation.HiddenToVisible:
                        if (targetState == GameMenuState.hidden)
                        {
                            currentAnimation = BuildMenuAnimation.VisibleToHidden;
                        }
                        break;
                    case BuildMenuAnimation.VisibleToHidden:
                        if (targetState == GameMenuState.visible)
                        {
                            currentAnimation = BuildMenuAnimation.HiddenToVisible;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
