/*
 * Shows an enabled hint sprite until a named input action is performed in the configured
 * direction, then swaps to the disabled sprite. Awake looks up the action, and OnEnable subscribes
 * and restores the enabled sprite. After the first matching performance the handler unsubscribes
 * itself, so the hint stays disabled until the component is enabled again.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIButtonDisableOnActionPerformed : MonoBehaviour
{
    public Image image;
    public Sprite enabledSprite;
    public Sprite disabledSprite;

    public string actionName;
    /// <summary>
    /// For vector actions, 0 and 1 mean positive and negative x, and 2 and 3 mean positive and
    /// negative y. For float actions, only 0 (positive) and 1 (negative) apply.
    /// </summary>
    public int direction;
    public InputActionValueType actionType;

    private InputAction action;

    public void Awake()
    {
        // Null when no action has this name; OnEnable and OnDisable then subscribe nothing.
        action = PlayerManager.instance.mainInputActions.asset.FindAction(actionName);
    }

    public void OnEnable()
    {
        if(action != null)
        {
            action.performed += OnActionPerformed;
            image.sprite = enabledSprite;
        }
    }

    public void OnDisable()
    {
        if (action != null)
        {
            action.performed -= OnActionPerformed;
        }
    }

    public void OnActionPerformed(InputAction.CallbackContext context)
    {
        bool switchToDisabled = false;
        if (actionType == InputActionValueType.VectorAction)
        {
            // The value comes from the cached action. With direction 2, a value of (0.3, 0.8)
            // disables the hint because y is positive.
            Vector2 value = action.ReadValue<Vector2>();
            if (value.x > 0 && direction == 0)
                switchToDisabled = true;
            else if (value.x < 0 && direction == 1)
                switchToDisabled = true;

            if (value.y > 0 && direction == 2)
                switchToDisabled = true;
            else if (value.y < 0 && direction == 3)
                switchToDisabled = true;

        }
        else if (actionType == InputActionValueType.FloatAction)
        {
            float value = action.ReadValue<float>();
            if (value > 0 && direction == 0)
                switchToDisabled = true;
            else if (value < 0 && direction == 1)
                switchToDisabled = true;
        }
        else if (actionType == InputActionValueType.SingleAction)
        {
            // Any performance of a single action disables the hint, whatever the direction.
            switchToDisabled = true;
        }

        if (switchToDisabled)
        {
            image.sprite = disabledSprite;
            if (action != null)
            {
                action.performed -= OnActionPerformed;
            }
        }
    }
}
