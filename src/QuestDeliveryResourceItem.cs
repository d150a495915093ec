/*
 * One required resource of a delivery quest: it shows the resource icon and amount, passes the
 * held amount to the tooltip, and marks whether that amount covers the requirement.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;

public class QuestDeliveryResourceItem : MonoBehaviour
{
    public Image icon;
    public TMP_Text label;
    public Image marker;
    public Sprite okMarker;
    public Sprite notOkMarker;
    public bool satisfied;
    public ResourceName res;
    /// <summary>
    /// Keeps values that were serialized under the old field name "amount".
    /// </summary>
    [FormerlySerializedAs("amount")]
    public int requiredAmount;
    public UIOnHoverTooltip onHoverTooltip;
    bool combinedMode;


    public void SetResource(ResourceName res, int requiredAmount, int hasAmount, bool combinedMode = false)
    {
        this.res = res;
        this.combinedMode = combinedMode;
        this.requiredAmount = requiredAmount;

        icon.sprite = EconomyManager.instance.GetResourceIcon(res);

        Refresh(hasAmount);
    }

    public void Refresh(int hasAmount)
    {
        // Combined mode shows held against required, e.g. "3 / 5"; otherwise the label shows only
        // the required count, e.g. "5x".
        if (combinedMode)
        {
            label.text = LocalizationManager.GetDisplayName(res) + " " + hasAmount + " / " + requiredAmount;
        }
        else
        {
            label.text = LocalizationManager.GetDisplayName(res) + " " + requiredAmount + "x";
        }

        onHoverTooltip.amountValue = hasAmount;
        onHoverTooltip.resourceName = res;

        // An equal amount counts as satisfied: holding 5 of 5 shows the ok marker, and 3 of 5
        // shows the not-ok one.
        satisfied = hasAmount >= requiredAmount;

        marker.sprite = satisfied ? okMarker : notOkMarker;
    }
}
