/*
 * Displays one resource's row in the accounting resources report and keeps the raw numbers it was
 * given in public fields. SetResources stores all values, sets the icon and name, then writes the
 * labels. With showPaid the tax labels read paid/taxed and the current-stock label is hidden,
 * while showTaxed alone decides whether the tax labels are visible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingResourcesReportItem : MonoBehaviour
{
    public Image icon;
    public TMP_Text nameLabel;
    public TMP_Text consumedLabel;
    public TMP_Text producedLabel;
    public TMP_Text landTaxedLabel;
    public TMP_Text clergyTaxedLabel;
    public TMP_Text currentLabel;

    public ResourceName resource;
    public int consumed;
    public int produced;
    public int landPaid;
    public int landTaxed;
    public int clergyPaid;
    public int clergyTaxed;
    public int current;

    //set amount seen
    public void SetResources(ResourceName resName, int consumed, int produced, int landPaid, int landTaxed, int clergyPaid, int clergyTaxed, int current, bool showTaxed, bool showPaid)
    {
        this.resource = resName;
        this.consumed = consumed;
        this.produced = produced;
        this.landPaid = landPaid;
        this.landTaxed = landTaxed;
        this.clergyPaid = clergyPaid;
        this.clergyTaxed = clergyTaxed;
        this.current = current;

        icon.sprite = EconomyManager.instance.GetResourceIcon(resName);
        nameLabel.text = LocalizationManager.GetDisplayName(resName);
        consumedLabel.text = consumed.ToString();
        producedLabel.text = produced.ToString();
        currentLabel.text = current.ToString();

        if (showPaid) {
            // For example, landPaid 3 and landTaxed 5 give "3/5".
            landTaxedLabel.text = landPaid + "/" + landTaxed.ToString();
            clergyTaxedLabel.text = clergyPaid + "/" + clergyTaxed.ToString();
        }
        else {
            landTaxedLabel.text = landTaxed.ToString();
            clergyTaxedLabel.text = clergyTaxed.ToString();
        }

        // The two flags are independent: showPaid with showTaxed false still fills the tax labels
        // but keeps them hidden.
        currentLabel.gameObject.SetActive(!showPaid);
        landTaxedLabel.gameObject.SetActive(showTaxed);
        clergyTaxedLabel.gameObject.SetActive(showTaxed);
    }

}
