/*
 * Shows the key or mouse bindings of an input action in a tutorial panel. SetInput sorts the
 * action into one of three groups: a Vector2 composite shown as four direction labels, an axis or
 * button-with-modifier shown as two keys joined by a separator, or a single key. It activates only
 * that group, and mouse bindings get a sprite instead of a key button. Awake loads the action
 * named in initWithAction from the player's input actions. When isDisabledOnInteraction is set,
 * OnEnable hooks OnActionPerformed, which swaps in the disabled sprites for the parts the player
 * has used. TryLoadActionName builds its own MainInputActions and reads the label from the en_US
 * localization file.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.InputSystem;

public class UITutorialControlsDisplay : MonoBehaviour
{
    [SerializeField] public TMP_Text actionNameLabel;
    /// <summary>
    /// Left empty, no action is loaded in Awake, and the display stays blank until SetInput is
    /// called.
    /// </summary>
    [SerializeField] public string initWithAction = "";

    [Header("Mouse Sprites")]
    public Sprite LMBSprite;
    public Sprite RMBSprite;
    public Sprite MMBSprite;
    public Sprite MouseVectorSprite;
    public Sprite scrollUpSprite;
    public Sprite scrollDownSprite;
    public Sprite scrollWheel;

    [Header("Type Switch Objects")]
    public GameObject vectorKeys;
    public GameObject singleKey;
    public GameObject modifierOrAxisKeys;
    
    [Header("Single Key")]
    public GameObject singleKeyButton;
    public Image singleMouseImage;
    public TMP_Text singleKeyLabel;

    [Header("Vector Keys")]
    public TMP_Text upKeyLabel;
    public TMP_Text downKeyLabel;
    public TMP_Text leftKeyLabel;
    public TMP_Text rightKeyLabel;

    [Header("Modifier or Axis Keys")] 
    public GameObject mainKeyButton;
    public GameObject altKeyButton;
    public Image mainMouseImage;
    public Image altMouseImage;
    public TMP_Text mainKeyLabel;
    public TMP_Text altKeyLabel;
    public TMP_Text separatorSign;    

    [Header("Interactable")]
    public bool isDisabledOnInteraction;
    public Sprite disableSprite;
    public Sprite disabledMouse;
    public Image upImage;
    public Image downImage;
    public Image leftImage;
    public Image rightImage;
    public Image singleKeyImage;
    public Image mainKeyImage;
    public Image altKeyImage;
    /// <summary>
    /// Set by SetInput and read by OnActionPerformed and the enable and disable handlers.
    /// </summary>
    private UnityEngine.InputSystem.InputAction action;
    /// <summary>
    /// When set, an axis shows only one direction, and splitAxisInteractionPositive chooses which
    /// one; this affects both the scroll sprite and which readings count as used.
    /// </summary>
    public bool isSplitAxisInteraction = false;
    public bool splitAxisInteractionPositive;
    
    public void Awake()
    {
        // Awake runs before OnEnable, so an action loaded here is hooked by OnEnable right away.
        if (initWithAction != "")
        {
            InputAction loadedAction = PlayerManager.instance.mainInputActions.FindAction(initWithAction);
            if (loadedAction != null)
            {
                SetInput(loadedAction);
            }
        }   
    }

    public void OnEnable()
    {
        // Hooks only an action that is already set. If SetInput runs while the object is enabled,
        // it is not hooked until the object is disabled and enabled again.
        if (action != null && isDisabledOnInteraction)
        {
            action.performed += OnActionPerformed;
        }
    }

    public void OnDisable()
    {
        if (action != null && isDisabledOnInteraction)
        {
            action.performed -= OnActionPerformed;
        }
    }

    public void OnActionPerformed(InputAction.CallbackContext context)
    {
        // Axis and modifier actions share one branch below, so the modifier reclassification that
        // SetInput applies is not needed here.
        bool isVector2 = action.type == InputActionType.Value && action.expectedControlType.Equals("Vector2");
        bool isAxis = action.type == InputActionType.Value && action.expectedControlType.Equals("Axis");
        bool isModifierKey = action.type == InputActionType.Button && action.bindings[0].isComposite;
        if (isVector2)
        {
            Vector2 vectorValue = action.ReadValue<Vector2>();
            // Each direction is greyed out on its own: a reading of (1, 1) greys right and up.
            // Nothing here restores the normal sprites.
            if (vectorValue.x > 0)
            {
                rightImage.sprite = disableSprite;
            }
            if (vectorValue.x < 0)
            {
                leftImage.sprite = disableSprite;
            }
            if (vectorValue.y > 0)
            {
                upImage.sprite = disableSprite;
            }
            if (vectorValue.y < 0)
            {
                downImage.sprite = disableSprite;
            }
        }            
        else if (isAxis || isModifierKey)
        {
            float axisValue = action.ReadValue<float>();
            // Only actions whose first binding is a single key are greyed out; composite bindings
            // are left as they are.
            if (!action.bindings[0].isComposite)
            {
                if (isSplitAxisInteraction)
                {
                    // In a split display only the shown direction counts; a positive display
                    // ignores a reading of -1.
                    if (axisValue > 0 && splitAxisInteractionPositive)
                    {
                        altMouseImage.sprite = disabledMouse;
                        altKeyImage.sprite = disableSprite;
                        return;
                    }
                    if (axisValue < 0 && !splitAxisInteractionPositive)
                    {
                        altMouseImage.sprite = disabledMouse;
                        altKeyImage.sprite = disableSprite;
                        return;
                    }   
                }
                else
                {
                    altMouseImage.sprite = disabledMouse;
                    altKeyImage.sprite = disableSprite;
                    return;
                }
            }
        }
        else
        {
            // Both the key image and the mouse image are swapped, because either one may be the
            // visible one.
            singleKeyImage.sprite = disableSprite;
            singleMouseImage.sprite = disabledMouse;
        }
    }

    public void TryLoadActionName()
    {
        // A fresh MainInputActions instance does not go through PlayerManager.
        MainInputActions mainInputActionsInternal = new MainInputActions();
        InputAction loadedAction = mainInputActionsInternal.FindAction(initWithAction);
        if (loadedAction != null)
        {
            SetInput(loadedAction, true);    
        }
    }

    private Sprite GetSpriteForMouse(string displayName)
    {
        // The comparison uses the lowercased display string. "scroll wheel" must match exactly,
        // while lmb, rmb and mmb only need to appear in it. Null means no mouse sprite, so the
        // caller shows the key button.
        displayName = displayName.ToLower();
        if (displayName == "scroll wheel")
        {
            // A split display picks the up or down scroll sprite; otherwise the whole wheel is
            // shown.
            if (isSplitAxisInteraction)
            {
                if (!splitAxisInteractionPositive)
                {
                    return scrollDownSprite;
                }
                return scrollUpSprite;
            }
            return scrollWheel;
        }

        if (displayName.Contains("lmb"))
        {
            return LMBSprite;
        }
        if (displayName.Contains("rmb"))
        {
            return RMBSprite;
        }
        if (displayName.Contains("mmb"))
        {
            return MMBSprite;
        }

        return null;
    }

    public void SetInput(InputAction action, bool isOffline = false)
    {
        this.action = action;
        
        bool isVector2 = action.type == InputActionType.Value && action.expectedControlType.Equals("Vector2");
        bool isButtonModifierKey = action.type == InputActionType.Button && action.bindings[0].isComposite;
        bool isAxis = action.type == InputActionType.Value && action.expectedControlType.Equals("Axis");
        // An axis whose binding at index 1 is a composite part named "modifier" is shown as button
        // plus modifier, so it uses "+" instead of "/". Index 0 is the composite header.
        if (isAxis)
        {
            if (action.bindings.Count > 1)
            {
                if (action.bindings[1].isPartOfComposite)
                {
                    if (action.bindings[1].name.ToLower() == "modifier")
                    {
                        isAxis = false;
                        isButtonModifierKey = true;
                    }
                }
            }
        }

        // Exactly one of the three groups ends up active.
        vectorKeys.gameObject.SetActive(isVector2);
        modifierOrAxisKeys.gameObject.SetActive(isButtonModifierKey || isAxis);
        singleKey.gameObject.SetActive(!isVector2 && !isButtonModifierKey && !isAxis);
        
        if (actionNameLabel != null)
        {
            if (isOffline)
            {
                // This path reads the English name directly from the localization file rather than
                // using the runtime lookup.
                LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.InputActionName.ToString(), action.name, out string displayActionName);
                actionNameLabel.text = displayActionName;
            }
            else
            {
                actionNameLabel.text = LocalizationManager.GetInputActionName(action, ControlTypeName.Basic);
            }
        }
        if (isVector2)
        {
            // Starts after the composite header at index 0 and stops at the next composite, so a
            // second composite's parts do not overwrite the labels.
            for (int actionBindingIndex = 1; actionBindingIndex < action.bindings.Count; actionBindingIndex++)
            {
                if (action.bindings[actionBindingIndex].name == "up")
                {
                    upKeyLabel.text = action.GetBindingDisplayString(actionBindingIndex);
                }

                if (action.bindings[actionBindingIndex].name == "left")
                {
                    leftKeyLabel.text = action.GetBindingDisplayString(actionBindingIndex);
                }

                if (action.bindings[actionBindingIndex].name == "right")
                {
                    rightKeyLabel.text = action.GetBindingDisplayString(actionBindingIndex);
                }

                if (action.bindings[actionBindingIndex].name == "down")
                {
                    downKeyLabel.text = action.GetBindingDisplayString(actionBindingIndex);
                }
                
                if (action.bindings[actionBindingIndex].isComposite) break;
            }
        }
        else if (isAxis || isButtonModifierKey)
        {
            // "/" separates the two ends of an axis, and "+" joins a modifier and its key.
            separatorSign.text = isAxis ? "/" : "+";
            if (!action.bindings[0].isComposite) // Not a modifier key or axis, only using a single key
            {
                mainKeyButton.gameObject.SetActive(false);
                mainMouseImage.gameObject.SetActive(false);
                separatorSign.gameObject.SetActive(false);

                // The lone binding is shown in the alt slot, with the main key and the separator
                // hidden.
                altKeyLabel.text = action.GetBindingDisplayString(0);

                altMouseImage.sprite = GetSpriteForMouse(altKeyLabel.text);
                var hadMouseSprite = altMouseImage.sprite != null;
                altKeyButton.gameObject.SetActive(!hadMouseSprite);
                altMouseImage.gameObject.SetActive(hadMouseSprite);
            }
            else
            {
                // The composite's first and second parts sit at binding indices 1 and 2.
                mainKeyLabel.text = action.GetBindingDisplayString(1);
                    
                mainMouseImage.sprite = GetSpriteForMouse(mainKeyLabel.text);
                // Either the mouse image or the key button is shown for each slot, never both.
                var hadMouseSprite = mainMouseImage.sprite != null;
                mainKeyButton.gameObject.SetActive(!hadMouseSprite);
                mainMouseImage.gameObject.SetActive(hadMouseSprite);

                altKeyLabel.text = action.GetBindingDisplayString(2);
                
                altMouseImage.sprite = GetSpriteForMouse(altKeyLabel.text);
                hadMouseSprite = altMouseImage.sprite != null;
                altKeyButton.gameObject.SetActive(!hadMouseSprite);
                altMouseImage.gameObject.SetActive(hadMouseSprite);       
            }
        }
        else
        {
            singleKeyLabel.text = action.GetBindingDisplayString(0);

            singleMouseImage.sprite = GetSpriteForMouse(singleKeyLabel.text);
            var hadMouseSprite = singleMouseImage.sprite != null;
            singleKeyButton.gameObject.SetActive(!hadMouseSprite);
            singleMouseImage.gameObject.SetActive(hadMouseSprite);
        }
    }
}
