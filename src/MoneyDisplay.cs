/*
 * Shows an amount of money split into gold, silver and copper, and can let the user edit it
 * through three input fields. SetMoney stores the absolute value and decides whether editing is
 * allowed. The edit button swaps the labels for inputs, and every input change re-validates the
 * entry and rewrites all three fields. The confirm button commits the edited value and reports it
 * through the callback. ToggleCanEditAMount subscribes to the UI Next input action for cycling
 * focus, and OnDestroy removes that subscription.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class MoneyDisplay : MonoBehaviour {
    public TMP_Text goldAmount;
    public TMP_Text silverAmount;
    public TMP_Text copperAmount;
    public Sprite positive;
    public Sprite negative;
    public Image sign;

    public TMP_InputField goldInput;
    public TMP_InputField silverInput;
    public TMP_InputField copperInput;
    public Button editAmount;
    public Button confirmAmount;

    public OnMoneyValueConfirmed onMoneyValueConfirmedCallback;

    /// <summary>
    /// Committed amount: SetMoney and a successful confirm change it, and ResetState reverts the
    /// display to it.
    /// </summary>
    private uint storedMoneyValue;
    /// <summary>
    /// Amount currently displayed, rewritten by every UpdateMoneyValue call, including the ones
    /// made while the user types.
    /// </summary>
    private uint editedMoneyValue;

    private void Awake() {
        // Buttons and inputs may be left unassigned for a display that is only read, so each
        // listener is attached only when its component exists.
        if(editAmount != null){
            editAmount.onClick.AddListener(OnEditAmountClicked);
        }
        
        if(confirmAmount != null){
            confirmAmount.onClick.AddListener(OnConfirmAmountClicked);
        }

        if(goldInput != null){
            goldInput.onValueChanged.AddListener(OnInputValueChanged);
        }
        if(silverInput != null){
            silverInput.onValueChanged.AddListener(OnInputValueChanged);
        }
        if(copperInput != null){
            copperInput.onValueChanged.AddListener(OnInputValueChanged);
        }
    }
    private void OnDestroy() {
        // The unsubscribe runs only while the manager and its input actions still exist; removing
        // a handler that was never added does nothing.
        if(PlayerManager.instance != null && PlayerManager.instance.GetMainInputActions() != null){
            PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;
        }
    }

    //Money val is always positive
    public void SetMoney(int moneyVal, bool withSign = false, bool canEditAmount = false, OnMoneyValueConfirmed callback = null){
        onMoneyValueConfirmedCallback = callback;
        // Example: -250 is stored as 250 and, with withSign, shown with the negative sprite; the
        // sprite is the only place the sign survives.
        storedMoneyValue = (uint)Mathf.Abs(moneyVal);
        UpdateMoneyValue(storedMoneyValue);
        if(sign != null){
            sign.gameObject.SetActive(withSign);
            sign.sprite = (moneyVal >= 0) ? positive : negative;
        }
        // Called last, so every SetMoney also returns the view to labels and updates the Next
        // subscription.
        ToggleCanEditAMount(canEditAmount);
    }

    public void OnInputValueChanged(string val){
        // Validation runs on every keystroke, so valid input is clamped and rewritten as the user
        // types, and the first invalid field is reselected.
        ValidateMoneyInput();
    }

    public void ResetState() {
        goldAmount.gameObject.SetActive(true);
        silverAmount.gameObject.SetActive(true);
        copperAmount.gameObject.SetActive(true);

        goldInput.gameObject.SetActive(false);
        silverInput.gameObject.SetActive(false);
        copperInput.gameObject.SetActive(false);

        editAmount.gameObject.SetActive(true);
        confirmAmount.gameObject.SetActive(false);

        // Discards any edits by redrawing the committed amount.
        UpdateMoneyValue(storedMoneyValue);
    }

    public bool ValidateMoneyInput() {
        string goldVal = goldInput.text;
        string silverVal = silverInput.text;
        string copperVal = copperInput.text;

        int newGoldVal = 0;
        int newSilverVal = 0;
        int newCopperVal = 0;

        // Fields are checked in the order gold, silver, copper. The first one that is empty, not
        // numeric, too large for int or negative gets focus and ends validation.
        if(!int.TryParse(goldVal, out newGoldVal) || newGoldVal < 0){
            goldInput.Select();
            return false;
        }
        if(!int.TryParse(silverVal, out newSilverVal) || newSilverVal < 0){
            silverInput.Select();
            return false;
        }
        if(!int.TryParse(copperVal, out newCopperVal) || newCopperVal < 0){
            copperInput.Select();
            // Only an invalid copper field also zeroes the edited value.
            editedMoneyValue = 0;
            return false;
        }

        // Converts each denomination to copper and sums them; the cap is the copper worth of 99
        // gold, 99 silver and 99 copper, and a larger total is clamped to it.
        uint moneyVal = Utils.GetGoldAsCopperUnsigned(newGoldVal) + Utils.GetSilverAsCopperUnsigned(newSilverVal) + (uint)newCopperVal;
        uint maxVal = Utils.GetGoldAsCopperUnsigned(99) + Utils.GetSilverAsCopperUnsigned(99) + 99;

        if(moneyVal > maxVal) {
            moneyVal = maxVal;
        }

        // Writing the value back redistributes it across the three fields, so an entry above the
        // cap is replaced by the breakdown of the clamped amount.
        UpdateMoneyValue(moneyVal);

        return true;
    }

    public void OnNextActionPerformed(InputAction.CallbackContext context){
        // Cycles focus from gold to silver to copper and back to gold; nothing happens if none of
        // the inputs has focus.
        if(goldInput.isFocused){
            silverInput.Select();
        } else if(silverInput.isFocused){
            copperInput.Select();
        } else if(copperInput.isFocused){
            goldInput.Select();
        }
    }

    private void UpdateMoneyValue(uint newMoneyValue) {
        editedMoneyValue = newMoneyValue;

        MoneyDistribution moneyDistribution = Utils.GetMoneyDistribution(newMoneyValue);
        if(goldInput != null){
            // SetTextWithoutNotify keeps the rewrite from firing onValueChanged, which would
            // otherwise call ValidateMoneyInput again from inside itself.
            goldInput.SetTextWithoutNotify(moneyDistribution.gold.ToString());
        }
        if(silverInput != null){
            silverInput.SetTextWithoutNotify(moneyDistribution.silver.ToString());
        }
        if(copperInput != null){
            copperInput.SetTextWithoutNotify(moneyDistribution.copper.ToString());
        }

        goldAmount.text = moneyDistribution.gold.ToString();
        silverAmount.text = moneyDistribution.silver.ToString();
        copperAmount.text = moneyDistribution.copper.ToString();
    }

    public void OnEditAmountClicked() {
        goldAmount.gameObject.SetActive(false);
        silverAmount.gameObject.SetActive(false);
        copperAmount.gameObject.SetActive(false);

        goldInput.gameObject.SetActive(true);
        silverInput.gameObject.SetActive(true);
        copperInput.gameObject.SetActive(true);

        editAmount.gameObject.SetActive(false);
        confirmAmount.gameObject.SetActive(true);
    }
    public void OnConfirmAmountClicked() {
        // On failure nothing is committed, and the inputs stay visible with the first bad field
        // selected.
        if(ValidateMoneyInput()){
            storedMoneyValue = editedMoneyValue;
            if(onMoneyValueConfirmedCallback != null){
                // The callback receives the committed amount after clamping.
                onMoneyValueConfirmedCallback(
                    (int)storedMoneyValue
                );
            }

            goldAmount.gameObject.SetActive(true);
            silverAmount.gameObject.SetActive(true);
            copperAmount.gameObject.SetActive(true);

            goldInput.gameObject.SetActive(false);
            silverInput.gameObject.SetActive(false);
            copperInput.gameObject.SetActive(false);

            editAmount.gameObject.SetActive(true);
            confirmAmount.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The handler is removed before it is added, so repeated true calls keep a single Next
    /// subscription.
    /// </summary>
    public void ToggleCanEditAMount(bool val) {
        // Shows or hides the edit button, adds or removes the Next handler, and returns the view
        // to labels with the inputs hidden.
        if(editAmount != null){
            editAmount.gameObject.SetActive(val);
        }
    
        if(val){
            PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;
            PlayerManager.instance.GetMainInputActions().UI.Next.performed += OnNextActionPerformed;
        } else {
            PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;
        }

        goldAmount.gameObject.SetActive(true);
        silverAmount.gameObject.SetActive(true);
        copperAmount.gameObject.SetActive(true);

        if(goldInput != null){
        goldInput.gameObject.SetActive(false);
        }
        if(silverInput != null){
        silverInput.gameObject.SetActive(false);
        }
        if(copperInput != null){
        copperInput.gameObject.SetActive(false);
        }
    }
}
