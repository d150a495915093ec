/*
 * Shows one resource's icon and count, either alone, as "count name" or as "count x name", and
 * points its hover tooltip at that resource. SetResourceType must run first to pick the resource
 * and mark the item visible. After that, SetResourceAmount updates the count and ToggleVisibility
 * can hide or show the item. The item is active only while it is visible and the count is above
 * zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceListItem : MonoBehaviour
{
    public UIOnHoverTooltip onHoverTooltip;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text resourceNumberText;
    private ResourceName resourceName;
    private int val;
    private int secondaryVal;
    private bool isVisible = false;
    private bool displayWithName = false;
    private bool displayWithX = false;

    public void SetResourceAmount(int amount)
    {
        // The text is rebuilt only when the amount changes, but the active state is reapplied on
        // every call.
        if (val != amount)
        {
            val = amount;
            string r = val.ToString();
            if (displayWithName)
            {
                if(displayWithX)
                {
                    r += " x";
                }
                r += " " + LocalizationManager.GetDisplayName(resourceName);
            }
            resourceNumberText.text = r;
        }
        
        gameObject.SetActive(isVisible && val > 0);
    }

    public void ToggleVisibility(bool visible)
    {
        isVisible = visible;
        gameObject.SetActive(isVisible && val > 0);
    }

    public void SetResourceType(ResourceName resourceName, int initVal, bool displayWithName = false, bool displayWithX = false)
    {
        if (onHoverTooltip != null)
        {
            onHoverTooltip.SetResourceName(resourceName);
        }
        this.icon.sprite = EconomyManager.instance.GetResourceIcon(resourceName);
        this.resourceName = resourceName;
        this.isVisible = true;
        this.displayWithName = displayWithName;
        this.displayWithX = displayWithX;
        // Setting -1 makes the following SetResourceAmount see a change even when initVal equals
        // the old count, so the new resource's text is written for any non-negative initVal.
        this.val = -1;
        SetResourceAmount(initVal);
    }

    public int GetResourceAmount()
    {
        return val;
    }
}
