/*
 * Shows the opening message addressed to the ruling player and waits for the player to confirm it,
 * either with the button or with the UI Confirm input action. Init must run first: it stores the
 * PlayerManager, subscribes to the input action and fills in the name, while Start picks the intro
 * texts by game mode. Confirming resets the desk screen's size and position, permits closing and
 * asks UIManager to close the dialogue. It then notifies PlayerManager and, in the tutorial,
 * triggers the first goal group. Close refuses until then, and after confirmation it calls
 * ToggleUIClock(1), re-enables the global map and raises introScreenClosed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIIntroScreen : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;
    public TMP_Text playerNameText;
    public TMP_Text introText;
    public TMP_Text introText2;
    public Button confirmName;
    private PlayerManager playerManager;
    private MainInputActions inputActions;
    public UnityEvent introScreenClosed;
    /// <summary>
    /// Stays false until OnConfirmNameClick, so Close refuses every earlier close request.
    /// </summary>
    private bool allowClosing = false;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {
        return;
    }

    private void Awake()
    {
        // Replaces any serialized event with an empty one, so only listeners added at runtime
        // after Awake are invoked.
        introScreenClosed = new UnityEvent();
    }

    private void Start()
    {
        confirmName.onClick.AddListener(OnConfirmNameClick);

        // Both modes use the same first text and differ only in the second; any other mode leaves
        // both texts as they are in the scene.
        switch (GameManager.instance.gameMode)
        {
            case GameMode.Tutorial:
                introText.text = LocalizationManager.GetUIText("Chapter_intro_tutorial");
                introText2.text = LocalizationManager.GetUIText("Chapter_intro_tutorial2");
                break;
            case GameMode.Standard:
                introText.text = LocalizationManager.GetUIText("Chapter_intro_tutorial");
                introText2.text = LocalizationManager.GetUIText("Chapter_intro_standard2");
                break;
            default:
                break;
        }

    }

    public void OnUIConfirmActionPerformed(InputAction.CallbackContext context)
    {
        OnConfirmNameClick();
    }

    public void OnConfirmNameClick()
    {
        // Size and centring are reset before the close request, so the closing animation scales
        // down from this size.
        UIDeskScreenScript.SetTargetSize(new Vector2(1000f, 700f));
        UIDeskScreenScript.viewportRectTransform.localPosition = new Vector3(0, 0, 0);
        // Must be set before CloseUIDialogue, because Close returns false while it is false.
        allowClosing = true;
        UIManager.instance.CloseUIDialogue(this);
        playerManager.ConfirmIntroMessage();

        if(GameManager.instance.gameMode == GameMode.Tutorial)
        {
            GameManager.instance.TriggerFirstGoalGroup();
        }
    }

    

    /// <summary>
    /// Must be called before Open; Open, Close and the confirm handler all use the stored
    /// playerManager and inputActions.
    /// </summary>
    public void Init(PlayerManager playerManager)
    {
        this.playerManager = playerManager;
        inputActions = playerManager.GetMainInputActions();
        inputActions.UI.Confirm.performed += OnUIConfirmActionPerformed;
        playerNameText.text = playerManager.GetRulingPlayerFullName() + ",";
    }

    public void Open()
    {
        playerManager.ToggleGlobalMap(false);
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Returns false with no side effects until the player confirms; only after that does it
    /// unsubscribe the Confirm action and restore the global map.
    /// </summary>
    public bool Close(bool forceClose)
    {
        if (!allowClosing)
        {
            return false;
        }

        UIManager.instance.ToggleUIClock(1);
        inputActions.UI.Confirm.performed -= OnUIConfirmActionPerformed;
        introScreenClosed.Invoke();
        playerManager.ToggleGlobalMap(true);
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.IntroScreen;
    }

    /// <summary>
    /// Unsubscribes again in case the object is destroyed without a confirmed close; removing a
    /// handler that is not attached has no effect.
    /// </summary>
    public void OnDestroy()
    {
        inputActions.UI.Confirm.performed -= OnUIConfirmActionPerformed;
    }

}
