/*
 * Fills a resource row, an icon and one text, from a cost tuple, a resource object or a name with
 * amounts, and each setter uses its own text layout. Every setter first records the resource name
 * and passes it to the hover tooltip when one is assigned. UpdateAmount later reuses that stored
 * name to rewrite the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIResourceTupleItem : MonoBehaviour
{
    public TMP_Text text;
    public Image icon;
    public ResourceName res;

    public UIOnHoverTooltip onHoverTooltip;

    private void SetResourceName(ResourceName resName)
    {
        this.res = resName;
        if (null != onHoverTooltip)
        {
            onHoverTooltip.SetResourceName(resName);
        }
    }

    public void SetResource(ResourceCostTuple costTuple)
    {
        SetResourceName(costTuple.first);
        this.icon.sprite = EconomyManager.instance.GetResourceIcon(costTuple.first);
        // Cost tuples show the bare amount without a name.
        this.text.text = costTuple.second.ToString();
    }

    /** this version of the function will attempt to query resource information */
    public void SetResource(Resource resource)
    {
        SetResourceName(resource.GetResourceName());
        this.icon.sprite = resource.GetResourceIcon();
        // Reads the name through res, which SetResourceName set just above, so the two steps must
        // keep this order.
        this.text.text = resource.GetAmount().ToString() + " " + LocalizationManager.GetDisplayName(res);
    }

    public void SetResource(ResourceName res, int amount)
    {
        SetResourceName(res);
        this.icon.sprite = EconomyManager.instance.GetResourceIcon(res);
        this.text.text = amount.ToString() + " " + LocalizationManager.GetDisplayName(res);
    }

    public void SetResourceOutOfAmount(ResourceName res, int amount, int outOfAmount)
    {
        SetResourceName(res);
        this.icon.sprite = EconomyManager.instance.GetResourceIcon(res);
        // The layout is name, amount, slash and total, for example the display name followed by 3
        // / 10.
        this.text.text = LocalizationManager.GetDisplayName(res) + " " +amount.ToString() + " / " + outOfAmount.ToString();
    }

    public void SetResourceProduced(ResourceName res, int amount, int produced)
    {
        SetResourceName(res);
        this.icon.sprite = EconomyManager.instance.GetResourceIcon(res);
        // Shows the amount alone, the same layout as a cost tuple.
        this.text.text = amount.ToString();
    }

    public void SetResourceTaxes(ResourceName res, int amount, int taxedAmount, int produced)
    {
        SetResourceName(res);
        this.icon.sprite = EconomyManager.instance.GetResourceIcon(res);
        // The taxed part is capped at the amount, for example amount 10 with taxedAmount 12 shows
        // 10(10).
        if (taxedAmount > amount)
        {
            taxedAmount = amount;
        }
        this.text.text = amount.ToString() + "(" + taxedAmount.ToString() + ")";
    }

    public ResourceName GetResourceName()
    {
        return res;
    }

    public void UpdateAmount(int amount)
    {
        // Uses the stored res, so one of the setters must run first; otherwise the name comes from
        // the default ResourceName value.
        this.text.text = amount.ToString() + " " + LocalizationManager.GetDisplayName(res);
    }
}
